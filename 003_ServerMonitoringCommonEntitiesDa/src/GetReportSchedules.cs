using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    /// <summary>
    /// Report schedule row with a first send time, a nullable last firing time and text
    /// Periodicity, DateMode and MediaType; IsEnabled is a byte rather than a bool.
    /// </summary>
    public class GetReportSchedules
    {
        public int Id { get; set; }
        public int ReportId { get; set; }
        public DateTime FirstSend { get; set; }
        public string Periodicity { get; set; }
        public string ReceiverEmails { get; set; }
        public DateTime? LastFiringDate { get; set; }
        public string DateMode { get; set; }
        public string MediaType { get; set; }
        public byte IsEnabled { get; set; }
    }
}
