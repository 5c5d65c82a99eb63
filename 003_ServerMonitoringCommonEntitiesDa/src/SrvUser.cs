/*
 * Maps a short Id to a name string.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class SrvUser
    {
        public short Id { get; set; }
        public string Name { get; set; }
    }
}
