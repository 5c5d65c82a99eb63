/*
 * Data holder for a user's session on a server, with start, end and duration that may each be
 * null, while ServerId stays non-nullable.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class PS_GetConnectedUsers_Result
    {
        public string ServerName { get; set; }
        public string ServerDisplayName { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// IsActive is an int, not a bool, so callers test it against numbers.
        /// </summary>
        public int IsActive { get; set; }
        public Nullable<System.DateTime> SessionStart { get; set; }
        public Nullable<System.DateTime> SessionEnd { get; set; }
        public Nullable<int> SessionDurationInMinutes { get; set; }
        public int ServerId { get; set; }
    }
}
