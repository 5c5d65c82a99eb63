/*
 * Accepts measurement batches from monitoring agents and stores them. Each action deserializes the
 * JSON text in SignedMessage.Message and looks up the sending server. When that server has a
 * stored certificate, it verifies the signature against it. It then writes rows through a fresh
 * ServerMonitoringEntities context and triggers alert checks through AlertNotificationHelper.
 * InsertPerformance also rejects batches dated a minute or more before the server's LastRequest,
 * then moves LastRequest forward; InsertDiskUsage makes no timestamp check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using Microsoft.AspNetCore.Mvc;

using log4net;

using Newtonsoft.Json;

using ServerMonitoring.Common;
using ServerMonitoring.Common.Entities.DataModels;
using ServerMonitoring.Common.Services;
using ServerMonitoring.WebApiCore.Services;
using System.Data.Entity.Infrastructure;

namespace ServerMonitoring.WebApiCore.Controllers;

[Route("api/[controller]/[action]")]
public class PerformanceController : Controller
{
    private static readonly ILog log = LogManager.GetLogger("PerformanceController");

    [HttpPost]
    public IActionResult InsertPerformance([FromBody] SignedMessage request)
    {
        try
        {
            // The time is taken before any work, so LastRequest records when the batch arrived
            // rather than when processing finished.
            DateTime requestReceived = DateTime.UtcNow;
            List<PerformanceMeasure> measure = JsonConvert.DeserializeObject<List<PerformanceMeasure>>(request.Message);
            // A null or empty batch has no server id to check against, so it gets a 401, the same
            // answer as an unknown agent.
            if (measure == null || measure.Count == 0) 
            {
                
                return Unauthorized();
            }
            // WARNING : WE SUPPOSE here that all measures are for same server id
            var firstmeasure = measure[0];
            // The first measure's ServerId alone picks the server, certificate and timestamp used
            // for the whole batch.
            var agent = DatabaseService.GetServer(firstmeasure.ServerId);
            if (agent == null)
            {
                log.Error("Failed to find agent with unique id: " + firstmeasure.ServerId);
                return Unauthorized();
            }
            // When no certificate is stored for the server, the signature is not checked and the
            // batch goes on.
            if (agent.Certificate != null && agent.Certificate.Length > 0)
            {
                using (X509Certificate2 x509 = new X509Certificate2(agent.Certificate))
                {
                    // The signature is checked over the exact message string received, not over a
                    // reserialized form of the measures.
                    Signing signing = new Signing(x509, request.Message);
                    if (signing.Verify(request.Signature) == false)
                    {
                        log.Error("Failed to validate signature from agent: " + firstmeasure.ServerId);
                        return StatusCode(403);
                    }
                }
            }
            // Example: LastRequest 10:00:00 and first Date 09:59:30 give -0.5 minutes, so the
            // batch is accepted. A Date of 09:58:50 gives about -1.17 and returns 409. A gap of
            // exactly one minute is also rejected.
            if (agent.LastRequest.HasValue && (firstmeasure.Date - agent.LastRequest.Value).TotalMinutes <= -1) // allow 1 minute delta 
            {
                log.Error("Failed to validate timestamp for agent: " + agent.Id);
                    
                log.Debug("Last request: " + agent.LastRequest.Value);
                log.Debug("Message date: " + firstmeasure.Date);
                    
                return Conflict(); // status 409 CONFLICT
            }
            // This is set only after all checks pass, so a rejected request leaves LastRequest
            // unchanged.
            agent.LastRequest = requestReceived;
            using (ServerMonitoringEntities db = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
            {
                db.SingleUpdate(agent);
                // The server row is saved by its own SaveChanges. If inserting the measures fails
                // afterwards, LastRequest has already moved forward.
                db.SaveChanges();
                // Double readings become decimal columns. A NaN or infinite reading makes this
                // conversion throw, which reaches the general catch and returns 500.
                db.Performance.AddRange(measure.Select(a => new Performance()
                {
                    CpuUsed = (decimal)a.Cpu,
                    MemoryUsed = (decimal)a.Memory,
                    DiskReadUsage = (decimal)a.DiskReadUsage,
                    DiskWriteUsage = (decimal)a.DiskWriteUsage,
                    Date = a.Date,
                    ServerId = a.ServerId
                }));
                db.SaveChanges();
            }

            // Alert checks use only the first measure; later measures in the batch are stored but
            // not passed to the helper.
            AlertNotificationHelper.SendCpuUsageAlertNotification(firstmeasure.ServerId, firstmeasure);
            AlertNotificationHelper.SendMemoryAlertNotification(firstmeasure.ServerId, firstmeasure);
            AlertNotificationHelper.SendDiskReadUsageAlertNotification(firstmeasure.ServerId, firstmeasure);
            AlertNotificationHelper.SendDiskWriteUsageAlertNotification(firstmeasure.ServerId, firstmeasure);
            return Ok();
        }
        catch (DbUpdateException ex)
        {
            // When present, the SQL Server error is the inner exception of the Entity Framework
            // update exception.
            SqlException sqlException = ex.InnerException as SqlException;
            if (sqlException != null)
            {
                if (sqlException.Number == 1105 /*Could not allocate space*/)
                {
                    log.Error("Db seems to be full ; trying to launch ServerMonitoring.Service if not up", sqlException);
                    // The service name is built from configuration plus a fixed suffix, and that
                    // service is asked to restart. The request still returns 500.
                    var serviceName = $"{Config.ServiceName}-Service";
                    Common.Utils.RestartService(serviceName);
                }
                else
                {
                    log.Error("Database error occurred", sqlException);
                }
            }
            else
            {
                log.Error("Database error occurred", ex);
            }
            return StatusCode(500);
        }
        catch (Exception ex)
        {
            log.Error("An error occurred while inserting perfomance counters");
            log.Error(ex);
            return StatusCode(500);
        }
    }

    [HttpPost]
    public IActionResult InsertDiskUsage([FromBody] SignedMessage request)
    {
        try
        {
            // Tuple element names do not exist at runtime, so Newtonsoft fills this tuple from
            // Item1 and Item2 JSON properties, not from Id and Measures.
            var messageTuple = JsonConvert.DeserializeObject<(short Id, List<DiskUsageMeasure> Measures)>(request.Message);
            List<DiskUsageMeasure> measures = messageTuple.Measures;
            short serverId = messageTuple.Id;
            var agent = DatabaseService.GetServer(serverId);
            if (agent == null)
            {
                log.Error("Failed to find agent with unique id: " + serverId);
                return Unauthorized();
            }
            if (agent.Certificate != null && agent.Certificate.Length > 0)
            {
                using (X509Certificate2 x509 = new X509Certificate2(agent.Certificate))
                {
                    Signing signing = new Signing(x509, request.Message);
                    if (signing.Verify(request.Signature) == false)
                    {
                        log.Error("Failed to validate signature from agent: " + serverId);
                        return StatusCode(403);
                    }
                }
            }
            // Each measure's per-disk dictionary is flattened into one row per disk, all sharing
            // that measure's Date. For example, two measures of three disks each give six rows.
            List<DiskUsage> diskUsage = new List<DiskUsage>();
            foreach (var measure in measures)
            {
                foreach (var key in measure.Measures)
                {
                    // Usage is narrowed to a byte, so only readings from 0 to 255 fit as sent.
                    diskUsage.Add(new DiskUsage()
                    {
                        Date = measure.Date,
                        DiskName = key.Key,
                        Usage = (byte)key.Value,
                        ServerId = serverId
                    });
                }
            }
            using (ServerMonitoringEntities db = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
            {
                db.DiskUsage.AddRange(diskUsage);
                db.SaveChanges();
                // Alerts are checked over every row of this request, after the rows have been
                // saved.
                AlertNotificationHelper.SendDiskUsedPercentAlertNotification(serverId, diskUsage);
            }
            return Ok();
        }
        catch (Exception ex)
        {
            // Any failure, including a malformed message or a missing Measures list, is logged and
            // answered with 500.
            log.Error("An error occurred while inserting disk usage", ex);
            return StatusCode(500);
        }
    }
}
