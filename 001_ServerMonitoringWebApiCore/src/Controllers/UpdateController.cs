/*
 * Decides whether an agent should update by comparing the version string it posts with the file
 * version of Setup-Agent.exe in the configured setup folder. Any difference, older or newer,
 * returns true.
 */
using System;
using System.Diagnostics;
using System.IO;
using log4net;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ServerMonitoring.Common;
using ServerMonitoring.WebApiCore.Services;

namespace ServerMonitoring.WebApiCore.Controllers
{
    [Route("api/[controller]/[action]")]
    public class UpdateController : Controller
    {
        private static readonly ILog _log = LogManager.GetLogger("UpdateController");

        [HttpPost]
        public bool CanUpdate([FromBody]SignedMessage request)
        {
            var versionOfAgent = JsonConvert.DeserializeObject<string>(request.Message);

            _log.Debug("version of Agent : " + versionOfAgent);

            var filePath = (Path.Combine(Config.SetupAgentPath, "Setup-Agent.exe"));
            var versionInfo = FileVersionInfo.GetVersionInfo(filePath);

            var versionOfServerMonitoring = versionInfo.FileVersion.Trim();
            _log.Debug("version of Server Monitoring : " + versionOfServerMonitoring);

            // The comparison is exact string inequality, so "1.2" against "1.2.0" counts as
            // different and an update is offered.
            return versionOfAgent != versionOfServerMonitoring;
        }
    }
}
