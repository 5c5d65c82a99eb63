/*
 * Receives network data that agents post as signed messages whose Message is JSON.
 * InsertNetworkAndGetId finds a network by name, inserts it when it is absent, and returns its id.
 * InsertNetworkUsage checks the reporting server and, when that server has a stored certificate,
 * the message's signature. It then saves one usage row per entry and sends the network in and out
 * alerts for the latest date's total. Each call opens its own ServerMonitoringEntities.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ServerMonitoring.Common;
using ServerMonitoring.Common.Entities.DataModels;
using ServerMonitoring.Common.Services;

namespace ServerMonitoring.WebApiCore.Controllers;

[Route("api/[controller]/[action]")]
public class NetworkController : Controller
{
    private static readonly ILog log = LogManager.GetLogger("NetworkController");

    [HttpPost]
    public int InsertNetworkAndGetId([FromBody] SignedMessage request)
    {
        // The message carries the name as a JSON string, so deserializing turns the quoted text
        // into the bare name.
        var networkName = JsonConvert.DeserializeObject<string>(request.Message);
        try
        {
            using (ServerMonitoringEntities db = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
            {
                // AsNoTracking is enough because the found entity is only read for its Id.
                var network = db.Network.AsNoTracking().FirstOrDefault(n => n.Name == networkName);
                if (network != null)
                {
                    return network.Id;
                }
                // After SaveChanges, Id holds the key that the database assigned to the new row.
                network = new Network { Name = networkName };
                db.Network.Add(network);
                db.SaveChanges();
                return network.Id;
            }
        }
        catch (Exception ex)
        {
            log.Fatal("An error occurred while inserting network " + networkName, ex);
            // Rethrows after logging, so the failure reaches the caller instead of an id.
            throw;
        }
    }

    [HttpPost]
    public IActionResult InsertNetworkUsage([FromBody] SignedMessage request)
    {
        try
        {
            var usages = JsonConvert.DeserializeObject<List<NetworkUsageDto>>(request.Message);
            // An empty list is accepted with nothing saved or alerted, and usages[0] below needs
            // at least one entry. A Message of JSON null gives a null list, whose Any throws and
            // ends in the 500 below.
            if (!usages.Any())
            {
                return Ok();
            }
            // The server is taken from the first entry only, and every row is saved under that
            // server's id whatever ServerId the other entries carry.
            var server = DatabaseService.GetServer(usages[0].ServerId);
            if (server == null)
            {
                log.Error("Failed to find agent with unique id: " + usages[0].ServerId);
                return Unauthorized();
            }
            // The signature is checked only when the server has a stored certificate.
            if (server.Certificate != null && server.Certificate.Length > 0)
            {
                using (X509Certificate2 x509 = new X509Certificate2(server.Certificate))
                {
                    Signing signing = new Signing(x509, request.Message);
                    if (signing.Verify(request.Signature) == false)
                    {
                        log.Error("Failed to validate signature from agent: " + server.Id);
                        // An unknown server is answered with 401, a signature that fails with 403.
                        return StatusCode(403);
                    }
                }
            }
            using (ServerMonitoringEntities db = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
            {
                db.NetWorkUsage.AddRange(usages.Select(a => new NetWorkUsage()
                {
                    ServerId = server.Id,
                    NetworkId = a.NetworkId,
                    BytesIn = a.ReceivedBytes,
                    BytesOut = a.SentBytes,
                    Date = a.Date
                }));
                db.SaveChanges();
            }
            // The alerts look at the server's whole traffic: all its networks at the latest date.
            var latestDate = usages.Max(a => a.Date);
            var latest = usages.Where(a => a.Date == latestDate).ToList();
            // For example, rows for networks 1 and 2 at 10:01 with 100 and 50 received bytes give
            // a total with ReceivedBytes 150; rows for earlier dates are left out.
            var total = new NetworkUsageDto { ServerId = server.Id, Date = latestDate, ReceivedBytes = latest.Sum(a => a.ReceivedBytes), SentBytes = latest.Sum(a => a.SentBytes) };
            AlertNotificationHelper.SendNetWorkUsageInAlertNotification(server.Id, total);
            AlertNotificationHelper.SendNetWorkUsageOutAlertNotification(server.Id, total);
            return Ok();
        }
        catch (Exception ex)
        {
            log.Error("An error occurred while inserting network usage", ex);
            // Any failure, such as bad JSON, a save error or an alert error, is logged and
            // answered with 500. Rows already saved stay saved.
            return StatusCode(500);
        }
    }
}
