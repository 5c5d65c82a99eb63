/*
 * Checks the shared helpers of ServerMonitoring.Common by calling them with fixed inputs and
 * comparing the outputs, mostly without touching the database. Some tests change process-wide
 * state, such as the TZ variable, the update-source environment variable or values in Settings,
 * and put the old value back in a finally block so later tests see the usual state. Helpers that
 * talk over the network are pointed at local listeners (SmtpListener, RecordingListener), and
 * file-based helpers work on temporary files and folders.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using ServerMonitoring.Common;
using ServerMonitoring.Common.Models;
using ServerMonitoring.Common.Services;
using Xunit;

namespace ServerMonitoring.Tests;

public class CommonTests
{
    /// <summary>
    /// Makes a throwaway self-signed certificate with a 2048-bit RSA key, valid for one day from
    /// now, so each caller gets its own key pair; two calls give two different keys.
    /// </summary>
    private static X509Certificate2 NewCertificate(string name)
    {
        using var rsa = RSA.Create(2048);
        return new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
    }

    /// <summary>
    /// A signature made with one certificate over one message must pass only for that exact pair.
    /// Changing a single digit of the JSON, or checking with a second certificate, makes Verify
    /// return false.
    /// </summary>
    [Fact]
    public void SigningVerifiesOnlyTheSignedMessageWithItsCertificate()
    {
        using var certificate = NewCertificate("a");
        using var other = NewCertificate("b");
        var signature = new Signing(certificate, "{\"Cpu\":1}").GetSignature();

        Assert.True(new Signing(certificate, "{\"Cpu\":1}").Verify(signature));
        Assert.False(new Signing(certificate, "{\"Cpu\":2}").Verify(signature));
        Assert.False(new Signing(other, "{\"Cpu\":1}").Verify(signature));
    }

    /// <summary>
    /// Without the reverse flag a value crosses only when it is strictly above the threshold (81
    /// over 80, not 79). With the flag it crosses only when strictly below (79 under 80), and 80
    /// against 80 does not cross. The last three lines check the integer overload the same way.
    /// </summary>
    [Fact]
    public void DoesCrossThresholdFollowsTheOrder()
    {
        Assert.True(Utils.DoesCrossThreshold(81.0, 80.0, false));
        Assert.False(Utils.DoesCrossThreshold(79.0, 80.0, false));
        Assert.True(Utils.DoesCrossThreshold(79.0, 80.0, true));
        Assert.False(Utils.DoesCrossThreshold(80.0, 80.0, true));
        Assert.True(Utils.DoesCrossThreshold(5, 4, false));
        Assert.False(Utils.DoesCrossThreshold(5, 4, true));
        Assert.True(Utils.DoesCrossThreshold(3, 4, true));
    }

    /// <summary>
    /// Each span falls into one band, and the helper returns that band's key from StringTable. A
    /// negative span is future time, 20 seconds is still just now while 21 seconds is seconds ago,
    /// and up to 29 days the coarsest fitting unit is used. From 30 days on it returns the start
    /// date itself in its default string form.
    /// </summary>
    [Fact]
    public void TimeElapsedFallsIntoItsBand()
    {
        var start = new DateTime(2026, 1, 1, 12, 0, 0);
        string Elapsed(TimeSpan span) => Utils.TimeElapsedToUserFriendlyString(start, start + span);

        Assert.Equal(StringTable.FutureTimeKey(), Elapsed(TimeSpan.FromSeconds(-1)));
        Assert.Equal(StringTable.JustNowKey(), Elapsed(TimeSpan.FromSeconds(20)));
        Assert.Equal(StringTable.SecondsAgoKey(), Elapsed(TimeSpan.FromSeconds(21)));
        Assert.Equal(StringTable.MinutesAgoKey(), Elapsed(TimeSpan.FromMinutes(59)));
        Assert.Equal(StringTable.HoursAgoKey(), Elapsed(TimeSpan.FromHours(23)));
        Assert.Equal(StringTable.DaysAgoKey(), Elapsed(TimeSpan.FromDays(29)));
        Assert.Equal(start.ToString(), Elapsed(TimeSpan.FromDays(30)));
    }

    /// <summary>
    /// StartOfDay and EndOfDay bracket the UTC day of the given time; EndOfDay is one tick before
    /// the next midnight.
    /// </summary>
    [Fact]
    public void DaysAndPeriodsHaveTheirBounds()
    {
        var utc = new DateTime(2026, 3, 4, 15, 30, 0, DateTimeKind.Utc);
        Assert.Equal(new DateTime(2026, 3, 4, 0, 0, 0, DateTimeKind.Utc), Utils.StartOfDay(utc));
        Assert.Equal(new DateTime(2026, 3, 5, 0, 0, 0, DateTimeKind.Utc).AddTicks(-1), Utils.EndOfDay(utc));

        // The rolling periods depend on the current time, so only their length is checked, not
        // their position.
        var (hourStart, hourEnd) = Utils.GetPeriod(DateModeEnum.LastHour);
        Assert.Equal(TimeSpan.FromHours(1), hourEnd - hourStart);
        var (weekStart, weekEnd) = Utils.GetPeriod(DateModeEnum.Last7Days);
        Assert.Equal(TimeSpan.FromDays(7), weekEnd - weekStart);
        // Today and Yesterday start at the local midnight, in UTC as the rest: here nine hours
        // ahead of UTC.
        var zone = Environment.GetEnvironmentVariable("TZ");
        // Setting TZ and clearing the cached zone data makes TimeZoneInfo.Local and DateTime.Today
        // follow the new zone on Unix, so the local-midnight rule is checked with a zone that
        // differs from UTC.
        Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
        TimeZoneInfo.ClearCachedData();
        try
        {
            var today = DateTime.Today.ToUniversalTime();
            // Yesterday runs from the previous local midnight to today's local midnight, both
            // converted to UTC.
            Assert.Equal((today.AddDays(-1), today), Utils.GetPeriod(DateModeEnum.Yesterday));
            var (todayStart, todayEnd) = Utils.GetPeriod(DateModeEnum.Today);
            Assert.Equal(today, todayStart);
            // The end of Today moves with the clock, so only a range is checked for it.
            Assert.InRange(todayEnd - todayStart, TimeSpan.Zero, TimeSpan.FromDays(1));
        }
        finally
        {
            // Restoring TZ and clearing the cache again keeps the forced zone from reaching later
            // tests.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
        // Custom has no bounds of its own and returns the widest possible range.
        Assert.Equal((DateTime.MinValue, DateTime.MaxValue), Utils.GetPeriod(DateModeEnum.Custom));
    }

    /// <summary>
    /// The source tree holds a file at its root and one in a subfolder, so the test shows that
    /// entries keep their relative paths, written with forward slashes.
    /// </summary>
    [Fact]
    public void CreateArchiveKeepsSubfoldersWithAndWithoutPassword()
    {
        var folder = Directory.CreateTempSubdirectory("archive").FullName;
        var source = Directory.CreateDirectory(Path.Combine(folder, "source")).FullName;
        File.WriteAllText(Path.Combine(source, "a.txt"), "first");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "second");

        var plain = Path.Combine(folder, "plain.zip");
        // An empty password gives a standard zip that System.IO.Compression can read directly.
        Utils.CreateArchive(source, plain, "");
        using (var zip = ZipFile.OpenRead(plain))
        {
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            Assert.Equal("second", new StreamReader(zip.GetEntry("sub/b.txt")!.Open()).ReadToEnd());
        }

        var secret = Path.Combine(folder, "secret.zip");
        Utils.CreateArchive(source, secret, "pa55");
        // With a password the entries are encrypted, which System.IO.Compression cannot open, so
        // SharpZipLib reads them back using the same password.
        using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(secret) { Password = "pa55" })
        {
            var entry = zip.GetEntry("sub/b.txt");
            Assert.True(entry.IsCrypted);
            Assert.Equal("second", new StreamReader(zip.GetInputStream(entry)).ReadToEnd());
        }
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Every character must lie between '!' and '|' (codes 33 to 124), which rules out spaces and
    /// control characters; a length of zero gives an empty string.
    /// </summary>
    [Fact]
    public void GenerateRandomStringGivesPrintableCharacters()
    {
        var text = new UtilsImplementation().GenerateRandomString(200);
        Assert.Equal(200, text.Length);
        Assert.All(text, c => Assert.InRange(c, '!', '|'));
        Assert.Equal("", new UtilsImplementation().GenerateRandomString(0));
    }

    /// <summary>
    /// The environment variable named by RemoteHosting.SourceSetting points the update check at a
    /// local file holding the published version. "0.0.1" with a trailing newline counts as found
    /// and latest, and the version comes back without the newline. "99999.0" is found but newer, so
    /// latest is false. Once the file is gone nothing is found and latest is false too.
    /// </summary>
    [Fact]
    public void CheckCurrentVersionAsksTheUpdateSource()
    {
        var file = Path.GetTempFileName();
        try
        {
            Environment.SetEnvironmentVariable(RemoteHosting.SourceSetting, file);
            File.WriteAllText(file, "0.0.1\n");
            Utils.CheckCurrentVersion(out bool found, out bool latest, out string version);
            Assert.True(found);
            Assert.True(latest);
            Assert.Equal("0.0.1", version);

            File.WriteAllText(file, "99999.0");
            Utils.CheckCurrentVersion(out found, out latest, out version);
            Assert.True(found);
            Assert.False(latest);

            File.Delete(file);
            Utils.CheckCurrentVersion(out found, out latest, out _);
            Assert.False(found);
            Assert.False(latest);
        }
        finally
        {
            // Clearing the variable sends later version checks back to their usual source.
            Environment.SetEnvironmentVariable(RemoteHosting.SourceSetting, null);
            File.Delete(file);
        }
    }

    /// <summary>
    /// In the test run the update gate returns false.
    /// </summary>
    [Fact]
    public void UpdateIsRefusedByTheLicence()
    {
        Assert.False(Utils.IsUpdateAllowed());
    }

    /// <summary>
    /// The command sleeps before it writes, so the file holds "done" right after the call only if
    /// ShellExecuteWait waited for the process to exit. The use of /bin/sh limits this test to
    /// Unix.
    /// </summary>
    [Fact]
    public void ShellExecuteWaitRunsTheCommandToItsEnd()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        Utils.ShellExecuteWait("/bin/sh", $"-c \"sleep 0.2; echo done > {file}\"");
        Assert.Equal("done", File.ReadAllText(file).Trim());
        File.Delete(file);
    }

    /// <summary>
    /// The suffix is removed once, so a doubled ".txt" keeps one copy. By default case is ignored,
    /// so ".txt" strips ".TXT", while StringComparison.Ordinal makes the match case-sensitive. An
    /// empty suffix leaves the string unchanged.
    /// </summary>
    [Fact]
    public void TrimEndRemovesOneSuffix()
    {
        Assert.Equal("report.txt", "report.txt.txt".TrimEnd(".txt"));
        Assert.Equal("FILE", "FILE.TXT".TrimEnd(".txt"));
        Assert.Equal("FILE.TXT", "FILE.TXT".TrimEnd(".txt", StringComparison.Ordinal));
        Assert.Equal("name", "name".TrimEnd(""));
    }

    /// <summary>
    /// Values that were set come back from the JSON file unchanged. The username, which was never
    /// set, loads as the value of b.z.뢭(), the same value a wrong key gives for the account id in
    /// the SMS settings test.
    /// </summary>
    [Fact]
    public void SmtpConfigIsSavedAndLoadedBackWithDefaults()
    {
        var file = Path.GetTempFileName();
        new SmtpConfig { SmtpHost = "mail.example.com", SmtpPort = 587, SmtpUseSsl = true, EmailSender = "a@example.com" }.Save(file);
        var loaded = SmtpConfig.Load(file);
        Assert.Equal("mail.example.com", loaded.SmtpHost);
        Assert.Equal(587, loaded.SmtpPort);
        Assert.True(loaded.SmtpUseSsl);
        Assert.Equal(b.z.뢭(), loaded.SmtpUsername);

        // An empty JSON object falls back to defaults: port 25 and b.z.롿롕() as the host.
        File.WriteAllText(file, "{}");
        loaded = SmtpConfig.Load(file);
        Assert.Equal(25, loaded.SmtpPort);
        Assert.Equal(b.z.롿롕(), loaded.SmtpHost);

        // A missing file does not throw: Load returns a config whose port is 0, unlike the 25 that
        // the empty object produced.
        File.Delete(file);
        Assert.Equal(0, SmtpConfig.Load(file).SmtpPort);
    }

    /// <summary>
    /// SmtpListener records each message it receives, and Settings.UseSmtp sends mail to its port,
    /// so the whole SMTP exchange stays on this machine. Recipients given with "; " appear in the
    /// To header joined by ", ", and the body is the message text followed by the footer.
    /// </summary>
    [Fact]
    public void EmailIsDeliveredToTheConfiguredSmtpServer()
    {
        using var smtp = new SmtpListener();
        Settings.UseSmtp(smtp.Port);

        EmailHelper.SendEmailMessage("ops@example.com; boss@example.com", "CPU is high", "<p>footer</p>", "Alert", null);

        var message = Assert.Single(smtp.Messages);
        Assert.Contains("Subject: Alert", message);
        Assert.Contains("To: ops@example.com, boss@example.com", message);
        Assert.StartsWith("CPU is high", SmtpListener.Body(message));
        Assert.EndsWith("<p>footer</p>", SmtpListener.Body(message));
    }

    /// <summary>
    /// The media type of the post is a hidden string; with the stand-in's names it is no valid
    /// media type, so the card cannot be posted (see README) and the call reports false.
    /// </summary>
    [Fact]
    public void TeamsNotificationReportsFalseWhenTheCardIsNotPosted()
    {
        // The listener answers every request with status 500 and an empty body.
        using var teams = new RecordingListener { Answer = _ => (500, "") };
        try
        {
            // Only one of the two URL settings under b.z.뢇() is filled at a time. First b.z.롿롽()
            // gets a /flow address; then it is emptied and b.z.롿뢁() gets a /hook address for the
            // call that passes a color.
            Settings.Set(b.z.뢇(), b.z.롿롽(), teams.Url + "/flow");
            Assert.False(TeamsNotification.PostToTeamsChannel("CPU alert", "CPU above 80 %", ""));
            Settings.Set(b.z.뢇(), b.z.롿롽(), "");
            Settings.Set(b.z.뢇(), b.z.롿뢁(), teams.Url + "/hook");
            Assert.False(TeamsNotification.PostToTeamsChannel("Disk alert", "Disk full", "", "FF0000"));
        }
        finally
        {
            // Both URL settings are emptied again so later tests start without a target.
            Settings.Set(b.z.뢇(), b.z.롿롽(), "");
            Settings.Set(b.z.뢇(), b.z.롿뢁(), "");
        }
    }

    [Fact]
    public void TwilioSettingsAreKeptEncryptedAndNeedTheirKey()
    {
        // The settings are saved under the key "key-1". Because the stored account id differs from
        // "AC123", it is not kept in readable form in the settings file.
        var settings = new TwilioSmsSettings(true, "AC123", "Token", "+15550001111", "+15550002222");
        TwilioSms.SaveSettings(settings, "key-1");

        var stored = SettingsFile.Load().Data[b.z.롿뢩()];
        Assert.NotEqual("AC123", stored[b.z.롿뢯()]);
        var loaded = TwilioSms.LoadSettings("key-1");
        Assert.True(loaded.IsEnabled);
        Assert.Equal("AC123", loaded.AccountId);
        Assert.Equal("token", loaded.AuthToken);
        Assert.Equal("+15550002222", loaded.RecipientPhoneNumber);

        // Loading with a different key does not throw; it returns disabled settings whose account
        // id is b.z.뢭(). Only an empty key is refused, with ArgumentException.
        var wrongKey = TwilioSms.LoadSettings("key-2");
        Assert.False(wrongKey.IsEnabled);
        Assert.Equal(b.z.뢭(), wrongKey.AccountId);
        Assert.Throws<ArgumentException>(() => TwilioSms.LoadSettings(""));
    }

    /// <summary>
    /// Each invalid field stops SendSms before anything is sent and is named in the reason: the
    /// account id "bad" gives b.z.롿로() followed by that id. The later cases build a valid account
    /// and token from b.z values so they pass those checks and fail on the phone numbers instead.
    /// The sender "0123" and the recipient "12" each appear between their own prefix and b.z.롿롛().
    /// </summary>
    [Fact]
    public void SendSmsRefusesInvalidSettingsWithItsReason()
    {
        Assert.False(TwilioSms.SendSms(new TwilioSmsSettings(true, "bad", "", "", ""), "text", out var reason));
        Assert.Equal(b.z.롿로() + "bad", reason);

        var validAccount = "x" + b.z.뢬뢤();
        var validToken = b.z.뢬롈();
        Assert.False(TwilioSms.SendSms(new TwilioSmsSettings(true, validAccount, validToken, "0123", "+15550002222"), "text", out reason));
        Assert.Equal(b.z.롿뢵() + "0123" + b.z.롿롛(), reason);
        Assert.False(TwilioSms.SendSms(new TwilioSmsSettings(true, validAccount, validToken, "+15550001111", "12"), "text", out reason));
        Assert.Equal(b.z.롿롨() + "12" + b.z.롿롛(), reason);
        // Default settings with empty text throw ArgumentException instead of returning false.
        Assert.Throws<ArgumentException>(() => TwilioSms.SendSms(new TwilioSmsSettings(), "", out _));
    }

    /// <summary>
    /// With no last date the first argument is returned unchanged, and it is also returned when it
    /// lies a minute after the second. When both dates are equal, the period is added to the
    /// second. EveryMonth uses calendar months, so 31 January becomes 28 February 2026, and
    /// Every15Minutes gives DateTime.MaxValue.
    /// </summary>
    [Fact]
    public void NextScheduleDateFollowsThePeriodicity()
    {
        var last = new DateTime(2026, 1, 31, 8, 0, 0);
        var later = last.AddMinutes(1);
        Assert.Equal(later, DatabaseService.GetNextScheduleDate(later, null, PeriodicityEnum.EveryDay));
        Assert.Equal(later, DatabaseService.GetNextScheduleDate(later, last, PeriodicityEnum.EveryDay));
        Assert.Equal(last.AddHours(1), DatabaseService.GetNextScheduleDate(last, last, PeriodicityEnum.EveryHour));
        Assert.Equal(last.AddHours(4), DatabaseService.GetNextScheduleDate(last, last, PeriodicityEnum.Every4Hours));
        Assert.Equal(last.AddHours(8), DatabaseService.GetNextScheduleDate(last, last, PeriodicityEnum.Every8Hours));
        Assert.Equal(last.AddHours(12), DatabaseService.GetNextScheduleDate(last, last, PeriodicityEnum.Every12Hours));
        Assert.Equal(last.AddDays(1), DatabaseService.GetNextScheduleDate(last, last, PeriodicityEnum.EveryDay));
        Assert.Equal(last.AddDays(7), DatabaseService.GetNextScheduleDate(last, last, PeriodicityEnum.EveryWeek));
        Assert.Equal(new DateTime(2026, 2, 28, 8, 0, 0), DatabaseService.GetNextScheduleDate(last, last, PeriodicityEnum.EveryMonth));
        Assert.Equal(DateTime.MaxValue, DatabaseService.GetNextScheduleDate(last, last, PeriodicityEnum.Every15Minutes));
    }

    /// <summary>
    /// With integrated security the user name and password are left out of the string; otherwise
    /// they are written as User ID and Password.
    /// </summary>
    [Fact]
    public void ConnectionStringFollowsTheAuthentication()
    {
        Assert.Equal("Data Source=srv;Initial Catalog=db;Integrated Security=True;", DatabaseService.GetConnectionString("srv", "db", true, "u", "p"));
        Assert.Equal("Data Source=srv;Initial Catalog=db;User ID=u;Password=p;", DatabaseService.GetConnectionString("srv", "db", false, "u", "p"));
    }
}
