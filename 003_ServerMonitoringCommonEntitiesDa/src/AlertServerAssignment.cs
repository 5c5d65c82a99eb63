/*
 * Links one alert to one server through their two ids.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public class AlertServerAssignment
    {
        public int Id { get; set; }
        public int AlertId { get; set; }
        public short ServerId { get; set; }
    }
}
