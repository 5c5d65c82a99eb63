/*
 * A date mode lookup entry: an integer id and its name.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public class DateMode
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
