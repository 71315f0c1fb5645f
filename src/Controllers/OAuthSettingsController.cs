/*
 * Lets ADMIN and SUB_ADMIN users read and change two separate settings records under one route.
 * Sign-in provider settings go through OAuthSettingsService, and report mailing settings go
 * through ReportSettingsService. The GET endpoints call get-or-create and get-or-initialize
 * methods, so a first read can return a newly made record rather than 404.
 */
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace zenneDex.Controllers;

[Authorize(Roles = "ADMIN,SUB_ADMIN")]
[ApiController]
[Route("api/admin/oauth-settings")]
public class OAuthSettingsController : ControllerBase
{
    private readonly OAuthSettingsService _settingsService;
    private readonly ReportSettingsService _reportService;

    public OAuthSettingsController(OAuthSettingsService settingsService, ReportSettingsService reportService)
    {
        _settingsService = settingsService;
        _reportService = reportService;
    }

    [HttpGet]
    public async Task<ActionResult<OAuthSettings>> GetSettings()
    {
        var settings = await _settingsService.GetOrCreateSettingsAsync();
        return Ok(settings);
    }

    [HttpPut]
    public async Task<ActionResult<OAuthSettings>> UpdateSettings([FromBody] OAuthSettingsDto dto)
    {
        var updatedSettings = await _settingsService.UpdateSettingsAsync(dto);
        return Ok(updatedSettings);
    }
    
    [HttpGet("report-mails-settings")]
    public async Task<ActionResult<ReportSettings>> GetReportsMailingSettings()
    {
        var settings = await _reportService.GetOrInitializeSettingsAsync();
        return Ok(settings);
    }

    /// <summary>
    /// PATCH binds a whole ReportSettings entity from the body and passes it on unchanged, so how
    /// absent fields are treated depends on UpdateSettingsAsync.
    /// </summary>
    [HttpPatch("report-mails-settings")]
    public async Task<ActionResult<ReportSettings>> UpdateReportsMailingSettings(
        [FromBody] ReportSettings request)
    {
        var updated = await _reportService.UpdateSettingsAsync(request);
        return Ok(updated);
    }

}
