/*
 * Reads the languages available for translation and the current translation setting, and replaces
 * the setting's active language tags. All three need ADMIN or SUB_ADMIN. Each action delegates to
 * TranslationService, and only the update checks its input and catches errors.
 */
using zenneDex.Entities;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace zenneDex.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class TranslationController : ControllerBase
    {
        private readonly TranslationService _translationService;

        public TranslationController(TranslationService translationService)
        {
            _translationService = translationService;
        }

        // --- GET AVAILABLE LANGUAGES LIST ---
        [HttpGet("available-languages")]
        public async Task<ActionResult<List<Language>>> GetAvailableLanguages()
        {
            var languages = await _translationService.GetAllAvailableLanguagesAsync();
            return Ok(languages);
        }

        // --- GET ACTIVE CONFIG SETTING ---
        [HttpGet("active-transaction-languages")]
        public async Task<ActionResult<TranslationSetting>> GetActiveConfig()
        {
            var setting = await _translationService.GetTranslationSettingAsync();
            return Ok(setting);
        }

        // --- UPDATE ACTIVE LANGUAGES ---
        [HttpPut("update-active-languages-translation")]
        public async Task<ActionResult<TranslationSetting>> UpdateActiveLanguages([FromBody] List<string> selectedTags)
        {
            // A null or empty tag list is refused with 400, so this endpoint cannot clear every
            // active language.
            if (selectedTags == null || !selectedTags.Any())
            {
                return BadRequest("At least one language tag must be provided.");
            }

            try
            {
                // The tags are passed exactly as sent, and the setting the service returns is the
                // reply.
                var updatedSetting = await _translationService.UpdateActiveLanguagesAsync(selectedTags);
                return Ok(updatedSetting);
            }
            catch (Exception e)
            {
                // Any failure during saving becomes a 500 with the exception message in the body.
                return StatusCode(500, $"Error saving configuration: {e.Message}");
            }
        }
    }
}
