/*
 * Gives admin endpoints for the options of form elements, mirroring the form element controller:
 * create one, create in bulk, update, fetch by id, list by parent element, and delete. All work is
 * passed to FormElementOptionService, and the controller maps results to responses. ADMIN or
 * SUB_ADMIN is required except on the two anonymous reads. Caught exceptions become 400 on writes
 * and 404 on single lookup, with the message echoed back.
 */
using zenneDex.Entities;
using zenneDex.Requests.FormElementOption;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace zenneDex.Controllers
{
    [ApiController]
    [Route("api/admin/[controller]")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class FormElementOptionController : ControllerBase
    {
        private readonly FormElementOptionService _service;

        public FormElementOptionController(FormElementOptionService service)
        {
            _service = service;
        }

        [HttpPost]
        public async Task<IActionResult> Create([FromBody] CreateFormElementOptionRequest request)
        {
            try
            {
                FormElementOption option = await _service.CreateOptionAsync(request);
                return Ok(option);
            }
            catch (Exception ex)
            {
                // The exception message is returned as is in a message field, and every exception
                // type maps to the same 400.
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpPost("bulk")]
        public async Task<IActionResult> CreateBulk([FromBody] CreateFormElementOptionsRequest request)
        {
            try
            {
                // The whole bulk request goes to the service in one call, so any thrown error
                // yields a single 400 for the batch.
                var options = await _service.CreateOptionsAsync(request);
                return Ok(options);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> Update(long id, [FromBody] UpdateFormElementOptionRequest request)
        {
            try
            {
                var option = await _service.UpdateOptionAsync(id, request);
                return Ok(option);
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
                var option = await _service.GetOptionByIdAsync(id);
                return Ok(option);
            }
            catch (Exception ex)
            {
                // Any exception from the lookup, not only a missing option, is answered with 404.
                return NotFound(new { message = ex.Message });
            }
        }

        [HttpGet("element/{formElementId}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetByFormElement(long formElementId)
        {
            // Uncaught exceptions here surface through the framework rather than as a JSON
            // message.
            var options = await _service.GetOptionsByFormElementIdAsync(formElementId);
            return Ok(options);
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(long id)
        {
            // The service reports a missing option by returning false, which becomes 404 with a
            // fixed message.
            var result = await _service.DeleteOptionAsync(id);
            if (!result)
                return NotFound(new { message = "Option not found" });
            
            return Ok(new { message = "Option deleted successfully" });
        }
    }
}
