/*
 * Calls the web API the way an agent would and then checks the rows that the API stored, reading
 * them through the database context and DatabaseService. The WebApi fixture starts one API process
 * that all tests in the class share, and each test empties the database in the constructor first.
 * Most tests join with a fresh certificate, post data signed with it, and then check the stored
 * rows, the alert warnings and history, or the mails caught by an SmtpListener. The last test runs
 * install.sh against a second API instance on a fixed port.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json;
using ServerMonitoring.Common;
using ServerMonitoring.Common.Entities.DataModels;
using ServerMonitoring.Common.Models;
using ServerMonitoring.Common.Services;
using Xunit;

namespace ServerMonitoring.Tests;

/// <summary>
/// IClassFixture keeps one API process running for every test in the class.
/// </summary>
public class WebApiTests : IClassFixture<WebApi>
{
    private readonly WebApi api;

    public WebApiTests(WebApi api)
    {
        this.api = api;
        // xUnit builds a new instance for each test, so every test starts from an empty database
        // while the API keeps running.
        Database.Clear();
    }

    /// <summary>
    /// Blocks on the body and deserializes it with Newtonsoft.Json.
    /// </summary>
    private static T Read<T>(HttpResponseMessage response) => JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result)!;

    [Fact]
    public void JoinRegistersTheAgentWithTheDefaultAlerts()
    {
        using var certificate = WebApi.NewCertificate();
        var id = api.Join(certificate);

        var server = DatabaseService.GetServer(id);
        // Subject[3..] drops the leading "CN=", leaving the agent name that the server row stores
        // as UniqueId. An operating system id of 2 is expected for OsEnum.Linux.
        Assert.Equal(("web01", certificate.Subject[3..], "203.0.113.5", 2), (server.Name, server.UniqueId, server.Uri, server.OperatingSystemId));
        Assert.Equal(certificate.RawData, server.Certificate);
        // Joining is expected to give the new server 6 alerts.
        Assert.Equal(6, DatabaseService.GetServerAlerts(id).Count);
        Assert.Equal(HttpStatusCode.NotFound, api.Client.PostAsJsonAsync("Server/GetServerByAgentName", "unknown").Result.StatusCode);
    }

    [Fact]
    public void InsertPerformanceStoresMeasuresAndRefusesBadMessages()
    {
        using var certificate = WebApi.NewCertificate();
        using var other = WebApi.NewCertificate();
        var id = api.Join(certificate);
        var measure = new PerformanceMeasure { ServerId = id, Cpu = 12.5f, Memory = 40f, DiskReadUsage = 1f, DiskWriteUsage = 2f, Date = DateTime.UtcNow };

        Assert.Equal(HttpStatusCode.OK, api.Post("Performance/InsertPerformance/", new[] { measure }, certificate).StatusCode);
        // A server id the API does not know gives 401. A known id signed with another certificate
        // gives 403.
        Assert.Equal(HttpStatusCode.Unauthorized, api.Post("Performance/InsertPerformance/", new[] { new PerformanceMeasure { ServerId = 999, Date = DateTime.UtcNow } }, certificate).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, api.Post("Performance/InsertPerformance/", new[] { measure }, other).StatusCode);
        // Sending the same measure again, dated earlier than the one already stored, is expected
        // to give 409. Only the first measure is then stored.
        measure.Date = DateTime.UtcNow.AddMinutes(-5);
        Assert.Equal(HttpStatusCode.Conflict, api.Post("Performance/InsertPerformance/", new[] { measure }, certificate).StatusCode);

        using var db = Database.Open();
        var stored = db.Performance.Single();
        Assert.Equal((12.5m, 40m, id), (stored.CpuUsed, stored.MemoryUsed, stored.ServerId));
        Assert.NotNull(db.Server.Single().LastRequest);
    }

    [Fact]
    public void PerformanceAlertWarnsFiresAndEndsWithItsNotices()
    {
        using var smtp = new SmtpListener();
        Settings.UseSmtp(smtp.Port);
        using var certificate = WebApi.NewCertificate();
        var id = api.Join(certificate);
        // MinutesBeforeFiring is 0, so the second sample over 70 fires the alert.
        DatabaseService.AddServerAlert(new Alert { Type = (int)AlertTypeEnum.Cpu, Threshold = 70, MinutesBeforeFiring = 0, Email = "ops@example.com" }, new List<short> { id });
        HttpStatusCode Cpu(float cpu) => api.Post("Performance/InsertPerformance/", new[] { new PerformanceMeasure { ServerId = id, Cpu = cpu, Date = DateTime.UtcNow } }, certificate).StatusCode;

        // The first sample over the threshold is expected to create 2 warning rows, with no
        // history yet and no mail sent.
        Assert.Equal(HttpStatusCode.OK, Cpu(90));
        using (var db = Database.Open())
        {
            Assert.Equal(2, db.AlertWarning.Count());
            Assert.Empty(db.AlertHistory);
        }
        Assert.Empty(smtp.Messages);

        // The second sample opens an alert history row with no end and sends one mail.
        Assert.Equal(HttpStatusCode.OK, Cpu(91));
        using (var db = Database.Open())
        {
            var history = db.AlertHistory.Single();
            Assert.Null(history.AlertEnd);
            Assert.Equal("web01", history.ServerName);
            Assert.Equal("CPU usage less than 70 % for 0 minutes", history.AlertName);
        }
        Assert.Contains("The CPU usage of web01 is below 70 %.", SmtpListener.Body(Assert.Single(smtp.Messages)));

        // A sample under the threshold is expected to clear the warnings, close the history and
        // send a second mail beginning "Alert solved".
        Assert.Equal(HttpStatusCode.OK, Cpu(10));
        using (var db = Database.Open())
        {
            Assert.Empty(db.AlertWarning);
            Assert.NotNull(db.AlertHistory.Single().AlertEnd);
        }
        Assert.StartsWith("Alert solved: The CPU usage of web01", SmtpListener.Body(smtp.Messages[1]));
    }

    [Fact]
    public void InsertDiskUsageStoresUsageAndDrivesTheDiskAlert()
    {
        using var certificate = WebApi.NewCertificate();
        var id = api.Join(certificate);
        DatabaseService.AddServerAlert(new Alert { Type = (int)AlertTypeEnum.DiskUsedSpace, Threshold = 80, MinutesBeforeFiring = 5 }, new List<short> { id });
        // "/" is over the 80 threshold and "/boot" is not. Because MinutesBeforeFiring is 5, the
        // test expects only a warning.
        var measures = new List<DiskUsageMeasure> { new() { Date = DateTime.UtcNow, Measures = new() { ["/"] = 95, ["/boot"] = 20 } } };

        // The tuple is serialized with Newtonsoft.Json, so the server id and the measures are sent
        // as one object.
        Assert.Equal(HttpStatusCode.OK, api.Post("Performance/InsertDiskUsage/", (id, measures), certificate).StatusCode);

        using var db = Database.Open();
        Assert.Equal(new[] { ("/", (byte)95), ("/boot", (byte)20) }, db.DiskUsage.OrderBy(d => d.DiskName).AsEnumerable().Select(d => (d.DiskName, d.Usage)));
        var warning = db.AlertWarning.Single();
        Assert.Equal((int?)AlertTypeEnum.DiskUsedSpace, db.Alert.Find(warning.AlertId)!.Type);
    }

    [Fact]
    public void ProcessesAreRegisteredOnceAndBlacklistedAsAdvised()
    {
        using var certificate = WebApi.NewCertificate();
        var id = api.Join(certificate);
        // Posts a process name under the joined server's id and reads back the process id.
        int Insert(string name) => Read<int>(api.Post("Process/InsertProcessAndGetId/", new ProcessDto { Id = id, Name = name }, certificate));

        var nginx = Insert("nginx");
        // Inserting the same name again is expected to return the same id.
        Assert.Equal(nginx, Insert("nginx"));
        Insert("sshd");
        Insert("kworker/0:1");
        using var other = WebApi.NewCertificate();
        Assert.Equal(HttpStatusCode.Forbidden, api.Post("Process/InsertProcessAndGetId/", new ProcessDto { Id = id, Name = "intruder" }, other).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, api.Post("Process/InsertProcessAndGetId/", new ProcessDto { Id = 999, Name = "intruder" }, certificate).StatusCode);

        Assert.Equal(new[] { "kworker/0:1", "nginx", "sshd" }, Read<List<ProcessDto>>(api.Client.GetAsync("Process/GetProcesses").Result).Select(p => p.Name).OrderBy(n => n));
        // sshd and kworker/0:1 are expected on the blacklist, and nginx is not.
        Assert.Equal(new[] { "kworker/0:1", "sshd" }, Read<List<string>>(api.Client.GetAsync("Process/GetBlacklistedProcesses").Result).OrderBy(n => n));
    }

    [Fact]
    public void UseOfProcessIsStored()
    {
        using var certificate = WebApi.NewCertificate();
        var id = api.Join(certificate);
        // A single sample, a batch of two and an empty batch are posted, so 3 rows are expected.
        // Each row keeps the posted values, with BytesOut stored as BytesOutPerSecond.
        var use = new UseOfProcessDto { ServerId = id, ProcessId = 3, UserId = 4, SessionId = 7, SessionStateId = 0, CpuUsed = 1.5f, MemoryUsed = 2.5f, BytesIn = 10, BytesOut = 20, Date = DateTime.UtcNow };

        Assert.Equal(HttpStatusCode.OK, api.Post("Process/InsertUseOfProcess/", use, certificate).StatusCode);
        Assert.Equal(HttpStatusCode.OK, api.Post("Process/InsertUsesOfProcess/", new[] { use, use }, certificate).StatusCode);
        Assert.Equal(HttpStatusCode.OK, api.Post("Process/InsertUsesOfProcess/", new UseOfProcessDto[0], certificate).StatusCode);

        using var db = Database.Open();
        Assert.Equal(3, db.UseOfProcess.Count());
        Assert.All(db.UseOfProcess, u => Assert.Equal((id, (short?)3, (short?)4, 7, 1.5f, 20f), (u.ServerId, u.ProcessId, u.UserId, u.SessionId.Value, u.CpuUsage.Value, u.BytesOutPerSecond.Value)));
    }

    [Fact]
    public void UsersAreRegisteredOnce()
    {
        using var certificate = WebApi.NewCertificate();
        // This certificate has not joined, yet users are still inserted. The same name is expected
        // to return the same id.
        var first = Read<int>(api.Post("User/InsertUserAndGetId/", "alice", certificate));

        Assert.Equal(first, Read<int>(api.Post("User/InsertUserAndGetId/", "alice", certificate)));
        Assert.NotEqual(first, Read<int>(api.Post("User/InsertUserAndGetId/", "bob", certificate)));
        Assert.Equal(new[] { "alice", "bob" }, Read<List<SrvUser>>(api.Client.GetAsync("User/GetUsers").Result).Select(u => u.Name).OrderBy(n => n));
    }

    [Fact]
    public void CanUpdateComparesWithTheSetupAgentVersion()
    {
        var folder = Directory.CreateTempSubdirectory("setup").FullName;
        // Any file with a version resource works as the setup program, so a copy of
        // ServerMonitoring.Common.dll gives a known FileVersion to compare against.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "ServerMonitoring.Common.dll"), Path.Combine(folder, "Setup-Agent.exe"));
        var version = FileVersionInfo.GetVersionInfo(Path.Combine(folder, "Setup-Agent.exe")).FileVersion!;
        Settings.Set("WebApi", "SetupAgentPath", folder);
        using var certificate = WebApi.NewCertificate();
        try
        {
            Assert.False(Read<bool>(api.Post("Update/CanUpdate", version, certificate)));
            Assert.True(Read<bool>(api.Post("Update/CanUpdate", "0.0.0.1", certificate)));
        }
        finally
        {
            // Runs even when an assertion fails, so the shared settings file points back at the
            // test folder for later tests.
            Settings.Set("WebApi", "SetupAgentPath", AppContext.BaseDirectory);
        }
    }

    [Fact]
    public void NetworkUsageIsStoredAndDrivesTheNetworkAlerts()
    {
        using var certificate = WebApi.NewCertificate();
        var id = api.Join(certificate);
        // eth0 alone, at 900, and lo alone, at 200, are each under the 1000 threshold. Together
        // they reach 1100.
        DatabaseService.AddServerAlert(new Alert { Type = (int)AlertTypeEnum.NetWorkUsageIn, Threshold = 1000, MinutesBeforeFiring = 5 }, new List<short> { id });
        int Insert(string name) => Read<int>(api.Post("Network/InsertNetworkAndGetId/", name, certificate));
        var eth0 = Insert("eth0");
        // Inserting the same network name again is expected to return the same id.
        Assert.Equal(eth0, Insert("eth0"));
        var lo = Insert("lo");
        var now = DateTime.UtcNow;
        var usages = new[]
        {
            new NetworkUsageDto { ServerId = id, NetworkId = eth0, ReceivedBytes = 900, SentBytes = 50, Date = now },
            new NetworkUsageDto { ServerId = id, NetworkId = lo, ReceivedBytes = 200, SentBytes = 40, Date = now },
        };

        Assert.Equal(HttpStatusCode.OK, api.Post("Network/InsertNetworkUsage/", usages, certificate).StatusCode);

        using var db = Database.Open();
        Assert.Equal(new[] { 900f, 200f }, db.NetWorkUsage.OrderBy(n => n.NetworkId).Select(n => n.BytesIn));
        // Alert ids are fetched first and then mapped to their types in memory, sorted by enum
        // value for the comparison.
        var warned = db.AlertWarning.Select(w => w.AlertId).ToList().Select(a => (AlertTypeEnum)db.Alert.Find(a)!.Type!).OrderBy(t => t);
        // One warning is expected for outgoing usage and one for incoming usage.
        Assert.Equal(new[] { AlertTypeEnum.NetWorkUsageOut, AlertTypeEnum.NetWorkUsageIn }, warned);
    }

    [Fact]
    public void InstallShInstallsTheAgentThatTheBrokerServes()
    {
        const string folder = "/usr/sbin/servermonitoringagent";
        var download = Path.Combine(AppContext.BaseDirectory, "download");
        // Any agent already installed in this folder is copied aside and put back in the finally
        // block.
        var saved = Directory.Exists(folder) ? Directory.CreateTempSubdirectory("saved").FullName : null;
        if (saved != null) CopyFolder(folder, saved);
        var files = Directory.CreateTempSubdirectory("agentfiles").FullName;
        File.WriteAllText(Path.Combine(files, "ServerMonitoringAgent.dll"), "agent");
        // Packs the files into download/agent.tar.gz for the broker to serve.
        System.Diagnostics.Process.Start("tar", $"-czf {download}/agent.tar.gz -C {files} .")!.WaitForExit();
        try
        {
            // A second API on fixed port 7778 serves the download while install.sh runs.
            using var broker = new WebApi(7778);
            using var install = System.Diagnostics.Process.Start("bash", $"{download}/install.sh -s http://127.0.0.1")!;
            install.WaitForExit();

            Assert.Equal(0, install.ExitCode);
            Assert.Equal("agent", File.ReadAllText(Path.Combine(folder, "ServerMonitoringAgent.dll")));
            // install.sh is expected to save the broker address it was given and to copy
            // version.txt from the download folder.
            Assert.Equal("http://127.0.0.1", File.ReadAllText(Path.Combine(folder, "brokerInfos.txt")).Trim());
            Assert.Equal(File.ReadAllText(Path.Combine(download, "version.txt")), File.ReadAllText(Path.Combine(folder, "version.txt")));
        }
        finally
        {
            File.Delete(Path.Combine(download, "agent.tar.gz"));
            // Removes the installed agent even when an assertion fails, before restoring any saved
            // copy.
            Directory.Delete(folder, true);
            if (saved != null) CopyFolder(saved, folder);
        }
    }

    /// <summary>
    /// "from/." makes cp copy the folder's contents, hidden files included, and -a keeps modes and
    /// timestamps.
    /// </summary>
    private static void CopyFolder(string from, string to) => System.Diagnostics.Process.Start("cp", $"-a {from}/. {to}")!.WaitForExit();
}
