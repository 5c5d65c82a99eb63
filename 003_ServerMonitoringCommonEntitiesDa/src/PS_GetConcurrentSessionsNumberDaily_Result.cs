/*
 * Row shape returned by PS_GetConcurrentSessionsNumberDaily: a nullable date, a nullable session
 * count and a server name.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public class PS_GetConcurrentSessionsNumberDaily_Result
    {
        public Nullable<System.DateTime> dt { get; set; }
        public Nullable<int> nbSessions { get; set; }
        public string ServerName { get; set; }
    }
}
