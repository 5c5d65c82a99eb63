/*
 * Carries CPU, memory and network rates for one process, user and server; the rates are nullable
 * floats, while ServerId is a non-nullable short.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetProcessUsageRealTime_Result
    {
        public Nullable<float> CpuUsage { get; set; }
        public Nullable<float> MemoryUsage { get; set; }
        public string Username { get; set; }
        public string ProcessName { get; set; }
        public string ServerName { get; set; }
        public Nullable<float> SentBytesPerSecond { get; set; }
        public Nullable<float> ReceivedBytesPerSecond { get; set; }
        public short ServerId { get; set; }
    }
}
