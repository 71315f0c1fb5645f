/*
 * Handles the browser redirect back from Google, Facebook and LinkedIn sign-in. Each callback
 * trades the query-string code for a user and token through its provider service. It then finds or
 * creates the local account by email and records a web device holding the token. Finally it
 * redirects the browser to the front end with the token and role in the query string. Handled
 * failures also end in a redirect carrying an error value. The class has no Authorize attribute,
 * so the callbacks are reachable without a token.
 */
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Requests;
using zenneDex.Responses;
using zenneDex.Services;
using Microsoft.AspNetCore.Mvc;

namespace zenneDex.Controllers;

[ApiController]
[Route("api/v1/oauth")]
public class OauthCallbackController : ControllerBase
{
    private readonly UserService _userService;
    private readonly TokenService _tokenService;
    private readonly GoogleOAuthService _googleOAuthService;
    private readonly FacebookOAuthService _facebookOAuthService;
    private readonly LinkedInOAuthService _linkedInOAuthService;

    public OauthCallbackController(
        UserService userService,
        TokenService tokenService,
        GoogleOAuthService googleOAuthService,
        FacebookOAuthService facebookOAuthService,
        LinkedInOAuthService linkedInOAuthService)
    {
        _userService = userService;
        _tokenService = tokenService;
        _googleOAuthService = googleOAuthService;
        _facebookOAuthService = facebookOAuthService;
        _linkedInOAuthService = linkedInOAuthService;
    }

    [HttpGet("google/callback")]
    public async Task<ActionResult<JwtResponse>> GoogleCallback([FromQuery] string code)
    {
        // The provider service returns a tuple; a null user or token counts as failure, and a null
        // error falls back to a fixed provider message.
        var (user, token, error) = await _googleOAuthService.HandleLoginCallbackAsync(code);
        if (user == null || token == null)
        {
            // The error text is escaped with EscapeDataString so spaces and symbols survive as a
            // query value.
            var failUrl = $"https://printshop.example/oauth/success?error={Uri.EscapeDataString(error ?? "Google sign-in failed.")}";
            return Redirect(failUrl);
        }

        var result = await CreateAuthResponse(user, GetMinimalDeviceRequest(), Provider.GOOGLE, token);
        // CreateAuthResponse returns an ActionResult, and only an OkObjectResult carrying a
        // JwtResponse counts as success. Its 406 result therefore falls through to the auth_failed
        // redirect.
        if (result.Result is OkObjectResult okResult && okResult.Value is JwtResponse jwtResponse)
        {
            var redirectUrl = "https://printshop.example/oauth/success" +
                              $"?token={Uri.EscapeDataString(jwtResponse.Token)}" +
                              $"&role={Uri.EscapeDataString(jwtResponse.Roles.ToString())}";
            return Redirect(redirectUrl);
        }

        return Redirect("https://printshop.example/oauth/success?error=auth_failed");
    }

    [HttpGet("facebook/callback")]
    public async Task<ActionResult<JwtResponse>> FacebookCallback([FromQuery] string code)
    {
        var (user, token, error) = await _facebookOAuthService.HandleLoginCallbackAsync(code);
        // Same flow as the Google callback, but here both failure redirects use the error page
        // path.
        if (user == null || token == null)
        {
            var failUrl = $"https://printshop.example/oauth/error?error={Uri.EscapeDataString(error ?? "Facebook sign-in failed.")}";
            return Redirect(failUrl);
        }

        var result = await CreateAuthResponse(user, GetMinimalDeviceRequest(), Provider.FACEBOOK, token);
        if (result.Result is OkObjectResult okResult && okResult.Value is JwtResponse jwtResponse)
        {
            var redirectUrl = "https://printshop.example/oauth/success" +
                              $"?token={Uri.EscapeDataString(jwtResponse.Token)}" +
                              $"&role={Uri.EscapeDataString(jwtResponse.Roles.ToString())}";
            return Redirect(redirectUrl);
        }

        return Redirect("https://printshop.example/oauth/error?error=auth_failed");
    }

    [HttpGet("linkedin/callback")]
    public async Task<ActionResult<JwtResponse>> LinkedInCallback([FromQuery] string code)
    {
        var (user, token, error) = await _linkedInOAuthService.HandleLoginCallbackAsync(code);
        if (user == null || token == null)
        {
            var failUrl = $"https://printshop.example/oauth/error?error={Uri.EscapeDataString(error ?? "LinkedIn sign-in failed.")}";
            return Redirect(failUrl);
        }

        var result = await CreateAuthResponse(user, GetMinimalDeviceRequest(), Provider.LINKEDIN, token);
        if (result.Result is OkObjectResult okResult && okResult.Value is JwtResponse jwtResponse)
        {
            var redirectUrl = "https://printshop.example/oauth/success" +
                              $"?token={Uri.EscapeDataString(jwtResponse.Token)}" +
                              $"&role={Uri.EscapeDataString(jwtResponse.Roles.ToString())}";
            return Redirect(redirectUrl);
        }

        return Redirect("https://printshop.example/oauth/error?error=auth_failed");
    }

    /// <summary>
    /// Callbacks carry no device details, so a fixed web device type and id are used with the
    /// caller's remote IP, which is null when the connection has none. Tokendevice is left unset.
    /// </summary>
    private SignInRequest GetMinimalDeviceRequest()
    {
        return new SignInRequest
        {
            DeviceType = "Web",
            DeviceId = "OAuth",
            Ip = HttpContext.Connection.RemoteIpAddress?.ToString()
        };
    }

    private async Task<ActionResult<JwtResponse>> CreateAuthResponse(User user, SignInRequest deviceRequest, Provider provider, string? existingToken = null)
    {
        // Accounts are matched by email only; the provider recorded on an existing account is
        // neither checked nor changed.
        var existingUser = await _userService.FindByEmailAsync(user.Email);
        if (existingUser == null)
        {
            var userCount = await _userService.GetUserCountAsync();
            // The new username is generated from the email and the current user count.
            var username = _userService.GenerateUsername(user.Email, userCount);
            var newUser = new User
            {
                Name = user.Email,
                Email = user.Email,
                Username = username,
                Password = Guid.NewGuid().ToString(),
                Active = true,
                Provider = provider
            };
            existingUser = await _userService.SaveUserAsync(newUser);
        }

        // From here on the stored user is used, so the provider's user object only supplied the
        // email.
        user = existingUser;
        // The provider's token is used when present. The callbacks always pass one, since a null
        // token is rejected earlier, so CreateToken runs only when a caller omits it.
        var accessToken = existingToken ?? _tokenService.CreateToken(user);
        var refreshToken = "placeholder-refresh-token";

        // Null device type and id fall back to "Unknown" and a new GUID. The fixed values from
        // GetMinimalDeviceRequest mean this fallback matters only for other inputs.
        UserDevice device = new UserDevice
        {
            DeviceType = deviceRequest.DeviceType ?? "Unknown",
            DeviceId = deviceRequest.DeviceId ?? Guid.NewGuid().ToString(),
            Ip = deviceRequest.Ip,
            LastJwt = accessToken,
            PushNotificationToken = deviceRequest.Tokendevice
        };

        user.Device = device;
        // The device is attached to the user and saved in the same update; a null Device on the
        // result is treated as failure and answered with status 406.
        var updatedUser = await _userService.UpdateUserAsync(user);

        if (updatedUser.Device == null)
        {
            return StatusCode(406, "Failed to save device information.");
        }

        // The expiry is set here as seven days from now in UTC rather than read from the token
        // itself.
        var response = new JwtResponse(
            accessToken,
            refreshToken,
            user.Role,
            updatedUser.Device.DeviceId,
            updatedUser.Device.DeviceType,
            updatedUser.Device.Ip,
            DateTime.UtcNow.AddDays(7)
        );

        return Ok(response);
    }
}
