/*
 * Per-server user count row; NbUsers may be null, which is distinct from zero.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public class GetConnectedUsers
    {
        public short ServerId { get; set; }
        public string ServerName { get; set; }
        public int? NbUsers { get; set; }
    }
}
