namespace ServerMonitoring.Common
{
    /// <summary>
    /// Id is the id of the server that reports the process.
    /// </summary>
    public class ProcessDto
    {
        public short Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }
}
