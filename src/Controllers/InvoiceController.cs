/*
 * Serves invoice endpoints to the ADMIN, SUB_ADMIN and USER roles, delegating creation, lookup,
 * paging, deletion and statistics to InvoiceService. Nothing is caught here, so service exceptions
 * pass to the framework. Absence is signalled by a null invoice or a false delete result, and both
 * map to 404.
 */
using zenneDex.Entities;
using zenneDex.Requests;
using zenneDex.Responses;
using zenneDex.Services;

namespace zenneDex.Controllers;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

[ApiController]
[Route("api/[controller]")]
[Authorize(Roles = "ADMIN,SUB_ADMIN,USER")]
public class InvoiceController : ControllerBase
{
    private readonly InvoiceService _invoiceService;

    public InvoiceController(InvoiceService invoiceService)
    {
        _invoiceService = invoiceService;
    }

    [HttpPost]
    public async Task<ActionResult<Invoice>> Create(InvoiceRequest request)
    {
        Invoice invoice = await _invoiceService.CreateInvoiceAsync(request);
        // Responds 201 with a Location header built from the GetById route and the new invoice's
        // Id, so GetById's route and parameter name must stay in step.
        return CreatedAtAction(nameof(GetById), new { id = invoice.Id }, invoice);
    }

    [HttpGet("{id}")]
    public async Task<ActionResult<Invoice>> GetById(long id)
    {
        Invoice? invoice = await _invoiceService.GetByIdAsync(id);
        if (invoice == null)
            return NotFound();

        return Ok(invoice);
    }

    /// <summary>
    /// Page defaults to 0 and size to 10. These values and the optional userId go to the service
    /// unchecked, so range handling is left to it.
    /// </summary>
    [HttpGet("get-all-invoices-pg")]
    public async Task<ActionResult<PagedResult<Invoice>>> GetAll(
        [FromQuery] int page = 0,
        [FromQuery] int size = 10,
        [FromQuery] long? userId = null)
    {
        PagedResult<Invoice> result = await _invoiceService.GetPagedInvoicesAsync(page, size, userId);
        return Ok(result);
    }

    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(long id)
    {
        bool result = await _invoiceService.DeleteInvoiceAsync(id);
        if (!result)
            return NotFound();

        // A successful delete returns 204 with no body.
        return NoContent();
    }

    [HttpGet("invoices-stats")]
    public async Task<ActionResult<InvoiceStatsResponse>> GetStats([FromQuery] long? userId = null)
    {
        InvoiceStatsResponse stats = await _invoiceService.GetInvoiceStatsAsync(userId);
        return Ok(stats);
    }
}
