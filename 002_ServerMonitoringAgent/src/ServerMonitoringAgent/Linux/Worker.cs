/*
 * Runs the Linux monitoring agent as a hosted service. At startup it joins a broker if needed and
 * resolves its server ID, then four timers drive all the work: probes every 30 seconds, disk space
 * hourly, update checks daily and license checks every five minutes. Each callback guards itself
 * with Monitor.TryEnter on its own lock, so a tick that finds the previous run still busy is
 * skipped. The license result sets a shared flag that gates both probe callbacks. Any batch the
 * broker rejects goes to FailedDataHandler and is reloaded and resent on the next run.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ServerMonitoring.Common;
using ServerMonitoring.Common.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace ServerMonitoringAgent.Linux
{
    /// <summary>
    /// Keeps all state in fields shared by timer callbacks that run on thread-pool threads, so each
    /// field below is written by one callback and read by others.
    /// </summary>
    class Worker : BackgroundService
    {
        private readonly ILogger<Worker> _logger;
        /// <summary>
        /// One client shared by every callback; StartAsync sets its base address before any timer
        /// starts, so the relative paths used later resolve against the monitoring server's /api/
        /// root.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// Replaced in StartAsync by the broker's list, which is null if that request fails, and
        /// passed to Utils.GetUsersAndProcesses on every probe.
        /// </summary>
        private List<string> BlacklistedProcesses = new List<string>();

        /// <summary>
        /// Written by the license callback and read by the probe callbacks on other threads;
        /// volatile makes each read see the latest write. It starts true, so probes run until a
        /// license check returns false.
        /// </summary>
        private static volatile bool isAllowedToSendData = true;

        /// <summary>
        /// Held in static fields so the timers stay referenced, and keep firing, for as long as the
        /// service runs.
        /// </summary>
        private static System.Threading.Timer timerProbeDataCall;
        private static System.Threading.Timer timerDiskUsageProbeDataCall;
        private static System.Threading.Timer timerCheckUpdate;
        private static System.Threading.Timer timerCheckLicense;

        /// <summary>
        /// One lock per job, so different jobs may run at the same time but one job never overlaps
        /// itself when a run outlasts its timer period.
        /// </summary>
        private readonly object lockProbeData = new object();
        private readonly object lockProbeDiskUsageData = new object();
        private readonly object lockCheckUpdate = new object();
        private readonly object lockCheckLicense = new object();

        /// <summary>
        /// Takes only the logger; the rest of the configuration comes from AgentConfig.Current,
        /// which StartAsync completes before the timers start.
        /// </summary>
        public Worker(ILogger<Worker> logger)
        {
            _logger = logger;
        }



        /// <summary>
        /// Only waits in 10-second steps until the host requests a stop, then logs and ends the
        /// process with exit code 0; the real work runs on the timers.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await Task.Delay(10 * 1000, stoppingToken);
            }

            _logger.LogWarning("Worker running at: {time}", DateTimeOffset.Now);
            Environment.Exit(0);
        }

        /// <summary>
        /// Sends three independent batches in order (performance, use of process, network). Each
        /// batch merges the current reading with data saved by earlier failed runs, posts it, and
        /// deletes the saved copy only on success. On failure it saves the whole merged batch, so
        /// no reading is lost between runs.
        /// </summary>
        private void DoProbeData()
        {
            var perfsToSend = new List<PerformanceMeasure>();
            // Sampled first, so the Date in this measure is slightly earlier than the utcNow used
            // for process and network records.
            var currentPerf = this.GetPerformanceData();
            currentPerf.ServerId = AgentConfig.Current.ServerId;
            perfsToSend.Add(currentPerf);

            // Loaded before the post, so a failure below saves both the current and the reloaded
            // measures back in one list.
            var perfsFromFile = FailedDataHandler.LoadPerformanceData();
            perfsToSend.AddRange(perfsFromFile);

            try
            {
                if (Helpers.PostToBroker(Client, "Performance/InsertPerformance/", perfsToSend) != null)
                {
                    FailedDataHandler.RemoveFailedPerformanceData();
                }
                else
                {
                    throw new Exception("Performance/InsertPerformance returns null");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while trying to send probe data to broker");
                // Saving perfsToSend instead of only currentPerf keeps reloaded entries, which the
                // file would otherwise lose.
                FailedDataHandler.SavePerformanceFailedData(perfsToSend);
            }

            var userSessions = new List<UserSessionData>();

            try
            {
                // On failure the list stays empty, and only reloaded sessions are processed below.
                userSessions = Utils.GetUsersAndProcesses(BlacklistedProcesses);
            }
            catch(Exception e)
            {
                _logger.LogError(e, "Failed to get users and processes");
            }

            #region push useOfProcess

            // One timestamp shared by every use-of-process and network record of this run, so the
            // broker can line them up.
            var utcNow = DateTime.UtcNow;

            // Insert use of process
            try
            {
                var useOfProcess = new List<UseOfProcessDto>();

                // fetch not sent useOfProcess data
                var useOfProcessDataFromFile = FailedDataHandler.LoadUseOfProcessData();
                // Saved data comes back as raw sessions, not DTOs, so user and process IDs are
                // looked up again on each retry.
                userSessions.AddRange(useOfProcessDataFromFile);

                foreach (var user in userSessions)
                {
                    // A negative ID aborts the whole batch through the outer catch, which saves
                    // every session for the next run.
                    short userId = InsertGetUserId(Client, user.UserName);
                    if (userId < 0)
                    {
                        throw new Exception($"No user ID for {user.UserName}");
                    }

                    foreach (var process in user.Processes)
                    {
                        short processId = InsertGetProcessId(Client, process);
                        if (processId < 0)
                        {
                            throw new Exception($"No process ID for {process.Name}");
                        }
                        // Stores the state as its integer value and the user and process as broker
                        // IDs, not names.
                        useOfProcess.Add(new UseOfProcessDto { ProcessId = processId, ServerId = currentPerf.ServerId, UserId = userId, SessionStateId = (int)user.State, Date = utcNow, SessionId = user.SessionId, CpuUsed = process.Cpu, MemoryUsed = process.Ram, BytesIn = process.BytesIn, BytesOut = process.BytesOut });
                    }
                }

                // When no session has any process, nothing is posted and any saved file stays in
                // place.
                if (useOfProcess.Count > 0)
                {
                    try
                    {
                        if (Helpers.PostToBroker(Client, "Process/InsertUsesOfProcess/", useOfProcess) != null)
                        {
                            FailedDataHandler.RemoveFailedUseOfProcessData();
                        }
                        else
                        {
                            throw new Exception("Process/InsertUsesOfProcess returns null");
                        }

                    }
                    catch(Exception e)
                    {
                        _logger.LogError("Failed to save use of process data", e);
                        // Rethrown so the outer catch also saves the sessions to file.
                        throw e;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while trying to insert data into UseOfProcess");
                // Saves userSessions, which already include the reloaded sessions, so the file is
                // rewritten with everything still pending.
                FailedDataHandler.SaveUseOfProcessFailedData(userSessions);
            }

            #endregion

            #region NetworkMeasure
            // Takes about one second per network interface because of the sampling pause in
            // GetNetworkData.
            var networkMeasureToSend = this.GetNetworkData();

            //Gets the measures of the failed calls
            var networkMeasures = FailedDataHandler.LoadNetworkUsageData();

            //Adds the failed calls measures to the current call measures
            networkMeasureToSend.AddRange(networkMeasures);

            var networkUsages = new List<NetworkUsageDto>();

            try
            {
                // Any interface without an ID aborts the loop, and the whole list, reloaded
                // measures included, is saved below.
                foreach (var item in networkMeasureToSend)
                {
                    var networkId = this.InsertGetNetworkId(Client, item.NetworkName);
                    if (networkId < 0)
                    {
                        throw new Exception($"No network ID for {item.NetworkName}");
                    }

                    networkUsages.Add(new NetworkUsageDto
                    {
                        ReceivedBytes = item.In,
                        SentBytes = item.Out,
                        Date = utcNow,
                        NetworkId = networkId,
                        ServerId = AgentConfig.Current.ServerId
                    });
                }

                // Posted even when networkUsages is empty.
                var response = Helpers.PostToBroker(Client, $"Network/InsertNetworkUsage/", networkUsages);

                if (response != null)
                {
                    FailedDataHandler.RemoveFailedNetworkUsageData();
                }
                else
                {
                    throw new Exception("Network/InsertNetworkUsage returns null");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to prepare network usage data to send to broker server");
                // Saves the raw measures, not the DTOs, so network IDs are resolved again next
                // time.
                FailedDataHandler.SaveNetworkUsageFailedData(networkMeasureToSend);
            }

            #endregion
        }

        /// <summary>
        /// Posts the interface name and parses the response body as an integer ID. Any exception or
        /// a body that is not a number gives -1, which the caller treats as failure.
        /// </summary>
        private int InsertGetNetworkId(HttpClient client, string networkName)
        {
            int id;

            try
            {
                var response = Helpers.PostToBroker(Client, $"Network/InsertNetworkAndGetId/", networkName);

                string s = response.ReadAsStringAsync().Result;

                if (int.TryParse(s, out id))
                {
                    return id;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while trying to get network ID from database");
            }

            return -1;

        }

        /// <summary>
        /// Same pattern as InsertGetNetworkId but parses into a short, so an ID such as 40000 fails
        /// TryParse and gives -1.
        /// </summary>
        private short InsertGetUserId(HttpClient client, string user)
        {
            short id;

            try
            {
                var response = Helpers.PostToBroker(Client, $"User/InsertUserAndGetId/", user);
                string s = response.ReadAsStringAsync().Result;
                if (short.TryParse(s, out id))
                {
                    return id;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while trying to get user ID from database");
            }

            return -1;
        }

        /// <summary>
        /// Same pattern as InsertGetUserId, sending name and display name; the DTO's Id field is
        /// filled with this agent's server ID.
        /// </summary>
        private short InsertGetProcessId(HttpClient client, ProcessData proc)
        {
            var dto = new ProcessDto { Id = AgentConfig.Current.ServerId, DisplayName = proc.DisplayName, Name = proc.Name };

            try
            {
                var response = Helpers.PostToBroker(Client, $"Process/InsertProcessAndGetId/", dto);

                string s = response.ReadAsStringAsync().Result;
                if (short.TryParse(s, out short id))
                {
                    return id;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while trying to get process ID from database");
            }

            return -1;
        }

        /// <summary>
        /// Prepares the agent before any timer starts: joins the broker if AgentConfig says it has
        /// not joined, sets up the shared client, looks up this agent's server ID, loads the
        /// blacklist, then creates the timers.
        /// </summary>
        public override async Task StartAsync(CancellationToken stoppingToken)
        {
            _logger.LogWarning("Service starting at: {time}", DateTimeOffset.Now);

            if (!AgentConfig.Current.HasJoined)
            {
                _logger.LogDebug("Agent has not joined yet the broker: doing it now");

                string brokerAddress = string.Empty;

                try
                {
                    // remove new lines and spaces at the end
                    brokerAddress = File.ReadAllText("/usr/sbin/servermonitoringagent/brokerInfos.txt").TrimEnd('\r', '\n', ' ') + ":7778";
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Failed to retrieve brokerInfos.txt content");
                }

                // Because ":7778" is appended, this is empty only when reading the file threw.
                if (string.IsNullOrEmpty(brokerAddress))
                {
                    _logger.LogCritical($"This Monitoring Agent must join a Monitoring server first.");
                    // Returns before the timers are created, so the agent collects nothing.
                    return;
                }

                try
                {
                    // A failed join is only logged; startup continues with whatever AgentConfig
                    // already holds.
                    Helpers.Join(brokerAddress);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, $"Failed to join {brokerAddress}\n");
                }
            }

            // we will now get list of not monitored processes
            Client.BaseAddress = new UriBuilder($"{AgentConfig.Current.MonitoringServer}/api/").Uri;
            // The Accept header applies to every later request made through the shared client.
            Client.DefaultRequestHeaders.Accept.Clear();
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                // Sends the agent name and stores the returned server's Id in AgentConfig, where
                // every probe record takes its ServerId.
                var httpResponse = Client.PostAsJsonAsync("Server/GetServerByAgentName", AgentConfig.Current.AgentName);

                if (httpResponse.Result.IsSuccessStatusCode)
                {
                    using (var sr = new StreamReader(httpResponse.Result.Content.ReadAsStreamAsync().Result))
                    {
                        var body = sr.ReadToEnd();
                        var server = JsonConvert.DeserializeObject<ServerDto>(body);
                        AgentConfig.Current.ServerId = server.Id;
                    }
                }
                else
                {
                    string error = "An error occurred while checking agent is known by Server Monitoring server. ";
                    error += "The server returned: " + httpResponse.Result.ReasonPhrase + " (" + httpResponse.Result.StatusCode + ")";
                    throw new ApplicationException(error);
                }
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "An error occurred while starting agent");
                // Any failure here, including an error status, ends the process with code 1,
                // because records without a server ID cannot be stored.
                Environment.Exit(1);
            }

            // Fetched once at startup; later changes on the server are not picked up until the
            // service restarts.
            BlacklistedProcesses = this.GetBlacklistedProcesses();

            // Starts at once, so the first license result is usually known before the probe timers
            // first fire at 10 seconds.
            timerCheckLicense = new System.Threading.Timer(CallbackCheckLicense, null, TimeSpan.Zero, TimeSpan.FromMinutes(5));
            // First probe after 10 seconds, then every 30 seconds; the int casts give 10,000 and
            // 30,000 ms.
            timerProbeDataCall = new System.Threading.Timer(CallbackWebapiCall, null, (int)TimeSpan.FromSeconds(10).TotalMilliseconds, (int)TimeSpan.FromSeconds(30).TotalMilliseconds);
            timerDiskUsageProbeDataCall = new System.Threading.Timer(CallbackDiskUsageProbeData, null, (int)TimeSpan.FromSeconds(10).TotalMilliseconds, (int)TimeSpan.FromHours(1).TotalMilliseconds);
            // A day is 86,400,000 ms, which still fits in an int.
            timerCheckUpdate = new System.Threading.Timer(CallbackCheckUpdates, null, (int)TimeSpan.FromSeconds(20).TotalMilliseconds, (int)TimeSpan.FromDays(1).TotalMilliseconds);
        }

        /// <summary>
        /// Skips the tick if an update check is still running.
        /// </summary>
        private void CallbackCheckUpdates(object state)
        {
            if (Monitor.TryEnter(lockCheckUpdate))
            {
                try
                {
                    UpdateIfNeeded();
                }
                finally
                {
                    Monitor.Exit(lockCheckUpdate);
                }
            }
        }

        /// <summary>
        /// Compares the version in the local version file with the broker's version file and, when
        /// the broker's is higher, downloads the broker's install.sh and starts it detached. Any
        /// error, including unparsable version text, is logged and the check is tried again on the
        /// next daily tick.
        /// </summary>
        private void UpdateIfNeeded()
        {
            // we retrieve infos from version.txt files that is on the local agent and the
            // version.txt that is on the monitoring server
            // if there si difference, an update of the agent is needed
            try
            {
                _logger.LogDebug("Looking if an update is available for the agent...");

                var versionFileLocation = "/usr/sbin/servermonitoringagent/version.txt";

                // remove new lines and spaces at the end
                var brokerAddress = File.ReadAllText("/usr/sbin/servermonitoringagent/brokerInfos.txt").TrimEnd('\r', '\n', ' ');

                // Parsed as a Version, so components are compared as numbers and not as text.
                var installedVersion = new Version(File.ReadAllText(versionFileLocation));
                _logger.LogDebug($"Current version of agent is: {installedVersion}");

                var httpAgent = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "sudo",
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    },
                    EnableRaisingEvents = true
                };
                httpAgent.StartInfo.ArgumentList.Add("wget");
                httpAgent.StartInfo.ArgumentList.Add("-qO-");
                // "-qO-" makes wget write the file to standard output quietly; the broker serves
                // downloads on port 7778.
                httpAgent.StartInfo.ArgumentList.Add($"{brokerAddress}:7778/download/version.txt");

                httpAgent.Start();

                // Output is read to the end before WaitForExit, so a full pipe buffer cannot block
                // the child while this thread waits for it to exit.
                var brokerVersion = httpAgent.StandardOutput.ReadToEnd().TrimEnd('\r', '\n', ' ');

                httpAgent.WaitForExit();
                httpAgent.Dispose();

                // Example: installed 1.9.0 and broker 1.10.0 parse as minor versions 9 and 10, so
                // 1.10.0 counts as newer and an update starts.
                var serverVersion = new Version(brokerVersion);

                if (serverVersion != null && serverVersion > installedVersion)
                {
                    _logger.LogDebug($"Update needed. Install.sh downloading from broker");

                    httpAgent = new Process()
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = "sudo",
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            UseShellExecute = false,
                            CreateNoWindow = true
                        },
                        EnableRaisingEvents = true
                    };
                    httpAgent.StartInfo.ArgumentList.Add("wget");
                    // Saved with -O over the local install.sh path, which the update process below
                    // runs.
                    httpAgent.StartInfo.ArgumentList.Add($"{brokerAddress}:7778/download/install.sh");
                    httpAgent.StartInfo.ArgumentList.Add("-O");
                    httpAgent.StartInfo.ArgumentList.Add("/usr/sbin/servermonitoringagent/install.sh");

                    httpAgent.Start();
                    httpAgent.WaitForExit();
                    var downloadExitCode = httpAgent.ExitCode;
                    httpAgent.Dispose();

                    // A non-zero wget exit code stops before running a script that may be
                    // incomplete.
                    if (downloadExitCode != 0)
                    {
                        throw new Exception($"Download of install.sh failed with exit code {downloadExitCode}");
                    }

                    _logger.LogDebug("Install.sh now being executed");

                    using var updateProcess = new Process()
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = "sudo",
                            CreateNoWindow = true
                        }
                    };
                    // setsid starts the script in a new session, so it is not tied to the agent's
                    // session; the process is started but not awaited.
                    updateProcess.StartInfo.ArgumentList.Add("setsid");
                    updateProcess.StartInfo.ArgumentList.Add("bash");
                    updateProcess.StartInfo.ArgumentList.Add("/usr/sbin/servermonitoringagent/install.sh");
                    updateProcess.StartInfo.ArgumentList.Add("-s");
                    // Passes the broker address without the port as the -s argument of the script.
                    updateProcess.StartInfo.ArgumentList.Add(brokerAddress);

                    updateProcess.Start();
                }
                else
                {
                    _logger.LogDebug($"Update is not needed");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while trying to check if update is needed");
            }

        }

        /// <summary>
        /// Blocks this timer thread on the async check and stores the result in the shared flag
        /// read by the probe callbacks.
        /// </summary>
        private void CallbackCheckLicense(object state)
        {
            if (Monitor.TryEnter(lockCheckLicense))
            {
                try
                {
                    isAllowedToSendData = this.CheckLicenseAsync().Result;
                }
                finally
                {
                    Monitor.Exit(lockCheckLicense);
                }
            }
        }

        /// <summary>
        /// Uses its own short-lived client. Only a 402 Payment Required response turns sending off;
        /// success turns it on, and any other status or exception keeps sending enabled, so a
        /// broker outage does not stop data collection.
        /// </summary>
        private async Task<bool> CheckLicenseAsync()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new UriBuilder($"{AgentConfig.Current.MonitoringServer}/api/").Uri;
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    var httpResponse = await client.PostAsJsonAsync("License/Check", AgentConfig.Current.AgentName.ToString());

                    if (httpResponse.IsSuccessStatusCode)
                    {
                        _logger.LogDebug("Agent is licensed to send data");
                        return true;
                    }

                    if (httpResponse.StatusCode == HttpStatusCode.PaymentRequired)
                    {
                        _logger.LogDebug("Agent is not licensed to send data");
                        return false;
                    }
                    else
                    {
                        _logger.LogError("An error occurred while checking license: {StatusCode}", httpResponse.StatusCode);
                        return true; // continue sending
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred while checking license");
                return true; // continue sending
            }
        }

        /// <summary>
        /// Runs a probe only while the license flag is true and no earlier probe holds the lock.
        /// </summary>
        private void CallbackWebapiCall(object state)
        {
            if (isAllowedToSendData)
            {
                if (Monitor.TryEnter(lockProbeData))
                {
                    try
                    {
                        this.DoProbeData();
                    }
                    finally
                    {
                        Monitor.Exit(lockProbeData);
                    }
                }
            }

        }

        /// <summary>
        /// Gated by the same license flag as the probe, with its own lock so an hourly disk run
        /// never blocks the 30-second probes.
        /// </summary>
        private void CallbackDiskUsageProbeData(object state)
        {
            if (isAllowedToSendData)
            {
                if (Monitor.TryEnter(lockProbeDiskUsageData))
                {
                    try
                    {
                        this.DoDiskUsageProbeData();
                    }
                    finally
                    {
                        Monitor.Exit(lockProbeDiskUsageData);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one list of the current df reading plus saved failed readings, posts it with the
        /// server ID, and on failure saves the list back to file.
        /// </summary>
        private void DoDiskUsageProbeData()
        {
            var diskMeasures = new List<DiskUsageMeasure>();

            try
            {
                // If df fails, the saved readings are not loaded either and an empty list is
                // posted.
                var diskMeasure = GetDiskUsageData();

                diskMeasures.Add(diskMeasure);

                var failedDataFromFile = FailedDataHandler.LoadFailedDiskUsageData();

                diskMeasures.AddRange(failedDataFromFile);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while probing data");
            }

            try
            {
                // Sends a tuple of server ID and measures as the request body.
                var response = Helpers.PostToBroker(Client, "Performance/InsertDiskUsage/", (AgentConfig.Current.ServerId, diskMeasures));

                if (response != null)
                {
                    FailedDataHandler.RemoveFailedDiskUsageData();
                }
                else
                {
                    throw new Exception("Performance/InsertDiskUsage returns null");
                }
            }
            catch (Exception e)
            {
                // Saving the merged list keeps earlier failed readings pending together with the
                // new one.
                FailedDataHandler.SaveDiskUsageFailedData(diskMeasures);
                _logger.LogError(e, "Error while trying to send probe data to server");
            }

        }

        #region Disk usage

        /// <summary>
        /// Runs df and maps each mount point to its used-space percentage. Lines that fail to parse
        /// are logged and skipped, so one bad line never loses the others.
        /// </summary>
        private DiskUsageMeasure GetDiskUsageData()
        {
            using var process = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "df",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            var result = process.StandardOutput.ReadToEnd();
            // Output is read fully before waiting, so df cannot block on a full pipe.
            process.WaitForExit();

            // On Linux Environment.NewLine is "\n", which matches df's line ends.
            var splittedOutput = result.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            var diskMeasures = new Dictionary<string, short>(); // string is the mountpoint, short is diskPercentage

            // Starts at 1 to skip df's header row.
            for (int i = 1; i < splittedOutput.Length; i++)
            {
                string line = string.Empty;

                try
                {
                    // Splitting with an empty separator array splits on any whitespace, and
                    // RemoveEmptyEntries collapses the padding between columns into single spaces.
                    line = String.Join(" ", splittedOutput[i].Split(new char[0], StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim()).ToList());
                    var parsedLine = line.Split(' ');
                    // Lines with fewer than six fields, such as the empty last line, are skipped.
                    if (parsedLine.Length >= 6)
                    {
                        var mountpoint = parsedLine[5];     // partition's mount point
                        // Example: a Use% field of "37%" becomes the short 37.
                        var diskPercentage = Convert.ToInt16(parsedLine[4].Replace("%", ""));

                        // Indexing instead of Add means a repeated mount point keeps its last
                        // value.
                        diskMeasures[mountpoint] = diskPercentage;
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, $"Failed to parse disk usage line: {line}");
                }
            }


            return new DiskUsageMeasure
            {
                Measures = diskMeasures,
                Date = DateTime.UtcNow
            };
        }
        #endregion

        /// <summary>
        /// Returns the broker's list of processes to leave unmonitored, or null when the request
        /// fails or returns an error status.
        /// </summary>
        private List<string> GetBlacklistedProcesses()
        {
            try
            {
                var response = Client.GetAsync("Process/GetBlacklistedProcesses");

                if (response.Result.IsSuccessStatusCode)
                {
                    using var sr = new StreamReader(response.Result.Content.ReadAsStreamAsync().Result);
                    return JsonConvert.DeserializeObject<List<string>>(sr.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Failed to retrieve not monitored processes");
            }

            return null;
        }

        /// <summary>
        /// Only logs; the timers are not stopped here.
        /// </summary>
        public override Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("StopAsync at {Time}", DateTimeOffset.Now);
            return base.StopAsync(cancellationToken);
        }

        // will return a list of current measures
        private List<NetworkMeasure> GetNetworkData()
        {
            // Keyed by interface name, so two interfaces with the same name keep only the last
            // reading.
            var measures = new Dictionary<string, ProbeDataNetworkThroughput>();

            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                var stats = nic.GetIPv4Statistics();
                long bytesSent = stats.BytesSent;
                long bytesReceived = stats.BytesReceived;

                _logger.LogInformation("Network Name: {0}", nic.Name);
                // Counters are read before and after this one-second pause, so each difference is
                // bytes per second; the pause runs once per interface, so the method takes about
                // one second per interface.
                Thread.Sleep(1000);

                stats = nic.GetIPv4Statistics();
                // Example: BytesSent of 10,000 then 12,500 gives Out = 2,500 bytes per second.
                var upBps = stats.BytesSent - bytesSent;
                var downBps = stats.BytesReceived - bytesReceived;

                measures[nic.Name] = new ProbeDataNetworkThroughput { In = downBps, Out = upBps };

                _logger.LogInformation($"Upload: {measures[nic.Name].Out} bytes per second");
                _logger.LogInformation($"Download: {measures[nic.Name].In} bytes per second");
            }

            // Every measure gets its own current UTC time, but DoProbeData stamps the stored
            // records with its own utcNow.
            var perfMeasures = new List<NetworkMeasure>();
            foreach (var measure in measures)
            {
                perfMeasures.Add(new NetworkMeasure
                {
                    NetworkName = measure.Key,
                    In = measure.Value.In,
                    Out = measure.Value.Out,
                    Date = DateTime.UtcNow
                });
            }

            return perfMeasures;
        }

        /// <summary>
        /// Gathers CPU, memory and disk read/write readings from Helpers. A reading that throws is
        /// logged and reported as 0, so one failing source never stops the measure.
        /// </summary>
        private PerformanceMeasure GetPerformanceData()
        {
            #region cpu_load

            float cpuUsagePercent;

            try
            {
                cpuUsagePercent = Helpers.GetProcessorUsage();

            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Exception when getting processor usage");
                cpuUsagePercent = 0;
            }

            #endregion

            #region physical_memory_usage

            float memoryUsagePercent;

            try
            {
                memoryUsagePercent = Helpers.GetPhysicalMemoryUsage();
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Exception when getting physical memory usage");
                memoryUsagePercent = 0;
            }

            #endregion

            #region disk_usage

            // Both disk values fall back to 0 together when the helper throws.
            float diskReadUsagePercent;
            float diskWriteUsagePercent;

            try
            {
                (diskReadUsagePercent, diskWriteUsagePercent) = Helpers.GetDiskReadWriteUsage();
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Exception when getting disk usage");
                diskReadUsagePercent = 0;
                diskWriteUsagePercent = 0;
            }

            // correct diskUsage values over 100%
            if (diskReadUsagePercent > 100) { diskReadUsagePercent = 100; }
            if (diskWriteUsagePercent > 100) { diskWriteUsagePercent = 100; }

            #endregion

            // ServerId is left unset here; DoProbeData fills it in afterward.
            return new PerformanceMeasure
            {
                Cpu = cpuUsagePercent,
                DiskReadUsage = diskReadUsagePercent,
                DiskWriteUsage = diskWriteUsagePercent,
                Memory = memoryUsagePercent,
                Date = DateTime.UtcNow
            };
        }
    }
}
