/*
 * Identifies a server by its short id alone.
 */
namespace ServerMonitoring.Common
{
    public class ServerDto
    {
        public short Id { get; set; }
    }
}
