/*
 * Manages reusable step templates, limited to ADMIN callers, and copies a template into a
 * product's steps. Each action delegates to StepTemplateService and returns its result unchanged.
 * Exceptions from create and clone become a 400, and exceptions from lookup become a 404. Delete
 * reports absence through a false result.
 */
using zenneDex.Entities;
using zenneDex.Interfaces;
using zenneDex.Requests;
using zenneDex.Requests.StepTemplate;
using zenneDex.Responses;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace zenneDex.Controllers
{
    [ApiController]
    [Route("api/admin/[controller]")]
    [Authorize(Roles = "ADMIN")]
    public class StepTemplateController : ControllerBase
    {
        private readonly StepTemplateService _service;

        public StepTemplateController(StepTemplateService service)
        {
            _service = service;
        }

        [HttpPost]
        public async Task<IActionResult> Create([FromBody] CreateStepTemplateRequest request)
        {
            try
            {
                var template = await _service.CreateTemplateAsync(request);
                return Ok(template);
            }
            catch (Exception ex)
            {
                return BadRequest(new { error = ex.Message });
            }
        }

        [HttpPost("clone")]
        public async Task<IActionResult> CloneToProduct([FromBody] CloneStepTemplateRequest request)
        {
            try
            {
                // The service result is returned as-is. It is named step here because cloning
                // produces a product step from the template.
                var step = await _service.CloneTemplateToProductAsync(request);
                return Ok(step);
            }
            catch (Exception ex)
            {
                return BadRequest(new { error = ex.Message });
            }
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> GetById(long id)
        {
            try
            {
                var template = await _service.GetTemplateByIdAsync(id);
                return Ok(template);
            }
            catch (Exception ex)
            {
                // Any exception from the lookup is reported as 404, whatever its cause.
                return NotFound(new { error = ex.Message });
            }
        }

        [HttpGet]
        public async Task<IActionResult> GetAll()
        {
            // All templates are returned in one response, with no filter or paging.
            var templates = await _service.GetAllTemplatesAsync();
            return Ok(templates);
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(long id)
        {
            var result = await _service.DeleteTemplateAsync(id);
            if (!result) return NotFound(new { error = "Template not found" });
            return Ok(new { message = "Template deleted successfully" });
        }
    }
}
