/*
 * Builds a per-user snapshot of running processes by combining three tools: loginctl for session
 * states, ps for the process list, and pidstat for per-process disk I/O. Session states are read
 * first into a map keyed by numeric session ID. Each ps row is then parsed into a ProcessInfo,
 * skipping kernel worker threads, empty names and blacklisted names, and tagged with its session's
 * state. Disk rates are then keyed by PID, and finally processes are grouped by user name into
 * UserSessionData entries holding ProcessData items. DiskIOStats is the small holder for the
 * scaled read and write values.
 */
using ServerMonitoring.Common.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace ServerMonitoringAgent.Linux;

internal static partial class Utils
{
    internal static List<UserSessionData> GetUsersAndProcesses(IList<string> blacklistedProcesses = null)
    {
        var info = new ProcessStartInfo
        {
            FileName = "ps",
            Arguments = "-eo user:100,pid,sess,pcpu,pmem,cmd",
            RedirectStandardOutput = true
        };

        var sessionStates = GetSessionStates();
        using Process process = new Process
        {
            StartInfo = info
        };

        process.Start();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        var records = new List<ProcessInfo>();
        var lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Skip(1); //skip first line
        foreach ( var line in lines ) {

            var partsOfRecord = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Only the first word of the command is used; kernel threads print as "[name]", so
            // brackets are trimmed, and a full path such as "/usr/sbin/sshd" becomes "sshd" below.
            var name = partsOfRecord[5].Split(' ')[0].Trim(['[', ']']);
            // skip kernel tasks
            if (name.StartsWith("kworker/"))
            {
                continue;
            }
            if (name.StartsWith("/"))
            {
                name = Path.GetFileName(name);
            }

            // The blacklist is matched against this final short name, so entries must be bare
            // executable names.
            if (string.IsNullOrEmpty(name) || (blacklistedProcesses != null && blacklistedProcesses.Contains(name)))
            {
                continue;
            }

            var p = new ProcessInfo
            {
                User = partsOfRecord[0],
                Pid = int.Parse(partsOfRecord[1]),
                SessionId = partsOfRecord[2],
                CpuUsage = double.Parse(partsOfRecord[3]),
                MemoryUsage = double.Parse(partsOfRecord[4]),
                Command = name
            };
            // int.Parse throws if ps printed a non-numeric session value; processes whose session
            // has no loginctl entry keep a null Status.
            if (sessionStates.ContainsKey(int.Parse(p.SessionId)))
            {
                p.Status = sessionStates[int.Parse(p.SessionId)];
            }

            records.Add(p);
        }

        var diskIOInfo = new ProcessStartInfo("pidstat", "-d");
        diskIOInfo.RedirectStandardOutput = true;

        using var diskIOProcess = new Process()
        {
            StartInfo = diskIOInfo
        };

        diskIOProcess.Start();
        var diskIOStats = new Dictionary<int, DiskIOStats>();
        output = diskIOProcess.StandardOutput.ReadToEnd();
        diskIOProcess.WaitForExit();
        lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Skip(2); //skip first two lines
        foreach (var line in lines)
        {

            var partsOfRecord = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            // Keeps only rows with exactly eight fields and an integer in the third field, which
            // drops header lines; a later row for the same PID overwrites an earlier one.
            if (partsOfRecord.Length != 8 || !int.TryParse(partsOfRecord[2], out int pid))
            {
                continue;
            }

            // Rates are scaled by 1000 and stored as whole numbers, for example "12.34" becomes
            // 12340.
            var readIO = Convert.ToInt64(1000 * decimal.Parse(partsOfRecord[3]));
            var writeIO = Convert.ToInt64(1000 * decimal.Parse(partsOfRecord[4]));
            diskIOStats[pid] = new DiskIOStats
            {
                ReadIo = readIO,
                WriteIo = writeIO
            };
        }

        var sessionsByUser = new Dictionary<string, UserSessionData>();
        foreach (var e in records)
        {
            if (!sessionsByUser.ContainsKey(e.User))
            {
                sessionsByUser.Add(e.User, new UserSessionData());
            }

            // Each process overwrites the user's SessionId, so the value kept is that of the
            // user's last process in ps order.
            sessionsByUser[e.User].SessionId = int.Parse(e.SessionId);
            // loginctl's session states: active (in the foreground), online (logged in, in the
            // background) and closing (logging out). A process with no session keeps the state.
            sessionsByUser[e.User].State = e.Status switch
            {
                "active" => SessionDataState.Active,
                "online" => SessionDataState.Disconnected,
                "closing" => SessionDataState.Resetting,
                _ => sessionsByUser[e.User].State
            };
            // Processes without a pidstat row are reported with zero read and write.
            long readIO = 0;
            long writeIO = 0;
            if (diskIOStats.ContainsKey(e.Pid))
            {
                readIO = diskIOStats[e.Pid].ReadIo;
                writeIO = diskIOStats[e.Pid].WriteIo;
            }
            sessionsByUser[e.User].Processes.Add(new ProcessData
            {
                Name = e.Command,
                Cpu = (float)e.CpuUsage,
                Ram = (float)e.MemoryUsage,
                BytesIn = readIO,
                BytesOut = writeIO
            });
        }
        var retValue = new List<UserSessionData>();
        foreach (var p in sessionsByUser)
        {
            // Fresh objects are built for the result, each stamped with its own current UTC time.
            retValue.Add(new UserSessionData
            {
                UserName = p.Key,
                Processes = p.Value.Processes,
                SessionId = p.Value.SessionId,
                State = p.Value.State,
                Date = DateTime.UtcNow
            });
        }
        return retValue;

    }

    /// <summary>
    /// Lists sessions with loginctl and, for each line whose first whitespace-separated token is an
    /// integer, runs a second loginctl call to read its "State=" line; the state stays "unknown"
    /// when that line is absent. One extra process is started per session.
    /// </summary>
    internal static Dictionary<int, string> GetSessionStates()
    {
        var info = new ProcessStartInfo("loginctl", "list-sessions --no-legend")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };

        using var process = new Process
        {
            StartInfo = info
        };
        process.Start();
        var retValue = new Dictionary<int, string>();
        while (!process.StandardOutput.EndOfStream)
        {
            //sessions have to have number specified as the ID
            var line = process.StandardOutput.ReadLine();
            if (line == null)
            {
                continue;
            }
            // Split with no arguments splits on whitespace, so a line starting with whitespace
            // yields an empty first token and is skipped by the check below.
            var sessionID = line.Split()[0];
            if(!int.TryParse(sessionID, out _))
            {
                continue;
            }
            var stateInfo = new ProcessStartInfo("loginctl", "show-session -p State " + sessionID)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using var stateProcess = new Process
            {
                StartInfo = stateInfo
            };
            stateProcess.Start();
            var state = "unknown";
            while (!stateProcess.StandardOutput.EndOfStream)
            {
                var stateLine = stateProcess.StandardOutput.ReadLine().Split('=');
                if (stateLine.Length == 2)
                {
                    if (stateLine[0] == "State")
                    {
                        state = stateLine[1];
                    }
                }
            }
            stateProcess.WaitForExit();
            try
            {
                // The ID already parsed above, so a failure here is Add rejecting a duplicate
                // session ID, which is rethrown with that ID in the message.
                retValue.Add(int.Parse(sessionID), state);
            }catch(Exception)
            {
                throw new Exception("failed to parse sessionID ; sessionID = " + sessionID);
            }
        }

        process.WaitForExit();
        return retValue;
    }
}

/// <summary>
/// Per-PID disk read and write rates after the ×1000 scaling.
/// </summary>
class DiskIOStats
{
    public long ReadIo { get; set; }
    public long WriteIo { get; set; }
}
