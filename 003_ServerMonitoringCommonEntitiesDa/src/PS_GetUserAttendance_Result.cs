/*
 * Groups a server, user and nullable date with a session duration held as a string, not a number
 * or TimeSpan.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetUserAttendance_Result
    {
        public string ServerName { get; set; }
        public string ServerDisplayName { get; set; }
        public string Username { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
        public string SessionDuration { get; set; }
    }
}
