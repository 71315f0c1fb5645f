/*
 * Talks to the Thawani checkout service to open a payment session, build the redirect URL for a
 * session, and read back a session's state. Each call first fetches settings from
 * OAuthSettingsService. Server calls use the root URL and API key from those settings, while the
 * redirect uses the checkout URL and public key. The expected order is InitiatePayment to get a
 * session Id, then BuildRedirectUrl with that Id, then GetSession to check the result.
 */
using zenneDex.Responses;
using System.Net.Http.Json;

namespace zenneDex.Services
{
    public class ThawaniServices
    {
        private readonly OAuthSettingsService _settingsService;
        private readonly HttpClient _httpClient;

        public ThawaniServices(OAuthSettingsService settingsService, HttpClient httpClient)
        {
            _settingsService = settingsService;
            _httpClient = httpClient;
        }

        public async Task<string> InitiatePayment(object payload)
        {
            var settings = await _settingsService.GetOrCreateSettingsAsync();

            // 1. Safety Check: Ensure properties are not null or empty
            if (string.IsNullOrWhiteSpace(settings.ThawaniRoot) || string.IsNullOrWhiteSpace(settings.ThawaniApiKey))
            {
                throw new Exception("Thawani configuration error: Root URL or API Key is missing in settings.");
            }

            // 2. Build the endpoint URL safely using the API setting
            var url = settings.ThawaniRoot.TrimEnd('/') + "/api/v1/checkout/session";

            var request = new HttpRequestMessage(HttpMethod.Post, url);

            // 3. Use the correct API Key for authorization header
            request.Headers.Add("thawani-api-key", settings.ThawaniApiKey);
            // The payload is serialized as JSON according to its runtime type.
            request.Content = JsonContent.Create(payload);

            var response = await _httpClient.SendAsync(request);
            // The body is parsed whatever the HTTP status, so an error response that still carries
            // a JSON body supplies the Description used in the exception below.
            var result = await response.Content.ReadFromJsonAsync<ThawaniPaymentResponse>();

            if (result != null && result.Success)
                return result.Data.SessionId; // Returns the required SessionId

            // Throw the Thawani specific error, otherwise a generic one
            throw new Exception("Thawani Error: " + (result?.Description ?? "Unknown error during session initiation"));
        }

        public async Task<string> BuildRedirectUrl(string sessionId)
        {
            var settings = await _settingsService.GetOrCreateSettingsAsync();

            if (settings == null)
            {
                throw new Exception("Thawani configuration not found in the database.");
            }

            // Validate that selectors have actual values
            if (string.IsNullOrWhiteSpace(settings.ThawaniCheckoutModelUrl) || string.IsNullOrWhiteSpace(settings.ThawaniPublicKey))
            {
                throw new Exception("Thawani configuration is incomplete: Checkout URL or Public Key is missing.");
            }

            // Clean up inputs (remove trailing slashes or whitespace)
            string baseUrl = settings.ThawaniCheckoutModelUrl.Trim().TrimEnd('/');
            // Only the public key is used here, never the API key. With a session Id of abc, the
            // URL ends in /pay/abc?key= followed by the trimmed public key.
            string publicKey = settings.ThawaniPublicKey.Trim();

            // Build the URL: {checkout_url}/pay/{session_id}?key={public_key}
            return $"{baseUrl}/pay/{sessionId}?key={publicKey}";
        }

        public async Task<ThawaniPaymentResponse?> GetSession(string sessionId)
        {
            var settings = await _settingsService.GetOrCreateSettingsAsync();

            if (string.IsNullOrWhiteSpace(settings.ThawaniRoot) || string.IsNullOrWhiteSpace(settings.ThawaniApiKey))
            {
                throw new Exception("Thawani configuration error: Root URL or API Key is missing.");
            }

            // The session Id is appended as-is as the last path segment.
            var url = settings.ThawaniRoot.TrimEnd('/') + "/api/v1/checkout/session/" + sessionId;
            var requestHttp = new HttpRequestMessage(HttpMethod.Get, url);

            requestHttp.Headers.Add("thawani-api-key", settings.ThawaniApiKey);

            var response = await _httpClient.SendAsync(requestHttp);

            // Unlike InitiatePayment, a non-success status returns null instead of throwing, so
            // callers must handle a null result.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return await response.Content.ReadFromJsonAsync<ThawaniPaymentResponse>();
        }
    }
}
