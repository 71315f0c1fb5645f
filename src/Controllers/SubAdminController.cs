/*
 * Lets admins create sub-admin accounts and change their privileges, and lets admins and
 * sub-admins read the privilege catalogue and page through sub-admins. Creation checks the request
 * in order: email and password present, email unused, phone unused. It then builds a username from
 * the name and the current user count and saves the assembled User. Request checks that fail
 * during creation reply with status 406 rather than 400. Actions typed as User return the entity
 * itself as the body.
 */
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Requests;
using zenneDex.Responses;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace zenneDex.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class SubAdminController : ControllerBase
    {
        private readonly UserService _userService;
        private readonly SubAdminService _subAdminService;


        public SubAdminController(UserService userService, SubAdminService subAdminService)
        {
            _userService = userService;
            _subAdminService = subAdminService;
        }

        [HttpGet("get-subadmin-privileges")]
        public ActionResult<List<PrivilegeResponse>> GetSubAdminPrivileges()
        {
            var result = _subAdminService.GetSubAdminPrivileges();
            return Ok(result);
        }

        [HttpPost("add_sub_admin")]
        [Authorize(Roles = "ADMIN")]
        public async Task<ActionResult<User>> AddSubAdmin([FromBody] SubAdminRequest request)
        {
            if (string.IsNullOrEmpty(request.Password) || string.IsNullOrEmpty(request.Email))
            {
                return StatusCode(406, "Email and password can't be null or empty.");
            }

            // Only the existence check uses the lowercased email. The new User below keeps
            // request.Email as it was sent.
            if (await _userService.ExistByEmailAsync(request.Email.ToLower()))
            {
                return StatusCode(406, "Email already exists.");
            }
            
            // The && short-circuits, so a null or empty phone number skips the lookup. Several
            // sub-admins may therefore have no phone number.
            bool phoneExists = !string.IsNullOrEmpty(request.PhoneNumber) && 
                               await _userService.ExistByPhoneNumberAsync(request.PhoneNumber);
            if (phoneExists)
            {
                return StatusCode(406, "Phone number already exists.");
            }

            try
            {
                long userCount = await _userService.GetUserCountAsync();
                // For example, with 42 users already stored, the count 42 and the name go to
                // GenerateUsername. The count is read just before saving.
                string Username = _userService.GenerateUsername(request.Name, userCount);

                var newUser = new User
                {
                    Name = request.Name,
                    Email = request.Email,
                    Username = Username,
                    PhoneNumber = request.PhoneNumber,
                    City = request.City,
                    Country = request.Country,
                    OfficeRole = request.OfficeRole,
                    Password = request.Password,
                    Active = true,
                    SubAdminsPrivilegesList = request.Privileges
                };

                // The reply is the user returned by the service, not newUser.
                User result = await _userService.SaveSubAdminAsync(newUser);
                return Ok(result);
            }
            catch (Exception e)
            {
                return StatusCode(500, "An error occurred while saving: " + e.Message);
            }
        }

        [HttpPut("update_sub_admin_privileges/{userId}")]
        [Authorize(Roles = "ADMIN")]
        public async Task<ActionResult<User>> UpdateSubAdminPrivileges(long userId, [FromBody] UpdateSubAdminPrivilegesRequest request)
        {
            // Zero and negative IDs are rejected before any service call.
            if (userId <= 0)
            {
                return BadRequest("A valid user ID is required in the path.");
            }

            try
            {
                User? updatedUser = await _userService.UpdateSubAdminPrivilegesAsync(userId, request.Privileges);

                // Null from the service means no user has this ID.
                if (updatedUser == null)
                {
                    return NotFound($"User with ID {userId} not found.");
                }
                return Ok(updatedUser);
            }
            catch (Exception e)
            {
                return StatusCode(500, "An error occurred while updating privileges: " + e.Message);
            }
        }

        [HttpGet("get_sub_admins")]
        public async Task<ActionResult<PagedResult<User>>> GetSubAdmins(
            [FromQuery] int page = 0,
            [FromQuery] int size = 5,
            [FromQuery] string? search = null)
        {
            try
            {
                // The role filter is fixed to ROLE_SUB_ADMIN, so only sub-admins are listed. The
                // search text and paging values are passed through unchanged.
                PagedResult<User> pagedResult = await _userService.GetPagedUsersByCriteriaAsync(
                    page, size, RoleEnum.ROLE_SUB_ADMIN, search);

                return Ok(pagedResult);
            }
            catch (Exception e)
            {
                return StatusCode(500, "An error occurred while fetching sub-admins: " + e.Message);
            }
        }
    }
}
