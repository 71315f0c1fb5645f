/*
 * Saves an image in the uploads folder of the web root under a new GUID file name and returns a
 * URL for it, built from the current request's scheme and host. The image comes either inline as a
 * data URL, decoded from base64, or from a remote address. A remote address must pass
 * FalProxyController.IsFalAddress, or the request gets 400 and nothing is written.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using zenneDex.Requests;

namespace JalmeTor.Api.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class UploadController : ControllerBase
    {
        private readonly IWebHostEnvironment _environment;
        private ILogger<UploadController> _logger;

        public UploadController(IWebHostEnvironment environment, ILogger<UploadController> logger)
        {
            _environment = environment;
            _logger = logger;
        }

        [HttpPost("store-image")]
        public async Task<IActionResult> StoreImage([FromBody] UploadRequest request, [FromServices] IConfiguration configuration)
        {
            try
            {
                var uploadsFolder = Path.Combine(_environment.WebRootPath, "uploads");
                // Does nothing when the folder already exists.
                Directory.CreateDirectory(uploadsFolder);

                // Generate unique filename
                string fileName =  $"{Guid.NewGuid()}.png";
                // The .png extension is used whatever format the bytes actually hold.
                var filePath = Path.Combine(uploadsFolder, fileName);

                // Download from fal.ai and save permanently
                if(request.ImageUrl.StartsWith("data:")){
                      // Takes the text after the first comma, so "data:image/png;base64,AAAA"
                      // yields "AAAA". A data URL with no comma throws here and ends as a 500.
                      var base64Data = request.ImageUrl.Split(',')[1];
                    var imageBytes = System.Convert.FromBase64String(base64Data);
                    await System.IO.File.WriteAllBytesAsync(filePath, imageBytes);
                }
                else if (!FalProxyController.IsFalAddress(configuration, request.ImageUrl)) {
                    return BadRequest(new { error = "The image is not on a fal.ai address" });
                }
                else {
                    using var httpClient = new HttpClient();
                    var imageBytes = await httpClient.GetByteArrayAsync(request.ImageUrl);
                    await System.IO.File.WriteAllBytesAsync(filePath, imageBytes);
                }
              

                var permanentUrl = $"{Request.Scheme}://{Request.Host}/uploads/{fileName}";

                return Ok(new UploadResponse
                {
                    PermanentUrl = permanentUrl,
                    FileName = fileName,
                    UploadedAt = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error storing image");
                // A null ImageUrl, invalid base64 or a failed download also lands here as a 500
                // carrying the exception message.
                return StatusCode(500, new { error = ex.Message });
            }
        }
    }
}
