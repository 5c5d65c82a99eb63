/*
 * One dated sample of a server's CPU, memory, disk read and disk write usage, each as a float.
 */
using System;

namespace ServerMonitoring.Common
{
    public class PerformanceMeasure
    {
        public short ServerId { get; set; }
        public float Cpu { get; set; }
        public float Memory { get; set; }
        public float DiskReadUsage { get; set; }
        public float DiskWriteUsage { get; set; }
        public DateTime Date { get; set; }
    }
}
