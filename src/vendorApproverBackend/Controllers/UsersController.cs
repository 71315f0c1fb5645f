/*
 * Serves the api/v1/user endpoints for password sign-in, for reading the caller's own record and
 * for changing a profile or password. Sign-in checks the identifier and password, issues a token,
 * records device details on the user and saves them before replying. The other actions require one
 * of three roles. The two update actions also allow only the account's owner or an ADMIN to act.
 * They turn the service's results into 404, 406 or 500 responses.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using zenneDex.Entities;
using zenneDex.Services;
using zenneDex.Requests;
using zenneDex.Responses;

namespace vendorApproverBackend.Controllers
{
    [ApiController]
    [Route("api/v1/user")]
    public class UsersController : ControllerBase
    {
        private readonly UserService _userService;

        public UsersController(UserService userService)
        {
            _userService = userService;
        }

        /// <summary>
        /// Password sign-in by username or e-mail; a wrong password or an inactive account is
        /// refused.
        /// </summary>
        [HttpPost("sign_in")]
        [AllowAnonymous]
        public async Task<ActionResult<JwtResponse>> SignIn([FromBody] SignInRequest request, [FromServices] TokenService tokenService)
        {
            // A missing identifier is looked up as an empty string, so the request fails with 401
            // instead of throwing.
            var user = await _userService.FindByLoginIdentifierAsync(request.LoginIdentifier ?? "");
            // An unknown user, an inactive account and a wrong password all get the same 401
            // message, so the reply does not reveal which check failed.
            if (user == null || !user.Active || !_userService.VerifyPassword(user, request.Password ?? ""))
            {
                return Unauthorized("Invalid login or password.");
            }

            var token = tokenService.CreateToken(user);
            // Each sign-in replaces the user's device record, so only the latest device is kept.
            user.Device = new UserDevice
            {
                DeviceType = request.DeviceType ?? "Unknown",
                DeviceId = request.DeviceId ?? Guid.NewGuid().ToString(),
                Ip = request.Ip ?? HttpContext.Connection.RemoteIpAddress?.ToString(),
                LastJwt = token,
                PushNotificationToken = request.Tokendevice
            };
            // The save comes after token creation so that the stored LastJwt is the token returned
            // to the client.
            await _userService.UpdateUserAsync(user);

            // The second field is always empty here. The expiry is computed as seven days from now
            // rather than read from the token.
            return Ok(new JwtResponse(token, string.Empty, user.Role, user.Device.DeviceId, user.Device.DeviceType,
                user.Device.Ip, DateTime.UtcNow.AddDays(7)));
        }

        [HttpGet("current_user")]
        [Authorize(Roles = "ADMIN,USER,SUB_ADMIN")]
        public async Task<ActionResult<User>> GetCurrentUser()
        {

            // Accessing the username claim
            string? username = User.FindFirstValue(ClaimTypes.Name);

            // The user is looked up by the Name claim of the token, not by any route value.
            if (string.IsNullOrEmpty(username))
            {
                return Unauthorized("Username claim not found in token.");
            }


            // Fetch user from the database
            User? user = await _userService.FindByUsernameAsync(username);
            if (user == null)
            {
                return NotFound("User not found.");
            }
            return Ok(user);
        }

        [HttpPatch("update_User_profile/{userId}")]
        [Authorize(Roles = "ADMIN,USER,SUB_ADMIN")]
        public async Task<ActionResult<User>> UpdateUserProfile(long userId, [FromBody] UpdateProfileRequest request)
        {
            // The caller's NameIdentifier claim is compared as a string with the route id. A claim
            // of "42" matches userId 42. A SUB_ADMIN gets no access to other accounts.
            if (!IsCallerOrAdmin(userId)) return Forbid();
            try
            {
                // Use the service method to update
                var updatedUser = await _userService.UpdateUserProfileAsync(userId, request);

                if (updatedUser == null)
                {
                    return NotFound($"User with ID {userId} not found.");
                }

                return Ok(updatedUser);
            }
            catch (Exception ex)
            {
                // Any failure in the profile update, including a storage error, is reported as 406
                // with the exception message.
                return StatusCode(StatusCodes.Status406NotAcceptable, "An error occurred while updating the profile: " + ex.Message);
            }
        }

        [HttpPatch("update_password/{userId}")]
        [Authorize(Roles = "ADMIN,USER,SUB_ADMIN")]
        public async Task<ActionResult> UpdatePassword(
                 long userId,
                 [FromBody] UpdatePasswordRequest request)
        {
            if (!IsCallerOrAdmin(userId)) return Forbid();
            try
            {
                var updatedUser = await _userService.UpdateUserPasswordAsync(userId, request);

                if (updatedUser == null)
                {
                    return NotFound($"User with ID {userId} not found.");
                }

                return Ok(new SuccessResponse<string>("Password updated successfully."));
            }
            catch (InvalidOperationException ex) when (ex.Message == "Old password is not correct.")
            {
                return StatusCode(StatusCodes.Status406NotAcceptable, "Old password is not correct.");
            }
            catch (Exception ex)
            {
                return StatusCode(500, "An error occurred while updating the password: " + ex.Message);
            }
        }

        /// <summary>
        /// A caller changes their own account; an ADMIN changes any.
        /// </summary>
        private bool IsCallerOrAdmin(long userId) =>
            User.IsInRole("ADMIN") || User.FindFirstValue(ClaimTypes.NameIdentifier) == userId.ToString();
    }   
}
