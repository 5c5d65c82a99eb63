/*
 * Pairs an alert kind's id with a display name and a unit string.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public class AlertType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
    }
}
