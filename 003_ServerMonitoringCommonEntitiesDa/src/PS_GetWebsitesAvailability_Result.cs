/*
 * Same website fields as the hourly class, but IsAlive is a bool and Date cannot be null.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetWebsitesAvailability_Result
    {
        public string WebsiteName { get; set; }
        public string Url { get; set; }
        public bool IsAlive { get; set; }
        public DateTime Date { get; set; }
    }
}
