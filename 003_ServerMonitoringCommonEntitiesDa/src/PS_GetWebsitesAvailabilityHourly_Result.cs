/*
 * Records a website's name, URL and date, with IsAlive held as a nullable decimal rather than a
 * bool.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetWebsitesAvailabilityHourly_Result
    {
        public Nullable<System.DateTime> Date { get; set; }
        public string WebsiteName { get; set; }
        public string Url { get; set; }
        public Nullable<decimal> IsAlive { get; set; }
    }
}
