/*
 * Records an alert on a website from AlertBegin to an AlertEnd that may be null, storing alert and
 * website names alongside their ids.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class WebsiteAlertHistory
    {
        public int Id { get; set; }
        public Nullable<int> AlertId { get; set; }
        public string AlertName { get; set; }
        public int WebsiteId { get; set; }
        public string WebsiteName { get; set; }
        public DateTime AlertBegin { get; set; }
        public Nullable<DateTime> AlertEnd { get; set; }
        public Nullable<int> AlertTypeId { get; set; }
    }
}
