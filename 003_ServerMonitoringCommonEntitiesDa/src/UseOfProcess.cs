/*
 * Records one sample of process use on a server at a date: nullable user, process, session and
 * state ids plus nullable CPU, memory and byte rates.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class UseOfProcess
    {
        public long Id { get; set; }
        /// <summary>
        /// UserId matches the short SrvUser.Id, SessionStateId the byte SessionState.Id, and
        /// ServerId the short Server.Id.
        /// </summary>
        public Nullable<short> UserId { get; set; }
        public Nullable<short> ProcessId { get; set; }
        public short ServerId { get; set; }
        public DateTime Date { get; set; }
        public Nullable<int> SessionId { get; set; }
        public Nullable<byte> SessionStateId { get; set; }
        public Nullable<float> CpuUsage { get; set; }
        public Nullable<float> MemoryUsage { get; set; }
        public Nullable<float> BytesInPerSecond { get; set; }
        public Nullable<float> BytesOutPerSecond { get; set; }
    }
}
