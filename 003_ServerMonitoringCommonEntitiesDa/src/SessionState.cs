/*
 * Maps a byte Id to a state name string.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class SessionState
    {
        public byte Id { get; set; }
        public string StateName { get; set; }
    }
}
