/*
 * Links a website and an alert by int ids, with nullable first warning and firing dates.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class WebsiteAlertWarning
    {
        public int Id { get; set; }
        public int WebsiteId { get; set; }
        public int AlertId { get; set; }
        public Nullable<DateTime> FirstWarningDate { get; set; }
        public Nullable<DateTime> FiringDate { get; set; }
    }
}
