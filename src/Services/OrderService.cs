/*
 * Manages orders through an Entity Framework Core context: it creates and reprices orders from
 * request lists, replaces or retotals their items, changes status and shipping address, deletes
 * them, and reads one order or a filtered page. Creation and item replacement look up each
 * referenced product, customization or offer, price it from the database, add up a subtotal and
 * subtract the order discount once. CreateOrderAsync saves and then reloads the order through
 * GetByIdAsync to return it with related data. Every write method loads the order with the shared
 * injected context, changes it and calls SaveChangesAsync.
 */
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Requests;
using zenneDex.Responses;
using Microsoft.EntityFrameworkCore;

namespace zenneDex.Services {
    public class OrderService {
        /// <summary>
        /// Every method reads and writes through this one context, so edits reach the database only
        /// when SaveChangesAsync runs.
        /// </summary>
        private readonly DataContext _context;

        public OrderService(DataContext context) {
            _context = context;
        }

        /// <summary>
        /// Ids that are not found are skipped without error. Example: sellable at 10 × quantity 3 =
        /// 30, plus an offer at 5, gives subtotal 35; discount 5 makes the total 30. The discount
        /// is not capped, so a discount larger than the subtotal gives a negative total.
        /// </summary>
        public async Task<Order?> CreateOrderAsync(OrderRequest request) {
            var order = new Order {
                UserId = request.UserId,
                Discount = request.Discount,
                OrderDate = DateTime.UtcNow,
                Status = Enums.OrderStatus.PENDING,
                Timestamp = DateTime.UtcNow
            };

            // Sellable, customization and customizable lines add UnitPrice × Quantity to this
            // running sum. Offer lines add only UnitPrice because their quantity is fixed at 1.
            decimal subtotal = 0;
            var orderItems = new List<OrderItem>();

            // Handle SellableProducts
            if (request.SellableProducts?.Any() == true) {
                foreach (var item in request.SellableProducts) {
                    // The unit price comes from the stored product at order time and is cast to
                    // decimal. Any price sent by the client is never used.
                    var p = await _context.SellableProducts.FindAsync(item.Id);
                    if (p == null) continue;

                    var orderItem = new OrderItem {
                        SellableProductId = item.Id,
                        Quantity = item.Quantity,
                        UnitPrice = (decimal)p.Price
                    };
                    orderItems.Add(orderItem);
                    subtotal += orderItem.UnitPrice * orderItem.Quantity;
                }
            }

            // Handle UserCustomizables (pre-created user customizations)
            if (request.UserCustomizables?.Any() == true) {
                foreach (var ucReq in request.UserCustomizables) {
                    // Customization ids that do not parse as a Guid are skipped, just like ids
                    // that are not found.
                    if (Guid.TryParse(ucReq.Id, out var parsedGuid)) {
                        // Product is included so that its BasePrice can be read. If Product is
                        // null, the line is priced at 0.
                        var userCustomization = await _context.UserCustomizations
                            .Include(uc => uc.Product)
                            .FirstOrDefaultAsync(uc => uc.Id == parsedGuid);

                        if (userCustomization != null) {
                            var orderItem = new OrderItem {
                                UserCustomizationId = userCustomization.Id,
                                CustomizableProductId = userCustomization.ProductId,
                                Quantity = ucReq.Quantity,
                                UnitPrice = userCustomization.Product?.BasePrice ?? 0
                            };
                            orderItems.Add(orderItem);
                            subtotal += orderItem.UnitPrice * orderItem.Quantity;
                        }
                    }
                }
            }

            // Handle CustomizableProducts (generic product with quantity)
            if (request.CustomizableProducts?.Any() == true) {
                foreach (var cpReq in request.CustomizableProducts) {
                    var cp = await _context.CustomizableProducts.FindAsync(cpReq.Id);
                    if (cp == null) continue;

                    var orderItem = new OrderItem {
                        CustomizableProductId = cp.Id,
                        Quantity = cpReq.Quantity,
                        UnitPrice = cp.BasePrice
                    };
                    orderItems.Add(orderItem);
                    subtotal += orderItem.UnitPrice * orderItem.Quantity;
                }
            }

            // Handle Offers
            if (request.OfferIds?.Any() == true) {
                foreach (var id in request.OfferIds) {
                    // The id is cast to int for the lookup, but OfferId keeps the uncast value.
                    var offer = await _context.Offers.FindAsync((int)id);
                    if (offer == null) continue;

                    var orderItem = new OrderItem {
                        OfferId = id,
                        Quantity = 1,
                        UnitPrice = offer.OfferPrice ?? 0
                    };
                    orderItems.Add(orderItem);
                    subtotal += orderItem.UnitPrice;
                }
            }

            // The discount is subtracted once from the whole order, not from each line.
            order.TotalAmount = subtotal - request.Discount;

            // Add order items
            order.OrderItems = orderItems;

            _context.Orders.Add(order);
            // Saving inserts the order and its items together and sets order.Id, which the reload
            // below needs.
            await _context.SaveChangesAsync();

            // The reload returns an untracked copy with all related data. If that read finds
            // nothing, the tracked order built here is returned instead.
            return await GetByIdAsync(order.Id) ?? order;
        }

        /// <summary>
        /// Returns null when no order has this id. Only non-null request fields change anything.
        /// </summary>
        public async Task<Order?> UpdateOrderAsync(long id, OrderUpdateRequest request) {
            var order = await _context.Orders
                .Include(o => o.OrderItems)
                .FirstOrDefaultAsync(o => o.Id == id);

            if (order == null) return null;

            // Update simple fields
            if (request.Discount.HasValue) order.Discount = request.Discount.Value;
            if (request.Status.HasValue) order.Status = request.Status.Value;

            // Update products if any lists are provided
            bool hasSellable = request.SellableProductIds != null && request.SellableProductIds.Any();
            bool hasCustom = request.CustomizableProductIds != null && request.CustomizableProductIds.Any();
            bool hasOffers = request.OfferIds != null && request.OfferIds.Any();

            // If any list has ids, the whole item set is replaced, including the kinds whose lists
            // were left out. Example: sending only OfferIds drops every existing product line.
            if (hasSellable || hasCustom || hasOffers) {
                // Remove all existing items for a full recalculation
                _context.OrderItems.RemoveRange(order.OrderItems);

                decimal newSubtotal = 0;

                // Each id becomes its own line with quantity 1, so a repeated id gives two
                // separate lines, not one line with quantity 2.
                if (request.SellableProductIds != null) {
                    foreach (var sid in request.SellableProductIds) {
                        var p = await _context.SellableProducts.FindAsync(sid);
                        if (p != null) {
                            var price = (decimal)p.Price;
                            order.OrderItems.Add(new OrderItem {
                                SellableProductId = sid,
                                Quantity = 1,
                                UnitPrice = price
                            });
                            newSubtotal += price;
                        }
                    }
                }

                if (request.CustomizableProductIds != null) {
                    foreach (var cid in request.CustomizableProductIds) {
                        var cp = await _context.CustomizableProducts.FindAsync(cid);
                        if (cp != null) {
                            order.OrderItems.Add(new OrderItem {
                                CustomizableProductId = cid,
                                Quantity = 1,
                                UnitPrice = cp.BasePrice
                            });
                            newSubtotal += cp.BasePrice;
                        }
                    }
                }

                if (request.OfferIds != null) {
                    foreach (var oid in request.OfferIds) {
                        var o = await _context.Offers.FindAsync((int)oid);
                        if (o == null) continue;
                        var price = o?.OfferPrice ?? 0;
                        order.OrderItems.Add(new OrderItem {
                            OfferId = oid,
                            Quantity = 1,
                            UnitPrice = price
                        });
                        newSubtotal += price;
                    }
                }

                // order.Discount may already hold the new value set above, so the new total uses
                // the updated discount.
                order.TotalAmount = newSubtotal - order.Discount;
            }
            else if (request.Discount.HasValue) {
                // The kept items with the new discount
                order.TotalAmount = order.OrderItems.Sum(i => i.UnitPrice * i.Quantity) - order.Discount;
            }

            await _context.SaveChangesAsync();
            // The returned order is tracked and has only OrderItems loaded, unlike the fully
            // loaded result of CreateOrderAsync.
            return order;
        }

        /// <summary>
        /// Returns false when no order has this id. Otherwise it sets only the status and saves.
        /// </summary>
        public async Task<bool> UpdateStatusAsync(long id, Enums.OrderStatus status) {
            var order = await _context.Orders.FindAsync(id);
            if (order == null) return false;
            order.Status = status;
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// AsNoTracking means changes to the returned order are not saved by this context.
        /// Include(o =&gt; o.OrderItems) is repeated because each ThenInclude chain must start from
        /// its own Include. Together the chains load products, and the customization steps with
        /// their field values and mockup file and thumbnail.
        /// </summary>
        public async Task<Order?> GetByIdAsync(long id) {
            return await _context.Orders
                .AsNoTracking()
                .Where(o => o.Id == id)
                .Include(o => o.User)
                .Include(o => o.UserAddress)
                .Include(o => o.OrderItems)
                    .ThenInclude(oi => oi.SellableProduct)
                .Include(o => o.OrderItems)
                    .ThenInclude(oi => oi.CustomizableProduct)
                .Include(o => o.OrderItems)
                    .ThenInclude(oi => oi.UserCustomization)
                        .ThenInclude(uc => uc.Steps)
                            .ThenInclude(s => s.FieldValues)
                .Include(o => o.OrderItems)
                    .ThenInclude(oi => oi.UserCustomization)
                        .ThenInclude(uc => uc.Steps)
                            .ThenInclude(s => s.UserMockup)
                                .ThenInclude(um => um!.File)
                .Include(o => o.OrderItems)
                    .ThenInclude(oi => oi.UserCustomization)
                        .ThenInclude(uc => uc.Steps)
                            .ThenInclude(s => s.UserMockup)
                                .ThenInclude(um => um!.Thumbnail)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Pages are zero-based: page 2 with size 20 skips 40 orders and returns up to 20, newest
        /// OrderDate first. totalCount is counted after the user and status filters but before
        /// paging. Unlike GetByIdAsync, the results are tracked.
        /// </summary>
        public async Task<PagedResult<Order>> GetPagedOrdersAsync(int page, int size, long? userId, Enums.OrderStatus? status) {
            var query = _context.Orders
                .Include(o => o.User)
                .Include(o => o.UserAddress)
                .Include(o => o.OrderItems)
                    .ThenInclude(oi => oi.SellableProduct)
                .Include(o => o.OrderItems)
                    .ThenInclude(oi => oi.CustomizableProduct)
                .AsQueryable();

            if (userId.HasValue) query = query.Where(o => o.UserId == userId.Value);
            if (status.HasValue) query = query.Where(o => o.Status == status.Value);

            var totalCount = await query.CountAsync();
            var items = await query
                .OrderByDescending(o => o.OrderDate)
                .Skip(page * size)
                .Take(size)
                .ToListAsync();

            return new PagedResult<Order>(items, totalCount, page, size);
        }

        /// <summary>
        /// Returns false when the order is not found. Otherwise it removes the order and saves at
        /// once.
        /// </summary>
        public async Task<bool> DeleteOrderAsync(long id) {
            var order = await _context.Orders.FindAsync(id);
            if (order == null) return false;

            _context.Orders.Remove(order);
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Returns null when the order does not exist. Creates an address if the order has none,
        /// then overwrites only the fields sent as non-empty strings, so a field can never be
        /// cleared this way.
        /// </summary>
        public async Task<Order?> UpdateOrderAddressAsync(long orderId, UpdateOrderAddressRequest request) {
            var order = await _context.Orders
                .Include(o => o.UserAddress)
                .FirstOrDefaultAsync(o => o.Id == orderId);

            if (order == null) return null;

            if (order.UserAddress == null) {
                order.UserAddress = new UserAddress();
                // Registering the new address with the context makes it get inserted in the same
                // save as the order change.
                _context.UserAddresses.Add(order.UserAddress);
            }

            if (!string.IsNullOrEmpty(request.AddressLine1))
                order.UserAddress.AddressLine1 = request.AddressLine1;
            if (!string.IsNullOrEmpty(request.City))
                order.UserAddress.City = request.City;
            if (!string.IsNullOrEmpty(request.Area))
                order.UserAddress.Area = request.Area;
            if (!string.IsNullOrEmpty(request.Region))
                order.UserAddress.Region = request.Region;
            if (!string.IsNullOrEmpty(request.Country))
                order.UserAddress.Country = request.Country;
            if (!string.IsNullOrEmpty(request.ZipCode))
                order.UserAddress.ZipCode = request.ZipCode;

            await _context.SaveChangesAsync();
            return order;
        }
    }
}
