/*
 * Manages product steps. Create, bulk create, update and delete need ADMIN or SUB_ADMIN, while
 * reading one step or all steps of a product is open to anonymous callers. Every action forwards
 * to StepService and returns its result unchanged. Failed writes become a 400 with an error
 * object, and a failed single lookup becomes a 404. Delete reports absence through a false result
 * instead of an exception.
 */
using zenneDex.Entities;
using zenneDex.Interfaces;
using zenneDex.Requests;
using zenneDex.Requests.Step;
using zenneDex.Responses;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace zenneDex.Controllers
{
    [ApiController]
    [Route("api/admin/[controller]")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class StepController : ControllerBase
    {
        private readonly StepService _service;

        public StepController(StepService service)
        {
            _service = service;
        }

        [HttpPost]
        public async Task<IActionResult> Create([FromBody] CreateStepRequest request)
        {
            try
            {
                var step = await _service.CreateStepAsync(request);
                return Ok(step);
            }
            catch (Exception ex)
            {
                // Any exception, including one caused by a missing step, is reported as 400 with
                // its message.
                return BadRequest(new { error = ex.Message });
            }
        }

        /// <summary>
        /// The whole batch goes to the service in one call, and any exception from it yields a
        /// single 400.
        /// </summary>
        [HttpPost("bulk")]
        public async Task<IActionResult> CreateBulk([FromBody] CreateStepsRequest request)
        {
            try
            {
                var steps = await _service.CreateStepsAsync(request);
                return Ok(steps);
            }
            catch (Exception ex)
            {
                return BadRequest(new { error = ex.Message });
            }
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> Update(long id, [FromBody] UpdateStepRequest request)
        {
            try
            {
                var step = await _service.UpdateStepAsync(id, request);
                return Ok(step);
            }
            catch (Exception ex)
            {
                return BadRequest(new { error = ex.Message });
            }
        }

        /// <summary>
        /// AllowAnonymous overrides the class-level role rule for this read only.
        /// </summary>
        [HttpGet("{id}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetById(long id)
        {
            try
            {
                var step = await _service.GetStepByIdAsync(id);
                return Ok(step);
            }
            catch (Exception ex)
            {
                // Every exception from the lookup becomes 404, even one not caused by a missing
                // step.
                return NotFound(new { error = ex.Message });
            }
        }

        [HttpGet("product/{productId}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetByProduct(long productId)
        {
            // There is no try block here, so an exception from the service is not turned into an
            // error object by this action.
            var steps = await _service.GetStepsByProductIdAsync(productId);
            return Ok(steps);
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(long id)
        {
            var result = await _service.DeleteStepAsync(id);
            // False from the service means no step had this ID.
            if (!result) return NotFound(new { error = "Step not found" });
            return Ok(new { message = "Step deleted successfully" });
        }
    }
}
