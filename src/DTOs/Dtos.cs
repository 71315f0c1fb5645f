/*
 * Plain transfer shapes that carry catalogue, customization, settings and statistics data between
 * the API and its callers. Localized text travels as lists of DynamicValueDto with one entry per
 * language tag, so a name in three languages is three entries. Create and detail shapes use
 * non-nullable fields with defaults. Update shapes make each field nullable, so a field left out
 * of a request body arrives as null rather than as a default. The one method, ToResponseDto,
 * copies six identifier and public-key fields out of an OAuthSettings entity into the public
 * response shape.
 */
using zenneDex.Entities;

namespace zenneDex.DTOs
{
    /// <summary>
    /// One localized string: Value holds the text and LanguageTag names its language, with tags
    /// such as en, ar and fr seeded in DataContext.
    /// </summary>
    public class DynamicValueDto
    {
        public string Value { get; set; } = string.Empty;
        public string LanguageTag { get; set; } = string.Empty;
    }

    /// <summary>
    /// Category payload with an archive flag and a localized name. The name list starts empty
    /// rather than null, so a new instance serializes its name as an empty array.
    /// </summary>
    public class ProductCategoryDto
    {
        public bool Archive { get; set; }
        public List<DynamicValueDto> Name { get; set; } = new();
    }

    /// <summary>
    /// Both fields are nullable, so a body that omits Archive or Name deserializes with null there
    /// instead of false or an empty list, and the two cases can be told apart.
    /// </summary>
    public class UpdateProductCategoryRequest
    {
        public bool? Archive { get; set; }
        public List<DynamicValueDto>? Name { get; set; }
    }

    /// <summary>
    /// Groups a category's products into two lists by kind, sellable and customizable. The lists
    /// hold entity objects, not DTOs.
    /// </summary>
    public class CategoryProductsData
    {
        public List<SellableProduct> Products { get; set; } = new();
        public List<CustomizableProduct> CustomizableProducts { get; set; } = new();
    }

    /// <summary>
    /// Carousel slide with three localized texts. ImageUrl is its only nullable field, so a slide
    /// may carry no image, while RedirectUrl defaults to an empty string.
    /// </summary>
    public class CarouselItemDto
    {
        public long Id { get; set; }
        public List<DynamicValueDto> Title { get; set; } = new();
        public List<DynamicValueDto> Description { get; set; } = new();
        public List<DynamicValueDto> ButtonText { get; set; } = new();
        public string RedirectUrl { get; set; } = string.Empty;
        public string? ImageUrl { get; set; }
        public int Order { get; set; }
        public bool Status { get; set; }
    }

    /// <summary>
    /// Full settings shape holding secrets, passwords and tokens for the sign-in providers and the
    /// payment, shipping and messaging services, with every field nullable.
    /// OAuthSettingsResponseDto carries only six of these fields.
    /// </summary>
    public class OAuthSettingsDto
    {
        public string? GoogleClientId { get; set; }
        public string? GoogleClientSecret { get; set; }
        public string? FacebookAppId { get; set; }
        public string? FacebookAppSecret { get; set; }
        public string? InstagramAppId { get; set; }
        public string? InstagramAppSecret { get; set; }
        public string? LinkedInClientId { get; set; }
        public string? LinkedInClientSecret { get; set; }
        public string? AIApiKey { get; set; }
        public string? CanvaKey { get; set; }
        public string? ThawaniRoot { get; set; }
        public string? ThawaniCheckoutModelUrl { get; set; }
        public string? ThawaniApiKey { get; set; }
        public string? ThawaniPublicKey { get; set; }
        public string? AssiadExpressUserName { get; set; }
        public string? AssiadExpressPassword { get; set; }
        public string? TwilioAccountSid { get; set; }
        public string? TwilioAuthToken { get; set; }
        public string? TwilioPhoneNumber { get; set; }
    }

    /// <summary>
    /// The settings a public client may see: identifiers and public keys, no secret.
    /// </summary>
    public class OAuthSettingsResponseDto
    {
        /// <summary>
        /// The empty-string defaults apply only to instances built without ToResponseDto, because
        /// that method's initializer assigns all six properties after the defaults are set.
        /// </summary>
        public string GoogleClientId { get; set; } = "";
        public string FacebookAppId { get; set; } = "";
        public string InstagramAppId { get; set; } = "";
        public string LinkedInClientId { get; set; } = "";
        public string ThawaniCheckoutModelUrl { get; set; } = "";
        public string ThawaniPublicKey { get; set; } = "";
    }

    public static class OAuthSettingsExtensions
    {
        /// <summary>
        /// Builds the response with an object initializer. A property added to
        /// OAuthSettingsResponseDto must also be assigned here, or it stays at its empty default.
        /// </summary>
        public static OAuthSettingsResponseDto ToResponseDto(this OAuthSettings settings) => new()
        {
            GoogleClientId = settings.GoogleClientId,
            FacebookAppId = settings.FacebookAppId,
            InstagramAppId = settings.InstagramAppId,
            LinkedInClientId = settings.LinkedInClientId,
            ThawaniCheckoutModelUrl = settings.ThawaniCheckoutModelUrl,
            ThawaniPublicKey = settings.ThawaniPublicKey
        };
    }

    /// <summary>
    /// Id plus localized name, nested inside CustomizableProductDetailDto.
    /// </summary>
    public class CategoryDto
    {
        public long Id { get; set; }
        public List<DynamicValueDto> Name { get; set; } = new();
    }

    /// <summary>
    /// TextureType is a string here, although TextureSlotRequest takes the TextureType enum.
    /// UvCoordinates defaults to a new all-zero instance, never null.
    /// </summary>
    public class TextureSlotDto
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string TextureType { get; set; } = string.Empty;
        public UvCoordinates UvCoordinates { get; set; } = new();
        public FileModel? File { get; set; }
    }

    /// <summary>
    /// Design and print sizes are doubles with no unit in the type. File and Thumbnail are
    /// FileModel entities and may be null.
    /// </summary>
    public class MockupDetailDto
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public double DesignWidth { get; set; }
        public double DesignHeight { get; set; }
        public double PrintWidth { get; set; }
        public double PrintHeight { get; set; }
        public FileModel? File { get; set; }
        public FileModel? Thumbnail { get; set; }
    }

    /// <summary>
    /// One choice of a form element: OptionValue is the stored value, OptionLabel the localized
    /// text, OptionOrder its position, and PriceConfig its pricing, which defaults to a new
    /// instance.
    /// </summary>
    public class FormElementOptionDetailDto
    {
        public long Id { get; set; }
        public List<DynamicValueDto> OptionLabel { get; set; } = new();
        public string OptionValue { get; set; } = string.Empty;
        public int OptionOrder { get; set; }
        public PriceConfig PriceConfig { get; set; } = new();
    }

    /// <summary>
    /// Form field within a step. InputType and PriceConfigType are strings here, while the request
    /// shapes take enums. The color and quantity pricing configs are separately nullable, so
    /// either, both or neither may be present.
    /// </summary>
    public class FormElementDetailDto
    {
        public long Id { get; set; }
        public List<DynamicValueDto> Label { get; set; } = new();
        public string InputType { get; set; } = string.Empty;
        public string FieldName { get; set; } = string.Empty;
        public bool IsRequired { get; set; }
        public int ElementOrder { get; set; }
        public string? DefaultValue { get; set; }
        public string? ValidationRules { get; set; }
        public string? Placeholder { get; set; }
        public string? PriceConfigType { get; set; }
        public ColorPricingConfig? ColorPricingConfig { get; set; }
        public QuantityPricingConfig? QuantityPricingConfig { get; set; }
        public List<FormElementOptionDetailDto> Options { get; set; } = new();
    }

    /// <summary>
    /// One step of a customizable product, with StepType as a string and its form elements nested
    /// inside.
    /// </summary>
    public class StepDetailDto
    {
        public long Id { get; set; }
        public int StepOrder { get; set; }
        public string StepType { get; set; } = string.Empty;
        public List<DynamicValueDto> StepName { get; set; } = new();
        public List<FormElementDetailDto> FormElements { get; set; } = new();
    }

    /// <summary>
    /// Whole tree of a customizable product for a client: product fields, 3D preview data and
    /// texture slots, category, steps with their form elements and options, and mockups.
    /// Has3DPreview is a nullable bool, so false and unset are different values.
    /// </summary>
    public class CustomizableProductDetailDto
    {
        public long Id { get; set; }
        public List<DynamicValueDto> Names { get; set; } = new();
        public List<DynamicValueDto> Descriptions { get; set; } = new();
        /// <summary>
        /// Nullable list, so null and an empty list are separate states.
        /// </summary>
        public List<decimal>? AllowedQuantities { get; set; }
        public decimal BasePrice { get; set; }
        public bool IsCanvasEnabled { get; set; }
        public int MinimumOrderQuantity { get; set; }
        public int BaseDeliveryDays { get; set; }
        public decimal? UnitWeight { get; set; }
        public FileModel? Image { get; set; }
        public bool Archive { get; set; }
        public QuantityPricingConfig? QuantityPricingConfig { get; set; }
        public bool? Has3DPreview { get; set; }
        public ThreeDConfig? ThreeDConfig { get; set; }
        public FileModel? UvMapImage { get; set; }
        public FileModel? ThreeDModelFile { get; set; }
        public List<TextureSlotDto> TextureSlots { get; set; } = new();
        public CategoryDto Category { get; set; } = new();
        public List<StepDetailDto> Steps { get; set; } = new();
        public List<MockupDetailDto> Mockups { get; set; } = new();
    }

    /// <summary>
    /// Transfer copy of a stored file's metadata. Every field except Id is nullable.
    /// </summary>
    public class FileModelDto
    {
        public long Id { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? Url { get; set; }
        public string? Type { get; set; }
        public long? Size { get; set; }
    }

    /// <summary>
    /// Customization records use Guid ids while files use long ids, as in the UserMockup entity.
    /// FileId and File are separate properties, so an id can be sent without the nested object.
    /// </summary>
    public class UserMockupDto
    {
        public Guid Id { get; set; }
        public Guid UserCustomizationStepId { get; set; }
        public double? PrintWidth { get; set; }
        public double? PrintHeight { get; set; }
        public long? FileId { get; set; }
        public FileModelDto? File { get; set; }
        public long? ThumbnailFileId { get; set; }
        public FileModelDto? Thumbnail { get; set; }
        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// InputType is a string here, while the entity stores InputTypeEnum.
    /// </summary>
    public class UserCustomizationFieldValueDto
    {
        public Guid Id { get; set; }
        public Guid UserCustomizationStepId { get; set; }
        public long FormElementId { get; set; }
        public string FieldName { get; set; } = string.Empty;
        public string FieldLabel { get; set; } = string.Empty;
        public string InputType { get; set; } = string.Empty;
        public string FieldValue { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// FieldValues and UserMockup are nullable, so a step can be sent without its children.
    /// </summary>
    public class UserCustomizationStepDto
    {
        public Guid Id { get; set; }
        public Guid UserCustomizationId { get; set; }
        public long StepId { get; set; }
        public int StepOrder { get; set; }
        public string StepName { get; set; } = string.Empty;
        public bool IsCompleted { get; set; }
        public DateTime? CompletedAt { get; set; }
        public List<UserCustomizationFieldValueDto>? FieldValues { get; set; }
        public UserMockupDto? UserMockup { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Status is a string here, while the entity holds CustomizationStatusEnum.
    /// </summary>
    public class UserCustomizationDto
    {
        public Guid Id { get; set; }
        public long UserId { get; set; }
        public long ProductId { get; set; }
        public string? ProgressId { get; set; }
        public string Status { get; set; } = string.Empty;
        public DateTime StartedAt { get; set; }
        public DateTime? CompletedAt { get; set; }
        public decimal TotalPrice { get; set; }
        public long? OrderId { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public List<UserCustomizationStepDto>? Steps { get; set; }
    }

    /// <summary>
    /// TotalRevenue is a double, while ProductStatDto.Revenue is a decimal.
    /// </summary>
    public class DashboardStatsDto
    {
        public int TotalOrders { get; set; }
        public double TotalRevenue { get; set; }
        public int TotalCustomers { get; set; }
        public int PendingOrders { get; set; }
    }

    /// <summary>
    /// Names holds DynamicValue entities, not DynamicValueDto like the other shapes in this file.
    /// </summary>
    public class ProductStatDto
    {
        public List<DynamicValue> Names { get; set; } = new();
        public int UnitsSold { get; set; }
        public decimal Revenue { get; set; }
    }

    /// <summary>
    /// One status name with the number counted for it.
    /// </summary>
    public class StatusCountDto
    {
        public string StatusName { get; set; } = string.Empty;
        public int Count { get; set; }
    }
}
