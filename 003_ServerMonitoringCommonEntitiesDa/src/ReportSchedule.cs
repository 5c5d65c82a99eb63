/*
 * Schedules a report, linked by ReportId, from a first send date with periodicity, date mode and
 * time frequency ids; LastFiringDate may be null.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class ReportSchedule
    {
        public int Id { get; set; }
        public int ReportId { get; set; }
        public DateTime FirstSend { get; set; }
        public int PeriodicityId { get; set; }
        public string ReceiverEmails { get; set; }
        public Nullable<DateTime> LastFiringDate { get; set; }
        public string ServersWebsitesIds { get; set; }
        public Nullable<int> DateModeId { get; set; }
        public string MediaType { get; set; }
        /// <summary>
        /// IsEnabled is a byte, not a bool, so callers compare it with numbers.
        /// </summary>
        public byte IsEnabled { get; set; }
        public int TimeFrequencyId { get; set; }
    }
}
