using log4net;
using Microsoft.AspNetCore.Mvc;

namespace ServerMonitoring.WebApiCore.Controllers;

[Route("api/[controller]/[action]")]
public class ServerController : Controller
{
    private static readonly ILog log = LogManager.GetLogger("ServerController");

}
