/*
 * Holds summary figures for one website: uptime, downtime and total outage duration as decimals,
 * plus counts and response times as ints; none are nullable, so unset values read as zero.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetWebsiteStatistics_Result
    {
        public decimal Uptime { get; set; }
        public decimal DownTime { get; set; }
        public int NumberOfOutages { get; set; }
        public decimal TotalOutagesDuration { get; set; }
        public int LatestResponseTime { get; set; }
        public int AverageResponseTime { get; set; }
        public int MinimumResponseTime { get; set; }
        public int MaximumResponseTime { get; set; }
        public int NbResponses { get; set; }
        public int HttpOkResponses { get; set; }
    }
}
