/*
 * Serves the payment endpoints under api/Payment: reading, listing, adding, deleting and changing
 * the status of payments, and starting a Thawani checkout for an order. Each action hands its work
 * to IPaymentService and turns the result into a status code: a null payment or a false delete
 * result becomes 404, and exceptions become 400 or 500. The class admits ADMIN, SUB_ADMIN and
 * USER, while listing, deleting and status changes are limited to the two staff roles.
 */
using zenneDex.Entities;
using zenneDex.Requests;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using zenneDex.Utils;
namespace zenneDex.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize(Roles = "ADMIN,SUB_ADMIN,USER")]
public class PaymentController : ControllerBase
{
    private readonly IPaymentService _paymentService;
    private readonly ThawaniServices _thawaniServices;

    public PaymentController(IPaymentService paymentService, ThawaniServices thawaniServices)
    {
        _paymentService = paymentService;
        _thawaniServices = thawaniServices;
    }

    [HttpGet("get-payment-by-id/{id}")]
    public async Task<IActionResult> GetById(long id)
    {
        // A missing payment skips the ownership check and falls through to 404.
        var payment = await _paymentService.GetPaymentById(id);
        // A USER reads the payments of their own orders only.
        if (payment is not null && !User.IsOwnerOrStaff(payment.Order.UserId))
            return Forbid();
        return payment is not null ? Ok(payment) : NotFound();
    }

    [HttpGet("all-payments-list")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public async Task<IActionResult> GetAll()
    {
        var payments = await _paymentService.GetAllPayments();
        return Ok(payments);
    }

    [HttpPost("add-payment")]
    public async Task<IActionResult> Add([FromBody] PaymentRequest req)
    {
        // An OrderId of 0 or below is rejected before the service is called; any exception the
        // service throws afterwards comes back as 400 with its message.
        if (req.OrderId <= 0)
            return BadRequest(new { error = "OrderId is required and must be greater than 0" });

        try
        {
            var payment = await _paymentService.AddPaymentToOrder(req.OrderId, req.Amount, req.Discount, req.Currency);
            return Ok(payment);
        }
        catch (Exception ex)
        {
            return BadRequest(new { error = ex.Message });
        }
    }

    [HttpDelete("delete-payment{id}")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public async Task<IActionResult> Delete(long id)
    {
        var result = await _paymentService.DeletePayment(id);
        // A false result from the service maps to 404, and a true result maps to 204 with no body.
        return !result ? NotFound() : NoContent();
    }

    [HttpPatch("update-payment-status/{id}")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public async Task<IActionResult> UpdateStatus(long id, [FromBody] PaymentStatus status)
    {
        // The body carries a bare PaymentStatus value rather than an object.
        var updatedPayment = await _paymentService.UpdateStatus(id, status);
        if (updatedPayment is null)
        {
            return NotFound(new { message = $"Payment with ID {id} not found." });
        }
        return Ok(updatedPayment);
    }
    
    [HttpPost("thawani-pay-order")]
    public async Task<IActionResult> InitiateOrderPayment([FromBody] ThawaniOrderPaymentRequest request)
    {
        if (request.OrderId <= 0) return BadRequest("A valid Order ID is required.");

        try
        {
            // If UnitAmount is null, reading Value throws inside the try block, so that request
            // ends in the general catch and returns 500. An HttpRequestException is caught first
            // and returns 400 marked as a Thawani provider error.
            var redirectUrl = await _paymentService.PayOrderWithThawani(request.OrderId, request.UnitAmount!.Value, request.SuccessUrl, request.CancelUrl);
            return Ok(new { redirectUrl });
        }
        catch (HttpRequestException ex) { return StatusCode(400, new { detail = "Thawani Provider Error", message = ex.Message }); }
        catch (Exception ex) { return StatusCode(500, new { message = ex.Message }); }
    }
}
