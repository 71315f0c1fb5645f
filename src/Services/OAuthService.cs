/*
 * Exchanges an OAuth authorization code from Google, Instagram or LinkedIn for an access token,
 * fetches the user's profile with that token, and passes the mapped profile to the inherited
 * SignInUserAsync. Each of the three classes reads its client credentials from the settings row
 * that OAuthSettingsService returns, and its endpoint URLs from configuration keys under "OAuth:".
 * Every call runs the same steps in order: load settings, post the code to the token endpoint,
 * read access_token, call the profile endpoint, fill ExternalUserData, then sign in. All three
 * return a (user, token, error) tuple.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using zenneDex.Data;
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Models;

namespace zenneDex.Services
{
    /// <summary>
    /// Google sign-in: the token is sent as a Bearer header, and the profile's id, email and name
    /// become the external user.
    /// </summary>
    public class GoogleOAuthService : BaseOAuthService
    {
        private readonly OAuthSettingsService _settingsService;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConfiguration _configuration;

        public GoogleOAuthService(OAuthSettingsService settingsService, UserService userService, TokenService tokenService, IHttpClientFactory httpClientFactory, IConfiguration configuration) : base(userService, tokenService)
        {
            _settingsService = settingsService;
            _httpClientFactory = httpClientFactory;
            _configuration = configuration;
        }

        /// <summary>
        /// The code is single-use, so a repeated callback with the same code fails at the exchange
        /// step.
        /// </summary>
        public async Task<(User? user, string? token, string? error)> HandleLoginCallbackAsync(string code)
        {
            var settings = await _settingsService.GetOrCreateSettingsAsync();
            var client = _httpClientFactory.CreateClient();
            // The redirect_uri must equal the value used in the authorization request, or the
            // provider rejects the code exchange.
            var tokenResponse = await client.PostAsync(_configuration["OAuth:GoogleTokenUrl"], new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["code"] = code, ["client_id"] = settings.GoogleClientId!, ["client_secret"] = settings.GoogleClientSecret!,
                ["redirect_uri"] = "https://server.printshop.example/api/v1/oauth/google/callback", ["grant_type"] = "authorization_code"
            }));

            // On a non-success status the method stops here and returns only the message, so no
            // profile request is made.
            if (!tokenResponse.IsSuccessStatusCode) return (null, null, "Google code exchange failed.");
            var tokenData = await tokenResponse.Content.ReadFromJsonAsync<JsonElement>();
            // GetProperty throws when the key is absent, and the null-forgiving operator only
            // silences the compiler warning.
            string accessToken = tokenData.GetProperty("access_token").GetString()!;

            // CreateClient returns a new HttpClient for each call, so setting a default header
            // here affects only this request sequence.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var userResponse = await client.GetAsync(_configuration["OAuth:GoogleUserInfoUrl"]);
            var googleUser = await userResponse.Content.ReadFromJsonAsync<JsonElement>();

            // Email, name and the provider's stable "id" are read from the profile, and
            // GetProperty throws if any of them is missing.
            var externalUser = new ExternalUserData
            {
                Email = googleUser.GetProperty("email").GetString()!,
                Name = googleUser.GetProperty("name").GetString()!,
                ProviderUserId = googleUser.GetProperty("id").GetString()!
            };

            // The Provider value tags the account source, and the base method's tuple is returned
            // unchanged.
            return await SignInUserAsync(externalUser, Provider.GOOGLE);
        }
    }

    /// <summary>
    /// Instagram sign-in: the profile request carries the token as a query parameter, and the email
    /// is built from the username.
    /// </summary>
    public class InstagramOAuthService : BaseOAuthService
    {
        private readonly OAuthSettingsService _settingsService;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConfiguration _configuration;

        public InstagramOAuthService(OAuthSettingsService settingsService, UserService userService, TokenService tokenService, IHttpClientFactory httpClientFactory, IConfiguration configuration) : base(userService, tokenService)
        {
            _settingsService = settingsService;
            _httpClientFactory = httpClientFactory;
            _configuration = configuration;
        }

        public async Task<(User? user, string? token, string? error)> HandleLoginCallbackAsync(string code)
        {
            var settings = await _settingsService.GetOrCreateSettingsAsync();
            var client = _httpClientFactory.CreateClient();
            var tokenResponse = await client.PostAsync(_configuration["OAuth:InstagramTokenUrl"], new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["client_id"] = settings.InstagramAppId!, ["client_secret"] = settings.InstagramAppSecret!,
                ["grant_type"] = "authorization_code", ["redirect_uri"] = "https://server.printshop.example/api/auth/oauth/instagram/callback", ["code"] = code
            }));

            // Unlike the LinkedIn flow, a failed exchange here becomes an error tuple instead of
            // an exception.
            if (!tokenResponse.IsSuccessStatusCode) return (null, null, "Instagram token exchange failed.");
            var tokenData = await tokenResponse.Content.ReadFromJsonAsync<JsonElement>();
            string accessToken = tokenData.GetProperty("access_token").GetString()!;
            string instagramUserId = tokenData.GetProperty("user_id").GetRawText();

            // The fields parameter limits the response to id and username, so no real email
            // address is available.
            var userResponse = await client.GetAsync($"{_configuration["OAuth:InstagramProfileUrl"]}?fields=id,username&access_token={accessToken}");
            var instaProfile = await userResponse.Content.ReadFromJsonAsync<JsonElement>();

            var externalUser = new ExternalUserData
            {
                Email = instaProfile.GetProperty("username").GetString() + "@instagram.com", // Fallback
                Name = instaProfile.GetProperty("username").GetString()!,
                ProviderUserId = instaProfile.GetProperty("id").GetString()!
            };

            return await SignInUserAsync(externalUser, Provider.INSTAGRAM);
        }
    }

    /// <summary>
    /// LinkedIn sign-in: it uses an explicit HttpRequestMessage for the exchange and reads the
    /// OpenID "sub" claim as the user id.
    /// </summary>
    public class LinkedInOAuthService : BaseOAuthService
    {
        private readonly OAuthSettingsService _settingsService;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConfiguration _configuration;

        public LinkedInOAuthService(OAuthSettingsService settingsService, UserService userService, TokenService tokenService, IHttpClientFactory httpClientFactory, IConfiguration configuration) : base(userService, tokenService)
        {
            _settingsService = settingsService;
            _httpClientFactory = httpClientFactory;
            _configuration = configuration;
        }

        public async Task<(User? user, string? token, string? error)> HandleLoginCallbackAsync(string code)
        {
            var settings = await _settingsService.GetOrCreateSettingsAsync();
            var client = _httpClientFactory.CreateClient();
            var request = new HttpRequestMessage(HttpMethod.Post, _configuration["OAuth:LinkedInTokenUrl"]);
            request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code", ["code"] = code, ["client_id"] = settings.LinkedInClientId!,
                ["client_secret"] = settings.LinkedInClientSecret!, ["redirect_uri"] = "https://server.printshop.example/api/v1/oauth/linkedin/callback"
            });

            var response = await client.SendAsync(request);
            // The body is parsed whatever the status code is. An error response without
            // access_token makes GetProperty throw instead of returning an error tuple.
            var tokenData = await response.Content.ReadFromJsonAsync<JsonElement>();
            string accessToken = tokenData.GetProperty("access_token").GetString()!;

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var profileResponse = await client.GetAsync(_configuration["OAuth:LinkedInUserInfoUrl"]);
            var liUser = await profileResponse.Content.ReadFromJsonAsync<JsonElement>();

            var externalUser = new ExternalUserData
            {
                Email = liUser.GetProperty("email").GetString()!,
                Name = liUser.GetProperty("name").GetString()!,
                ProviderUserId = liUser.GetProperty("sub").GetString()!
            };

            return await SignInUserAsync(externalUser, Provider.LINKEDIN);
        }
    }
}
