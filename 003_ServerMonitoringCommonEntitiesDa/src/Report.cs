/*
 * Names a report, its file name, path and category, keyed by an int Id.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class Report
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string CategoryName { get; set; }
    }
}
