/*
 * Plain partial data holder: a nullable timestamp and session count plus two server name strings,
 * all with public getters and setters.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetConcurrentSessionsNumberHourly_Result
    {
        public Nullable<System.DateTime> dt { get; set; }
        public Nullable<int> nbSessions { get; set; }
        public string ServerDisplayName { get; set; }
        public string ServerName { get; set; }
    }
}
