namespace ServerMonitoring.Common
{
    /// <summary>
    /// Sent by an agent to join the monitoring server; Certificate is the hex string of the raw
    /// certificate data.
    /// </summary>
    public class JoinRequest
    {
        public string AgentName { get; set; }
        public string Certificate { get; set; }
        public string MachineName { get; set; }
        public string Uri { get; set; }
        public OsEnum Os { get; set; }
    }
}
