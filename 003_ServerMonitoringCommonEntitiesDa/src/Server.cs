/*
 * Describes a server by short Id, name, alias, URI, unique id, certificate bytes and RDP port and
 * host, with nullable last request and operating system id.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class Server
    {
        public short Id { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Uri { get; set; }
        public string UniqueId { get; set; }
        /// <summary>
        /// Certificate is a byte array here, unlike the string certificate on Website, and may be
        /// null.
        /// </summary>
        public byte[] Certificate { get; set; }
        public Nullable<DateTime> LastRequest { get; set; }
        public int RdpPort { get; set; }
        public string RdpHostname { get; set; }
        public Nullable<int> OperatingSystemId { get; set; }
    }
}
