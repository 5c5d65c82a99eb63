/*
 * One dated measure of a process's CPU, memory and IO bytes, tied by short ids to its server, user
 * and process, with the session id and state.
 */
using System;

namespace ServerMonitoring.Common
{
    public class UseOfProcessDto
    {
        public short ProcessId { get; set; }
        public short ServerId { get; set; }
        public short UserId { get; set; }
        public int SessionStateId { get; set; }
        public DateTime Date { get; set; }
        public int SessionId { get; set; }
        public float CpuUsed { get; set; }
        public float MemoryUsed { get; set; }
        public long BytesIn { get; set; }
        public long BytesOut { get; set; }
    }
}
