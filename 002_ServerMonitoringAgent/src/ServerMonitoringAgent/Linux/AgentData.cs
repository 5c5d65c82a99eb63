using ServerMonitoring.Common.Models;
using System;
using System.Collections.Generic;

namespace ServerMonitoringAgent.Linux;

/// <summary>
/// The processes of one user, as GetUsersAndProcesses groups them.
/// </summary>
internal class UserSessionData
{
    public string UserName { get; set; }
    public List<ProcessData> Processes { get; set; } = new List<ProcessData>();
    public int SessionId { get; set; }
    public SessionDataState State { get; set; }
    public DateTime Date { get; set; }
}

/// <summary>
/// One process's use: CPU and RAM in percent, disk IO as pidstat gives it.
/// </summary>
internal class ProcessData
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public float Cpu { get; set; }
    public float Ram { get; set; }
    public long BytesIn { get; set; }
    public long BytesOut { get; set; }
}

/// <summary>
/// Bytes received (In) and sent (Out) by one network interface during one second.
/// </summary>
internal class NetworkMeasure
{
    public string NetworkName { get; set; }
    public long In { get; set; }
    public long Out { get; set; }
    public DateTime Date { get; set; }
}

internal class ProbeDataNetworkThroughput
{
    public long In { get; set; }
    public long Out { get; set; }
}
