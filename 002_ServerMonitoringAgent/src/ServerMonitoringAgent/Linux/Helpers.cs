/*
 * Linux-side agent helpers for registering with a reporting server, sampling CPU, memory and disk
 * load, and posting signed data. Join creates a fresh signing certificate, posts a join request
 * and, only on success, saves the agent name and server to the config file; on a non-success reply
 * it deletes the certificate and ends the process. PostToBroker signs with that same
 * CertificateManager certificate, so a certificate must be loaded before it is called. The
 * samplers read from the process list, the free and iostat tools, or /proc/meminfo. The only
 * shared state is the cached total memory.
 */
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using ServerMonitoring.Common;
using ServerMonitoring.Common.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ServerMonitoringAgent.Linux;

internal static class Helpers
{

    /// <summary>
    /// Cache for GetTotalMemoryInKb; zero means "not read yet", so /proc/meminfo is parsed again on
    /// each call until a positive value has been stored.
    /// </summary>
    static long totalMemoryInKb = 0;

    internal static void Join(string reportingServer)
    {

        // A random GUID as the common name gives each join a distinct identity; the AgentName sent
        // below is this same GUID, recovered by stripping "CN=" from the subject.
        var certName = Guid.NewGuid().ToString();
        CertificateManager.GenerateKeyPairAndCertificateForSigning($"CN={certName}");

        // create join request
        var joinRequest = new JoinRequest
        {
            AgentName = CertificateManager.Certificate.SubjectName.Name.Replace("CN=", ""),
            Certificate = CertificateManager.Certificate.GetRawCertDataString(),
            MachineName = Environment.MachineName,
            Uri = Utils.GetPublicIPAddress()?.ToString(),
            Os = OsEnum.Linux
        };

        using (HttpClient client = new HttpClient())
        {
            // "/api/" is appended so the relative path "Join/Join/" resolves beneath it.
            client.BaseAddress = new UriBuilder(reportingServer + "/api/").Uri;
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            var resultTask = client.PostAsJsonAsync("Join/Join/", joinRequest); //send data
            // Blocks synchronously; a transport failure surfaces as an exception from Wait, not as
            // a status code, so the cleanup below only covers replies the server actually sent.
            resultTask.Wait(); //wait for server response

            if (!resultTask.Result.IsSuccessStatusCode)
            {
                //there was some error, delete the certificate
                CertificateManager.DeleteCertificate();

                // Environment.Exit does not return, so the return statement after it is never
                // reached.
                Environment.Exit(-1);
                return;
            }

            //store new agent data to file
            AgentConfig.Current.AgentName = joinRequest.AgentName;
            AgentConfig.Current.MonitoringServer = reportingServer;
            // The config is written only after a successful join, so a saved agent name always
            // matches a certificate the server accepted.
            AgentConfig.Current.ToFile(AgentConfig.FileName);
        }
    }

    /// <summary>
    /// Sums CPU time across all processes, sleeps 500 ms, sums again, and divides the delta by core
    /// count times elapsed wall time; for example, 4 cores, 500 ms elapsed and 1000 ms of extra CPU
    /// time give 1000 / (4 × 500) × 100 = 50.
    /// </summary>
    internal static float GetProcessorUsage()
    {
        var startTimeUtc = DateTime.UtcNow;
        double startProcessorTime =
                Process.GetProcesses()
                .Sum(a => a.TotalProcessorTime.TotalMilliseconds);

        // Sleep half a second to let the system processes do their thing
        Thread.Sleep(500);

        var endTimeUtc = DateTime.UtcNow;
        double endProcessorTime =
            Process.GetProcesses()
               .Sum(a => a.TotalProcessorTime.TotalMilliseconds);

        // Get the time difference
        var cpuTimeDelta = endProcessorTime - startProcessorTime;

        var totalMsPassed = (endTimeUtc - startTimeUtc).TotalMilliseconds;
        var cpuUsageTotal = cpuTimeDelta / (Environment.ProcessorCount * totalMsPassed) * 100;

        return (float)Math.Round(cpuUsageTotal, 2);
    }

    /// <summary>
    /// Runs "free -m" and uses its second line; after splitting on spaces, token 0 is the row
    /// label, 1 is total and 2 is used, so total 8000 and used 2000 give 25.
    /// </summary>
    internal static float GetPhysicalMemoryUsage()
    {
        string output = "";
        var info = new ProcessStartInfo();
        info.FileName = "free";
        info.Arguments = "-m";
        info.RedirectStandardOutput = true;

        using (var process = Process.Start(info))
        {
            output = process.StandardOutput.ReadToEnd();
        }

        var lines = output.Split("\n");
        var memory = lines[1].Split(" ", StringSplitOptions.RemoveEmptyEntries);

        return 100f * float.Parse(memory[2]) / float.Parse(memory[1]);
    }

    private static double GetUsedMemoryForAllProcessesInKb()
    {
        // Private bytes of every process, summed and divided by 1024 to give kilobytes.
        return Process.GetProcesses().Sum(a => a.PrivateMemorySize64) / 1024d;
    }

    /// <summary>
    /// In case of Linux systems, parses the total memory from the /proc/meminfo file
    /// </summary>
    /// <returns></returns>
    /// <exception cref="FileNotFoundException"></exception>
    /// <exception cref="FormatException"></exception>
    private static long GetTotalMemoryInKb()
    {
        if (totalMemoryInKb > 0)
        {
            return totalMemoryInKb;
        }

        string meminfoPath = "/proc/meminfo";

        if (!File.Exists(meminfoPath))
        {
            throw new FileNotFoundException("File not found: " + meminfoPath);
        }

        // Read the /proc/meminfo file to get total memory
        using (StreamReader reader = new StreamReader(meminfoPath))
        {
            string line = string.Empty;
            // ReadLine returns null at end of file, which IsNullOrWhiteSpace treats like a blank
            // line, so the loop stops at either.
            while (!string.IsNullOrWhiteSpace(line = reader.ReadLine()))
            {
                if (line.Contains("MemTotal", StringComparison.OrdinalIgnoreCase))
                {
                    // For "MemTotal:  16318480 kB", the part after ':' is trimmed to "16318480 kB"
                    // and its first space-separated word "16318480" is parsed.
                    if (long.TryParse(line.Split(':')[1].Trim().Split(' ')[0].Trim(), out totalMemoryInKb) == false)
                    {
                        throw new FormatException($"Cannot parse 'MemTotal' value from the file {meminfoPath}.");
                    }

                    return totalMemoryInKb;
                }
            }

            // Reached when no MemTotal line appears before end of file or the first blank line.
            throw new FormatException($"Cannot find the 'MemTotal' property from the file {meminfoPath}.");
        }
    }

    /// <summary>
    /// Returns the utilization of the drive sda as reported by iostat, used for both read and write.
    /// 0 = the drive is idle.
    /// 1 = the drive is fully busy.
    /// </summary>
    /// <returns></returns>
    internal static (float readUsagePercent, float writeUsagePercent) GetDiskReadWriteUsage()
    {
        // Runs iostat in extended mode for the sda device, skips the leading lines, and returns
        // the values from the row whose first token is "sda", divided by 100; if no such row
        // exists it returns (0, 0).
        var info = new ProcessStartInfo
        {
            FileName = "/usr/bin/iostat",
            Arguments = "-x sda", // options: -x (drive) sda (hdd_name)
            RedirectStandardOutput = true,
            UseShellExecute = false
        };

        using var process = new Process
        {
            StartInfo = info
        };

        process.Start();

        // Empty lines are removed before the first four are skipped.
        var lines = process.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Skip(4);

        foreach (var line in lines)
        {
            var values = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (!"sda".Equals(values[0]))
            {
                continue;
            }
            float readPercentage = float.Parse(values[22]) / 100.0f;
            float writePercentage = float.Parse(values[22]) / 100.0f;
            return (readPercentage, writePercentage);
        }

        return (0, 0);
    }
    /// <summary>
    /// The payload is serialized to a JSON string, and the signature is computed over that exact
    /// string before both are posted together; the caller's client supplies the base address. On
    /// success it returns the response content, otherwise null.
    /// </summary>
    internal static HttpContent PostToBroker(HttpClient client, string apiPath, object data)
    {
        SignedMessage message = new SignedMessage()
        {
            Message = JsonConvert.SerializeObject(data),
        };
        Signing signing = new Signing(CertificateManager.Certificate, message.Message);
        message.Signature = signing.GetSignature();

        //send data
        var resultTask = client.PostAsJsonAsync(apiPath, message);

        //wait for server response
        resultTask.Wait();

        if (!resultTask.Result.IsSuccessStatusCode)
        {
            return null;
        }

        return resultTask.Result.Content;
    }
}
