/*
 * Records one alert occurrence on a server. AlertBegin is always present, while AlertEnd and the
 * alert and server keys are nullable.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public class AlertHistory
    {
        public int Id { get; set; }
        public int? AlertId { get; set; }
        public string AlertName { get; set; }
        public short? ServerId { get; set; }
        public string ServerName { get; set; }
        public DateTime AlertBegin { get; set; }
        public DateTime? AlertEnd { get; set; }
        public int? AlertTypeId { get; set; }
    }
}
