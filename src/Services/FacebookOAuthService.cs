/*
 * Completes a Facebook login by trading the authorization code for an access token, reading the
 * user's id, name and email with that token, and passing them to the inherited SignInUserAsync,
 * which signs the user in and returns the user with a JWT. The app id and secret are read from
 * OAuthSettingsService on each call. The token and profile endpoint URLs come from the
 * OAuth:FacebookTokenUrl and OAuth:FacebookProfileUrl configuration keys.
 */
using System.Net.Http.Json;
using System.Text.Json;
using zenneDex.Enums;
using zenneDex.Models;

namespace zenneDex.Services;

public class FacebookOAuthService : BaseOAuthService
{
    private readonly OAuthSettingsService _settingsService;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IConfiguration _configuration;

    public FacebookOAuthService(
        OAuthSettingsService settingsService,
        UserService userService,
        TokenService tokenService,
        IHttpClientFactory httpClientFactory,
        IConfiguration configuration) : base(userService, tokenService)
    {
        _settingsService = settingsService;
        _httpClientFactory = httpClientFactory;
        _configuration = configuration;
    }

    /// <summary>
    /// An unsuccessful HTTP status is reported as a tuple with null user and JWT and a message in
    /// the error slot, not as an exception; a success response without access_token or id still
    /// throws from GetProperty.
    /// </summary>
    public async Task<(zenneDex.Entities.User user, string jwt, string? error)> HandleLoginCallbackAsync(string code)
    {
        var settings = await _settingsService.GetOrCreateSettingsAsync();
        var client = _httpClientFactory.CreateClient();

        // The OAuth token exchange expects the same redirect_uri as the authorization request, and
        // it is escaped because it sits inside another URL's query string.
        var redirectUri = "https://api.printshop.example/api/v1/oauth/facebook/callback";
        var url = $"{_configuration["OAuth:FacebookTokenUrl"]}?" +
                  $"client_id={settings.FacebookAppId}&redirect_uri={Uri.EscapeDataString(redirectUri)}&" +
                  $"client_secret={settings.FacebookAppSecret}&code={code}";

        var tokenResponse = await client.GetAsync(url);
        if (!tokenResponse.IsSuccessStatusCode) {
            var errorContent = await tokenResponse.Content.ReadAsStringAsync();
            return (null!, null!, $"Facebook auth failed: {errorContent}");
        }

        var tokenData = await tokenResponse.Content.ReadFromJsonAsync<JsonElement>();
        var accessToken = tokenData.GetProperty("access_token").GetString();

        var userResponse = await client.GetAsync($"{_configuration["OAuth:FacebookProfileUrl"]}?fields=id,name,email&access_token={accessToken}");
        if (!userResponse.IsSuccessStatusCode) return (null!, null!, "Facebook profile request failed.");
        var fbUser = await userResponse.Content.ReadFromJsonAsync<JsonElement>();

        var externalUser = new ExternalUserData
        {
            Email = fbUser.TryGetProperty("email", out var e) ? e.GetString()! : $"{fbUser.GetProperty("id").GetString()}@facebook.com",
            Name = fbUser.TryGetProperty("name", out var n) ? n.GetString()! : "",
            ProviderUserId = fbUser.GetProperty("id").GetString()!
        };

        return await SignInUserAsync(externalUser, Provider.FACEBOOK);
    }
}
