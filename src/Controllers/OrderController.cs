/*
 * Exposes order endpoints to admins, sub-admins and users and leaves the data work to
 * OrderService. Access to a single order or an address change depends on User.IsOwnerOrStaff and
 * the order's UserId, and a USER's list is forced to their own id. Update, delete and status
 * change carry a stricter attribute.
 */
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Requests;
using zenneDex.Responses;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using zenneDex.Utils;

namespace zenneDex.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN,USER")]
    public class OrderController : ControllerBase
    {
        private readonly OrderService _orderService;

        public OrderController(OrderService orderService)
        {
            _orderService = orderService;
        }

        [HttpPost]
        public async Task<ActionResult<Order>> Create(OrderRequest request)
        {
            var order = await _orderService.CreateOrderAsync(request);
            return CreatedAtAction(nameof(GetById), new { id = order.Id }, order);
        }

        [HttpGet("{id}")]
        public async Task<ActionResult<Order>> GetById(long id)
        {
            var order = await _orderService.GetByIdAsync(id);
            if (order == null) return NotFound();
            // The order is fetched before the access check, so an unknown id gives 404 and an
            // existing order the caller may not see gives 403.
            if (!User.IsOwnerOrStaff(order.UserId)) return Forbid();
            return Ok(order);
        }

        [HttpGet("get-all-orders-pg")]
        public async Task<ActionResult<PagedResult<Order>>> GetAll(
      [FromQuery] int page = 0,
      [FromQuery] int size = 5,
      [FromQuery] long? userId = null, // Added userId filter
      [FromQuery] OrderStatus? status = null) // Added status filter
        {
            // A USER lists their own orders only.
            if (User.IsInRole("USER")) userId = long.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier)!);
            // For a USER, userId is replaced by the NameIdentifier claim parsed as long, so asking
            // for userId 42 still returns only their own orders; a missing or non-numeric claim
            // makes long.Parse throw.
            var result = await _orderService.GetPagedOrdersAsync(page, size, userId, status);
            return Ok(result);
        }

        /// <summary>
        /// A method-level Authorize adds to the class one, so both must pass and a USER is refused
        /// here.
        /// </summary>
        [HttpPut("{id}")]
        [Authorize(Roles = "ADMIN,SUB_ADMIN")]
        public async Task<ActionResult<Order>> Update(long id, OrderUpdateRequest request)
        {
            var updatedOrder = await _orderService.UpdateOrderAsync(id, request);
            if (updatedOrder == null) return NotFound();
            return Ok(updatedOrder);
        }

        [HttpDelete("{id}")]
        [Authorize(Roles = "ADMIN,SUB_ADMIN")]
        public async Task<IActionResult> Delete(long id)
        {
            var result = await _orderService.DeleteOrderAsync(id);
            if (!result) return NotFound();
            return NoContent();
        }

        [HttpPut("status/{id}")]
        [Authorize(Roles = "ADMIN,SUB_ADMIN")]
        public async Task<IActionResult> UpdateStatus(long id, [FromQuery] OrderStatus status)
        {
            // A false result from the service is reported as 404 naming the id.
            var success = await _orderService.UpdateStatusAsync(id, status);
            if (!success) return NotFound($"Order with ID {id} not found.");
            return Ok(new { Message = "Order status updated successfully", Status = status });
        }

        [HttpPatch("update-shipping-address/{orderId}")]
        public async Task<IActionResult> UpdateShippingAddress(long orderId, [FromBody] UpdateOrderAddressRequest request)
        {

            try
            {
                var owned = await _orderService.GetByIdAsync(orderId);
                // The ownership check runs only when the order exists; otherwise the update call
                // decides, and a null from it becomes 404.
                if (owned != null && !User.IsOwnerOrStaff(owned.UserId)) return Forbid();
                var order = await _orderService.UpdateOrderAddressAsync(orderId, request);
                if (order == null) return NotFound("Order not found");
                return Ok(order);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }


        }


    }
}
