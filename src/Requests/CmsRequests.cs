/*
 * Request and response shapes for the content-management endpoints: blog posts, FAQs, branding,
 * contact details and e-mail recipients, carousel slides, image uploads and image generation.
 * Create requests carry defaults, with Published and Active starting true and lists starting
 * empty, so an omitted JSON field still gives a usable value. Update requests make their members
 * nullable, so an omitted field stays null instead of taking a default. Several types inherit to
 * share fields: branding with files extends the plain branding update, recipient removal reuses
 * the add shape, and the edit request adds an image to the prompt shape.
 */
using zenneDex.DTOs;
using zenneDex.Entities;

namespace zenneDex.Requests
{
    public class CreateBlogPostRequest
    {
        /// <summary>
        /// A list of DynamicValueDto entries, each a Value with a LanguageTag as
        /// BlogPostResponse.ToDto builds them. It starts empty, not null.
        /// </summary>
        public List<DynamicValueDto> TitleDynamic { get; set; } = new();
        public List<DynamicValueDto> ContentDynamic { get; set; } = new();
        /// <summary>
        /// A new post is published unless the client sends false.
        /// </summary>
        public bool Published { get; set; } = true;
    }

    public class UpdateBlogPostRequest
    {
        public string? Author { get; set; }
        public List<DynamicValueDto>? TitleDynamic { get; set; }
        public List<DynamicValueDto>? ContentDynamic { get; set; }
        /// <summary>
        /// Unlike the other members here, Published is not nullable, so an update that omits it
        /// reads as false.
        /// </summary>
        public bool Published { get; set; }
    }

    public class ToggleBlogPostStatusRequest
    {
        public bool Published { get; set; }
    }

    public class CreateFaqRequest
    {
        /// <summary>
        /// The fixed EN/AR strings sit beside the Question and Answer lists, and FaqResponse
        /// returns both forms.
        /// </summary>
        public string QuestionEN { get; set; } = string.Empty;
        public string QuestionAR { get; set; } = string.Empty;
        public string AnswerEN { get; set; } = string.Empty;
        public string AnswerAR { get; set; } = string.Empty;
        public bool Active { get; set; } = true;
        public List<DynamicValueDto> Question { get; set; } = new();
        public List<DynamicValueDto> Answer { get; set; } = new();
    }

    public class UpdateFaqRequest
    {
        public string? QuestionEN { get; set; }
        public string? QuestionAR { get; set; }
        public string? AnswerEN { get; set; }
        public string? AnswerAR { get; set; }
        /// <summary>
        /// Nullable, unlike UpdateBlogPostRequest.Published, so an omitted Active stays distinct
        /// from false.
        /// </summary>
        public bool? Active { get; set; }
        public List<DynamicValueDto>? Question { get; set; }
        public List<DynamicValueDto>? Answer { get; set; }
    }

    public class ToggleFaqStatusRequest
    {
        public bool Active { get; set; }
    }

    public class UpdateBrandingSettingsRequest
    {
        public string? PrimaryColor { get; set; }
        public string? SecondaryColor { get; set; }
        public string? AccentColor { get; set; }
        public string? ButtonColor { get; set; }
        public string? HeaderColor { get; set; }
        public string? PlatformName { get; set; }
        public string? PlatformEmail { get; set; }
    }

    /// <summary>
    /// Adds the Logo and Favicon files to the plain branding fields, and either may be null.
    /// </summary>
    public class BrandingSettingsRequest : UpdateBrandingSettingsRequest
    {
        public FileModel? Logo { get; set; }
        public FileModel? Favicon { get; set; }
    }

    public class UpdateContactInfoRequest
    {
        public string? Email { get; set; }
        public string? Phone { get; set; }
        public string? Address { get; set; }
        public string? MapUrl { get; set; }
        public string? WorkingHours { get; set; }
    }

    public class AddEmailRecipientRequest
    {
        public string Email { get; set; } = string.Empty;
    }

    /// <summary>
    /// Has the same single Email field as the add request.
    /// </summary>
    public class RemoveEmailRecipientRequest : AddEmailRecipientRequest { }

    public class CarouselRequest
    {
        public List<DynamicValueDto>? Title { get; set; }
        public List<DynamicValueDto>? Description { get; set; }
        public List<DynamicValueDto>? ButtonText { get; set; }
        public string? RedirectUrl { get; set; }
        /// <summary>
        /// When omitted, Order is 0 and Status is true.
        /// </summary>
        public int Order { get; set; }
        public bool Status { get; set; } = true;
    }

    /// <summary>
    /// Adds no members to DynamicValueDto and is the element type of offer titles and descriptions.
    /// </summary>
    public class DynamicValueRequest : DynamicValueDto { }

    public class UploadRequest
    {
        public string ImageUrl { get; set; } = string.Empty;
    }

    public class UploadResponse
    {
        public string PermanentUrl { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public DateTime UploadedAt { get; set; }
    }

    public class GeminiImageRequest
    {
        public string Prompt { get; set; } = string.Empty;
        public string? AspectRatio { get; set; }
    }

    /// <summary>
    /// Carries the Prompt and optional AspectRatio of the base type plus the source image as a
    /// base64 string.
    /// </summary>
    public class GeminiEditRequest : GeminiImageRequest
    {
        public string ImageBase64 { get; set; } = string.Empty;
    }

    public class ImageGenerationResponse
    {
        public string Url { get; set; } = string.Empty;
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
