/*
 * Periodicity lookup entry: an integer id and its name.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public class Periodicity
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
