/*
 * Serves admin and sub-admin endpoints for customer accounts: a paged, searchable list limited to
 * ROLE_USER, a toggle for an account's active flag, and edits to basic info. Each action calls
 * UserService and turns its result into an HTTP status. Exceptions become a 406 or 500 response
 * that carries the exception message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using zenneDex.Services;
using zenneDex.Responses;
using zenneDex.Requests;
using zenneDex.Utils;
using zenneDex.Enums;
using zenneDex.Entities;

namespace zenneDex.Controllers
{
    [ApiController]
    [Route("api/v1/customers")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class CustomersController : ControllerBase
    {
        private readonly UserService _userService;

        public CustomersController(UserService userService, SubAdminService subAdminService)
        {
            _userService = userService;
        }

        /// <summary>
        /// Returns only users with ROLE_USER. Page defaults to 0 and size to 5; search is optional.
        /// </summary>
        [HttpGet("get_all_customers")]
        public async Task<ActionResult<PagedResult<User>>> GetCustomers(
            [FromQuery] int page = 0,
            [FromQuery] int size = 5,
            [FromQuery] string? search = null)
        {
            // Any exception from the service is reported as 406 Not Acceptable with its message,
            // not as a 500.
            try
            {
                var pagedResult = await _userService.GetPagedUsersByCriteriaAsync(page, size, RoleEnum.ROLE_USER, search);
                return Ok(pagedResult);
            }
            catch (Exception e)
            {
                return StatusCode(StatusCodes.Status406NotAcceptable, $"An error occurred while fetching Users: {e.Message}");
            }
        }

        [HttpPatch("toggle-active/{userId}")]
        public async Task<ActionResult<User>> ToggleActive(long userId)
        {
            try
            {
                var updatedUser = await _userService.ToggleUserActiveStatusAsync(userId);
                // A null user from the service means no user had this ID, and the action answers
                // with 404.
                if (updatedUser == null)
                {
                    return NotFound($"User with ID {userId} not found.");
                }

                return Ok(updatedUser);
            }
            catch (Exception e)
            {
                return StatusCode(StatusCodes.Status406NotAcceptable, $"An error occurred while toggling user status: {e.Message}");
            }
        }

        [HttpPatch("customer-basic-info/{id}")]
        public async Task<IActionResult> UpdateBasicInfo(long id, [FromBody] UpdateUserBasicInfoRequest request)
        {
            try
            {
                // The service returns a (user, error) pair instead of throwing. The error strings
                // compared below must match the ones it produces exactly, or the status mapping
                // stops working.
                var (updatedUser, error) = await _userService.UpdateUserBasicInfoAsync(id, request);

                if (error != null)
                {
                    // A missing user gets 404, while a duplicate email or phone number gets 406
                    // with a readable message in place of the raw code.
                    if (error == "User not found")
                        return NotFound(error);
                    if (error == "EMAIL_EXISTS")
                        return StatusCode(StatusCodes.Status406NotAcceptable, "Email already exists");
                    if (error == "PHONE_EXISTS")
                        return StatusCode(StatusCodes.Status406NotAcceptable, "Phone number already exists");
                }

                return Ok(updatedUser);
            }
            catch (Exception e)
            {
                // Unlike the other actions in this controller, this one maps unexpected exceptions
                // to 500.
                return StatusCode(StatusCodes.Status500InternalServerError, $"An error occurred: {e.Message}");
            }
        }
    }
}
