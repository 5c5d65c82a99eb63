/*
 * Links one alert to one website through their two ids.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public class AlertWebsiteAssignment
    {
        public int Id { get; set; }
        public int AlertId { get; set; }
        public int WebsiteId { get; set; }
    }
}
