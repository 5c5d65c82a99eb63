/*
 * Provides shared helpers for the monitoring program: threshold checks, relative-time text and UTC
 * day periods, process and Windows service control, public IP lookup, version and license checks,
 * database edition limits, disk size and zip archiving. The static Utils class forwards every call
 * to one UtilsImplementation that is created lazily on first use, so all callers share that
 * instance and its logger. ShellExecute, GetPublicIPAddress, CheckCurrentVersion and the two
 * service methods catch failures and log them instead of throwing. Others, such as
 * GetDiskSizeInMb, ExpressDatabaseSizeLimitInGb and CreateArchive, let exceptions reach the
 * caller.
 */
using log4net;
using ServerMonitoring.Common.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;
using ICSharpCode;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using Microsoft.Win32;
using ServerMonitoring.Common.Interop;

namespace ServerMonitoring.Common
{
    /// <summary>
    /// Static facade. Each member passes its arguments unchanged to the shared implementation and
    /// returns its result, so callers never need an instance.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// In its default mode, Lazy&lt;T&gt; builds the implementation only once, on first access,
        /// even when several threads call at the same time. The implementation's logger is created
        /// at that moment.
        /// </summary>
        private static readonly Lazy<IUtils> implementation = new Lazy<IUtils>(() => new UtilsImplementation());

        public static IPAddress GetPublicIPAddress()
        {
            return implementation.Value.GetPublicIPAddress();
        }

        /// <summary>
        /// The double and int overloads apply the same rule. See the implementation for how
        /// isOrderDescending reverses the comparison.
        /// </summary>
        public static bool DoesCrossThreshold(double val, double threshold, bool isOrderDescending)
        {
            return implementation.Value.DoesCrossThreshold(val, threshold, isOrderDescending);
        }

        public static bool DoesCrossThreshold(int val, int threshold, bool isOrderDescending)
        {
            return implementation.Value.DoesCrossThreshold(val, threshold, isOrderDescending);
        }

        public static void RestartService(string serviceName)
        {
            implementation.Value.RestartService(serviceName);
        }

        public static void RestartSqlServerInstanceService(string instanceName, int timeoutMilliseconds)
        {
            implementation.Value.RestartSqlServerInstanceService(instanceName, timeoutMilliseconds);
        }

        public static void ShellExecuteWait(string fileName, string arguments = "", string workingDirectory = "", string verb = "", bool useShellExecute = false, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal)
        {
            implementation.Value.ShellExecuteWait(fileName, arguments, workingDirectory, verb, useShellExecute, windowStyle);
        }

        public static void ShellExecute(string fileName, string arguments = "", string workingDirectory = "", string verb = "", bool useShellExecute = false, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal, bool wait = false, bool allowMultiLaunch = true)
        {
            implementation.Value.ShellExecute(fileName, arguments, workingDirectory, verb, useShellExecute, windowStyle, wait, allowMultiLaunch);
        }

        public static int ExpressDatabaseSizeLimitInGb()
        {
            return implementation.Value.ExpressDatabaseSizeLimitInGb();
        }

        public static void CreateArchive(string folderToZipPath, string zipDestination, string password)
        {
            implementation.Value.CreateArchive(folderToZipPath, zipDestination, password);
        }

        public static string TimeElapsedToUserFriendlyString(DateTime firstTime, DateTime secondTime)
        {
            return implementation.Value.TimeElapsedToUserFriendlyString(firstTime, secondTime);
        }

        public static DateTime StartOfDay(DateTime dt)
        {
            return implementation.Value.StartOfDay(dt);
        }

        public static DateTime EndOfDay(DateTime dt)
        {
            return implementation.Value.EndOfDay(dt);
        }

        public static decimal GetDiskSizeInMb(string driveName)
        {
            return implementation.Value.GetDiskSizeInMb(driveName);
        }

        public static void RestartApplication()
        {
            implementation.Value.RestartApplication();
        }

        public static void CheckCurrentVersion(out bool hasUpdateServerBeenFound, out bool isLatestVersion, out string latestVersion)
        {
            implementation.Value.CheckCurrentVersion(out hasUpdateServerBeenFound, out isLatestVersion, out latestVersion);
        }

        /// <summary>
        /// IsUpdateAllowed, GetPeriod and CleanAfterSetup cast the shared instance to
        /// UtilsImplementation. The cast always succeeds because the lazy factory creates only that
        /// type.
        /// </summary>
        public static bool IsUpdateAllowed()
        {
            return (implementation.Value as UtilsImplementation).IsUpdateAllowed();
        }

        public static (DateTime, DateTime) GetPeriod(DateModeEnum mode)
        {
            return (implementation.Value as UtilsImplementation).GetPeriod(mode);
        }

        public static void CleanAfterSetup()
        {
            (implementation.Value as UtilsImplementation).CleanAfterSetup();
        }
    }
}

namespace ServerMonitoring.Common
{
    /// <summary>
    /// Holds the logic behind Utils. Its only state is the logger, so the methods do not depend on
    /// each other and can be called in any order.
    /// </summary>
    internal sealed class UtilsImplementation : IUtils
    {
        private readonly ILog log = LogManager.GetLogger(StringTable.LoggerName());

        /// <summary>
        /// Reads the setup value through the full key path with Registry.GetValue. If it holds a
        /// non-empty string, deletes it under LocalMachine, using the same path with its root
        /// prefix replaced, because RegistryHelper.DeleteValue takes the root key as a separate
        /// argument.
        /// </summary>
        public void CleanAfterSetup()
        {
            if (!string.IsNullOrEmpty((string)Registry.GetValue(StringTable.SetupRegistryKeyPath(), StringTable.SetupRegistryValueName(), StringTable.DefaultValue())))
            {
                RegistryHelper.DeleteValue(Registry.LocalMachine, StringTable.SetupRegistryKeyPath().Replace(StringTable.RegistryRootPrefix(), StringTable.DefaultValue()), StringTable.SetupRegistryValueName());
            }
        }

        /// <summary>
        /// True when val is past threshold in the direction being watched: above it normally, or
        /// below it when isOrderDescending is set. Equality never crosses. Example: val 80 with
        /// threshold 80 gives false either way, while val 85 gives true only when isOrderDescending
        /// is false.
        /// </summary>
        public bool DoesCrossThreshold(int val, int threshold, bool isOrderDescending)
        {
            return (val > threshold && !isOrderDescending) || (val < threshold && isOrderDescending);
        }

        public bool DoesCrossThreshold(double val, double threshold, bool isOrderDescending)
        {
            return (val > threshold && !isOrderDescending) || (val < threshold && isOrderDescending);
        }

        /// <summary>
        /// Chooses a translated phrase from the sign and size of secondTime minus firstTime,
        /// testing bands in order: negative, up to 20 seconds, under a minute, under an hour, under
        /// a day, under 30 days. Placeholders in each phrase are filled from the matching TimeSpan
        /// components rather than the totals.
        /// </summary>
        public string TimeElapsedToUserFriendlyString(DateTime firstTime, DateTime secondTime)
        {
            TimeSpan timeSpan = secondTime - firstTime;
            if (timeSpan.TotalSeconds < 0)
            {
                return Lang.Translate(StringTable.TranslationSection(), StringTable.FutureTimeKey());
            }
            if (timeSpan.TotalSeconds <= 20)
            {
                return Lang.Translate(StringTable.TranslationSection(), StringTable.JustNowKey());
            }
            if (timeSpan.TotalSeconds < 60)
            {
                return Lang.Translate(StringTable.TranslationSection(), StringTable.SecondsAgoKey()).Replace(StringTable.SecondsPlaceholder(), timeSpan.Seconds.ToString());
            }
            if (timeSpan.TotalMinutes < 60)
            {
                // Example: a gap of 5 minutes 40 seconds fails the earlier tests and gives the
                // minutes phrase with 5 filled in. The seconds are dropped.
                return Lang.Translate(StringTable.TranslationSection(), StringTable.MinutesAgoKey()).Replace(StringTable.MinutesPlaceholder(), timeSpan.Minutes.ToString());
            }
            if (timeSpan.TotalHours < 24)
            {
                // Both the hours and minutes placeholders are filled, so a gap of 3 h 15 min puts
                // 3 and 15 into the phrase.
                return Lang.Translate(StringTable.TranslationSection(), StringTable.HoursAgoKey()).Replace(StringTable.HoursPlaceholder(), timeSpan.Hours.ToString()).Replace(StringTable.MinutesPlaceholder(), timeSpan.Minutes.ToString());
            }
            if (timeSpan.TotalDays < 30)
            {
                // A gap of 2 days 5 hours fills 2 and 5. From 30 days on, the final line returns
                // firstTime formatted with the current culture.
                return Lang.Translate(StringTable.TranslationSection(), StringTable.DaysAgoKey()).Replace(StringTable.HoursPlaceholder(), timeSpan.Hours.ToString()).Replace(StringTable.DaysPlaceholder(), timeSpan.Days.ToString());
            }
            return firstTime.ToString();
        }

        /// <summary>
        /// Calls ShellExecute with wait set to true. allowMultiLaunch keeps its default of true, so
        /// no check for a running copy is made.
        /// </summary>
        public void ShellExecuteWait(string fileName, string arguments = "", string workingDirectory = "", string verb = "", bool useShellExecute = false, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal)
        {
            ShellExecute(fileName, arguments, workingDirectory, verb, useShellExecute, windowStyle, wait: true);
        }

        /// <summary>
        /// When allowMultiLaunch is false, first looks for running processes whose name matches the
        /// file name without its extension. If one exists, it is brought to the foreground and the
        /// method returns without starting another.
        /// </summary>
        public void ShellExecute(string fileName, string arguments = "", string workingDirectory = "", string verb = "", bool useShellExecute = false, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal, bool wait = false, bool allowMultiLaunch = true)
        {
            if (!allowMultiLaunch)
            {
                Process[] processesByName = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(fileName));
                // Only the first match is used. A match with no main window (a zero handle) still
                // returns early, so nothing new is launched.
                if (processesByName.Length != 0)
                {
                    try
                    {
                        IntPtr mainWindowHandle = processesByName[0].MainWindowHandle;
                        if (mainWindowHandle != IntPtr.Zero)
                        {
                            NativeMethods.SetForegroundWindow(mainWindowHandle);
                            NativeMethods.ShowWindow(mainWindowHandle, 1);
                        }
                        return;
                    }
                    catch (Exception e)
                    {
                        // If reading or showing the window fails, the error is logged and
                        // execution falls through to start a new process.
                        log.Error(StringTable.BringToFrontErrorMessage(), e);
                    }
                }
            }
            // An empty working directory defaults to the folder of fileName. A bare file name with
            // no folder gives an empty directory string.
            if (string.IsNullOrEmpty(workingDirectory))
            {
                workingDirectory = Path.GetDirectoryName(fileName);
            }
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    WorkingDirectory = workingDirectory,
                    Arguments = arguments,
                    Verb = verb,
                    UseShellExecute = useShellExecute,
                    WindowStyle = windowStyle
                };
                // CreateNoWindow only takes effect when UseShellExecute is false, so a Hidden
                // style without shell execution is also turned into CreateNoWindow.
                if (!processStartInfo.UseShellExecute && processStartInfo.WindowStyle == ProcessWindowStyle.Hidden)
                {
                    processStartInfo.CreateNoWindow = true;
                }
                Process process = Process.Start(processStartInfo);
                if (wait)
                {
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // A failure to start or wait is logged with the file name and arguments and then
                // swallowed, so callers get no sign that it failed.
                log.Error(StringTable.StartProcessErrorPrefix() + fileName + StringTable.StartProcessArgumentsSeparator() + arguments);
                log.Error(ex);
            }
        }

        /// <summary>
        /// Downloads the address as plain text from the primary service and parses it. If the
        /// download or the parse fails, the same WebClient tries the fallback service. Returns null
        /// when both fail, and logs each failure only at debug level.
        /// </summary>
        public IPAddress GetPublicIPAddress()
        {
            IPAddress result = null;
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    result = IPAddress.Parse(webClient.DownloadString(StringTable.PublicIpServiceUrl()));
                }
                catch (Exception ex)
                {
                    log.Debug(StringTable.PublicIpServiceErrorMessage(), ex);
                }
                if (result == null)
                {
                    try
                    {
                        result = IPAddress.Parse(webClient.DownloadString(StringTable.FallbackPublicIpServiceUrl()));
                    }
                    catch (Exception ex)
                    {
                        log.Debug(StringTable.FallbackPublicIpServiceErrorMessage(), ex);
                    }
                }
            }
            return result;
        }

        public (DateTime, DateTime) GetPeriod(DateModeEnum mode)
        {
            // All periods are in UTC: Today and Yesterday start at the local midnight, converted as
            // StartOfDay does. An unknown mode gives the widest possible range.
            DateTime now = DateTime.UtcNow;
            switch (mode)
            {
                case DateModeEnum.LastHour:
                    return (now.AddHours(-1.0), now);
                case DateModeEnum.Last4Hours:
                    return (now.AddHours(-4.0), now);
                case DateModeEnum.Last8Hours:
                    return (now.AddHours(-8.0), now);
                case DateModeEnum.Last7Days:
                    return (now.AddDays(-7.0), now);
                case DateModeEnum.Last30Days:
                    return (now.AddDays(-30.0), now);
                case DateModeEnum.Last90Days:
                    return (now.AddDays(-90.0), now);
                case DateModeEnum.Last180Days:
                    return (now.AddDays(-180.0), now);
                case DateModeEnum.Today:
                    // DateTime.Today has Kind Local, so local midnight is converted to UTC. At
                    // UTC+2, for example, the Today period starts at 22:00 UTC on the previous
                    // date.
                    return (StartOfDay(DateTime.Today), now);
                case DateModeEnum.Yesterday:
                    // Yesterday ends at exactly the instant Today starts, so the two periods share
                    // that boundary.
                    return (StartOfDay(DateTime.Today.AddDays(-1.0)), StartOfDay(DateTime.Today));
                default:
                    return (DateTime.MinValue, DateTime.MaxValue);
            }
        }

        /// <summary>
        /// Takes the date part and converts it to UTC, so the result depends on dt.Kind. A Local or
        /// Unspecified value is treated as local time and shifted, while a Utc value stays at UTC
        /// midnight.
        /// </summary>
        public DateTime StartOfDay(DateTime dt)
        {
            return dt.Date.ToUniversalTime();
        }

        /// <summary>
        /// Returns the last tick of dt's calendar day (midnight of the next day minus one tick, so
        /// 23:59:59.9999999), converted to UTC the same way as StartOfDay.
        /// </summary>
        public DateTime EndOfDay(DateTime dt)
        {
            DateTime date = dt.Date;
            date = date.AddDays(1.0);
            date = date.AddTicks(-1L);
            return date.ToUniversalTime();
        }

        /// <summary>
        /// Loads the license only when none is cached, and does not force a refresh. An update is
        /// allowed when the license is valid and is either a trial or covered by valid support. An
        /// invalid license, or a paid one with expired support, is refused and logged.
        /// </summary>
        public bool IsUpdateAllowed()
        {
            if (OneLicense.UnifiedLicense.Current == null)
            {
                OneLicense.UnifiedLicense.Refresh(StringTable.LicenseProductId(), forceRefresh: false);
            }
            bool isLicenseValid = OneLicense.UnifiedLicense.Current.GetLicenseIsCurrentlyValid();
            bool isTrial = isLicenseValid && OneLicense.UnifiedLicense.Current.GetIsTrial();
            if (!isLicenseValid || (!isTrial && !OneLicense.UnifiedLicense.Current.GetSupportIsCurrentlyValid()))
            {
                log.Error(StringTable.UpdateNotAllowedMessage());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the latest version from RemoteHosting and compares it with RemoteHosting.Version
        /// using System.Version ordering, so 1.10 ranks above 1.9. A version string that fails to
        /// parse also leads to the catch, which reports the server as not found even though
        /// latestVersion holds the string that was read.
        /// </summary>
        public void CheckCurrentVersion(out bool hasUpdateServerBeenFound, out bool isLatestVersion, out string latestVersion)
        {
            // The out values get defaults first so they are set on the exception path too. All
            // three results are logged at debug level after the try.
            isLatestVersion = false;
            latestVersion = StringTable.DefaultValue();
            try
            {
                latestVersion = RemoteHosting.LatestVersionAvailable;
                hasUpdateServerBeenFound = true;
                Version version = new Version(latestVersion);
                isLatestVersion = new Version(RemoteHosting.Version) >= version;
            }
            catch (Exception ex)
            {
                hasUpdateServerBeenFound = false;
                log.Error(StringTable.UpdateServerNotFoundMessage());
                log.Error(ex.Message);
            }
            log.Debug(StringTable.UpdateServerFoundLogPrefix() + hasUpdateServerBeenFound);
            log.Debug(StringTable.IsLatestVersionLogPrefix() + isLatestVersion);
            log.Debug(StringTable.LatestVersionLogPrefix() + latestVersion);
        }

        /// <summary>
        /// Product info is a pipe-separated string. Its first field must match the expected edition
        /// exactly, with case-sensitive ordinal comparison.
        /// </summary>
        public bool IsExpectedEdition()
        {
            string edition = DatabaseServerInfo.GetProductInfo().Split('|')[0];
            return StringTable.ExpectedEdition().Equals(edition);
        }

        /// <summary>
        /// Returns -1 when the product info lacks the express marker, or when its second pipe field
        /// has no version separator. Otherwise that field's major and minor numbers decide: 10.50
        /// or any major above 10 gives 10, and anything older, such as 10.0 or 9.0, gives 4. A
        /// non-numeric part makes int.Parse throw to the caller.
        /// </summary>
        public int ExpressDatabaseSizeLimitInGb()
        {
            string productInfo = DatabaseServerInfo.GetProductInfo();
            if (!productInfo.Contains(StringTable.ExpressEditionMarker()))
            {
                return -1;
            }
            string version = productInfo.Split('|')[1];
            if (!version.Contains(StringTable.VersionNumberSeparator()))
            {
                return -1;
            }
            string[] versionParts = version.Split('.');
            int major = int.Parse(versionParts[0]);
            int minor = int.Parse(versionParts[1]);
            if ((major == 10 && minor >= 50) || major > 10)
            {
                return 10;
            }
            return 4;
        }

        /// <summary>
        /// The drive name must end with the expected suffix, otherwise ArgumentException is thrown.
        /// A drive that is not ready, such as an empty removable drive, raises IOException. The
        /// value is the drive's total capacity, not its free space.
        /// </summary>
        public decimal GetDiskSizeInMb(string driveName)
        {
            if (!driveName.EndsWith(StringTable.DriveNameSuffix()))
            {
                throw new ArgumentException(StringTable.InvalidDriveNameMessage());
            }
            DriveInfo driveInfo = new DriveInfo(driveName);
            if (!driveInfo.IsReady)
            {
                throw new IOException(StringTable.DriveNotReadyPrefix() + driveName + StringTable.DriveNotReadySuffix());
            }
            // Converts bytes to MiB: a 500 GiB drive (536870912000 bytes) gives 512000.
            return (decimal)(driveInfo.TotalSize / Math.Pow(1024.0, 2.0));
        }

        /// <summary>
        /// Writes every file under folderToZipPath, recursively, into a new zip at zipDestination
        /// with compression level 9. File.Create overwrites any existing file. A null or empty
        /// password leaves the entries unencrypted. Finish writes the zip's central directory
        /// before the stream is closed.
        /// </summary>
        public void CreateArchive(string folderToZipPath, string zipDestination, string password)
        {
            using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(zipDestination)))
            {
                zipOutputStream.SetLevel(9);
                if (!string.IsNullOrEmpty(password))
                {
                    zipOutputStream.Password = password;
                }
                AddDirectoryFilesToArchive(folderToZipPath, zipOutputStream, folderToZipPath);
                zipOutputStream.Finish();
                zipOutputStream.Close();
            }
        }

        /// <summary>
        /// Entry names are paths relative to folderOffset, and the +1 drops the separator: with
        /// offset C:\logs, the file C:\logs\a\b.txt is named a\b.txt. A directory's files are
        /// written before its subdirectories are visited, and empty directories produce no entry.
        /// </summary>
        private void AddDirectoryFilesToArchive(string sourceDirectory, ZipOutputStream archiveStream, string folderOffset)
        {
            string[] files = Directory.GetFiles(sourceDirectory);
            foreach (string file in files)
            {
                ZipEntry entry = new ZipEntry(file.Substring(folderOffset.Length + 1))
                {
                    DateTime = File.GetLastWriteTime(file),
                    Size = new FileInfo(file).Length
                };
                archiveStream.PutNextEntry(entry);
                using (FileStream fileStream = File.OpenRead(file))
                {
                    fileStream.CopyTo(archiveStream);
                }
                archiveStream.CloseEntry();
            }
            string[] directories = Directory.GetDirectories(sourceDirectory);
            foreach (string subDirectory in directories)
            {
                AddDirectoryFilesToArchive(subDirectory, archiveStream, folderOffset);
            }
        }

        /// <summary>
        /// Builds length characters, each from one cryptographic random byte mapped by byte % 92 +
        /// 33 into code points 33 through 124. These are printable ASCII characters without the
        /// space. A length of zero or less gives an empty string.
        /// </summary>
        public string GenerateRandomString(int length)
        {
            StringBuilder stringBuilder = new StringBuilder();
            byte[] data = new byte[1];
            using (RNGCryptoServiceProvider randomGenerator = new RNGCryptoServiceProvider())
            {
                while (0 < length--)
                {
                    randomGenerator.GetBytes(data);
                    char value = (char)(data[0] % 92 + 33);
                    stringBuilder.Append(value);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Builds the service name from a fixed prefix plus the instance name, then stops and
        /// restarts that service within one shared timeout budget.
        /// </summary>
        public void RestartSqlServerInstanceService(string instanceName, int timeoutMilliseconds)
        {
            if (instanceName.StartsWith(StringTable.LocalInstancePrefix()))
            {
                // Once the local prefix matches, the first two characters are dropped.
                instanceName = instanceName.Substring(2);
            }
            using ServiceController serviceController = new ServiceController(StringTable.SqlServerServicePrefix() + instanceName);
            try
            {
                int startTickCount = Environment.TickCount;
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                serviceController.Stop();
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                int stoppedTickCount = Environment.TickCount;
                // Time spent stopping is taken out of the budget. With 30000 ms and a stop that
                // takes 12000 ms, the start wait gets 18000 ms.
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (stoppedTickCount - startTickCount));
                serviceController.Start();
                serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (Exception e)
            {
                // Any failure, including a WaitForStatus timeout or a Stop on a service that
                // cannot be stopped, is logged with the instance name and not rethrown.
                log.Error(StringTable.SqlServerRestartErrorPrefix() + instanceName, e);
            }
        }

        /// <summary>
        /// Launches a hidden command through StringTable.RestartShellFileName, passing this
        /// executable's path between the prefix and suffix arguments. Environment.Exit then ends
        /// the current process with exit code 0, so code after this call never runs.
        /// </summary>
        public void RestartApplication()
        {
            Process.Start(new ProcessStartInfo
            {
                Arguments = StringTable.RestartArgumentsPrefix() + Application.ExecutablePath + StringTable.RestartArgumentsSuffix(),
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = StringTable.RestartShellFileName()
            });
            Environment.Exit(0);
        }

        /// <summary>
        /// Starts the service only if a service with exactly this name exists and is not Running,
        /// then allows 10 seconds for it to reach Running. A service that is already running is
        /// left untouched. The existence check is evaluated first, so Status is read only for an
        /// installed service.
        /// </summary>
        public void RestartService(string serviceName)
        {
            using ServiceController serviceController = new ServiceController(serviceName);
            ServiceController[] services = ServiceController.GetServices();
            if (services.Any((ServiceController srv) => srv.ServiceName == serviceName) && !ServiceControllerStatus.Running.Equals(serviceController.Status))
            {
                try
                {
                    serviceController.Start();
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10.0));
                    log.Debug(StringTable.ServiceStartedLogPrefix() + serviceName);
                }
                catch (Exception e)
                {
                    log.Error(StringTable.ServiceStartErrorPrefix() + serviceName, e);
                }
            }
            // GetServices returns a new controller for each installed service, and each one is
            // disposed here. serviceController is disposed separately by its using declaration.
            foreach (ServiceController service in services)
            {
                service.Dispose();
            }
        }
    }
}
