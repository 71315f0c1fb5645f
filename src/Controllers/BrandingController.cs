/*
 * Serves the platform's branding settings: colours, platform name and email, logo and favicon. Any
 * caller may read them, while changes need the ADMIN or SUB_ADMIN role. GET and PUT both copy the
 * settings' fields one by one into a BrandingSettingsRequest object, which is sent back as the
 * response body. The logo and favicon uploads first save the file, then read the current settings,
 * attach the file and save the settings again, in that order.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using zenneDex.Entities;
using zenneDex.Interfaces;
using zenneDex.Services;
using zenneDex.Requests;
using zenneDex.Responses;
using Microsoft.AspNetCore.Authorization;

namespace zenneDex.Controllers
{
    /// <summary>
    /// AllowAnonymous on GetBrandingSettings overrides this class-level role check for that action
    /// only.
    /// </summary>
    [ApiController]
    [Route("api/v1/cms/branding")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class BrandingController : ControllerBase
    {
        private readonly BrandingColorService _brandingService;
        private readonly IFileStorageService _fileStorageService;

        public BrandingController(BrandingColorService brandingService, IFileStorageService fileStorageService)
        {
            _brandingService = brandingService;
            _fileStorageService = fileStorageService;
        }

        // GET: api/v1/cms/branding
        [HttpGet]
        [AllowAnonymous]
        public async Task<ActionResult<BrandingSettingsRequest>> GetBrandingSettings()
        {
            // Only the fields copied here reach the client; a new settings field would also need
            // adding here and in the PUT mapping.
            var settings = await _brandingService.GetBrandingSettingsAsync();
            var response = new BrandingSettingsRequest
            {
                PrimaryColor = settings.PrimaryColor,
                SecondaryColor = settings.SecondaryColor,
                AccentColor = settings.AccentColor,
                ButtonColor = settings.ButtonColor,
                HeaderColor = settings.HeaderColor,
                PlatformName = settings.PlatformName,
                PlatformEmail = settings.PlatformEmail,
                Logo = settings.Logo,
                Favicon = settings.Favicon
            };
            return Ok(response);
        }

        // PUT: api/v1/cms/branding
        [HttpPut]
        public async Task<ActionResult<BrandingSettingsRequest>> UpdateBrandingSettings(
            [FromBody] UpdateBrandingSettingsRequest request
        )
        {
            // The response uses the same field mapping as the GET action, so clients receive the
            // same shape after an update.
            var updatedSettings = await _brandingService.UpdateBrandingSettingsAsync(request);
            var response = new BrandingSettingsRequest
            {
                PrimaryColor = updatedSettings.PrimaryColor,
                SecondaryColor = updatedSettings.SecondaryColor,
                AccentColor = updatedSettings.AccentColor,
                ButtonColor = updatedSettings.ButtonColor,
                HeaderColor = updatedSettings.HeaderColor,
                PlatformName = updatedSettings.PlatformName,
                PlatformEmail = updatedSettings.PlatformEmail,
                Logo = updatedSettings.Logo,
                Favicon = updatedSettings.Favicon
            };
            return Ok(response);
        }

        // POST: api/v1/cms/branding/upload/logo
        [HttpPost("upload/logo")]
        public async Task<ActionResult<FileUploadResponse>> UploadLogo(IFormFile logo)
        {
            // A null or empty upload is rejected with 400 before anything is stored.
            if (logo == null || logo.Length == 0)
                return BadRequest("A file is required.");

            try
            {
                // Logo files are stored under "logos"; the settings are read only after the save
                // succeeds, so a storage failure leaves the branding untouched.
                var fileModel = await _fileStorageService.SaveFileAsync(logo, "logos");

                // Retrieve existing branding settings, update logo, and save
                var brandingSettings = await _brandingService.GetBrandingSettingsAsync();
                // The logo is set on the settings that were just read, so the following save
                // writes back the other values as they were read.
                brandingSettings.SetLogo(fileModel);
                await _brandingService.SaveBrandingSettingsAsync(brandingSettings);

                var response = new FileUploadResponse(fileModel);
                return Ok(response);
            }
            catch (Exception ex)
            {
                // Failures in saving the file or the settings are returned as a 500 that includes
                // the exception message.
                return StatusCode(500, $"Something went wrong during logo upload: {ex.Message}");
            }
        }

        // POST: api/v1/cms/branding/upload/favicon
        [HttpPost("upload/favicon")]
        public async Task<ActionResult<FileUploadResponse>> UploadFavicon(IFormFile favicon)
        {
            if (favicon == null || favicon.Length == 0)
                return BadRequest("A file is required.");

            try
            {
                // Same sequence as UploadLogo, but the file is stored under "favicons".
                var fileModel = await _fileStorageService.SaveFileAsync(favicon, "favicons");

                // Retrieve existing branding settings, update favicon, and save
                var brandingSettings = await _brandingService.GetBrandingSettingsAsync();
                // Only the favicon is set on the freshly read settings before they are saved.
                brandingSettings.SetFavicon(fileModel);
                await _brandingService.SaveBrandingSettingsAsync(brandingSettings);

                var response = new FileUploadResponse(fileModel);
                return Ok(response);
            }
            catch (Exception ex)
            {
                // Any exception in this sequence becomes a 500 that includes the exception
                // message.
                return StatusCode(500, $"Something went wrong during favicon upload: {ex.Message}");
            }
        }
    }
}
