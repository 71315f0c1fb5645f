/*
 * Defines the entity types for offers, orders and payments, product categories, sellable products,
 * customization steps, textures, users, addresses and canvas designs, plus plain pricing and 3D
 * configuration shapes. Most classes carry data-annotation attributes: Table and Column names,
 * Key, and ForeignKey pairs that tie each id property to its navigation. NotMapped marks values
 * that are computed or filled outside the database. Several child-to-parent navigations carry
 * JsonIgnore, which stops System.Text.Json from following a child back to its parent and looping.
 * Property initializers and constructors supply defaults, so a newly built object already has its
 * timestamps, flags and empty collections set.
 */
namespace zenneDex.Entities;
using zenneDex.DTOs.Response;
using zenneDex.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

/// <summary>
/// Promotional offer with optional pricing and discount figures, an optional validity window and
/// use limit, and OfferProduct lines linked through OfferProduct.OfferForeignKey.
/// </summary>
public class Offer
{
    [Key]
    [Column("id")]
    public int Id { get; set; }

    /// <summary>
    /// Type and Status are free strings rather than enums, so nothing here limits them to a fixed
    /// set of values.
    /// </summary>
    public string Type { get; set; }

    public string Status { get; set; }
    /// <summary>
    /// All money fields are nullable, so an offer can exist with no price or discount set, and null
    /// stays distinct from zero.
    /// </summary>
    public decimal? OfferPrice { get; set; }

    public decimal? OriginalTotal { get; set; }

    public decimal? DiscountAmount { get; set; }

    /// <summary>
    /// DiscountType is a plain string that sits beside both DiscountValue and DiscountPercentage;
    /// nothing in this class ties it to which of the two applies.
    /// </summary>
    public string DiscountType { get; set; }

    public decimal? DiscountValue { get; set; }

    public decimal? DiscountPercentage { get; set; }

    /// <summary>
    /// Both ends of the window are nullable, so either side may be left open.
    /// </summary>
    public DateTime? StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public bool? IsFeatured { get; set; }

    public int? MaxUses { get; set; }
    public long? BannerImageId { get; set; } // Optional FK for banner

    [ForeignKey(nameof(BannerImageId))]
    public FileModel? BannerImage { get; set; } // Navigation property

    /// <summary>
    /// NotMapped keeps Title and Description out of the database, so values placed only in these
    /// two are not saved by EF Core; the two collections below carry no such attribute and are part
    /// of the model.
    /// </summary>
    [NotMapped]
    public ICollection<DynamicValue> Title { get; set; } = new List<DynamicValue>();
    [NotMapped]
    public ICollection<DynamicValue> Description { get; set; } = new List<DynamicValue>();
    public ICollection<DynamicValue> DynamicValueTitles { get; set; } = new List<DynamicValue>();
    public ICollection<DynamicValue> DynamicValueDescriptions { get; set; } = new List<DynamicValue>();
    /// <summary>
    /// A newly constructed offer is active but stays non-public until IsPublic is set.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public bool IsPublic { get; set; } = false;

    public ICollection<OfferProduct> Products { get; set; } = new List<OfferProduct>();

    /// <summary>
    /// Initializers stamp the UTC time at construction; nothing in this class updates UpdatedAt on
    /// later changes.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// One product line inside an offer, with a product id string, optional quantity and unit price, a
/// name, a customizable flag and an optional image of its own.
/// </summary>
public class OfferProduct
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    public string OfferId { get; set; }

    /// <summary>
    /// This property alone maps to the column "OfferId": DataContext leaves the string OfferId out
    /// of the model. Renaming either changes the schema.
    /// </summary>
    [Column("OfferId")]
    public int OfferForeignKey { get; set; }

    /// <summary>
    /// ProductId is a string with no ForeignKey attribute, so no relationship constrains its value.
    /// </summary>
    public string ProductId { get; set; }

    public int? Quantity { get; set; }

    public decimal? UnitPrice { get; set; }

    public string ProductName { get; set; }
    public bool IsCustomizableProduct { get; set; }

    /// <summary>
    /// The ForeignKey names the int OfferForeignKey, not the string OfferId, so the int property is
    /// the one that links a line to its Offer.
    /// </summary>
    [ForeignKey(nameof(OfferForeignKey))]
    public Offer Offer { get; set; }
    // FK for specific product image
    public long? ProductImageId { get; set; }
    [ForeignKey(nameof(ProductImageId))]
    public FileModel? ProductImage { get; set; } // Navigation property
}

/// <summary>
/// Customer order tied to one user by UserId, with line items, payments, an optional invoice id and
/// shipping address, and strings for a checkout session, shipping reference, batch and tracking
/// number.
/// </summary>
public class Order
{
    [Key]
    public long Id { get; set; }
    /// <summary>
    /// UserId is non-nullable, so every order row needs a user id; the User navigation is nullable
    /// because it stays null unless it is loaded or set.
    /// </summary>
    [Column("user_id")]
    public long UserId { get; set; }
    [Column("total_amount")]
    public decimal TotalAmount { get; set; }
    [Column("discount")]
    public decimal Discount { get; set; }
    [ForeignKey(nameof(UserId))]
    public User? User { get; set; }
    /// <summary>
    /// New orders start as PENDING; the enum value is stored in the status column.
    /// </summary>
    [Column("status")]
    public OrderStatus Status { get; set; } = OrderStatus.PENDING;
    /// <summary>
    /// OrderDate and Timestamp both default to the UTC time of construction; when EF loads a row,
    /// the stored values replace these defaults.
    /// </summary>
    [Column("order_date")]
    public DateTime OrderDate { get; set; } = DateTime.UtcNow;

    // Collections
    public ICollection<OrderItem> OrderItems { get; set; } = new List<OrderItem>();
    /// <summary>
    /// Both collections start empty rather than null, so items and payments can be added to a new
    /// order directly.
    /// </summary>
    public ICollection<PaymentModel> Payments { get; set; } = new List<PaymentModel>();
    /// <summary>
    /// InvoiceId here and InvoiceId on each OrderItem are separate columns, and nothing here forces
    /// them to agree.
    /// </summary>
    [Column("invoice_id")]
    public long? InvoiceId { get; set; }
    [Column("timestmp")]
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    [Column("thawani_session_id")]
    public string? ThawaniSessionId { get; set; }
    [Column("shipping_ref")]
    public string? ShippingRef { get; set; }
    [Column("batch_id")]
    public string? BatchId { get; set; }
    [Column("tracking_number")]
    public string? TrackingNumber { get; set; }
    /// <summary>
    /// AddressId is optional; when it is null, no UserAddress is linked.
    /// </summary>
    [Column("address_id")]
    public long? AddressId { get; set; }
    [ForeignKey(nameof(AddressId))]
    public UserAddress? UserAddress { get; set; }

}

/// <summary>
/// Order line that can reference a sellable product, a customizable product, a user customization
/// or an offer, each through its own nullable id; nothing here requires exactly one of them to be
/// set.
/// </summary>
public class OrderItem
{
    [Key]
    public long Id { get; set; }

    [Column("order_id")]
    public long OrderId { get; set; }

    [Column("sellable_product_id")]
    public int? SellableProductId { get; set; }
    /// <summary>
    /// This navigation has no ForeignKey attribute; EF pairs it with SellableProductId by the
    /// navigation-name-plus-Id convention, and the two navigations below pair the same way.
    /// </summary>
    public SellableProduct? SellableProduct { get; set; }

    [Column("customizable_product_id")]
    public long? CustomizableProductId { get; set; }
    public CustomizableProduct? CustomizableProduct { get; set; }

    [Column("user_customization_id")]
    public Guid? UserCustomizationId { get; set; }
    public UserCustomization? UserCustomization { get; set; }

    /// <summary>
    /// OfferId has no navigation on this class, so no relationship to Offer is declared here.
    /// </summary>
    [Column("offer_id")]
    public long? OfferId { get; set; }

    [Column("quantity")]
    public int Quantity { get; set; }

    /// <summary>
    /// Quantity and UnitPrice are stored per line, for example 3 units at 2.500 make a line worth
    /// 7.500, though this class computes no total.
    /// </summary>
    [Column("unit_price")]
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// JsonIgnore stops a serialized item from walking back to its order and then to the order's
    /// items again.
    /// </summary>
    [JsonIgnore]
    [ForeignKey(nameof(OrderId))]
    public Order? Order { get; set; }
    [Column("invoice_id")]
    public long? InvoiceId { get; set; }
    [Column("package_awb")]
    public string? PackageAwb { get; set; }
    [JsonIgnore]
    [ForeignKey(nameof(InvoiceId))]
    public Invoice? Invoice { get; set; }
}

/// <summary>
/// Payment record for one order, with amount, discount, currency and status.
/// </summary>
public class PaymentModel
{
    [Key]
    public long Id { get; set; }
    [Column("order_id")]
    public long OrderId { get; set; }
    /// <summary>
    /// JsonIgnore breaks the Order to Payments to Order cycle during serialization.
    /// </summary>
    [JsonIgnore]
    [ForeignKey(nameof(OrderId))]
    public Order? Order { get; set; }
    [Column("amount")]
    public decimal Amount { get; set; }
    [Column("discount")]
    public decimal Discount { get; set; }
    /// <summary>
    /// Currency defaults to "USD" and Status to Submitted for objects built in code; rows loaded by
    /// EF keep their stored values.
    /// </summary>
    [Column("currency")]
    public string Currency { get; set; } = "USD";
    [Column("status")]
    public PaymentStatus Status { get; set; } = PaymentStatus.Submitted; // Default value
    [Column("created_at")]
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;  // Default value
}

/// <summary>
/// Plain price shape with no key or column attributes: a price, a delivery impact value and a flag
/// that marks the base option.
/// </summary>
public class PriceConfig
{
    public decimal Price { get; set; }
    public decimal DeliveryImpact { get; set; }
    public bool IsBase { get; set; }
}

/// <summary>
/// Wraps a list of quantity tiers that starts empty, not null.
/// </summary>
public class QuantityPricingConfig
{
    public List<QuantityPricingTier> Tiers { get; set; } = new();
}

/// <summary>
/// One quantity band with a unit price and a delivery impact; nothing in this class checks that
/// MinQuantity is at most MaxQuantity, or that the tiers in a list avoid overlaps and gaps.
/// </summary>
public class QuantityPricingTier
{
    public int MinQuantity { get; set; }
    public int? MaxQuantity { get; set; } // null for unlimited
    public decimal PricePerUnit { get; set; }
    public decimal DeliveryImpact { get; set; }
}

/// <summary>
/// Category that groups sellable and customizable products, with a localized name list, an optional
/// image, a product type and an archive flag.
/// </summary>
[Table("product_categories")]
public class ProductCategory
{
    [Column("id")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long Id { get; set; }

    /// <summary>
    /// Name carries no attribute, so the model configuration decides how this
    /// List&lt;DynamicValue&gt; is stored.
    /// </summary>
    public List<DynamicValue> Name { get; set; } = new List<DynamicValue>();
    [Column("image_id")]
    public long? ImageId { get; set; }
    public FileModel? Image { get; set; }
    [Column("product_type")]
    public ProductTypeEnum ProductType { get; set; }

    [Column("archive")]
    public bool Archive { get; set; }

    [Column("timestmp")]
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// JsonIgnore on both product collections keeps category JSON from including every product.
    /// </summary>
    [JsonIgnore]
    public ICollection<SellableProduct> Products { get; set; } = new List<SellableProduct>();

    [JsonIgnore]
    public ICollection<CustomizableProduct> CustomizableProducts { get; set; } = new List<CustomizableProduct>();

    /// <summary>
    /// New categories are timestamped now, unarchived, and of type Sellable.
    /// </summary>
    public ProductCategory()
    {
        Timestamp = DateTime.UtcNow;
        Archive = false;
        ProductType = ProductTypeEnum.Sellable;
    }

    /// <summary>
    /// Sets the navigation and the id together so they agree; ImageId copies file.Id as it is at
    /// call time, and a null file throws NullReferenceException when Id is read, after Image has
    /// already been set to null.
    /// </summary>
    public void SetImage(FileModel file)
    {
        Image = file;
        ImageId = file.Id;
    }
}

/// <summary>
/// Ready-made product with a price, stock, status, optional image and category, and names and
/// descriptions kept both in fixed EN and AR columns and as DynamicValue lists.
/// </summary>
[Table("sellable_products")]
public class SellableProduct
{
    [Key]
    [Column("id")]
    public int Id { get; set; }

    /// <summary>
    /// Price and StockQuantity are double, unlike the decimal money fields on Offer and Order, so
    /// mixing them requires explicit casts.
    /// </summary>
    [Column("price")]
    public double Price { get; set; }

    [Column("stock_quantity")]
    public double StockQuantity { get; set; }

    [Column("status")]
    public SellableProductStatusEnum Status { get; set; }

    [Column("image_id")]
    public long? ImageId { get; set; }

    [ForeignKey("ImageId")]
    public FileModel? Image { get; set; }

    [Column("created_at")]
    public DateTime CreatedAt { get; set; }

    [Column("updated_at")]
    public DateTime UpdatedAt { get; set; }

    // Foreign key for ProductCategory
    [Column("category_id")]
    public long CategoryId { get; set; }
    // Navigation property
    [JsonIgnore]
    [ForeignKey("CategoryId")]
    public ProductCategory? Category { get; set; }

    /// <summary>
    /// Reads through Category, which is null unless loaded, so the result is an empty list when
    /// Category was not included, even if CategoryId is set; that empty list is new on each read,
    /// so adding to it changes nothing.
    /// </summary>
    [NotMapped]
    public List<DynamicValue> CategoryName
    {
        get => Category?.Name ?? new List<DynamicValue>();
    }

    [Column("product_name_en")]
    public string ProductNameEN { get; set; } = string.Empty;

    [Column("product_name_ar")]
    public string ProductNameAR { get; set; } = string.Empty;

    /// <summary>
    /// The column type is text, and StringLength(3000) adds a 3000-character limit for validation.
    /// </summary>
    [Column("description_ar", TypeName = "text")]

    [StringLength(3000)]
    public string DescriptionAR { get; set; } = string.Empty;

    [Column("description_en", TypeName = "text")]
    [StringLength(3000)]
    public string DescriptionEN { get; set; } = string.Empty;

    /// <summary>
    /// Names and Descriptions carry no attribute and sit beside the EN and AR columns; nothing in
    /// this class keeps the two forms in step.
    /// </summary>
    public List<DynamicValue> Names { get; set; } = new List<DynamicValue>();

    public List<DynamicValue> Descriptions { get; set; } = new List<DynamicValue>();

    /// <summary>
    /// Both timestamps are set at construction; nothing in this class refreshes UpdatedAt.
    /// </summary>
    public SellableProduct()
    {
        CreatedAt = DateTime.UtcNow;
        UpdatedAt = DateTime.UtcNow;
    }

    public void SetImage(FileModel file)
    {
        Image = file;
        ImageId = file.Id;
    }
}

/// <summary>
/// One step that belongs to a CustomizableProduct, with a localized name, an order, a type, a
/// template flag, an optional next-step id and its form elements.
/// </summary>
[Table("steps")]
public class Step
{
    [Column("id")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long Id { get; set; }

    public List<DynamicValue> StepName { get; set; } = new List<DynamicValue>();

    // Foreign key for Product
    [Column("product_id")]
    public long ProductId { get; set; }

    /// <summary>
    /// No ForeignKey attribute here; EF pairs Product with ProductId by convention, and JsonIgnore
    /// keeps step JSON from embedding the product.
    /// </summary>
    [JsonIgnore]
    public CustomizableProduct Product { get; set; }
    /// <summary>
    /// StepOrder and NextStepId are independent columns; nothing here keeps them consistent with
    /// each other.
    /// </summary>
    [Column("step_order")]
    public int StepOrder { get; set; }
    [Column("step_type")]
    public StepTypeEnum StepType { get; set; }
    [Column("is_template")]
    public bool IsTemplate { get; set; }
    [Column("next_step_id")]
    public long? NextStepId { get; set; }

    [Column("archive")]
    public bool Archive { get; set; }

    [Column("timestmp")]
    public DateTime Timestamp { get; set; }

    // Navigation properties
    [JsonIgnore]
    public ICollection<FormElement> FormElements { get; set; } = new List<FormElement>();

    /// <summary>
    /// New steps are timestamped now, unarchived, and not templates.
    /// </summary>
    public Step()
    {
        Timestamp = DateTime.UtcNow;
        Archive = false;
        IsTemplate = false; // Default to false
    }
}

/// <summary>
/// Reusable step definition with a localized name, a step type and its own form elements; unlike on
/// Step, FormElements here has no JsonIgnore, so the elements are included when a template is
/// serialized.
/// </summary>
[Table("step_templates")]
public class StepTemplate
{
    [Column("id")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long Id { get; set; }

    public List<DynamicValue> TemplateName { get; set; } = new List<DynamicValue>();

    [Column("step_type")]
    public StepTypeEnum StepType { get; set; }

    [Column("archive")]
    public bool Archive { get; set; }

    [Column("timestmp")]
    public DateTime Timestamp { get; set; }

    // Navigation property for template form elements
    public ICollection<FormElement> FormElements { get; set; } = new List<FormElement>();

    public StepTemplate()
    {
        Timestamp = DateTime.UtcNow;
        Archive = false;
    }
}

/// <summary>
/// Named texture slot on a customizable product, pointing at an optional file and holding UV
/// coordinates.
/// </summary>
public class TextureSlot
{
    [Column("id")]
    public long Id { get; set; }

    [Column("name")]
    public string Name { get; set; } = null!; // e.g., "diffuse"

    [Column("texture_type")]
    public TextureType TextureType { get; set; }

    [Column("file_id")]
    public long? FileId { get; set; }

    /// <summary>
    /// File has JsonIgnore while FileId does not, so serialized slots expose only the file id.
    /// </summary>
    [JsonIgnore]
    public FileModel? File { get; set; }

    /// <summary>
    /// jsonb is a PostgreSQL column type, so the whole UvCoordinates object is stored as one JSON
    /// value in the row; it starts as a new object rather than null.
    /// </summary>
    [Column("uv_coordinates", TypeName = "jsonb")]
    public UvCoordinates UvCoordinates { get; set; } = new UvCoordinates();

    [Column("customizable_product_id")]
    public long CustomizableProductId { get; set; }
}

/// <summary>
/// Plain 3D display settings: model type, optional primitive type, and scale, rotation and position
/// as zero-filled three-element arrays, plus optional camera orbit and color strings; nothing here
/// keeps the arrays at length three once they are replaced.
/// </summary>
public class ThreeDConfig
{
    public long Id { get; set; }
    public ModelType ModelType { get; set; }
    public PrimitiveType? PrimitiveType { get; set; }
    public double[] Scale { get; set; } = new double[3];
    public double[] Rotation { get; set; } = new double[3];
    public double[] Position { get; set; } = new double[3];
    public string? CameraOrbit { get; set; }
    public string? Color { get; set; }
}

/// <summary>
/// Single-row language settings: with DatabaseGeneratedOption.None the database does not assign Id,
/// so the row is saved with the id the code supplies, 1 by default, and a new instance lists only
/// "en" as active.
/// </summary>
public class TranslationSetting
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)] // Single-row for settings
    public long Id { get; set; } = 1; // Singleton ID

    [Column("active_language_tags")]
    [MaxLength(500)]
    public List<string> ActiveLanguageTags { get; set; } = new List<string> { "en" };

    /// <summary>
    /// NotMapped, so this list is not stored and stays empty until code assigns it.
    /// </summary>
    [NotMapped]
    public List<Language> ActiveLanguages { get; set; } = new List<Language>();
}

/// <summary>
/// Account record with login, contact and role data, active and deleted flags, login provider,
/// sub-admin privileges, last OTP, and links to orders, invoices, a device and an image.
/// </summary>
public class User
{
    [Column("user_id")]
    public long Id { get; set; }
    /// <summary>
    /// JsonIgnore on Username and Password leaves them out of serialized users, while Email and the
    /// other fields are included.
    /// </summary>
    [JsonIgnore]
    [Column("user_name")]
    public string Username { get; set; }
    [Column("name")]
    public string Name { get; set; } = "";
    [Column("email")]
    public string Email { get; set; }
    [JsonIgnore]
    [Column("password")]
    public string Password { get; set; }
    [Column("gender")]
    public Gendre? Gendre { get; set; }

    [Column("phone_number")]
    public string? PhoneNumber { get; set; }

    [Column("office_role")]
    public string? OfficeRole { get; set; }

    [Column("city")]
    public string? City { get; set; }

    [Column("country")]
    public string? Country { get; set; }

    /// <summary>
    /// A user built in code starts active, not deleted, with provider IDE and a current timestamp.
    /// </summary>
    [Column("active")]
    public bool Active { get; set; } = true; // Default value

    [Column("role")]
    public RoleEnum Role { get; set; }

    [Column("deleted")]
    public bool Deleted { get; set; } = false; // Default value

    [Column("provider")]
    public Provider Provider { get; set; } = Provider.IDE; // Default value

    [JsonIgnore]
    public UserDevice? Device { get; set; }


    [Column("timestmp")]
    public DateTime Timestamp { get; set; } = DateTime.UtcNow; // Default value

    /// <summary>
    /// Privileges are a list of enum values in a single column; the list starts empty.
    /// </summary>
    [Column("sub_admin_privileges")]
    public List<SubAdminPrivilegesEnum> SubAdminsPrivilegesList { get; set; } = new List<SubAdminPrivilegesEnum>();
    [Column("otp")]
    public string? LastOtp { get; set; }

    #region Foreignkeys
    /// <summary>
    /// JsonIgnore on Orders, Invoices and Device keeps user JSON from pulling in these related
    /// rows; Image has no JsonIgnore and is serialized when loaded.
    /// </summary>
    [JsonIgnore]
    public ICollection<Order> Orders { get; set; } = new List<Order>();

    [JsonIgnore]
    public ICollection<Invoice> Invoices { get; set; } = new List<Invoice>();
    public FileModel? Image { get; set; }
    #endregion
}

/// <summary>
/// Address with every part optional except Country, which gets a default country name at
/// construction.
/// </summary>
[Table("user_addresses")]
public class UserAddress
{
    [Key]
    [Column("id")]
    public long Id { get; set; }

    [Column("address_line1")]
    public string? AddressLine1 { get; set; }
    [Column("city")]
    public string? City { get; set; }
    [Column("area")]
    public string? Area { get; set; }
    [Column("region")]
    public string? Region { get; set; }
    [Column("zip_code")]
    public string? ZipCode { get; set; }
    [Column("country")]
    public string Country { get; set; } = "Oman";
}

/// <summary>
/// Saved canvas design for one customization step, kept as a JSON string with an optional preview
/// URL, provider name and external design id.
/// </summary>
[Table("user_canvas_designs")]
public class UserCanvasDesign
{
    [Key]
    [Column("id")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public Guid Id { get; set; }

    [Column("user_customization_step_id")]
    public Guid UserCustomizationStepId { get; set; }
    [JsonIgnore]
    public UserCustomizationStep UserCustomizationStep { get; set; }

    [Column("design_json_data")]
    public string DesignJsonData { get; set; } = string.Empty;

    [Column("preview_image_url")]
    public string? PreviewImageUrl { get; set; }

    [Column("canvas_provider")]
    public string? CanvasProvider { get; set; }

    [Column("external_design_id")]
    public string? ExternalDesignId { get; set; }

    [Column("created_at")]
    public DateTime CreatedAt { get; set; }

    [Column("updated_at")]
    public DateTime UpdatedAt { get; set; }

    /// <summary>
    /// Each new instance gets a fresh Guid before it is saved, so its Id is usable at once; for
    /// rows loaded by EF, the stored id replaces it.
    /// </summary>
    public UserCanvasDesign()
    {
        Id = Guid.NewGuid();
        CreatedAt = DateTime.UtcNow;
        UpdatedAt = DateTime.UtcNow;
    }
}
