/*
 * Serves the SrvUser table over HTTP: one action lists every user's name, the other finds or
 * inserts a user by a posted name and returns its id. Each action opens and disposes its own
 * entity context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using log4net;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ServerMonitoring.Common;
using ServerMonitoring.Common.Entities.DataModels;
using ServerMonitoring.Common.Services;

namespace ServerMonitoring.WebApiCore.Controllers
{
    [Route("api/[controller]/[action]")]
    public class UserController : Controller
    {
        private static readonly ILog _log = LogManager.GetLogger("UserController");

        [HttpGet]
        public IEnumerable<SrvUser> GetUsers()
        {
            using (var entities = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
            {
                // ToList runs the query first, then each row is copied into a new SrvUser carrying
                // only Name, so Id and other columns return as defaults.
                return entities.SrvUser
                    .AsNoTracking()
                    .ToList()
                    .Select(u => new SrvUser
                    {
                        Name = u.Name
                    })
                    .ToList();
            }
        }

        [HttpPost]
        public int InsertUserAndGetId([FromBody]SignedMessage request)
        {
            try
            {
                var userName = JsonConvert.DeserializeObject<string>(request.Message);
                using (var _entities = new ServerMonitoringEntities(DatabaseService.EntityConnectionString))
                {
                    // SingleOrDefault throws when several rows share this name; a single match
                    // returns its id without writing anything.
                    var user = _entities.SrvUser.AsNoTracking().SingleOrDefault(u => u.Name.Equals(userName));
                    if (user != null)
                    {
                        return user.Id;
                    }

                    var srvUser =
                        new SrvUser
                        {
                            Name = userName
                        };

                    _entities.SrvUser.Add(srvUser);
                    _entities.SaveChanges();

                    // Id is read only after SaveChanges, so any store-generated key has been
                    // filled in.
                    return srvUser.Id;
                }
            }
            catch (Exception ex)
            {
                _log.Fatal("An error occurred while inserting user", ex);
                // Logged, then rethrown unchanged so the caller still sees the failure.
                throw;
            }
        }
    }
}
