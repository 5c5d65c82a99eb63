/*
 * Tests the Linux agent, loaded through the extern alias, against a local RecordingListener that
 * records each request's path and body and answers as its Answer function says. The constructor
 * switches the working directory to a new temp folder, puts a fresh AgentConfig in the static
 * Current and deletes any certificate, and Dispose undoes the directory change. The working
 * directory, PATH, AgentConfig.Current and Worker's static HttpClient are process-wide state, so
 * each test sets what it relies on rather than trusting an earlier test. One test also starts the
 * agent as a separate dotnet process, to check how it exits when the join is refused.
 */
extern alias agent;

using System.Diagnostics;
using System.Reflection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using agent::ServerMonitoring.Common;
using agent::ServerMonitoring.Common.Models;
using agent::ServerMonitoringAgent.Linux;
using Xunit;

namespace ServerMonitoring.Tests;

/// <summary>
/// The agent keeps its config, certificate and failed data in the working folder, so each test
/// runs in a folder of its own.
/// </summary>
public class AgentTests : IDisposable
{
    /// <summary>
    /// Field initialisers run before the constructor body, so this captures the directory before
    /// the switch below, and Dispose restores it.
    /// </summary>
    private readonly string previousFolder = Environment.CurrentDirectory;
    private readonly string folder = Directory.CreateTempSubdirectory("agent").FullName;

    public AgentTests()
    {
        Environment.CurrentDirectory = folder;
        // The static config is replaced so values such as ServerId or HasJoined set by an earlier
        // test don't carry over.
        AgentConfig.Current = new AgentConfig();
        CertificateManager.DeleteCertificate();
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = previousFolder;
        // The recursive delete also removes the config, certificate and failed-data files the test
        // left behind.
        Directory.Delete(folder, true);
    }

    /// <summary>Runs the action with PATH set as given: the agent finds its tools through PATH.</summary>
    private static void WithPath(string path, Action action)
    {
        // PATH may be unset and give null; setting null back in the finally removes the variable,
        // which restores that state too.
        var saved = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", path);
        try { action(); }
        finally { Environment.SetEnvironmentVariable("PATH", saved); }
    }

    [Fact]
    public void JoinWritesTheConfigWhenTheBrokerAccepts()
    {
        using var broker = new RecordingListener();

        Helpers.Join(broker.Url);

        // Exactly one request is expected: the join.
        var (path, body) = Assert.Single(broker.Requests);
        Assert.Equal("/api/Join/Join/", path);
        var request = JsonConvert.DeserializeObject<JoinRequest>(body);
        // The config is read back from its file, not from AgentConfig.Current, so this proves the
        // join wrote it to disk.
        var config = AgentConfig.FromFile(AgentConfig.FileName);
        Assert.Equal(request.AgentName, config.AgentName);
        Assert.Equal(broker.Url, config.MonitoringServer);
        Assert.True(config.HasJoined);
        Assert.Equal(CertificateManager.Certificate.GetRawCertDataString(), request.Certificate);
        Assert.Equal(OsEnum.Linux, request.Os);
    }

    [Fact]
    public void AgentStopsWithoutConfigOrCertificateWhenTheBrokerRefuses()
    {
        // This path lies outside the test folder, so its earlier content is saved here and put
        // back in the finally.
        const string brokerInfos = "/usr/sbin/servermonitoringagent/brokerInfos.txt";
        var saved = File.Exists(brokerInfos) ? File.ReadAllText(brokerInfos) : null;
        Directory.CreateDirectory(Path.GetDirectoryName(brokerInfos)!);
        File.WriteAllText(brokerInfos, "http://127.0.0.1\n");
        try
        {
            using var broker = new RecordingListener(7778) { Answer = _ => (500, "") };
            // The agent runs on the tests' runtime files, which name the framework that serves its
            // hosting packages.
            string File(string name) => Path.Combine(AppContext.BaseDirectory, name);
            var start = new ProcessStartInfo("dotnet", $"exec --runtimeconfig \"{File("ServerMonitoring.Tests.runtimeconfig.json")}\" --depsfile \"{File("ServerMonitoring.Tests.deps.json")}\" \"{File("ServerMonitoringAgent.dll")}\"") { WorkingDirectory = folder, RedirectStandardOutput = true };
            using var process = Process.Start(start)!;
            // Standard output is drained before waiting, so the agent cannot block on a full pipe
            // while the test waits for it to exit.
            process.StandardOutput.ReadToEnd();
            // WaitForExit gives false after 60000 ms, so a hung agent fails the test instead of
            // stalling it.
            Assert.True(process.WaitForExit(60000));

            Assert.Equal(255, process.ExitCode);
            Assert.Equal("/api/Join/Join/", Assert.Single(broker.Requests).Path);
            // The type is qualified because the local function File shadows the name inside this
            // try block.
            Assert.False(System.IO.File.Exists(Path.Combine(folder, AgentConfig.FileName)));
            Assert.False(System.IO.File.Exists(Path.Combine(folder, CertificateManager.FileName)));
        }
        finally
        {
            // The local function is scoped to the try block, so File here is System.IO.File again.
            if (saved == null) File.Delete(brokerInfos); else File.WriteAllText(brokerInfos, saved);
        }
    }

    [Fact]
    public void PostedMessageVerifiesAgainstTheAgentCertificate()
    {
        using var broker = new RecordingListener();
        // A key pair is needed before PostToBroker can sign what it posts.
        CertificateManager.GenerateKeyPairAndCertificateForSigning("CN=agent");
        using var client = new HttpClient { BaseAddress = new Uri(broker.Url + "/api/") };

        Assert.NotNull(Helpers.PostToBroker(client, "Performance/InsertPerformance/", new List<PerformanceMeasure> { new() { Cpu = 12.5f } }));

        var message = JsonConvert.DeserializeObject<SignedMessage>(Assert.Single(broker.Requests).Body);
        // Only RawData is loaded, which holds no private key, so verifying proves the public
        // certificate alone is enough.
        using var publicOnly = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(CertificateManager.Certificate.RawData);
        Assert.True(new Signing(publicOnly, message.Message).Verify(message.Signature));
        // Changing 12.5 to 13.5 in the message text must break verification, which shows the
        // signature covers that text.
        Assert.False(new Signing(publicOnly, message.Message.Replace("12.5", "13.5")).Verify(message.Signature));
    }

    [Fact]
    public void ProbesGiveMeasuresOfThisMachine()
    {
        var worker = new Worker(NullLogger<Worker>.Instance);
        // The probes are private instance methods with no parameters; an unknown name makes
        // GetMethod return null and Invoke then throws.
        T Probe<T>(string name) => (T)typeof(Worker).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(worker, null)!;

        var performance = Probe<PerformanceMeasure>("GetPerformanceData");
        // The lower bound of 0.01 makes a zero memory reading fail.
        Assert.InRange(performance.Memory, 0.01f, 100f);
        Assert.InRange(performance.DiskReadUsage, 0f, 100f);

        var disks = Probe<DiskUsageMeasure>("GetDiskUsageData");
        Assert.InRange(disks.Measures["/"], (short)0, (short)100);

        var networks = Probe<List<NetworkMeasure>>("GetNetworkData");
        Assert.Contains(networks, n => n.NetworkName == "lo" && n.In >= 0);

        // The list holds "ps", and the assertion below expects no process of that name in the
        // result.
        var users = Utils.GetUsersAndProcesses(new List<string> { "ps" });
        var root = Assert.Single(users, u => u.UserName == "root");
        // This expects the test to run as root under a dotnet host.
        Assert.Contains(root.Processes, p => p.Name == "dotnet");
        Assert.DoesNotContain(users.SelectMany(u => u.Processes), p => p.Name == "ps");

        // A loginctl that lists the session of this test as closing.
        var loginctl = Path.Combine(folder, "loginctl");
        // For list-sessions the script prints the session id of its own shell, found with ps, then
        // 0 and root; for any other call it prints State=closing.
        File.WriteAllText(loginctl, "#!/bin/sh\nif [ \"$1\" = list-sessions ]; then echo $(ps -o sess= -p $$) 0 root; else echo State=closing; fi\n");
        // Without the execute bit the script could not be run through PATH.
        File.SetUnixFileMode(loginctl, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        // The folder comes first on PATH so this loginctl is used, while ps is still found further
        // along.
        WithPath(folder + ":" + Environment.GetEnvironmentVariable("PATH"), () => users = Utils.GetUsersAndProcesses(new List<string> { "ps" }));
        Assert.Equal(SessionDataState.Resetting, Assert.Single(users, u => u.UserName == "root").State);
    }

    [Fact]
    public void ProbeResendsTheUseOfProcessDataThatFailedBefore()
    {
        // Paths containing AndGetId get 7 as their id; all other paths get an empty 200.
        using var broker = new RecordingListener { Answer = path => (200, path.Contains("AndGetId") ? "7" : "") };
        CertificateManager.GenerateKeyPairAndCertificateForSigning("CN=agent");
        AgentConfig.Current.ServerId = 3;
        // The client is static and shared across tests, and HttpClient refuses a new BaseAddress
        // once it has sent a request, so the address is only set while it is still null.
        var client = (HttpClient)typeof(Worker).GetField("Client", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        client.BaseAddress ??= new Uri(broker.Url + "/api/");
        // This saved failed data is what DoProbeData is expected to resend.
        FailedDataHandler.SaveUseOfProcessFailedData(new List<UserSessionData> { new() { UserName = "ghost", Processes = { new ProcessData { Name = "unsent-process" } } } });

        // Each call makes a new Worker and runs its private DoProbeData once.
        void Probe() => typeof(Worker).GetMethod("DoProbeData", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(new Worker(NullLogger<Worker>.Instance), null);

        Probe();

        var process = JsonConvert.DeserializeObject<ProcessDto>(JsonConvert.DeserializeObject<SignedMessage>(broker.Requests.Last(r => r.Path == "/api/Process/InsertProcessAndGetId/").Body)!.Message)!;
        // The process must carry Id 3, the ServerId set above, and the saved name.
        Assert.Equal((3, "unsent-process"), (process.Id, process.Name));
        var uses = JsonConvert.DeserializeObject<List<UseOfProcessDto>>(JsonConvert.DeserializeObject<SignedMessage>(broker.Requests.Single(r => r.Path == "/api/Process/InsertUsesOfProcess/").Body)!.Message)!;
        // Both the process id and the user id come from the listener's 7.
        Assert.All(uses, u => Assert.Equal((3, 7, 7), (u.ServerId, u.ProcessId, u.UserId)));
        // A successful resend must remove the saved failed data.
        Assert.Empty(FailedDataHandler.LoadUseOfProcessData());
        Assert.Contains(broker.Requests, r => r.Path == "/api/Performance/InsertPerformance/");
        Assert.Contains(broker.Requests, r => r.Path == "/api/Network/InsertNetworkUsage/");

        // With no process list (no ps or loginctl on PATH), the networks are still sent.
        lock (broker.Requests) broker.Requests.Clear();
        WithPath(folder, Probe);
        Assert.DoesNotContain(broker.Requests, r => r.Path == "/api/Process/InsertUsesOfProcess/");
        Assert.Contains(broker.Requests, r => r.Path == "/api/Network/InsertNetworkUsage/");
    }

    [Fact]
    public void FailedDataIsSavedLoadedBackAndRemoved()
    {
        // One item of each of the four kinds is saved before anything is loaded.
        FailedDataHandler.SavePerformanceFailedData(new List<PerformanceMeasure> { new() { ServerId = 3, Cpu = 40 } });
        FailedDataHandler.SaveUseOfProcessFailedData(new List<UserSessionData> { new() { UserName = "alice", Processes = { new ProcessData { Name = "bash", Cpu = 2 } } } });
        FailedDataHandler.SaveNetworkUsageFailedData(new List<NetworkMeasure> { new() { NetworkName = "eth0", In = 5, Out = 7 } });
        FailedDataHandler.SaveDiskUsageFailedData(new List<DiskUsageMeasure> { new() { Measures = new() { ["/"] = 42 } } });

        Assert.Equal(40, Assert.Single(FailedDataHandler.LoadPerformanceData()).Cpu);
        Assert.Equal("bash", Assert.Single(Assert.Single(FailedDataHandler.LoadUseOfProcessData()).Processes).Name);
        Assert.Equal(7, Assert.Single(FailedDataHandler.LoadNetworkUsageData()).Out);
        Assert.Equal(42, Assert.Single(FailedDataHandler.LoadFailedDiskUsageData()).Measures["/"]);

        FailedDataHandler.RemoveFailedPerformanceData();
        FailedDataHandler.RemoveFailedUseOfProcessData();
        FailedDataHandler.RemoveFailedNetworkUsageData();
        FailedDataHandler.RemoveFailedDiskUsageData();

        // After removal, each load must give an empty list rather than fail.
        Assert.Empty(FailedDataHandler.LoadPerformanceData());
        Assert.Empty(FailedDataHandler.LoadUseOfProcessData());
        Assert.Empty(FailedDataHandler.LoadNetworkUsageData());
        Assert.Empty(FailedDataHandler.LoadFailedDiskUsageData());
    }
}
