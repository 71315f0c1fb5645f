/*
 * Forwards any HTTP request under api/FalProxy to the address in the x-fal-target-url header, but
 * only after checking that address against the hosts in the Fal:Hosts setting. The route path
 * after the controller is matched but ignored, so the header alone picks the destination. The
 * incoming query string replaces the target's query, and the body is copied only when a
 * Content-Length above zero is sent. The controller's key goes out as the Authorization header.
 * The upstream status and body come back with the content type set to JSON. The upload endpoint
 * calls IsFalAddress to run the same host check.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace JalmeTor.Api.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class FalProxyController : ControllerBase
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<FalProxyController> _logger;
        
        // FAL API Key
        private readonly string _falApiKey = "YOUR_FAL_API_KEY";

        public FalProxyController(
            IHttpClientFactory httpClientFactory,
            ILogger<FalProxyController> logger)
        {
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        [HttpGet]
        [HttpPost]
        [HttpPut]
        [HttpDelete]
        [HttpPatch]
        [Route("{**catchAll}")]
        public async Task<IActionResult> ProxyRequest([FromServices] IConfiguration configuration)
        {
            try
            {
                // Without this header there is no destination, so the request stops with 400
                // before any outbound call is made.
                if (!Request.Headers.TryGetValue("x-fal-target-url", out var targetUrlHeader))
                {
                    _logger.LogError("Missing x-fal-target-url header");
                    return BadRequest(new { error = "Missing x-fal-target-url header" });
                }

                var targetUrl = targetUrlHeader.ToString();
                if (!IsFalAddress(configuration, targetUrl))
                {
                    return BadRequest(new { error = "x-fal-target-url is not a fal.ai address" });
                }
                _logger.LogInformation("Proxying {Method} request to: {Url}", Request.Method, targetUrl);

                var httpClient = _httpClientFactory.CreateClient();
                // A request that runs past this limit throws, and the catch below turns it into a
                // 500.
                httpClient.Timeout = TimeSpan.FromMinutes(5);

                var forwardRequest = new HttpRequestMessage(new HttpMethod(Request.Method), targetUrl);

                // Add Fal API Key
                forwardRequest.Headers.Add("Authorization", $"Key {_falApiKey}");

                // A request without Content-Length, such as a chunked one, has a null
                // ContentLength, so it is forwarded with no body.
                if (Request.ContentLength > 0)
                {
                    var bodyStream = new MemoryStream();
                    await Request.Body.CopyToAsync(bodyStream);
                    // Rewinds the buffered copy so that StreamContent sends it from the start.
                    bodyStream.Position = 0;

                    forwardRequest.Content = new StreamContent(bodyStream);
                    if (Request.ContentType != null)
                    {
                        forwardRequest.Content.Headers.ContentType = 
                            MediaTypeHeaderValue.Parse(Request.ContentType);
                    }
                }
                
                // Forward Query String params
                if (Request.QueryString.HasValue)
                {
                    // Setting Query replaces any query already in the header URL instead of
                    // merging the two.
                    var uriBuilder = new UriBuilder(targetUrl)
                    {
                        Query = Request.QueryString.Value
                    };
                    forwardRequest.RequestUri = uriBuilder.Uri;
                }

                var response = await httpClient.SendAsync(
                    forwardRequest, 
                    HttpCompletionOption.ResponseHeadersRead);

                // Only headers are awaited first, but the whole body is then buffered into a
                // string here. None of the upstream response headers are passed back to the
                // caller.
                var responseContent = await response.Content.ReadAsStringAsync();

                _logger.LogInformation("Fal.ai response status: {Status}", response.StatusCode);
                _logger.LogInformation("Fal.ai response: {Response}", responseContent);

                // Return as simple object with JSON content
                return new ContentResult
                {
                    Content = responseContent,
                    ContentType = "application/json",
                    StatusCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error proxying request to fal.ai");
                // Any failure, such as a malformed Content-Type or target URL, returns the
                // exception message with status 500.
                return StatusCode(500, new { error = ex.Message });
            }
        }

        /// <summary>
        /// True for an absolute address on a host of the Fal:Hosts setting or one of its
        /// subdomains; the proxy and the image store reach no other server.
        /// </summary>
        internal static bool IsFalAddress(IConfiguration configuration, string address) =>
            Uri.TryCreate(address, UriKind.Absolute, out var uri) && (configuration["Fal:Hosts"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Any(host => uri.Authority == host || uri.Authority.EndsWith("." + host));
    }
}
