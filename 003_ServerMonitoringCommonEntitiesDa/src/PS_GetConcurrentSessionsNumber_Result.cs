/*
 * Holds the same four values as the hourly class, but the timestamp is named TimeSlice; both
 * nullable fields may be null.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetConcurrentSessionsNumber_Result
    {
        public Nullable<System.DateTime> TimeSlice { get; set; }
        public string ServerDisplayName { get; set; }
        public string ServerName { get; set; }
        public Nullable<int> nbSessions { get; set; }
    }
}
