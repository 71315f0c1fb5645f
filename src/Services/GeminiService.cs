/*
 * Generates and edits images by posting JSON, with a key read from the Fal configuration section,
 * to the configured generate or edit URL. It then downloads the first returned image and hands it
 * back as a base64 data URI along with its reported width and height. Both methods follow the same
 * path. They map the aspect ratio to a size name, send the request with a Key authorization
 * header, and log the raw reply. A non-success status throws; otherwise the reply is deserialized
 * into FalAiResponse and Images[0] is fetched. The nested FalAiResponse and FalAiImage classes
 * mirror the reply's JSON keys.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using zenneDex.Interfaces;
using zenneDex.Requests;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace zenneDex.Services;

public class GeminiService : IGeminiService
{
    private readonly HttpClient _httpClient;
    private readonly IConfiguration _configuration;
    private readonly ILogger<GeminiService> _logger;

    public GeminiService(HttpClient httpClient, IConfiguration configuration, ILogger<GeminiService> logger)
    {
        _httpClient = httpClient;
        _configuration = configuration;
        _logger = logger;
    }

    public async Task<ImageGenerationResponse> GenerateImageAsync(GeminiImageRequest request)
    {
        var apiKey = _configuration["Fal:ApiKey"];
        var url = _configuration["Fal:GenerateUrl"];

        // Convert aspect ratio to fal.ai format
        string imageSize = "square";
        // Any ratio not listed, including null or "1:1", stays "square". For example, "9:16"
        // becomes "portrait_16_9" and "21:9" becomes "square".
        switch (request.AspectRatio)
        {
            case "16:9":
                imageSize = "landscape_16_9";
                break;
            case "9:16":
                imageSize = "portrait_16_9";
                break;
            case "4:3":
                imageSize = "landscape_4_3";
                break;
            case "3:4":
                imageSize = "portrait_4_3";
                break;
        }

        // The anonymous type's property names are serialized exactly as written, which is why they
        // are already snake_case. num_images is 1, which matches the code below that reads only
        // Images[0].
        var falRequest = new
        {
            prompt = request.Prompt,
            image_size = imageSize,
            num_inference_steps = 4,
            num_images = 1,
            expand_prompt = false
        };

        var httpRequest = new HttpRequestMessage(HttpMethod.Post, url);
        // The key is set on this request message only, not on the shared client's defaults, so it
        // is not carried by other requests.
        httpRequest.Headers.Add("Authorization", $"Key {apiKey}");
        httpRequest.Content = new StringContent(JsonSerializer.Serialize(falRequest), Encoding.UTF8, "application/json");

        _logger.LogInformation("Sending request to Fal.ai with prompt: {Prompt}", request.Prompt);

        var response = await _httpClient.SendAsync(httpRequest);
        var content = await response.Content.ReadAsStringAsync();

        _logger.LogInformation("Fal.ai response status: {StatusCode}, Content: {Content}", response.StatusCode, content);

        // A failed status throws with only the status code in the message. The response body is
        // recorded only in the log above.
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError($"Fal.ai API error ({response.StatusCode}): {content}");
            throw new HttpRequestException($"Fal.ai API error: {response.StatusCode}");
        }

        // Parse the response and extract the image URL
        var falResponse = JsonSerializer.Deserialize<FalAiResponse>(content);
        _logger.LogInformation("Parsed Fal.ai response: {Response}", JsonSerializer.Serialize(falResponse));

        // A reply that parses to null, or has a missing or empty images array, falls through to
        // the InvalidOperationException below.
        if (falResponse?.Images != null && falResponse.Images.Length > 0)
        {
            var imageUrl = falResponse.Images[0].Url;
            _logger.LogInformation("Image URL received: {Url}", imageUrl);

            // Download and convert to base64
            using var imageClient = new HttpClient();
            // The image is fetched from the returned URL by a separate short-lived client, so the
            // caller receives the bytes inline rather than a remote link.
            var imageBytes = await imageClient.GetByteArrayAsync(imageUrl);
            var base64Image = Convert.ToBase64String(imageBytes);
            _logger.LogInformation("Successfully converted image to base64, size: {Size} bytes", imageBytes.Length);

            // The data URI always declares image/png; the reply's ContentType is not consulted.
            // Width and Height come from the reply's metadata, not from decoding the bytes.
            return new ImageGenerationResponse
            {
                Url = $"data:image/png;base64,{base64Image}",
                Width = falResponse.Images[0].Width,
                Height = falResponse.Images[0].Height
            };
        }

        _logger.LogError("No images found in Fal.ai response");
        throw new InvalidOperationException("No image data returned from Fal.ai");
    }

    /// <summary>
    /// Follows the same flow as GenerateImageAsync, but posts to Fal:EditUrl and sends the caller's
    /// image along with the prompt.
    /// </summary>
    public async Task<ImageGenerationResponse> EditImageAsync(GeminiEditRequest request)
    {
        var apiKey = _configuration["Fal:ApiKey"];
        var url = _configuration["Fal:EditUrl"];

        // Remove data URI prefix if present
        var imageData = request.ImageBase64;
        // Keeps the segment after the first comma, so "data:image/png;base64,AAAA" becomes "AAAA".
        // A "data:" string with no comma makes the index throw IndexOutOfRangeException, and a
        // null ImageBase64 throws at StartsWith.
        if (imageData.StartsWith("data:"))
        {
            imageData = imageData.Split(',')[1];
        }

        // Convert aspect ratio to fal.ai format
        string imageSize = "square";
        switch (request.AspectRatio)
        {
            case "16:9":
                imageSize = "landscape_16_9";
                break;
            case "9:16":
                imageSize = "portrait_16_9";
                break;
            case "4:3":
                imageSize = "landscape_4_3";
                break;
            case "3:4":
                imageSize = "portrait_4_3";
                break;
        }

        // For image-to-image, we need to send the image URL
        var sourceImageUrl = $"data:image/jpeg;base64,{imageData}";

        // The bare base64 is rewrapped as a data URI labelled image/jpeg, whatever the input's own
        // type, and sent as image_url.
        var falRequest = new
        {
            prompt = request.Prompt,
            image_url = sourceImageUrl,
            image_size = imageSize,
            num_inference_steps = 4,
            strength = 0.8,
            num_images = 1
        };

        var httpRequest = new HttpRequestMessage(HttpMethod.Post, url);
        httpRequest.Headers.Add("Authorization", $"Key {apiKey}");
        httpRequest.Content = new StringContent(JsonSerializer.Serialize(falRequest), Encoding.UTF8, "application/json");

        _logger.LogInformation("Sending image edit request to Fal.ai with prompt: {Prompt}", request.Prompt);

        var response = await _httpClient.SendAsync(httpRequest);
        var content = await response.Content.ReadAsStringAsync();

        _logger.LogInformation("Fal.ai edit response status: {StatusCode}, Content: {Content}", response.StatusCode, content);

        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError($"Fal.ai API error ({response.StatusCode}): {content}");
            throw new HttpRequestException($"Fal.ai API error: {response.StatusCode}");
        }

        // Parse the response and extract the image URL
        var falResponse = JsonSerializer.Deserialize<FalAiResponse>(content);

        // Unlike the generate path, the parsed reply is not logged before the first image is
        // taken.
        if (falResponse?.Images != null && falResponse.Images.Length > 0)
        {
            var imageUrl = falResponse.Images[0].Url;
            _logger.LogInformation("Image URL received: {Url}", imageUrl);

            // Download and convert to base64
            using var imageClient = new HttpClient();
            var imageBytes = await imageClient.GetByteArrayAsync(imageUrl);
            var base64Image = Convert.ToBase64String(imageBytes);
            _logger.LogInformation("Successfully converted edited image to base64, size: {Size} bytes", imageBytes.Length);

            return new ImageGenerationResponse
            {
                Url = $"data:image/png;base64,{base64Image}",
                Width = falResponse.Images[0].Width,
                Height = falResponse.Images[0].Height
            };
        }

        _logger.LogError("No images found in Fal.ai edit response");
        throw new InvalidOperationException("No image data returned from Fal.ai");
    }

    /// <summary>
    /// Default JsonSerializer options match names case-sensitively, so these attributes are what
    /// bind the reply's lower-case and snake_case keys. Fields absent from the reply keep their
    /// defaults, and Timings arrives as a JsonElement.
    /// </summary>
    public class FalAiResponse
    {
        [System.Text.Json.Serialization.JsonPropertyName("images")]
        public FalAiImage[] Images { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("timings")]
        public object Timings { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("seed")]
        public long Seed { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("has_nsfw_concepts")]
        public bool[] HasNsfwConcepts { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("prompt")]
        public string Prompt { get; set; }
    }

    /// <summary>
    /// Describes one returned image. Url is downloaded by the methods above, and Width and Height
    /// are copied into ImageGenerationResponse.
    /// </summary>
    public class FalAiImage
    {
        [System.Text.Json.Serialization.JsonPropertyName("url")]
        public string Url { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("width")]
        public int Width { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("height")]
        public int Height { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("content_type")]
        public string ContentType { get; set; }
    }
}
