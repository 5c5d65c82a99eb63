/*
 * Serves the process catalogue to agents and records which processes run on each server. The two
 * GET actions read the Process table. InsertProcessAndGetId returns the id of a process matched by
 * name and display name; when none matches, it creates one with a blacklist flag taken from
 * advisory files. The use-of-process actions store one sample or a list. Each POST action finds
 * the server and verifies the signature when a certificate is stored. The use-of-process actions
 * also reject stale timestamps and move LastRequest forward. Exceptions caught in the POST actions
 * are logged and rethrown rather than turned into a status code.
 */
using log4net;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using ServerMonitoring.Common;
using ServerMonitoring.Common.Entities.DataModels;
using System.Data.Entity;
using ServerMonitoring.Common.Models;
using ServerMonitoring.Common.Services;
using System.Data.Entity.Validation;

namespace ServerMonitoring.WebApiCore.Controllers;

[Route("api/[controller]/[action]")]
public class ProcessController : Controller
{
    private static readonly ILog log = LogManager.GetLogger("ProcessController");

    [HttpGet]
    public IEnumerable<ProcessDto> GetProcesses()
    {
        using (ServerMonitoringEntities db = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
        {
            // The whole table is loaded without change tracking and projected in memory. Only Name
            // and DisplayName are returned, not Id or the blacklist flag.
            return db.Process.AsNoTracking().ToList().Select(a => new ProcessDto()
            {
                Name = a.Name,
                DisplayName = a.DisplayName,
            }).ToList();
        }
    }

    [HttpGet]
    public IEnumerable<string> GetBlacklistedProcesses()
    {
        using (ServerMonitoringEntities db = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
        {
            // The filter runs after ToList, so every process row is read and IsBlacklisted is
            // tested in memory.
            return db.Process.AsNoTracking().ToList().Where(a => a.IsBlacklisted).Select(a => a.Name).ToList();
        }
    }

    [HttpPost]
    public ActionResult<int> InsertProcessAndGetId([FromBody] SignedMessage request)
    {
        // This runs outside the try, so a malformed message throws without going through the
        // logging below.
        var processDto = JsonConvert.DeserializeObject<ProcessDto>(request.Message);
        try
        {
            using (ServerMonitoringEntities db = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
            {
                // Here ProcessDto.Id holds the server id, not a process id; it is used only to
                // find the sending server.
                var server = db.Server.AsNoTracking().FirstOrDefault(a => a.Id == processDto.Id);
                if (server == null)
                {
                    log.Error("Failed to find agent with unique id: " + processDto.Id);
                    return Unauthorized();
                }
                if (server.Certificate != null && server.Certificate.Length > 0)
                {
                    using (X509Certificate2 x509 = new X509Certificate2(server.Certificate))
                    {
                        Signing signing = new Signing(x509, request.Message);
                        if (signing.Verify(request.Signature) == false)
                        {
                            log.Error("Failed to validate signature from agent: " + processDto.Id);
                            return StatusCode(403);
                        }
                    }
                }
                // Null and empty display names count as equal, so the same name reported once with
                // null and once with "" maps to one row. SingleOrDefault throws if two rows match,
                // which reaches the general catch.
                var process = db.Process.AsNoTracking().SingleOrDefault(p => p.Name.Equals(processDto.Name) && (p.DisplayName ?? "").Equals(processDto.DisplayName ?? ""));
                if (process != null)
                {
                    // An existing process returns its id without reading the blacklist files or
                    // writing to the database.
                    return process.Id;
                }
                bool isProcessBlacklisted = false;
                try
                {
                    // Both advisory files are read from the parent of the application directory.
                    // If either read fails, the exception skips the assignment, so the process is
                    // stored as not blacklisted.
                    var advisedBlacklistedProcessList = System.IO.File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "..", "AdvisedBlacklistedProcesses.ini")).ToList();
                    advisedBlacklistedProcessList.AddRange(System.IO.File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "..", "AdvisedLinuxBlacklistedProcesses.ini")).ToList());
                    // An entry matches exactly, or as a prefix when it ends with an asterisk. For
                    // example, "chrome*" becomes the prefix "chrome" and matches "chrome_helper".
                    // A lone "*" gives an empty prefix and matches every name. Both comparisons
                    // are case-sensitive.
                    isProcessBlacklisted = advisedBlacklistedProcessList.Contains(processDto.Name) || advisedBlacklistedProcessList.Any(a => a.EndsWith("*") && processDto.Name.StartsWith(a[..(a.Length-1)]));
                }
                catch (Exception ex)
                {
                    log.Error($"Could not find AdvisedBlacklistedProcesses.ini file. Cannot know if process {processDto.Name} should be blacklisted", ex);
                }
                process = new Common.Entities.DataModels.Process()
                {
                    Name = processDto.Name,
                    DisplayName = processDto.DisplayName,
                    IsBlacklisted = isProcessBlacklisted
                };
                db.Process.Add(process);
                // Id is read only after SaveChanges has written the row, so the key set for it can
                // be returned to the agent.
                db.SaveChanges();
                return process.Id;
            }
        }
        catch (DbEntityValidationException dbEx)
        {
            log.Fatal($"An error occurred while inserting processus data (process name = {processDto.Name} ; process displayname = {processDto.DisplayName}", dbEx);
            // Each failing entity and each property error is logged on its own line before
            // rethrowing, since the exception message alone does not list them.
            foreach (var validationErrors in dbEx.EntityValidationErrors)
            {
                log.Fatal($"Entity of type \"{validationErrors.Entry.Entity.GetType().Name}\" in state \"{validationErrors.Entry.State}\" has the following validation errors:");
                foreach (var validationError in validationErrors.ValidationErrors)
                {
                    log.Fatal($"- Property: \"{validationError.PropertyName}\", Error: \"{validationError.ErrorMessage}\"");
                }
            }
            // The exception is rethrown, so the framework builds the error response; this action
            // sets no status itself.
            throw;
        }
        catch (Exception ex)
        {
            log.Fatal("An error occurred while inserting processus data", ex);
            throw;
        }
    }

    [HttpPost]
    public IActionResult InsertUseOfProcess([FromBody] SignedMessage request)
    {
        try
        {
            // The time is taken before the checks, so LastRequest reflects when the sample
            // arrived.
            DateTime requestReceived = DateTime.UtcNow;
            UseOfProcessDto useProcess = JsonConvert.DeserializeObject<UseOfProcessDto>(request.Message);
            var server = DatabaseService.GetServer(useProcess.ServerId);
            if (server == null)
            {
                log.Error("Failed to find agent with unique id: " + useProcess.ServerId);
                return Unauthorized();
            }
            if (server.Certificate != null && server.Certificate.Length > 0)
            {
                using (X509Certificate2 x509 = new X509Certificate2(server.Certificate))
                {
                    Signing signing = new Signing(x509, request.Message);
                    if (signing.Verify(request.Signature) == false)
                    {
                        log.Error("Failed to validate signature from agent: " + useProcess.ServerId);
                        return StatusCode(403);
                    }
                }
            }
            if (server.LastRequest.HasValue)
            {
                // Unlike the batch actions, there is no tolerance here: a sample dated even one
                // second before LastRequest gets a 409.
                if (DateTime.Compare(useProcess.Date, server.LastRequest.Value) < 0)
                {
                    log.Error("Failed to validate timestamp from agent: " + useProcess.ServerId); 
                    log.Debug("Last request: " + server.LastRequest.Value);
                    log.Debug("Message date: " + useProcess.Date);
                    
                    return Conflict(); // status 409 CONFLICT
                }
            }
            // This is changed only after the signature and timestamp checks pass.
            server.LastRequest = requestReceived;
            using (ServerMonitoringEntities db = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
            {
                // The server update and the new sample share one context and the single
                // SaveChanges below.
                db.SingleUpdate(server);
                // CPU and memory values are stored as received here; the list action replaces NaN
                // and infinity with zero instead.
                db.UseOfProcess.Add(new Common.Entities.DataModels.UseOfProcess()
                {
                    Date = useProcess.Date,
                    ProcessId = useProcess.ProcessId,
                    ServerId = useProcess.ServerId,
                    SessionStateId = (byte)useProcess.SessionStateId,
                    UserId = useProcess.UserId,
                    SessionId = useProcess.SessionId,
                    CpuUsage = useProcess.CpuUsed,
                    MemoryUsage = useProcess.MemoryUsed,
                    BytesInPerSecond = useProcess.BytesIn,
                    BytesOutPerSecond = useProcess.BytesOut,
                });
                db.SaveChanges();
            }
            return Ok();
        }
        catch (Exception ex)
        {
            log.Fatal("An error occurred while inserting processus data", ex);
            throw;
        }
    }

    [HttpPost]
    public IActionResult InsertUsesOfProcess([FromBody] SignedMessage request)
    {
        try
        {
            DateTime requestReceived = DateTime.UtcNow;
            var useProcesses = JsonConvert.DeserializeObject<List<UseOfProcessDto>>(request.Message);
            // The keep-alive returns before any lookup, so it needs no valid signature and does
            // not update LastRequest.
            if (!useProcesses.Any()) // empty message = empty task list in Agent to maintain Connection alive
            {
                return Ok();
            }
            // The first element's ServerId authenticates the whole list.
            var server = DatabaseService.GetServer(useProcesses[0].ServerId);
            if (server == null)
            {
                log.Error("Failed to find agent with unique id: " + useProcesses[0].ServerId);
                return Unauthorized();
            }
            if (server.Certificate != null && server.Certificate.Length > 0)
            {
                using (X509Certificate2 x509 = new X509Certificate2(server.Certificate))
                {
                    Signing signing = new Signing(x509, request.Message);
                    if (signing.Verify(request.Signature) == false)
                    {
                        log.Error("Failed to validate signature from agent: " + useProcesses[0].ServerId);
                        return StatusCode(403);
                    }
                }
            }            
            if (server.LastRequest.HasValue)
            {
                // REMARK - WE SUPPOSE HERE THAT ALL USE OF PROCESS USE SAME TIMESTAMP (date), so we just use first one
                if ((useProcesses[0].Date - server.LastRequest.Value).TotalMinutes <= -1) // allow 1 minute delta
                {
                    log.Error("Failed to validate timestamp from agent: " + useProcesses[0].ServerId);
                    log.Debug("Last request: " + server.LastRequest.Value);
                    log.Debug("Message date: " + useProcesses[0].Date);
                    
                    return Conflict(); // status 409 CONFLICT
                }
            }
            server.LastRequest = requestReceived;
            using (ServerMonitoringEntities db = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
            {
                db.SingleUpdate(server);
                // A NaN or infinite CPU or memory reading is stored as 0; for example, a CpuUsed
                // of NaN becomes 0f. Finite values pass through unchanged.
                db.UseOfProcess.AddRange(useProcesses.Select(a => new Common.Entities.DataModels.UseOfProcess()
                {
                    Date = a.Date,
                    ProcessId = a.ProcessId,
                    ServerId = a.ServerId,
                    SessionStateId = (byte)a.SessionStateId,
                    UserId = a.UserId,
                    SessionId = a.SessionId,
                    CpuUsage = float.IsInfinity(a.CpuUsed) || float.IsNaN(a.CpuUsed) ? 0f : a.CpuUsed,
                    MemoryUsage = float.IsInfinity(a.MemoryUsed) || float.IsNaN(a.MemoryUsed) ? 0f : a.MemoryUsed,
                    BytesInPerSecond = a.BytesIn,
                    BytesOutPerSecond = a.BytesOut,
                }));
                db.SaveChanges();
            }
            return Ok();
        }
        catch (Exception ex)
        {
            log.Fatal("An error occurred while inserting processus data", ex);
            throw;
        }
    }
}
