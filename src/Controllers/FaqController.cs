/*
 * Admin and sub-admin CMS API for FAQs: list all, fetch one, fetch a page, create, update, delete,
 * and switch an FAQ's active status. Each action calls FaqService and maps the returned entities
 * to FaqResponse. A null or false result is answered with 404. No action catches exceptions, so
 * any exception goes to the framework's error handling.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using zenneDex.Services;
using zenneDex.Responses;
using zenneDex.Requests;

namespace zenneDex.Controllers
{
    [ApiController]
    [Route("api/v1/cms/faqs")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class FaqController : ControllerBase
    {
        private readonly FaqService _faqService;

        public FaqController(FaqService faqService)
        {
            _faqService = faqService;
        }

        [HttpGet]
        public async Task<ActionResult<List<FaqResponse>>> GetFaqs()
        {
            var faqs = await _faqService.GetAllFaqsAsync();
            var response = faqs.Select(FaqResponse.FromEntity).ToList();
            return Ok(response);
        }

        /// <summary>
        /// Because of the :int constraint, a non-numeric ID matches no route and gets a 404 from
        /// routing, not from this action.
        /// </summary>
        [HttpGet("get-by-id/{faqId:int}")]
        public async Task<ActionResult<FaqResponse>> GetFaqById(int faqId)
        {
            var faq = await _faqService.GetFaqByIdAsync(faqId);
            if (faq == null)
            {
                return NotFound($"FAQ with ID {faqId} not found.");
            }

            return Ok(FaqResponse.FromEntity(faq));
        }

        [HttpGet("get-faqs-paginated")]
        public async Task<ActionResult<PagedResult<FaqResponse>>> GetFaqsPaginated(
            [FromQuery] int page = 0,
            [FromQuery] int size = 5)
        {
            // The service pages the entities. Only the items are mapped to FaqResponse, while the
            // total count, current page and page size are copied unchanged, so the paging metadata
            // describes the same page.
            var pagedFaqs = await _faqService.GetFaqsPaginatedAsync(page, size);
            var responseItems = pagedFaqs.Items.Select(FaqResponse.FromEntity).ToList();
            var pagedResponse = new PagedResult<FaqResponse>(
                responseItems,
                pagedFaqs.TotalCount,
                pagedFaqs.CurrentPage,
                pagedFaqs.PageSize
            );
            return Ok(pagedResponse);
        }

        [HttpPost]
        public async Task<ActionResult<FaqResponse>> CreateFaq([FromBody] CreateFaqRequest request)
        {
            var faq = await _faqService.CreateFaqAsync(request);
            // CreatedAtAction returns 201 with a Location header built from the GetFaqs route.
            // That route is the full FAQ list, not the new FAQ's own URL.
            return CreatedAtAction(nameof(GetFaqs), FaqResponse.FromEntity(faq));
        }

        [HttpPut("{faqId:int}")]
        public async Task<ActionResult<FaqResponse>> UpdateFaq(int faqId, [FromBody] UpdateFaqRequest request)
        {
            var updatedFaq = await _faqService.UpdateFaqAsync(faqId, request);
            if (updatedFaq == null)
            {
                return NotFound($"FAQ with ID {faqId} not found.");
            }

            return Ok(FaqResponse.FromEntity(updatedFaq));
        }

        [HttpDelete("{faqId:int}")]
        public async Task<IActionResult> DeleteFaq(int faqId)
        {
            var deleted = await _faqService.DeleteFaqAsync(faqId);
            if (!deleted)
            {
                return NotFound($"FAQ with ID {faqId} not found.");
            }

            // A successful delete returns 204 with no body.
            return NoContent();
        }

        [HttpPatch("{faqId:int}/status")]
        public async Task<ActionResult<FaqResponse>> ToggleFaqStatus(int faqId, [FromBody] ToggleFaqStatusRequest request)
        {
            // Only the Active value from the body is passed on. The FAQ's new state comes back
            // from the service and is returned to the caller.
            var toggledFaq = await _faqService.ToggleFaqStatusAsync(faqId, request.Active);
            if (toggledFaq == null)
            {
                return NotFound($"FAQ with ID {faqId} not found.");
            }

            return Ok(FaqResponse.FromEntity(toggledFaq));
        }
    }
}
