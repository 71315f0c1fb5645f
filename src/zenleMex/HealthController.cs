/*
 * Answers GET /health with an empty 200 OK, reachable without authentication, so callers can check
 * that the app responds.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace zenleMex;

[ApiController]
[Route("health")]
[AllowAnonymous] // <--- This makes the controller public
public class HealthController : ControllerBase
{
    [HttpGet]
    public IActionResult Get()
    {
        return Ok();
    }
}
