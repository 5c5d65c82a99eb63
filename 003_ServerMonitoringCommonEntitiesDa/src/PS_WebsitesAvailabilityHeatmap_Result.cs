/*
 * Gives one website's name, URL and nullable date with a nullable decimal Availability value, all
 * settable.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_WebsitesAvailabilityHeatmap_Result
    {
        public string WebsiteName { get; set; }
        public string Url { get; set; }
        public Nullable<decimal> Availability { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
    }
}
