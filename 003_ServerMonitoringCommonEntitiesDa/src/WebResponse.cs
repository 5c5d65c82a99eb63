/*
 * Records one website check at a date: an int response time, nullable HTTP status and exception
 * status, and an IsAlive flag.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class WebResponse
    {
        public long Id { get; set; }
        /// <summary>
        /// WebsiteId is an int, matching Website.Id.
        /// </summary>
        public int WebsiteId { get; set; }
        public DateTime Date { get; set; }
        public int ResponseTime { get; set; }
        public Nullable<short> HttpStatusCode { get; set; }
        public Nullable<byte> WebExceptionStatus { get; set; }
        public bool IsAlive { get; set; }
    }
}
