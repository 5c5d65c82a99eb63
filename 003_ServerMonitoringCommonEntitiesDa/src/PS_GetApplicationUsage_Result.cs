/*
 * Row shape returned by PS_GetApplicationUsage: per process, server and user, a nullable
 * occurrence count, nullable decimal usage minutes and a preformatted usage string.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public class PS_GetApplicationUsage_Result
    {
        public string Process { get; set; }
        public string ServerName { get; set; }
        public string ServerDisplayName { get; set; }
        public string UserName { get; set; }
        public Nullable<int> NbOccurrences { get; set; }
        public Nullable<decimal> UsageMinutes { get; set; }
        public string UsageFormatted { get; set; }
    }
}
