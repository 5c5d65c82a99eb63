/*
 * Declares host helpers for a public IP lookup, threshold checks, service and process launching,
 * password archives, date ranges, disk size, restarts and update checks. Only signatures appear
 * here, so behaviour depends on the implementing class.
 */
using Newtonsoft.Json;
using ServerMonitoring.Common.Models;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;

namespace ServerMonitoring.Common
{
    public interface IUtils
    {
        IPAddress GetPublicIPAddress();
        /// <summary>
        /// The double and int overloads take the same isOrderDescending flag, so both kinds of
        /// metric are checked the same way.
        /// </summary>
        bool DoesCrossThreshold(double val, double threshold, bool isOrderDescending);
        bool DoesCrossThreshold(int val, int threshold, bool isOrderDescending);
        void RestartService(string serviceName);
        void RestartSqlServerInstanceService(string instanceName, int timeoutMilliseconds);
        void ShellExecuteWait(string fileName, string arguments = "", string workingDirectory = "", string verb = "", bool useShellExecute = false, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal);
        /// <summary>
        /// Unlike ShellExecuteWait, this overload also takes wait and allowMultiLaunch, and every
        /// parameter after fileName has a default.
        /// </summary>
        void ShellExecute(string fileName, string arguments = "", string workingDirectory = "",
            string verb = "", bool useShellExecute = false, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal, bool wait = false, bool allowMultiLaunch = true);
        int ExpressDatabaseSizeLimitInGb();
        void CreateArchive(string folderToZipPath, string zipDestination, string password);
        string TimeElapsedToUserFriendlyString(DateTime firstTime, DateTime secondTime);
        DateTime StartOfDay(DateTime dt);
        DateTime EndOfDay(DateTime dt);
        decimal GetDiskSizeInMb(string driveName);
        void RestartApplication();
        /// <summary>
        /// Gives three results through out parameters rather than a return value.
        /// </summary>
        void CheckCurrentVersion(out bool hasUpdateServerBeenFound, out bool isLatestVersion, out string latestVersion);
        bool IsUpdateAllowed();
        (DateTime Start, DateTime End) GetPeriod(DateModeEnum mode);
        void CleanAfterSetup();
    }
}
