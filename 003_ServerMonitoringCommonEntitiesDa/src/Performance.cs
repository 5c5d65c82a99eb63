/*
 * One performance sample for a server; the date and all four metrics are nullable, so a sample may
 * lack any of them.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public class Performance
    {
        public long Id { get; set; }
        public short ServerId { get; set; }
        public decimal? CpuUsed { get; set; }
        public decimal? MemoryUsed { get; set; }
        public DateTime? Date { get; set; }
        public decimal? DiskReadUsage { get; set; }
        public decimal? DiskWriteUsage { get; set; }
    }
}
