/*
 * Plain record for one row of ps output, with the loginctl state of its session.
 */
namespace ServerMonitoringAgent.Linux;

public class ProcessInfo
{
    public string? User { get; set; }
    public int Pid { get; set; }
    public string? SessionId { get; set; }
    public double CpuUsage { get; set; }
    public double MemoryUsage { get; set; }
    public string? Command { get; set; }
    public string? Status { get; set; }
}
