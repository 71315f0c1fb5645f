/*
 * Serves the site's anonymous, mostly read-only HTTP API under api/Public. Most actions pass query
 * or route values straight to an injected service, then return the result, either mapped through a
 * FromEntity or ToResponseDto method or as the entity itself. Currencies, orders and invoices go
 * through the shared DataContext directly. The one endpoint that writes is confirm-payment. It
 * loads gateway credentials from the settings service and checks the caller's token for a
 * username, then loads the order and asks the payment gateway for the order's checkout session. On
 * a paid status it marks the order and its newest payment as paid, adds an invoice and saves, then
 * redirects the browser to the frontend's success or cancel page.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using Google.Apis.Auth;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using System.ComponentModel;
using System.Net.Http;
using Twilio;
using zenneDex.DTOs;
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Requests;
using zenneDex.Responses;
using zenneDex.Services;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using Swashbuckle.AspNetCore.Swagger;
using MimeKit;
using MailKit.Net.Smtp;
using HttpResponse = Microsoft.AspNetCore.Http.HttpResponse;

namespace zenneDex.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without its Controller suffix, so every
    /// route below sits under api/Public, and the class-level AllowAnonymous opens each action to
    /// unauthenticated callers.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [AllowAnonymous]
    public class PublicController : ControllerBase
    {
        private readonly BlogService _blogService;
        private readonly FaqService _faqService;
        private readonly ProductService _productService;
        private readonly BrandingColorService _brandingService;
        private readonly ContactService _contactService;
        private readonly TranslationService _translationService;
        private readonly ProductCategoryService _categoryService;
        /// <summary>
        /// Not taken from dependency injection; the constructor builds this from the same
        /// DataContext instance it receives.
        /// </summary>
        private readonly OfferService _offerService;
        private readonly CustomizableProductService _customizableProductService;
        private readonly StepService _stepService;
        private readonly FormElementService _formElementService;
        private readonly FormElementOptionService _formElementOptionService;
        private readonly CarouselService _carouselService;
        private readonly UserService _userService;
        
        /// <summary>
        /// Read only by ConfirmPayment to get the gateway root URL and API key.
        /// </summary>
        private readonly OAuthSettingsService _oauthSettingsService;
        /// <summary>
        /// Used directly for currencies, orders and invoices, and shared with the OfferService
        /// built in the constructor, so all of them track entities in one context for the request.
        /// </summary>
        private readonly DataContext _context;
        private readonly ILogger<PublicController> _logger;
        /// <summary>
        /// Read only by GetSettings; filled from its own constructor parameter, separate from
        /// _oauthSettingsService.
        /// </summary>
        private readonly OAuthSettingsService _settingsService;


        /// <summary>
        /// The container resolves every parameter here. OfferService is not among them, so adding
        /// constructor dependencies to OfferService means changing the new call below as well.
        /// </summary>
        public PublicController(UserService userService, BlogService blogService, FaqService faqService, ProductService productService,BrandingColorService brandingService,ContactService contactService,TranslationService translationService,ProductCategoryService categoryService, DataContext context, ILogger<PublicController> logger, CustomizableProductService customizableProductService, StepService stepService, FormElementService formElementService, FormElementOptionService formElementOptionService, CarouselService carouselService ,OAuthSettingsService oauthSettingsService, OAuthSettingsService settingsService)
        {
            _blogService = blogService;
            _faqService = faqService;
            _productService = productService;
            _contactService = contactService;
            _brandingService = brandingService;
            _translationService = translationService;
            _categoryService = categoryService;
            _customizableProductService = customizableProductService;
            _formElementService = formElementService;
            _formElementOptionService = formElementOptionService;
            _stepService = stepService;
            _carouselService = carouselService;
            // Passing the injected context keeps offer queries on the same DataContext that the
            // rest of this controller uses.
            _offerService = new OfferService(context);
            _userService = userService;
            _oauthSettingsService = oauthSettingsService;
            _context = context;
            _logger = logger;
            _settingsService = settingsService;


        }
        [HttpGet("get-setting")]
        public async Task<ActionResult<OAuthSettingsResponseDto>> GetSettings()
        {
            // The response shape comes from ToResponseDto, not from the settings entity, so fields
            // added to the entity stay hidden until that mapping includes them.
            var settings = await _settingsService.GetOrCreateSettingsAsync();
            return Ok(settings.ToResponseDto());
        }

        // ✅ Public endpoint to list all blog posts
        [HttpGet("get-all-blogs")]
        public async Task<ActionResult<List<BlogPostResponse>>> GetBlogPosts()
        {
            var blogs = await _blogService.GetAllBlogPostsAsync();
            // The method group maps each entity to a response; an empty list from the service
            // gives an empty JSON array with 200.
            var response = blogs.Select(BlogPostResponse.FromEntity).ToList();
            return Ok(response);
        }

        // ✅ Public endpoint to get a blog post by ID
        [HttpGet("get-blog-by-id/{blogId:int}")]
        public async Task<ActionResult<BlogPostResponse>> GetBlogPost(int blogId)
        {
            var blog = await _blogService.GetBlogPostByIdAsync(blogId);
            // A missing post gives 404 with a text message instead of an empty 200.
            if (blog == null)
            {
                return NotFound($"Blog post with ID {blogId} not found.");
            }
            return Ok(BlogPostResponse.FromEntity(blog));
        }

        // ✅ Public endpoint to get FAQ's
        [HttpGet("get-all-faq")]
        public async Task<ActionResult<List<FaqResponse>>> GetFaqs()
        {
            var faqs = await _faqService.GetAllFaqsAsync();
            
            var response = faqs.Select(FaqResponse.FromEntity).ToList();
            return Ok(response);

        }

        // ✅ Public endpoint to get a FAQ by ID
        [HttpGet("get-faq-by-id/{faqId:int}")]
        public async Task<ActionResult<FaqResponse>> GetFaqById(int faqId)
        {
            var faq = await _faqService.GetFaqByIdAsync(faqId);
            if (faq == null)
            {
                return NotFound($"FAQ with ID {faqId} not found.");
            }
            return Ok(FaqResponse.FromEntity(faq));
        }
        /// <summary>
        /// Page defaults to 0 and size to 5. Both pass through unchanged, so the service decides
        /// how it treats page numbers and out-of-range values.
        /// </summary>
        [HttpGet("get-all-faqs-paginated")]
        public async Task<ActionResult<PagedResult<FaqResponse>>> GetFaqsPaginated(
                [FromQuery] int page = 0,
                [FromQuery] int size = 5)
        {
            var pagedFaqs = await _faqService.GetFaqsPaginatedAsync(page, size);
            var responseItems = pagedFaqs.Items
                                         .Select(FaqResponse.FromEntity)
                                         .ToList();

            // Rebuilds the paged wrapper around the mapped items while keeping the service's
            // TotalCount, CurrentPage and PageSize, so paging metadata matches what the service
            // computed.
            var pagedResponse = new PagedResult<FaqResponse>(
                responseItems,
                pagedFaqs.TotalCount,
                pagedFaqs.CurrentPage,
                pagedFaqs.PageSize
            );

            return Ok(pagedResponse);
        }
        //Products List

        [HttpGet("all-sellable-products-list")]
        public async Task<ActionResult<List<SellableProductResponse>>> GetAllProducts(
        [FromQuery] string? search,
        [FromQuery] long? categoryId,
        [FromQuery] SellableProductStatusEnum? status)
        {
            // Any query parameter left off the URL arrives as null; the service decides whether
            // null means no filter.
            var products = await _productService.GetAllProductsAsync(search, categoryId, status);

            var response = products.Select(SellableProductResponse.FromEntity).ToList();

            return Ok(response);
        }
        [HttpGet("all-sellable-products-paginator")]
        public async Task<ActionResult<PagedResult<SellableProductResponse>>> GetPagedProducts(
                    [FromQuery] int page = 0,
                    [FromQuery] int size = 5,
                    [FromQuery] string? search = null,
                    [FromQuery] long? categoryId = null,
                    [FromQuery] SellableProductStatusEnum? status = null,
                    [FromQuery] decimal? lowPrice = null,
                    [FromQuery] decimal? highPrice = null)
        {
            // The price bounds and the other filters pass through as given; how they combine is
            // decided inside the service.
            var pagedResult = await _productService.GetPagedProductsAsync(page, size, search, categoryId, status, lowPrice, highPrice);

            // Transform Entities to DTOs
            var responseItems = pagedResult.Items.Select(SellableProductResponse.FromEntity).ToList();

            var response = new PagedResult<SellableProductResponse>(
                responseItems,
                pagedResult.TotalCount,
                pagedResult.CurrentPage,
                pagedResult.PageSize
            );

            return Ok(response);
        }

        // ✅ Public endpoint to get a product by ID
        [HttpGet("sellable-product-by-id/{productId:int}")]
        public async Task<ActionResult<SellableProductResponse>> GetProductById(int productId)
        {
            var product = await _productService.GetProductByIdAsync(productId);
            if (product == null)
            {
                return NotFound($"Product with ID {productId} not found.");
            }
            return Ok(SellableProductResponse.FromEntity(product));
        }

        /// <summary>
        /// Repeats the class-level attribute, so this action stays public even if the class
        /// attribute is removed.
        /// </summary>
        [HttpGet("get-branding-settings")]
        [AllowAnonymous] // Important: This allows public access
        public async Task<ActionResult<BrandingSettingsRequest>> GetBrandingSettings()
        {
            // The service can return null when no branding has been saved, which the next check
            // handles.
            var settings = await _brandingService.GetBrandingSettingsAsync();


            
            // Default values for branding settings
            if (settings == null)
            {
                // With nothing stored, the client gets a DTO with whatever defaults its own
                // initializers give.
                return Ok(new BrandingSettingsRequest());
            }

            // Convert entity to DTO
            var response = new BrandingSettingsRequest
            {
                PrimaryColor = settings.PrimaryColor ?? "",
                SecondaryColor = settings.SecondaryColor ?? "",
                AccentColor = settings.AccentColor ?? "",
                ButtonColor = settings.ButtonColor ?? "",
                HeaderColor = settings.HeaderColor ?? "",
                PlatformName = settings.PlatformName ?? "",
                PlatformEmail = settings.PlatformEmail ?? "",
                Logo = settings.Logo, // Byte array for image
                Favicon = settings.Favicon // Byte array for image
            };

            // The text fields are turned from null into empty strings, but Logo and Favicon are
            // passed as they are and can still be null.
            return Ok(response);
        }


        [HttpGet("get-contact-settings")]
        public async Task<ActionResult<ContactInfoResponse>> GetContactInfo()
        {
            // Returns whatever the service gives back or sets up on a first call, mapped through
            // ContactInfoResponse.FromEntity.
            var settings = await _contactService.GetOrInitializeContactSettingsAsync();
            return Ok(ContactInfoResponse.FromEntity(settings));
        }

        [HttpGet("active-transaction-languages")]
        public async Task<ActionResult<TranslationSetting>> GetActiveConfig()
        {
            // Returns the TranslationSetting entity directly, so its serialized properties form
            // the response contract.
            var setting = await _translationService.GetTranslationSettingAsync();
            return Ok(setting);
        }

        /// <summary>
        /// The route text, spelling included, is part of the public URL, so clients must use it
        /// exactly as written.
        /// </summary>
        [HttpGet("get-all-products-cateogies-paginated")] // yajoulna products b categories bel pagination
        [ProducesResponseType(StatusCodes.Status200OK)]
        public async Task<ActionResult<PagedResult<ProductCategory>>> GetAllCategoriesPaged(
                                        [FromQuery] string? search,
                                        [FromQuery] bool? archive,
                                        [FromQuery] int page = 0,
                                        [FromQuery] int size = 5)
        {
            try
            {
                // The search text and the archive flag may both be null; they are handed to the
                // service with the paging values in this order.
                var pagedResult = await _categoryService.GetAllCategoriesPagedAsync(search, archive,page, size);
                return Ok(pagedResult);
            }
            catch (Exception ex)
            {
                // Any exception becomes a 500 whose body includes the exception message.
                return StatusCode(StatusCodes.Status500InternalServerError, "Error fetching paged categories: " + ex.Message);
            }
        }

        [HttpGet("get-all-currencies")]
        public async Task<ActionResult<IEnumerable<Currency>>> GetCurrencies()
        {
            try
            {
                _logger.LogInformation("Fetching all currencies.");

                // Sorted by Code ascending so clients get a stable order.
                var currencies = await _context.Currencies
                    .OrderBy(c => c.Code)
                    .ToListAsync();

                // An empty table yields 204 with no body instead of an empty array.
                if (!currencies.Any())
                {
                    // Return NoContent per OpenAPI docs
                    return NoContent();
                }

                return Ok(currencies);
            }
            catch (Exception ex)
            {
                // Logs the full exception but returns only a fixed message to the caller.
                _logger.LogError(ex, "Error occurred while fetching currencies.");
                // Return 500 per OpenAPI docs
                return StatusCode(StatusCodes.Status500InternalServerError,
                    "Internal server error while retrieving currencies.");
            }


        }

        [HttpGet("all_offers_list")]
        public async Task<ActionResult<IEnumerable<Offer>>> GetAll()
        {
            // Only active offers, no further filters
            var offers = await _offerService.GetAllOffersAsync(true, null, null);
            return Ok(offers);
        }

        /// <summary>
        /// This int overload and the long GetById below differ by parameter type and by route, so
        /// both coexist.
        /// </summary>
        [HttpGet("get_offer_by_id/{id}")]
        public async Task<ActionResult<Offer>> GetById(int id)
        {
            var offer = await _offerService.GetOfferByIdAsync(id);

            if (offer == null)
            {
                // A missing offer gives a bare 404 with no body.
                return NotFound();
            }
            return Ok(offer);
        }

        // CustomizableProduct Services

        [HttpGet("get-customizable-product-by-id/{id}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetById(long id)
        {
            // KeyNotFoundException becomes 404 and any other exception becomes 500, each carrying
            // the exception message. The specific catch must stay above the general one, because
            // C# rejects the reverse order.
            try
            {
                var product = await _customizableProductService.GetProductDetailByIdAsync(id);

                return Ok(product);
            }
            catch (KeyNotFoundException ex)
            {
                return NotFound(new { message = ex.Message });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { message = ex.Message });
            }
        }

        // Get All Products
        [HttpGet("get-all-customizable-products")]
        [AllowAnonymous]
        public async Task<IActionResult> GetAll([FromQuery] bool includeArchived = false)
        {
            // Archived products are left out unless the caller passes includeArchived=true.
            var products = await _customizableProductService.GetAllProductsAsync(includeArchived);
            return Ok(products);
        }
        [HttpGet("get-all-customizable-products-pg")]
        public async Task<ActionResult<PagedResult<CustomizableProduct>>> GetProducts(
                [FromQuery] int page = 0,
                [FromQuery] int size = 5,
                [FromQuery] long? categoryId = null,
                [FromQuery] decimal? lowPrice = null,
                [FromQuery] decimal? highPrice = null,
                [FromQuery] string? search = null)
        {
            // Archived products are fixed to excluded here. The named includeArchived argument
            // sits in its own position, which lets the positional arguments after it still bind;
            // moving it would break that.
            var result = await _customizableProductService.GetAllProductsPgAsync(
                page,
                size,
                includeArchived: false, // You can expose this if needed
                categoryId,
                lowPrice,
                highPrice,
                search
            );

            return Ok(result);
        }
        // Get Products By Category
        [HttpGet("get-all-customizable-products-by-category/{categoryId}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetByCategory(long categoryId)
        {
            // The category id is passed straight through; an unknown category gives whatever the
            // service returns, with 200.
            var products = await _customizableProductService.GetProductsByCategoryAsync(categoryId);
            return Ok(products);
        }

        [HttpGet("get-step-by-id/{id}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetStepById(long id)
        {
            // Every exception from the service, not just a missing step, is reported as 404 with
            // its message.
            try
            {
                var step = await _stepService.GetStepByIdAsync(id);

                return Ok(step);
            }
            catch (Exception ex)
            {
                return NotFound(new { message = ex.Message });
            }
        }

        // ==========================================
        // GET ALL (List for Frontend/Toggle Board)
        // Handles "Get all content list with full details"
        [HttpGet("get-all-carousels-list")]
        public async Task<IActionResult> GetAllCarousels()
        {
            // Passes no status value, so what comes back depends on how the service handles a null
            // status.
            var items = await _carouselService.GetAllFIltredAsync(status: null);
            return Ok(items);
        }

        [HttpGet("get-carousel-by-id/{id}")]
        public async Task<IActionResult> GetCarouselById(long id)
        {

            var item = await _carouselService.GetByIdAsync(id);

            // A null result from the service becomes 404 with no body.
            return item != null ? Ok(item) : NotFound();

        }


        [HttpGet("get-category-products/{categoryId}")]
        public async Task<ActionResult<PagedResult<CategoryProductsData>>> GetCategoryProducts(
                    long categoryId,
                    [FromQuery] int page = 0,
                    [FromQuery] int size = 10)
        {
            try
            {
                var result = await _categoryService.GetCategoryProductsPagedAsync(categoryId, page, size);
                // The service signals an unknown category with null, which becomes 404 here.
                if (result == null) return NotFound($"Category {categoryId} not found.");
                return Ok(result);
            }
            catch (Exception ex)
            {
                // Other failures return 500 with the exception message appended.
                return StatusCode(500, "Internal server error: " + ex.Message);
            }
        }

        // Thawani: After payment, redirect user to your frontend success page.
        [HttpGet("confirm-payment")]
        public async Task<IActionResult> ConfirmPayment([FromQuery] string token, [FromQuery] long orderId, [FromServices] IConfiguration configuration)
        {
            // Both the gateway root and the API key must be present. Otherwise the request stops
            // with 406 before any token or order handling.
            var settings = await _oauthSettingsService.GetOrCreateSettingsAsync();
            if (string.IsNullOrEmpty(settings.ThawaniRoot) || string.IsNullOrEmpty(settings.ThawaniApiKey))
                return StatusCode(406, "Payment credentials are not set yet.");

            // A null or empty username from the token gives 401 before the order is looked up.
            var username = _userService.GetUserNameFromToken(token);
            if (string.IsNullOrEmpty(username))
                return Unauthorized("Invalid token.");

            // Payments and items are loaded eagerly because the paid branch changes the newest
            // payment and gives the items to the new invoice.
            var order = await _context.Orders
                .Include(o => o.Payments)
                .Include(o => o.OrderItems)
                .FirstOrDefaultAsync(o => o.Id == orderId);
            if (order == null) return NotFound("Order not found.");

            // Without a stored gateway session id there is nothing to query, so the request ends
            // with 400.
            var session_id = order.ThawaniSessionId;
            if (string.IsNullOrEmpty(session_id))
                return BadRequest("No active session.");
            var root = settings.ThawaniRoot!.TrimEnd('/');
            var apiUrl = $"{root}/api/v1/checkout/session/{session_id}";

            // The client is disposed when the method returns, on every path.
            using var httpClient = new HttpClient();
            try
            {
                httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
                // The gateway authenticates the session lookup through this custom header that
                // carries the stored key.
                httpClient.DefaultRequestHeaders.Add("thawani-api-key", settings.ThawaniApiKey);
                var response = await httpClient.GetAsync(apiUrl);
                // A non-success status skips the block and ends at the cancel redirect, not at an
                // error code.
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    // Dynamic parsing with null-conditional access means a missing data object or
                    // payment_status field gives a null status instead of an exception.
                    dynamic? thawaniData = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonResponse);
                    string paymentStatus = thawaniData?.data?.payment_status;

                    // The comparison ignores case, so "PAID" and "Paid" also count as paid; any
                    // other value, or none, leads to the cancel redirect.
                    if (!string.IsNullOrEmpty(paymentStatus) && paymentStatus.Equals("paid", StringComparison.OrdinalIgnoreCase))
                    {
                        Console.WriteLine($"DEBUG: Thawani returned status *********************** : '{paymentStatus}'");
                        // Only an order that is not yet PAID is changed, so repeated confirmations
                        // of the same order add no second invoice and still redirect to success.
                        if (order.Status != OrderStatus.PAID)
                        {
                            order.Status = OrderStatus.PAID;
                            // The newest payment by CreatedAt is the one marked paid. With no
                            // payments the order is still marked PAID and invoiced.
                            var payment = order.Payments.OrderByDescending(p => p.CreatedAt).FirstOrDefault();
                            if (payment != null)
                                payment.Status = zenneDex.Entities.PaymentStatus.Paid;

                            // The invoice takes the order's total, user and loaded items, with
                            // both dates set from the current UTC time.
                            var invoice = new Invoice
                            {
                                OrderId = order.Id,
                                UserId = order.UserId,
                                TotalAmount = order.TotalAmount,
                                InvoiceDate = DateTime.UtcNow,
                                Status = InvoiceStatus.PAID,
                                Timestamp = DateTime.UtcNow,
                                InvoiceItems = order.OrderItems
                            };
                            _context.Invoices.Add(invoice);
                            // One save writes the order status, the payment status and the new
                            // invoice together.
                            await _context.SaveChangesAsync();
                        }
                        // The frontend base URL comes from configuration; if the key is missing it
                        // interpolates as empty, leaving a relative /payment/success path.
                        return Redirect($"{configuration["FrontendUrl"]}/payment/success?orderId={orderId}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the gateway call, the parsing or the save ends here with 500 and
                // the exception message; the browser is not redirected.
                Console.WriteLine($"Error confirming payment: {ex.Message}");
                return StatusCode(500, $"Error confirming payment: {ex.Message}");
            }

            // Reached when the gateway response is not a success or the payment status is anything
            // other than paid.
            return Redirect($"{configuration["FrontendUrl"]}/payment/cancel");
        }

    }
}
