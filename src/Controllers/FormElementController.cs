/*
 * Exposes admin HTTP endpoints that create, bulk-create, update, read and delete form elements.
 * Each endpoint hands the request straight to the injected FormElementService and turns the
 * outcome into a status code. Writes need the ADMIN or SUB_ADMIN role, while the two read
 * endpoints are open to anonymous callers. Exceptions from create, bulk create and update become
 * 400, exceptions from the single lookup become 404, and the step listing and delete catch
 * nothing.
 */
using zenneDex.Entities;
using zenneDex.Requests.FormElement;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace zenneDex.Controllers
{
    [ApiController]
    [Route("api/admin/[controller]")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class FormElementController : ControllerBase
    {
        private readonly FormElementService _service;

        public FormElementController(FormElementService service)
        {
            _service = service;
        }

        [HttpPost]
        public async Task<IActionResult> Create([FromBody] CreateFormElementRequest request)
        {
            // Any exception from the service, whatever its cause, is reported as 400 with only its
            // message in a JSON body, so service error text reaches the caller directly.
            try
            {
                FormElement element = await _service.CreateFormElementAsync(request);
                return Ok(element);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpPost("bulk")]
        public async Task<IActionResult> CreateBulk([FromBody] CreateFormElementsRequest request)
        {
            try
            {
                var elements = await _service.CreateFormElementsAsync(request);
                return Ok(elements);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> Update(long id, [FromBody] UpdateFormElementRequest request)
        {
            try
            {
                var element = await _service.UpdateFormElementAsync(id, request);
                return Ok(element);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpGet("{id}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetById(long id)
        {
            try
            {
                var element = await _service.GetFormElementByIdAsync(id);
                return Ok(element);
            }
            catch (Exception ex)
            {
                // Every failure here is reported as 404, not just a missing row.
                return NotFound(new { message = ex.Message });
            }
        }

        [HttpGet("step/{stepId}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetByStep(long stepId)
        {
            // There is no try/catch, so an exception here goes to the framework pipeline instead
            // of becoming a 400 or 404.
            var elements = await _service.GetFormElementsByStepIdAsync(stepId);
            return Ok(elements);
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(long id)
        {
            // A missing element is signalled by a false result rather than an exception;
            // exceptions are not caught here.
            var result = await _service.DeleteFormElementAsync(id);
            if (!result)
                return NotFound(new { message = "FormElement not found" });
            
            return Ok(new { message = "FormElement deleted successfully" });
        }
    }
}
