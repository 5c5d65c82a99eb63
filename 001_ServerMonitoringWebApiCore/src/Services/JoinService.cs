/*
 * Turns a join request into a new server row and gives that server the default server alerts,
 * answering 200 OK.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using ServerMonitoring.Common;
using ServerMonitoring.Common.Entities.DataModels;
using ServerMonitoring.Common.Services;

namespace ServerMonitoring.WebApiCore.Services
{
    /// <summary>
    /// Registers a joining agent as a server, known by the agent's name, with the default server
    /// alerts.
    /// </summary>
    public class JoinService : IJoinService
    {
        public IActionResult Join(JoinRequest joinRequest)
        {
            using (var db = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
            {
                // Convert.FromHexString throws on a null certificate string, an odd length or
                // non-hex characters, before anything is saved.
                var server = new Server
                {
                    UniqueId = joinRequest.AgentName,
                    Certificate = Convert.FromHexString(joinRequest.Certificate),
                    Name = joinRequest.MachineName,
                    Uri = joinRequest.Uri,
                    OperatingSystemId = (int)joinRequest.Os
                };
                db.Server.Add(server);
                db.SaveChanges();
                // Must come after SaveChanges, because the server's Id is only known once the row
                // is saved.
                DatabaseService.AddDefaultServerAlerts(server.Id);
                return new OkResult();
            }
        }
    }
}
