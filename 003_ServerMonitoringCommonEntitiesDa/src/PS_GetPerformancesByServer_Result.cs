/*
 * Holds a date, server names and four nullable decimal figures for CPU, memory, disk read and disk
 * write; any of them may be null.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetPerformancesByServer_Result
    {
        public Nullable<System.DateTime> Date { get; set; }
        public string ServerName { get; set; }
        public Nullable<decimal> CpuUsed { get; set; }
        public Nullable<decimal> MemoryUsed { get; set; }
        public Nullable<decimal> DiskReadUsage { get; set; }
        public Nullable<decimal> DiskWriteUsage { get; set; }
        public string ServerDisplayName { get; set; }
    }
}
