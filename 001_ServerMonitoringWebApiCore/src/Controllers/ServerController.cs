/*
 * Resolves an agent name, sent as a JSON string body, to the numeric id of the server registered
 * with it.
 */
using log4net;
using Microsoft.AspNetCore.Mvc;
using System.Data.Entity;
using System.Linq;
using ServerMonitoring.Common;
using ServerMonitoring.Common.Entities.DataModels;
using ServerMonitoring.Common.Services;

namespace ServerMonitoring.WebApiCore.Controllers;

[Route("api/[controller]/[action]")]
public class ServerController : Controller
{
    private static readonly ILog log = LogManager.GetLogger("ServerController");

    [HttpPost]
    public IActionResult GetServerByAgentName([FromBody] string agentName)
    {
        using (ServerMonitoringEntities db = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
        {
            // The match on UniqueId is exact, and the first match is used if several rows share
            // it. An unknown name returns 404.
            var server = db.Server.AsNoTracking().FirstOrDefault(s => s.UniqueId == agentName);
            if (server == null)
            {
                log.Error("No server has joined with agent name: " + agentName);
                return NotFound();
            }
            // Only the server's Id is returned, wrapped in a ServerDto.
            return Ok(new ServerDto { Id = server.Id });
        }
    }
}
