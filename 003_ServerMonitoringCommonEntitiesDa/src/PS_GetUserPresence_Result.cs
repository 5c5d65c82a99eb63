/*
 * Describes a user's session on a server: state text, nullable start and end, and a duration kept
 * as a string that must be parsed for arithmetic.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetUserPresence_Result
    {
        public string ServerDisplayName { get; set; }
        public string ServerName { get; set; }
        public string Username { get; set; }
        public string State { get; set; }
        public Nullable<System.DateTime> SessionStart { get; set; }
        public Nullable<System.DateTime> SessionEnd { get; set; }
        public string SessionDuration { get; set; }
    }
}
