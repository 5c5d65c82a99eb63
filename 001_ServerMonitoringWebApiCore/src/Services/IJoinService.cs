/*
 * Contract for handling a join request and producing an action result.
 */
using Microsoft.AspNetCore.Mvc;
using ServerMonitoring.Common;

namespace ServerMonitoring.WebApiCore.Services
{
    public interface IJoinService
    {
        IActionResult Join(JoinRequest joinRequest);
    }
}
