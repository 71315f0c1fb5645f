/*
 * Request shapes for sales: offers and their products, orders and order updates, a delivery
 * address, invoices, payments, a payment session and shipments with packages. Order items are
 * generic over the id type, so one class serves three item kinds: int for sellable products,
 * string for user customizables and long for customizable products. Update requests use nullable
 * members so omitted fields stay null, while UpdateOfferRequest reuses the whole create shape.
 */
using zenneDex.Enums;

namespace zenneDex.Requests
{
    public class OfferProductRequest
    {
        /// <summary>
        /// ProductId is a string while order items use typed ids. Quantity and UnitPrice are
        /// nullable and stay null when omitted.
        /// </summary>
        public string ProductId { get; set; } = string.Empty;
        public int? Quantity { get; set; }
        public decimal? UnitPrice { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public bool IsCustomizableProduct { get; set; }
    }

    public class CreateOfferRequest
    {
        /// <summary>
        /// Type, Status and DiscountType are free strings, unlike the OrderStatus enum used by
        /// OrderUpdateRequest.
        /// </summary>
        public string Type { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public decimal OfferPrice { get; set; }
        public decimal OriginalTotal { get; set; }
        public decimal DiscountAmount { get; set; }
        public string DiscountType { get; set; } = string.Empty;
        public decimal DiscountValue { get; set; }
        public decimal DiscountPercentage { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// IsFeatured is nullable, IsActive defaults to true and IsPublic to false.
        /// </summary>
        public bool? IsFeatured { get; set; }
        public bool IsActive { get; set; } = true;
        public bool IsPublic { get; set; }
        public int? MaxUses { get; set; }
        public ICollection<DynamicValueRequest>? Title { get; set; }
        public ICollection<DynamicValueRequest>? Description { get; set; }
        public List<OfferProductRequest>? Products { get; set; }
    }

    /// <summary>
    /// Has the same members as CreateOfferRequest, so an update posts the full offer shape.
    /// </summary>
    public class UpdateOfferRequest : CreateOfferRequest { }

    public class StatusChangeRequest
    {
        public string Status { get; set; } = string.Empty;
    }

    public class OrderItemRequest<TId>
    {
        /// <summary>
        /// TId is unconstrained, so an omitted Id holds default(TId): 0 for the numeric ids and
        /// null for string.
        /// </summary>
        public TId Id { get; set; }
        /// <summary>
        /// A missing Quantity counts as one item.
        /// </summary>
        public int Quantity { get; set; } = 1;
    }

    public class OrderRequest
    {
        public long UserId { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// Each list may be null, and the three item lists differ only in id type.
        /// </summary>
        public List<OrderItemRequest<int>>? SellableProducts { get; set; }
        public List<OrderItemRequest<string>>? UserCustomizables { get; set; }
        public List<OrderItemRequest<long>>? CustomizableProducts { get; set; }
        public List<long>? OfferIds { get; set; }
    }

    public class OrderUpdateRequest
    {
        public decimal? Discount { get; set; }
        /// <summary>
        /// Binds to the OrderStatus enum, unlike the string Status of StatusChangeRequest.
        /// </summary>
        public OrderStatus? Status { get; set; }
        public List<int>? SellableProductIds { get; set; }
        public List<long>? CustomizableProductIds { get; set; }
        public List<long>? OfferIds { get; set; }
    }

    public class UpdateOrderAddressRequest
    {
        public string? AddressLine1 { get; set; }
        public string? City { get; set; }
        public string? Area { get; set; }
        public string? Region { get; set; }
        public string? Country { get; set; }
        public string? ZipCode { get; set; }
    }

    public class InvoiceRequest
    {
        public long? OrderId { get; set; }
        public long UserId { get; set; }
        /// <summary>
        /// DiscountPercentage is a double while the money amounts are decimal.
        /// </summary>
        public double DiscountPercentage { get; set; }
        public decimal TaxAmount { get; set; }
        public List<int>? SellableProductIds { get; set; }
        public List<long>? CustomizableProductIds { get; set; }
        public List<long>? OfferIds { get; set; }
    }

    public class PaymentRequest
    {
        public long OrderId { get; set; }
        public decimal Amount { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// Currency is "USD" when omitted.
        /// </summary>
        public string Currency { get; set; } = "USD";
    }

    public class ThawaniOrderPaymentRequest
    {
        public long OrderId { get; set; }
        public decimal? UnitAmount { get; set; }
        public string SuccessUrl { get; set; } = string.Empty;
        public string CancelUrl { get; set; } = string.Empty;
    }

    public class MivifenPackageRequest
    {
        public long OrderItemId { get; set; }
        /// <summary>
        /// Sizes are plain doubles with no unit given here. Each package points to one order item
        /// through OrderItemId.
        /// </summary>
        public double Weight { get; set; }
        public double Width { get; set; }
        public double Length { get; set; }
        public double Height { get; set; }
    }

    public class CreateMivifenShipmentRequest
    {
        public long OrderId { get; set; }
        /// <summary>
        /// Packages starts empty, and every shipper field is optional.
        /// </summary>
        public List<MivifenPackageRequest> Packages { get; set; } = new();
        public string? ShipperContactName { get; set; }
        public string? ShipperCompanyName { get; set; }
        public string? ShipperAddress { get; set; }
        public string? ShipperCity { get; set; }
        public string? ShipperMobile { get; set; }
        public string? ShipperEmail { get; set; }
        public string? ZipCode { get; set; }
    }
}
