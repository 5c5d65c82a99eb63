/*
 * Groups a website name with nullable maximum, minimum and average response times as ints; Date
 * here is a string, not a DateTime.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetWebsitePerformances_Result
    {
        public string Date { get; set; }
        public string WebsiteName { get; set; }
        public Nullable<int> MaximumResponseTime { get; set; }
        public Nullable<int> MinimumResponseTime { get; set; }
        public Nullable<int> AverageResponseTime { get; set; }
    }
}
