/*
 * A process with a name, a display name and a blacklist flag; its id is a short.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public class Process
    {
        public short Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsBlacklisted { get; set; }
    }
}
