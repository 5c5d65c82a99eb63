/*
 * Pairs a time slice, user, process and server with maximum and average figures for CPU, RAM,
 * bytes sent and bytes received, each nullable.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetDetailedRamCpuAnalysis_Result
    {
        public Nullable<System.DateTime> TimeSlice { get; set; }
        public string Username { get; set; }
        public string ProcessName { get; set; }
        public string ServerName { get; set; }
        public short ServerId { get; set; }
        public string ServerDisplayName { get; set; }
        /// <summary>
        /// Maximums are float while averages are double, so comparing a pair widens the float to
        /// double.
        /// </summary>
        public Nullable<float> MaxCpu { get; set; }
        public Nullable<double> AvgCpu { get; set; }
        public Nullable<float> MaxRam { get; set; }
        public Nullable<double> AvgRam { get; set; }
        public Nullable<float> MaxBytesSent { get; set; }
        public Nullable<double> AvgBytesSent { get; set; }
        public Nullable<float> MaxBytesReceived { get; set; }
        public Nullable<double> AvgBytesReceived { get; set; }
    }
}
