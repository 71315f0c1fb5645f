/*
 * Request bodies for the catalogue and customization endpoints, grouped into namespaces by
 * resource. Create requests use non-nullable fields with defaults. Update and patch requests make
 * each field nullable, so an omitted field deserializes to null. Localized text arrives as
 * DynamicValueDto lists, and the sellable product requests also carry fixed English and Arabic
 * strings. Fields such as input, step and price-config types are enums here, while the detail DTOs
 * carry them as strings.
 */
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Enums;

namespace zenneDex.Requests
{
    /// <summary>
    /// Names appear twice, as EN and AR strings and as the Names list. Price and StockQuantity are
    /// doubles, so this shape accepts a fractional stock value.
    /// </summary>
    public class CreateSellableProductRequest
    {
        public string ProductNameEN { get; set; } = string.Empty;
        public string ProductNameAR { get; set; } = string.Empty;
        public string DescriptionEN { get; set; } = string.Empty;
        public string DescriptionAR { get; set; } = string.Empty;
        public double Price { get; set; }
        public double StockQuantity { get; set; }
        public SellableProductStatusEnum Status { get; set; }
        public long CategoryId { get; set; }
        public List<DynamicValueDto> Names { get; set; } = new();
        public List<DynamicValueDto> Descriptions { get; set; } = new();
    }

    /// <summary>
    /// Every field is nullable, so a body may carry only the fields it changes.
    /// </summary>
    public class UpdateSellableProductRequest
    {
        public string? ProductNameEN { get; set; }
        public string? ProductNameAR { get; set; }
        public string? DescriptionEN { get; set; }
        public string? DescriptionAR { get; set; }
        public double? Price { get; set; }
        public double? StockQuantity { get; set; }
        public SellableProductStatusEnum? Status { get; set; }
        public long? CategoryId { get; set; }
        public List<DynamicValueDto>? Names { get; set; }
        public List<DynamicValueDto>? Descriptions { get; set; }
    }

    /// <summary>
    /// TextureType is the enum form of the string in TextureSlotDto. The file is referenced by
    /// FileId instead of a nested object.
    /// </summary>
    public class TextureSlotRequest
    {
        public long? Id { get; set; }
        public string? Name { get; set; }
        public TextureType? TextureType { get; set; }
        public UvCoordinates? UvCoordinates { get; set; }
        public long? FileId { get; set; }
    }

    /// <summary>
    /// Each part of the 3D data is optional, including the texture slot list.
    /// </summary>
    public class Patch3DRequest
    {
        public bool? Has3DPreview { get; set; }
        public ThreeDConfig? ThreeDConfig { get; set; }
        public long? UvMapImageId { get; set; }
        public long? ThreeDModelFileId { get; set; }
        public List<TextureSlotRequest>? TextureSlots { get; set; }
    }

    /// <summary>
    /// Links one step to a target step, and TargetStepId may be null.
    /// </summary>
    public class StepConnectionRequest
    {
        public long StepId { get; set; }
        public long? TargetStepId { get; set; }
    }

    /// <summary>
    /// Same shape as a step connection, but it starts from a form element option.
    /// </summary>
    public class OptionConnectionRequest
    {
        public long OptionId { get; set; }
        public long? TargetStepId { get; set; }
    }

    /// <summary>
    /// Both lists start empty, so a body that sends neither yields two empty lists rather than
    /// null.
    /// </summary>
    public class SyncBranchingScenarioRequest
    {
        public List<StepConnectionRequest> StepConnections { get; set; } = new();
        public List<OptionConnectionRequest> OptionConnections { get; set; } = new();
    }

    /// <summary>
    /// FieldName, FieldLabel and FieldValue are nullable here, while the entity's defaults are
    /// empty strings.
    /// </summary>
    public class FieldValueRequest
    {
        public long FormElementId { get; set; }
        public string? FieldName { get; set; }
        public string? FieldLabel { get; set; }
        public InputTypeEnum InputType { get; set; }
        public string? FieldValue { get; set; }
    }

    /// <summary>
    /// Files are referenced by id only; this body carries no file content.
    /// </summary>
    public class UserMockupRequest
    {
        public double? PrintWidth { get; set; }
        public double? PrintHeight { get; set; }
        public long? FileId { get; set; }
        public long? ThumbnailFileId { get; set; }
    }

    /// <summary>
    /// One step's answers plus an optional mockup. StepName is a plain string, not a localized
    /// list.
    /// </summary>
    public class SaveCustomizationStepRequest
    {
        public long StepId { get; set; }
        public int StepOrder { get; set; }
        public string? StepName { get; set; }
        public List<FieldValueRequest>? FieldValues { get; set; }
        public UserMockupRequest? UserMockup { get; set; }
    }

    /// <summary>
    /// A product id together with every step to save for it in one body.
    /// </summary>
    public class CreateAndSaveStepsRequest
    {
        public long ProductId { get; set; }
        public List<SaveCustomizationStepRequest> Steps { get; set; } = new();
    }

    /// <summary>
    /// Targets one step by StepId. TotalPrice and Status are optional.
    /// </summary>
    public class UpdateCustomizationRequest
    {
        public long StepId { get; set; }
        public string? StepName { get; set; }
        public decimal? TotalPrice { get; set; }
        public CustomizationStatusEnum? Status { get; set; }
    }
}

namespace zenneDex.Requests.CustomizableProduct
{
    /// <summary>
    /// MinimumOrderQuantity defaults to 1 and BaseDeliveryDays to 7 when the body omits them; Names
    /// and Descriptions may be null.
    /// </summary>
    public class CreateCustomizableProductRequest
    {
        public List<DynamicValueDto>? Names { get; set; }
        public List<DynamicValueDto>? Descriptions { get; set; }
        public decimal BasePrice { get; set; }
        public bool IsCanvasEnabled { get; set; }
        public int MinimumOrderQuantity { get; set; } = 1;
        public int BaseDeliveryDays { get; set; } = 7;
        public long CategoryId { get; set; }
        public QuantityPricingConfig? QuantityPricingConfig { get; set; }
        public decimal? UnitWeight { get; set; }
        public List<decimal>? AllowedQuantities { get; set; }
    }

    /// <summary>
    /// QuantityPricingConfig is a list here, while the create request and the detail DTO hold a
    /// single object.
    /// </summary>
    public class UpdateCustomizableProductRequest
    {
        public List<DynamicValueDto>? Names { get; set; }
        public List<DynamicValueDto>? Descriptions { get; set; }
        public decimal? BasePrice { get; set; }
        public bool? IsCanvasEnabled { get; set; }
        public int? MinimumOrderQuantity { get; set; }
        public int? BaseDeliveryDays { get; set; }
        public long? CategoryId { get; set; }
        public bool? Archive { get; set; }
        public List<QuantityPricingConfig>? QuantityPricingConfig { get; set; }
        public decimal? UnitWeight { get; set; }
        public List<decimal>? AllowedQuantities { get; set; }
    }
}

namespace zenneDex.Requests.Step
{
    /// <summary>
    /// StepOrder comes from the caller, and StepName is localized.
    /// </summary>
    public class CreateStepRequest
    {
        public long ProductId { get; set; }
        public int StepOrder { get; set; }
        public StepTypeEnum StepType { get; set; }
        public List<DynamicValueDto> StepName { get; set; } = new();
    }

    /// <summary>
    /// ProductId appears at the top level and again in each step.
    /// </summary>
    public class CreateStepsRequest
    {
        public long ProductId { get; set; }
        public List<CreateStepRequest> Steps { get; set; } = new();
    }

    public class UpdateStepRequest
    {
        public int? StepOrder { get; set; }
        public StepTypeEnum? StepType { get; set; }
        public bool? Archive { get; set; }
        public List<DynamicValueDto>? StepName { get; set; }
    }
}

namespace zenneDex.Requests.StepTemplate
{
    /// <summary>
    /// The template name is localized, like a step's name.
    /// </summary>
    public class CreateStepTemplateRequest
    {
        public StepTypeEnum StepType { get; set; }
        public List<DynamicValueDto> TemplateName { get; set; } = new();
    }

    /// <summary>
    /// Names a template, a target product and a step position on that product.
    /// </summary>
    public class CloneStepTemplateRequest
    {
        public long TemplateId { get; set; }
        public long ProductId { get; set; }
        public int StepOrder { get; set; }
    }
}

namespace zenneDex.Requests.FormElement
{
    public class UpdateFormElementRequest
    {
        public InputTypeEnum? InputType { get; set; }
        public string? FieldName { get; set; }
        public bool? IsRequired { get; set; }
        public int? ElementOrder { get; set; }
        public string? DefaultValue { get; set; }
        public string? ValidationRules { get; set; }
        public string? Placeholder { get; set; }
        public PriceConfigTypeEnum? PriceConfigType { get; set; }
        public ColorPricingConfig? ColorPricingConfig { get; set; }
        public QuantityPricingConfig? QuantityPricingConfig { get; set; }
        public List<DynamicValueDto>? Label { get; set; }
    }

    /// <summary>
    /// Color and quantity pricing configs are separately nullable, alongside PriceConfigType.
    /// </summary>
    public class CreateFormElementRequest
    {
        public long StepId { get; set; }
        public InputTypeEnum InputType { get; set; }
        public string FieldName { get; set; } = string.Empty;
        public bool IsRequired { get; set; }
        public int ElementOrder { get; set; }
        public string? DefaultValue { get; set; }
        public string? ValidationRules { get; set; }
        public string? Placeholder { get; set; }
        public PriceConfigTypeEnum? PriceConfigType { get; set; }
        public ColorPricingConfig? ColorPricingConfig { get; set; }
        public QuantityPricingConfig? QuantityPricingConfig { get; set; }
        public List<DynamicValueDto> Label { get; set; } = new();
    }

    /// <summary>
    /// StepId appears at the top level and again in each form element.
    /// </summary>
    public class CreateFormElementsRequest
    {
        public long StepId { get; set; }
        public List<CreateFormElementRequest> FormElements { get; set; } = new();
    }
}

namespace zenneDex.Requests.FormElementOption
{
    /// <summary>
    /// PriceConfig defaults to a new instance, so an option sent without pricing still has a
    /// non-null config.
    /// </summary>
    public class CreateFormElementOptionRequest
    {
        public long FormElementId { get; set; }
        public string OptionValue { get; set; } = string.Empty;
        public int OptionOrder { get; set; }
        public PriceConfig PriceConfig { get; set; } = new();
        public List<DynamicValueDto> OptionLabel { get; set; } = new();
    }

    public class CreateFormElementOptionsRequest
    {
        public long FormElementId { get; set; }
        public List<CreateFormElementOptionRequest> Options { get; set; } = new();
    }

    /// <summary>
    /// Every field is nullable, matching the other update shapes.
    /// </summary>
    public class UpdateFormElementOptionRequest
    {
        public string? OptionValue { get; set; }
        public int? OptionOrder { get; set; }
        public PriceConfig? PriceConfig { get; set; }
        public List<DynamicValueDto>? OptionLabel { get; set; }
    }
}
