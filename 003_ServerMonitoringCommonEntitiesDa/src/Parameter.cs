/*
 * Named setting stored as text, keyed by an integer id.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public class Parameter
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
