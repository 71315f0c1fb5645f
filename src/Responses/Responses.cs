/*
 * Response shapes returned by the API, most built from an entity by a static FromEntity or by a
 * constructor that takes the source. Localized DynamicValue lists on entities become
 * DynamicValueDto through BlogPostResponse.ToDto, which the FAQ and product responses reuse, so a
 * change to that mapping reaches all three. File responses copy a FileModel's fields, PagedResult
 * carries page metadata beside its items, and the Thawani types map snake_case JSON names onto
 * session data.
 */
using System.Text.Json.Serialization;
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Enums;

namespace zenneDex.Responses
{
    /// <summary>
    /// Holds one page of items plus the total across all pages. CurrentPage is the page number the
    /// caller used, and UserService passes it zero-based.
    /// </summary>
    public class PagedResult<T>
    {
        public List<T> Items { get; set; }
        public int TotalCount { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }

        public PagedResult(List<T> items, int totalCount, int currentPage, int pageSize)
        {
            Items = items;
            TotalCount = totalCount;
            CurrentPage = currentPage;
            PageSize = pageSize;
        }
    }

    public class FileUploadResponse
    {
        public long Id { get; set; }
        public string? Name { get; set; }
        public string? Url { get; set; }
        public string? Type { get; set; }
        public long? Size { get; set; }

        /// <summary>
        /// The file must not be null, because the first member access would throw.
        /// </summary>
        public FileUploadResponse(FileModel file)
        {
            Id = file.Id;
            Name = file.Name;
            Url = file.Url;
            Type = file.Type;
            Size = file.Size;
        }
    }

    /// <summary>
    /// Adds nothing to FileUploadResponse and only gives product image uploads their own type.
    /// </summary>
    public class ProductImageUploadResponse : FileUploadResponse
    {
        public ProductImageUploadResponse(FileModel file) : base(file) { }
    }

    /// <summary>
    /// Adds nothing to FileUploadResponse and only gives blog image uploads their own type.
    /// </summary>
    public class BlogImageUploadResponse : FileUploadResponse
    {
        public BlogImageUploadResponse(FileModel file) : base(file) { }
    }

    public class BlogPostResponse
    {
        public int Id { get; set; }
        /// <summary>
        /// Passes the FileModel entity through instead of a FileUploadResponse.
        /// </summary>
        public FileModel? Image { get; set; }
        public string Author { get; set; } = string.Empty;
        public bool Published { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public List<DynamicValueDto> TitleDynamic { get; set; } = new();
        public List<DynamicValueDto> ContentDynamic { get; set; } = new();

        /// <summary>
        /// The entity's TitleDynamic and ContentDynamic must not be null, since Select would throw.
        /// Empty lists map to empty lists.
        /// </summary>
        public static BlogPostResponse FromEntity(Blog blog) => new()
        {
            Id = blog.Id,
            Image = blog.Image,
            Author = blog.Author,
            Published = blog.Published,
            CreatedAt = blog.CreatedAt,
            UpdatedAt = blog.UpdatedAt,
            TitleDynamic = blog.TitleDynamic.Select(ToDto).ToList(),
            ContentDynamic = blog.ContentDynamic.Select(ToDto).ToList()
        };

        /// <summary>
        /// Copies only Value and LanguageTag into a new DynamicValueDto.
        /// </summary>
        internal static DynamicValueDto ToDto(DynamicValue value) => new() { Value = value.Value, LanguageTag = value.LanguageTag };
    }

    public class FaqResponse
    {
        public int Id { get; set; }
        public string QuestionEN { get; set; } = string.Empty;
        public string QuestionAR { get; set; } = string.Empty;
        public string AnswerEN { get; set; } = string.Empty;
        public string AnswerAR { get; set; } = string.Empty;
        public bool Active { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public List<DynamicValueDto> Question { get; set; } = new();
        public List<DynamicValueDto> Answer { get; set; } = new();

        /// <summary>
        /// Returns both the fixed EN/AR strings and the projected Question and Answer lists. The
        /// entity's lists must be non-null.
        /// </summary>
        public static FaqResponse FromEntity(Faq faq) => new()
        {
            Id = faq.Id,
            QuestionEN = faq.QuestionEN,
            QuestionAR = faq.QuestionAR,
            AnswerEN = faq.AnswerEN,
            AnswerAR = faq.AnswerAR,
            Active = faq.Active,
            CreatedAt = faq.CreatedAt,
            UpdatedAt = faq.UpdatedAt,
            Question = faq.Question.Select(BlogPostResponse.ToDto).ToList(),
            Answer = faq.Answer.Select(BlogPostResponse.ToDto).ToList()
        };
    }

    public class ContactInfoResponse
    {
        public int Id { get; set; }
        public string Email { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string MapUrl { get; set; } = string.Empty;
        public string WorkingHours { get; set; } = string.Empty;
        public List<string> EmailRecipients { get; set; } = new();
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// A flat field copy. EmailRecipients is assigned from the settings without any projection.
        /// </summary>
        public static ContactInfoResponse FromEntity(ContactSettings settings) => new()
        {
            Id = settings.Id,
            Email = settings.Email,
            Phone = settings.Phone,
            Address = settings.Address,
            MapUrl = settings.MapUrl,
            WorkingHours = settings.WorkingHours,
            EmailRecipients = settings.EmailRecipients,
            UpdatedAt = settings.UpdatedAt
        };
    }

    public class EmailRecipientsResponse
    {
        public List<string> EmailRecipients { get; set; }

        public EmailRecipientsResponse(List<string> emailRecipients)
        {
            EmailRecipients = emailRecipients;
        }
    }

    public class SellableProductResponse
    {
        public int Id { get; set; }
        public string ProductNameEN { get; set; } = string.Empty;
        public string ProductNameAR { get; set; } = string.Empty;
        public string DescriptionEN { get; set; } = string.Empty;
        public string DescriptionAR { get; set; } = string.Empty;
        /// <summary>
        /// Price and StockQuantity are doubles, unlike the decimal money fields of the sales
        /// requests.
        /// </summary>
        public double Price { get; set; }
        public double StockQuantity { get; set; }
        public SellableProductStatusEnum Status { get; set; }
        public FileModel? Image { get; set; }
        public long CategoryId { get; set; }
        public List<DynamicValueDto> CategoryName { get; set; } = new();
        public List<DynamicValueDto> Names { get; set; } = new();
        public List<DynamicValueDto> Descriptions { get; set; } = new();
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Projects three localized lists through BlogPostResponse.ToDto, and each must be non-null
        /// on the entity.
        /// </summary>
        public static SellableProductResponse FromEntity(SellableProduct product) => new()
        {
            Id = product.Id,
            ProductNameEN = product.ProductNameEN,
            ProductNameAR = product.ProductNameAR,
            DescriptionEN = product.DescriptionEN,
            DescriptionAR = product.DescriptionAR,
            Price = product.Price,
            StockQuantity = product.StockQuantity,
            Status = product.Status,
            Image = product.Image,
            CategoryId = product.CategoryId,
            CategoryName = product.CategoryName.Select(BlogPostResponse.ToDto).ToList(),
            Names = product.Names.Select(BlogPostResponse.ToDto).ToList(),
            Descriptions = product.Descriptions.Select(BlogPostResponse.ToDto).ToList(),
            CreatedAt = product.CreatedAt,
            UpdatedAt = product.UpdatedAt
        };
    }

    /// <summary>
    /// A name and value pair for one privilege, both as strings.
    /// </summary>
    public class PrivilegeResponse
    {
        public string PrivilegeName { get; set; } = string.Empty;
        public string PrivilegeValue { get; set; } = string.Empty;
    }

    public class JwtResponse
    {
        public string Token { get; set; }
        public string RefreshToken { get; set; }
        public RoleEnum Roles { get; set; }
        public string DeviceId { get; set; }
        public string DeviceType { get; set; }
        public string? Ip { get; set; }
        /// <summary>
        /// Holds whatever expiry the caller passes. TokenService.CreateToken gives the tokens it
        /// builds a seven-day expiry.
        /// </summary>
        public DateTime ExpiresAt { get; set; }

        public JwtResponse(string token, string refreshToken, RoleEnum roles, string deviceId, string deviceType, string? ip, DateTime expiresAt)
        {
            Token = token;
            RefreshToken = refreshToken;
            Roles = roles;
            DeviceId = deviceId;
            DeviceType = deviceType;
            Ip = ip;
            ExpiresAt = expiresAt;
        }
    }

    public class InvoiceStatsResponse
    {
        /// <summary>
        /// Invoice totals, in decimals, split by invoice state.
        /// </summary>
        public decimal TotalInvoicesAmount { get; set; }
        public decimal TotalPaidInvoicesAmount { get; set; }
        public decimal TotalPendingInvoicesAmount { get; set; }
        public decimal TotalRefundedInvoicesAmount { get; set; }
    }

    public class OrderItemStats
    {
        public string Name { get; set; } = string.Empty;
        public int Quantity { get; set; }
    }

    public class AdminStatsResponse
    {
        public int TotalOrder { get; set; }
        public int TotalPaidOrder { get; set; }
        /// <summary>
        /// The money totals here are doubles, while InvoiceStatsResponse uses decimal.
        /// </summary>
        public double TotalPaidAmount { get; set; }
        public List<OrderItemStats> OrderItems { get; set; } = new();
        public double RefundAmounts { get; set; }
        public int TotalNewCustomers { get; set; }
    }

    public class GeneralStatsResponse
    {
        public double TotalRevenue { get; set; }
        public int TotalOrders { get; set; }
        public double AvgOrdersAmount { get; set; }
        public int TotalUsersNumber { get; set; }
        /// <summary>
        /// Counts per order status as StatusCountDto entries. The list starts empty.
        /// </summary>
        public List<StatusCountDto> OrderStatusCounts { get; set; } = new();
    }

    public class ThawaniSessionData
    {
        /// <summary>
        /// With System.Text.Json, JsonPropertyName maps the snake_case keys session_id,
        /// client_reference_id and payment_status onto these properties for both reading and
        /// writing.
        /// </summary>
        [JsonPropertyName("session_id")]
        public string SessionId { get; set; } = string.Empty;

        [JsonPropertyName("client_reference_id")]
        public string? ClientReferenceId { get; set; }

        [JsonPropertyName("payment_status")]
        public string? PaymentStatus { get; set; }
    }

    public class ThawaniPaymentResponse
    {
        public bool Success { get; set; }
        public string? Description { get; set; }
        /// <summary>
        /// Starts as an empty ThawaniSessionData, so it is non-null when the JSON omits it.
        /// </summary>
        public ThawaniSessionData Data { get; set; } = new();
    }
}
