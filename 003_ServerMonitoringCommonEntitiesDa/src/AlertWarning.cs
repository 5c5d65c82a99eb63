using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    /// <summary>
    /// Tracks one alert on one server, with nullable first-warning and firing timestamps that may
    /// each be unset.
    /// </summary>
    public class AlertWarning
    {
        public int Id { get; set; }
        public short ServerId { get; set; }
        public int AlertId { get; set; }
        public DateTime? FirstWarningDate { get; set; }
        public DateTime? FiringDate { get; set; }
    }
}
