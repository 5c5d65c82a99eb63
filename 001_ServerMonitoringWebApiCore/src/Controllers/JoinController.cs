/*
 * Exposes POST api/Join/Join. It hands the agent's join request from the request body to the
 * injected join service and returns that service's result unchanged.
 */
using Microsoft.AspNetCore.Mvc;
using ServerMonitoring.Common;
using ServerMonitoring.WebApiCore.Services;

namespace ServerMonitoring.WebApiCore.Controllers
{
    [Route("api/[controller]/[action]")]
    public class JoinController : Controller
    {
        private readonly IJoinService _joinService;

        public JoinController(IJoinService joinService)
        {
            _joinService = joinService;
        }

        [HttpPost]
        public IActionResult Join([FromBody] JoinRequest joinRequest)
        {
            return _joinService.Join(joinRequest);
        }
    }
}
