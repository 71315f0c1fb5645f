/*
 * Creates, reads, pages, deletes and totals invoices through the EF Core DataContext.
 * CreateInvoiceAsync runs in one database transaction: it loads or creates an order and copies
 * that order's existing items onto a new invoice. It then appends one quantity-one line for each
 * requested sellable product, customizable product and offer. Finally it derives the discount and
 * total and writes the total back to the order. The read methods load invoices with their users,
 * products and customization details, optionally filtered by user.
 */
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Requests;
using zenneDex.Responses;
using Microsoft.EntityFrameworkCore;

namespace zenneDex.Services;

public class InvoiceService
{
    private readonly DataContext _context;

    public InvoiceService(DataContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Creates an invoice for an existing order, or for a new order when none is given.
    /// </summary>
    public async Task<Invoice> CreateInvoiceAsync(InvoiceRequest request)
    {
        // The order made below is kept only with its invoice.
        await using var transaction = await _context.Database.BeginTransactionAsync();

        // 1. Find or Create Order
        Order order;
        long finalOrderId;
        
        // An OrderId of zero or below is treated like no OrderId and leads to a new order for
        // request.UserId.
        if (request.OrderId.HasValue && request.OrderId > 0)
        {
            order = await _context.Orders
                .Include(o => o.OrderItems)
                .FirstOrDefaultAsync(o => o.Id == request.OrderId);
                
            // Throwing here happens before any write, and disposing the uncommitted transaction
            // leaves the database unchanged.
            if (order == null) throw new Exception($"Order {request.OrderId} not found.");
            finalOrderId = order.Id;
        }
        else
        {
            // إنشاء طلب جديد إذا لم يمرر OrderId
            order = new Order
            {
                UserId = request.UserId,
                OrderDate = DateTime.UtcNow,
                Status = OrderStatus.PENDING,
                TotalAmount = 0, // سيتم تحديثه لاحقاً
            };
            
            _context.Orders.Add(order);
            // يجب الحفظ الآن للحصول على الـ ID
            await _context.SaveChangesAsync(); 
            
            finalOrderId = order.Id;
        }

        // 2. Initialize Invoice
        var invoice = new Invoice
        {
            OrderId = finalOrderId,
            UserId = request.UserId,
            DiscountPercentage = request.DiscountPercentage,
            TaxAmount = request.TaxAmount,
            InvoiceDate = DateTime.UtcNow,
            Status = InvoiceStatus.PAID 
        };

        // Accumulates every line's price times quantity before discount and tax are applied.
        decimal subtotal = 0;

        // 3. Add Existing Order Items
        if (order.OrderItems != null)
        {
            foreach (var item in order.OrderItems)
            {
                // The order's own OrderItem objects are added to the invoice, not new copies, and
                // each adds UnitPrice × Quantity to the subtotal.
                invoice.InvoiceItems.Add(item);
                subtotal += (item.UnitPrice * item.Quantity);
            }
        }

        // 4. Add New Products (Inherit finalOrderId)
        if (request.SellableProductIds != null) {
            foreach (var id in request.SellableProductIds) {
                // Ids with no matching product are skipped. An id listed twice adds two separate
                // lines, so it is charged twice.
                var p = await _context.SellableProducts.FindAsync(id);
                if (p != null) {
                    decimal price = (decimal)p.Price;
                    invoice.InvoiceItems.Add(new OrderItem {
                        SellableProductId = id, Quantity = 1, UnitPrice = price, OrderId = finalOrderId
                    });
                    subtotal += price;
                }
            }
        }

        if (request.CustomizableProductIds != null)
        {
            foreach (var id in request.CustomizableProductIds)
            {
                var cp = await _context.CustomizableProducts.FindAsync(id);
                if (cp != null)
                {
                    invoice.InvoiceItems.Add(new OrderItem
                    {
                        CustomizableProductId = id,
                        Quantity = 1,
                        UnitPrice = cp.BasePrice,
                        OrderId = finalOrderId
                    });
                    subtotal += cp.BasePrice;
                }
            }
        }
        
        if (request.OfferIds != null) {
            foreach (var id in request.OfferIds) {
                // Offers are looked up by an int key, so the long id is cast before FindAsync;
                // unknown offers are skipped.
                var o = await _context.Offers.FindAsync((int)id);
                if (o == null) continue;
                decimal price = o?.OfferPrice ?? 0;
                invoice.InvoiceItems.Add(new OrderItem {
                    OfferId = id, Quantity = 1, UnitPrice = price, OrderId = finalOrderId
                });
                subtotal += price;
            }
        }
    
        // 5. Finalize Totals
        invoice.DiscountAmount = subtotal * (decimal)(request.DiscountPercentage / 100.0);
        // Discount comes off before tax, and tax is a fixed amount rather than a rate: subtotal
        // 200, DiscountPercentage 10 and TaxAmount 15 give a discount of 20 and a total of 200 −
        // 20 + 15 = 195.
        invoice.TotalAmount = subtotal - invoice.DiscountAmount + request.TaxAmount;

        // تحديث إجمالي الطلب بالمبلغ النهائي للفاتورة
        order.TotalAmount = invoice.TotalAmount;

        // This save writes the invoice, its new lines and the order's updated total together. The
        // commit after it makes this save and the earlier order save permanent at once.
        _context.Invoices.Add(invoice);
        await _context.SaveChangesAsync();
        await transaction.CommitAsync();
        return invoice;
    }

    /// <summary>
    /// Returns null when no invoice has this id.
    /// </summary>
    public async Task<Invoice> GetByIdAsync(long id)
    {
        return await _context.Invoices
            .Include(i => i.User)
            .Include(i => i.InvoiceItems).ThenInclude(ii => ii.SellableProduct)
            .Include(i => i.InvoiceItems).ThenInclude(ii => ii.CustomizableProduct)
            .FirstOrDefaultAsync(i => i.Id == id);
    }

    /// <summary>
    /// Retrieves paginated invoices, optionally filtered by User ID.
    /// Includes deep products, steps, and their mockups/files.
    /// </summary>
    public async Task<PagedResult<Invoice>> GetPagedInvoicesAsync(int page, int size, long? userId)
    {
        // EF Core merges Includes that share the InvoiceItems and Steps paths, so reaching mockups
        // through the same path again adds the mockup data without loading the items a second
        // time.
        var query = _context.Invoices
            // 1. Invoice Level
            .Include(i => i.User)
            
            // 2. Order Items (Polymorphic Products)
            .Include(i => i.InvoiceItems).ThenInclude(oi => oi.SellableProduct)
            .Include(i => i.InvoiceItems).ThenInclude(oi => oi.CustomizableProduct)
            
            // 3. Customization Details (UserCustomization)
            .Include(i => i.InvoiceItems).ThenInclude(oi => oi.UserCustomization)
                .ThenInclude(uc => uc.Steps) // The Seller's Workflow (Steps)
                    .ThenInclude(s => s.FieldValues) // The Seller's Inputs (Text/Colors)
            
            // 4. Mockups & Files (The Result)
            .Include(i => i.InvoiceItems).ThenInclude(oi => oi.UserCustomization)
                .ThenInclude(uc => uc.Steps) // Go back to steps to find Mockups
                    .ThenInclude(s => s.UserMockup) // The Mockup linked to the step
                    .ThenInclude(um => um.File) // The physical file of the mockup
                    
            .AsQueryable();

        if (userId.HasValue)
            query = query.Where(i => i.UserId == userId.Value);

        // Counting happens after the user filter but before paging, so the result reports every
        // matching invoice, not just this page.
        int totalCount = await query.CountAsync();
        
        // Pages are zero-based and sorted newest first: page 2 with size 10 skips 20 invoices and
        // returns the 21st to 30th newest.
        var items = await query
            .OrderByDescending(i => i.InvoiceDate)
            .Skip(page * size)
            .Take(size)
            .ToListAsync();

        return new PagedResult<Invoice>(items, totalCount, page, size);
    }

    /// <summary>
    /// An unknown id gives false rather than an exception.
    /// </summary>
    public async Task<bool> DeleteInvoiceAsync(long id)
    {
        var invoice = await _context.Invoices.FindAsync(id);
        if (invoice == null) return false;

        _context.Invoices.Remove(invoice);
        await _context.SaveChangesAsync();
        return true;
    }
    
    /// <summary>
    /// Each figure is its own SUM query over the same optionally user-filtered set.
    /// TotalInvoicesAmount counts every status, not only the three listed, and SUBMITTED invoices
    /// are reported as pending.
    /// </summary>
    public async Task<InvoiceStatsResponse> GetInvoiceStatsAsync(long? userId = null)
    {
        var query = _context.Invoices.AsQueryable();
        if (userId.HasValue) query = query.Where(i => i.UserId == userId.Value);

        return new InvoiceStatsResponse
        {
            TotalInvoicesAmount = await query.SumAsync(i => i.TotalAmount),
            TotalPaidInvoicesAmount = await query.Where(i => i.Status == InvoiceStatus.PAID).SumAsync(i => i.TotalAmount),
            TotalPendingInvoicesAmount = await query.Where(i => i.Status == InvoiceStatus.SUBMITTED).SumAsync(i => i.TotalAmount),
            TotalRefundedInvoicesAmount = await query.Where(i => i.Status == InvoiceStatus.REFUNDED).SumAsync(i => i.TotalAmount)
        };
    }
}
