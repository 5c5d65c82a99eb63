/*
 * Holds a nullable response count per date, website and response code; the code is a non-nullable
 * short with label and description strings.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetWebsitesResponsecodes_Result
    {
        public Nullable<System.DateTime> Date { get; set; }
        public string WebsiteName { get; set; }
        public short ResponseCode { get; set; }
        public Nullable<int> NbResponses { get; set; }
        public string ResponseLib { get; set; }
        public string ResponseDesc { get; set; }
    }
}
