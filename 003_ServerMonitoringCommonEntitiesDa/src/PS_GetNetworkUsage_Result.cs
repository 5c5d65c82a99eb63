/*
 * Pairs a time slice, network name and server with nullable received and sent byte figures held as
 * double, plus a display name.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetNetworkUsage_Result
    {
        public Nullable<System.DateTime> TimeSlice { get; set; }
        public string NetworkName { get; set; }
        public string ServerName { get; set; }
        public Nullable<double> ReceivedBytes { get; set; }
        public Nullable<double> SentBytes { get; set; }
        public string ServerDisplayName { get; set; }
    }
}
