/*
 * Manages offers through the EF Core DataContext: it reads them with their banner image, products
 * and product images, and it creates, updates, deletes and re-statuses them. Localized titles and
 * descriptions are kept as DynamicValue rows, each linked to an offer through a foreign-key
 * property picked by name. Three private helpers handle those rows, but they only stage changes,
 * so each public method's SaveChangesAsync commits them. Sorting by CreatedAt happens in memory,
 * after the rows are loaded.
 */
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Requests;
using Microsoft.EntityFrameworkCore;

namespace zenneDex.Services
{
    public class OfferService
    {
        private readonly DataContext _context;

        public OfferService(DataContext context)
        {
            _context = context;
        }
        /// <summary>
        /// Base query used by the reads and by the update. Loading Products here is what lets
        /// UpdateOfferAsync remove the existing product rows.
        /// </summary>
        private IQueryable<Offer> GetOfferQuery()
        {
            return _context.Offers
                           .Include(o => o.BannerImage)
                           .Include(o => o.Products)
                               .ThenInclude(op => op.ProductImage);
        }
        // --- Get All Offers ---
        public async Task<ICollection<Offer>> GetAllOffersAsync()
        {
            var list = await GetOfferQuery().ToListAsync();
            // Every offer is loaded first and then ordered newest-first in memory, so the database
            // does no sorting.
            return list.OrderByDescending(p => p.CreatedAt).ToList();
        }

        // --- Get All Offers (Optional Filters) ---
        public async Task<ICollection<Offer>> GetAllOffersAsync(bool? active = null, bool? isFeatured = null, bool? isPublic = null)
        {
            // 1. Start with the base query (which includes Images and Products)
            var query = GetOfferQuery();
            // Only this overload includes the title and description values; the other reads here
            // do not include them.
            query = query.Include(o => o.DynamicValueTitles);
            query = query.Include(o => o.DynamicValueDescriptions);

            // 2. Apply filters only if they were provided

            // Filter by Active Status
            if (active.HasValue)
            {
                // A null filter is skipped. For example, active=true with isFeatured=null returns
                // every active offer, whether featured or not.
                query = query.Where(o => o.IsActive == active.Value);
            }

            // Filter by Featured Status
            if (isFeatured.HasValue)
            {
                query = query.Where(o => o.IsFeatured == isFeatured.Value);
            }

            // Filter by Public Status
            if (isPublic.HasValue)
            {
                query = query.Where(o => o.IsPublic == isPublic.Value);
            }

            // 3. Execute the query and return the list
            var list = await query.ToListAsync();
            return list.OrderByDescending(p => p.CreatedAt).ToList();
        }
        // --- Get Offer By ID ---
        public async Task<Offer> GetOfferByIdAsync(int id)
        {
            // Returns null when no offer has this id.
            return await GetOfferQuery()
                .FirstOrDefaultAsync(o => o.Id == id);
        }

        // --- Create Offer ---
        public async Task<Offer> CreateOfferAsync(CreateOfferRequest request)
        {
            var offer = new Offer
            {
                Type = request.Type,
                Status = request.Status,
                OfferPrice = request.OfferPrice,

                OriginalTotal = request.OriginalTotal,
                DiscountAmount = request.DiscountAmount,
                DiscountType = request.DiscountType,
                DiscountValue = request.DiscountValue,
                DiscountPercentage = request.DiscountPercentage,
                StartDate = request.StartDate != default ? request.StartDate.ToUniversalTime() : null,
                EndDate = request.EndDate != default ? request.EndDate.ToUniversalTime() : null,
                IsFeatured = request.IsFeatured,
                IsActive = request.IsActive,
                IsPublic = request.IsPublic,
                MaxUses = request.MaxUses,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
            };

            _context.Offers.Add(offer);

            // This first save is needed because the dynamic values and product rows below need the
            // generated offer Id.
            await _context.SaveChangesAsync(); // Save to generate Offer.Id

            // These calls only stage rows, and the save further down commits them. If that later
            // save fails, the offer row written above stays in the database.
            await AddDynamicValues(offer.Id, request.Title, "OfferTitleId");
            await AddDynamicValues(offer.Id, request.Description, "OfferDescriptionId");

            if (request.Products != null && request.Products.Any())
            {
                // Each requested product becomes an OfferProduct row that points at the new
                // offer's Id.
                var offerProducts = request.Products.Select(p => new OfferProduct
                {
                    OfferForeignKey = offer.Id,
                    ProductId = p.ProductId,
                    Quantity = p.Quantity,
                    UnitPrice = p.UnitPrice,
                    IsCustomizableProduct = p.IsCustomizableProduct,
                    ProductName = p.ProductName,
                }).ToList();

                _context.OfferProducts.AddRange(offerProducts);


            }

            await _context.SaveChangesAsync();

            // Reloads the offer so its includes are filled in. If the reload finds nothing, the
            // in-memory offer is returned instead.
            return await GetOfferByIdAsync(offer.Id) ?? offer;
        }

        // --- Update Offer ---
        public async Task<Offer> UpdateOfferAsync(int id, UpdateOfferRequest request)
        {
            // Loaded with Products tracked, so RemoveRange further down can delete the current
            // product rows.
            var offer = await GetOfferQuery()
                .FirstOrDefaultAsync(o => o.Id == id);

            if (offer == null)
                throw new KeyNotFoundException($"Offer with ID {id} not found.");

            if (!string.IsNullOrWhiteSpace(request.Type))
                offer.Type = request.Type;

            if (!string.IsNullOrWhiteSpace(request.Status))
                offer.Status = request.Status;

            if (!string.IsNullOrWhiteSpace(request.DiscountType))
                offer.DiscountType = request.DiscountType;

            // A zero in the request means "keep the current value", so these numeric fields cannot
            // be set to zero through an update.
            if (request.OfferPrice != 0)
                offer.OfferPrice = request.OfferPrice;

            if (request.OriginalTotal != 0)
                offer.OriginalTotal = request.OriginalTotal;

            if (request.DiscountAmount != 0)
                offer.DiscountAmount = request.DiscountAmount;

            if (request.DiscountValue != 0)
                offer.DiscountValue = request.DiscountValue;

            if (request.DiscountPercentage != 0)
                offer.DiscountPercentage = request.DiscountPercentage;

            if (request.StartDate != default)
                offer.StartDate = request.StartDate.ToUniversalTime();

            if (request.EndDate != default)
                offer.EndDate = request.EndDate.ToUniversalTime();

            // Unlike the fields above, these four are always overwritten from the request.
            offer.IsFeatured = request.IsFeatured;
            offer.IsActive = request.IsActive;
            offer.IsPublic = request.IsPublic;
            offer.MaxUses = request.MaxUses;


            // A null Title leaves the stored titles untouched. An empty collection deletes all of
            // them, because UpdateDynamicValues deletes first and then adds nothing.
            if (request.Title != null)
                await UpdateDynamicValues(offer.Id, request.Title, "OfferTitleId");

            if (request.Description != null)
                await UpdateDynamicValues(offer.Id, request.Description, "OfferDescriptionId");

            // A null Products keeps the current lines, an empty list clears them, and a non-empty
            // list replaces the whole set.
            if (request.Products != null)
            {
                _context.OfferProducts.RemoveRange(offer.Products);

                if (request.Products.Any())
                {
                    var newProducts = request.Products.Select(p => new OfferProduct
                    {
                        OfferForeignKey = offer.Id,
                        ProductId = p.ProductId,
                        Quantity = p.Quantity,
                        UnitPrice = p.UnitPrice,

                        ProductName = p.ProductName,
                        IsCustomizableProduct = p.IsCustomizableProduct,
                    }).ToList();

                    _context.OfferProducts.AddRange(newProducts);
                }
            }

            offer.UpdatedAt = DateTime.UtcNow;

            // One save commits the field changes, the dynamic value replacements and the product
            // replacement together.
            await _context.SaveChangesAsync();
            return await GetOfferByIdAsync(offer.Id) ?? offer;
        }

        // --- Delete Offer ---
        public async Task DeleteOfferAsync(int id)
        {
            // FindAsync loads the offer without its related data. The only related rows removed
            // explicitly here are the dynamic values.
            var offer = await _context.Offers.FindAsync(id);
            if (offer == null)
                throw new KeyNotFoundException($"Offer with ID {id} not found.");

            // Rows linked under either name are staged for removal and committed by the same save
            // as the offer.
            await DeleteDynamicValues(id, "OfferTitleId");
            await DeleteDynamicValues(id, "OfferDescriptionId");

            _context.Offers.Remove(offer);
            await _context.SaveChangesAsync();
        }

        // --- Change Status ---
        public async Task ChangeOfferStatusAsync(int id, string newStatus)
        {
            // Only Status and UpdatedAt change. newStatus is stored as given.
            var offer = await _context.Offers.FindAsync(id);
            if (offer == null)
                throw new KeyNotFoundException($"Offer with ID {id} not found.");

            offer.Status = newStatus;
            offer.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();
        }

        // =========================================================
        // HELPER METHODS: DynamicValue
        // =========================================================

        private async Task AddDynamicValues(int offerId, ICollection<DynamicValueRequest> requests, string fkColumnName)
        {
            // A null collection is a no-op. The method contains no await, so it completes
            // synchronously and only stages new rows.
            if (requests == null) return;

            foreach (var req in requests)
            {
                var dynVal = new DynamicValue
                {
                    LanguageTag = req.LanguageTag,
                    Value = req.Value
                };

                // Setting the named property through Entry links the row to the offer. For
                // example, "OfferTitleId" makes the row one of offerId's titles.
                _context.Entry(dynVal).Property(fkColumnName).CurrentValue = offerId;
                _context.DynamicValues.Add(dynVal);
            }
        }

        private async Task UpdateDynamicValues(int offerId, ICollection<DynamicValueRequest> requests, string fkColumnName)
        {
            // Deleting before adding makes this a full replacement of that offer's values under
            // the given name.
            await DeleteDynamicValues(offerId, fkColumnName);

            if (requests != null && requests.Any())
                await AddDynamicValues(offerId, requests, fkColumnName);
        }

        private async Task DeleteDynamicValues(int offerId, string fkColumnName)
        {
            // EF.Property turns into a comparison on the named column in the database. Because
            // this queries the database, rows that are only added in this context and not yet
            // saved are not found.
            var existing = await _context.DynamicValues
                .Where(dv => EF.Property<int?>(dv, fkColumnName) == offerId)
                .ToListAsync();

            if (existing.Any())
                _context.DynamicValues.RemoveRange(existing);
        }
    }
}
