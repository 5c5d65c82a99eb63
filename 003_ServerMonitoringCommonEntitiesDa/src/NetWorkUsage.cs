/*
 * One traffic sample for a network on a server, with float byte counts in and out and a nullable
 * sample date.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public class NetWorkUsage
    {
        public long Id { get; set; }
        public short ServerId { get; set; }
        public int NetworkId { get; set; }
        public float BytesIn { get; set; }
        public float BytesOut { get; set; }
        public DateTime? Date { get; set; }
    }
}
