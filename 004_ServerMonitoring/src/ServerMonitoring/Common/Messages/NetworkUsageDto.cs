/*
 * One network's received and sent bytes for a server at one date, as agents post them.
 */
using System;

namespace ServerMonitoring.Common
{
    public class NetworkUsageDto
    {
        public long ReceivedBytes { get; set; }
        public long SentBytes { get; set; }
        public DateTime Date { get; set; }
        public int NetworkId { get; set; }
        public short ServerId { get; set; }
    }
}
