/*
 * Holds one alert definition: a numeric threshold with its comparison flag, a delay in minutes, a
 * recipient email and one on/off switch per notification channel.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public class Alert
    {
        public int Id { get; set; }
        public int? Type { get; set; }
        public double Threshold { get; set; }
        public bool ThresholdOrder { get; set; }
        public int? MinutesBeforeFiring { get; set; }
        public string Email { get; set; }
        public bool IsEmailEnabled { get; set; }
        public bool IsTeamsEnabled { get; set; }
        public bool IsWindowsAlertEnabled { get; set; }
        public bool IsSmsEnabled { get; set; }
    }
}
