/*
 * Reads, filters, pages, creates, updates and deletes sellable products through an EF Core
 * DataContext. Each product lookup starts from GetProductsWithDependencies, so returned products
 * carry their image, names, descriptions and category with its name. The list methods add optional
 * filters to that query, then sort newest first. The paged variant counts the matches before
 * cutting out a page. Create and update save first, then reload the product by id so the result
 * holds its related data.
 */
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.DTOs;
using zenneDex.Requests;
using zenneDex.Responses;
using zenneDex.Enums;
using Microsoft.EntityFrameworkCore;

namespace zenneDex.Services
{
    public class ProductService
    {
        /// <summary>
        /// The only state: one context used by every method, so all tracked entities and saves go
        /// through it.
        /// </summary>
        private readonly DataContext _context;

        public ProductService(DataContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns an unexecuted IQueryable, so callers can add Where, Skip and Take and the
        /// database runs them as one query. ThenInclude loads the category's Name as well as the
        /// category.
        /// </summary>
        private IQueryable<SellableProduct> GetProductsWithDependencies()
        {
            return _context.SellableProducts
                .Include(p => p.Image)
                .Include(p => p.Descriptions)
                .Include(p => p.Names)
                .Include(p => p.Category)
                .ThenInclude(c => c.Name);
        }

        public async Task<List<SellableProduct>> GetAllProductsAsync(string? search = null, long? categoryId = null, SellableProductStatusEnum? status = null)
        {
            var query = GetProductsWithDependencies();

            // A null, empty or whitespace-only search adds no filter.
            if (!string.IsNullOrWhiteSpace(search))
            {
                // Both sides are lower-cased for a case-insensitive match: "Tea" finds "GREEN
                // TEA". Only the EN and AR name columns are searched here, unlike the paged
                // method.
                var lowerSearch = search.ToLower();
                query = query.Where(p => p.ProductNameEN.ToLower().Contains(lowerSearch) || 
                                       p.ProductNameAR.ToLower().Contains(lowerSearch));
            }

            if (categoryId.HasValue)
                query = query.Where(p => p.CategoryId == categoryId.Value);
                
            if (status.HasValue)
                query = query.Where(p => p.Status == status.Value);

            query = query.OrderByDescending(p => p.CreatedAt);

            return await query.ToListAsync();
        }

        public async Task<PagedResult<SellableProduct>> GetPagedProductsAsync(int page = 0, int size = 5, string? search = null, long? categoryId = null, SellableProductStatusEnum? status = null, decimal? lowPrice = null, decimal? highPrice = null)
        {
            // Bad paging input is corrected rather than rejected: page -2 becomes 0 and size 0
            // becomes 5. Pages count from zero.
            if (page < 0) page = 0;
            if (size <= 0) size = 5;

            var query = GetProductsWithDependencies();

            if (!string.IsNullOrWhiteSpace(search))
            {
                var lowerSearch = search.ToLower();
                // Besides the EN and AR names, a product also matches if any of its Names entries
                // contains the term.
                query = query.Where(p => p.ProductNameEN.ToLower().Contains(lowerSearch) || 
                                       p.ProductNameAR.ToLower().Contains(lowerSearch) ||
                                       p.Names.Any(n => n.Value.ToLower().Contains(lowerSearch)));
            }

            if (categoryId.HasValue)
                query = query.Where(p => p.CategoryId == categoryId.Value);

            if (status.HasValue)
                query = query.Where(p => p.Status == status.Value);

            // Both price bounds are exclusive: with lowPrice 10, a product priced exactly 10 is
            // left out. The decimal bound is cast to double for the comparison.
            if (lowPrice.HasValue)
                query = query.Where(p => p.Price > (double)lowPrice.Value);

            if (highPrice.HasValue)
                query = query.Where(p => p.Price < (double)highPrice.Value);

            // The count runs after filtering but before Skip and Take, so the total covers every
            // match, not just this page.
            var totalRecords = await query.CountAsync();
            
            // Sorting must come before Skip so pages follow a fixed order. Page 2 with size 5
            // skips 10 rows and returns rows 11 to 15.
            query = query.OrderByDescending(p => p.CreatedAt)
                         .Skip(page * size)
                         .Take(size);

            var items = await query.ToListAsync();
            return new PagedResult<SellableProduct>(items, totalRecords, page, size);
        }

        public async Task<SellableProduct?> GetProductByIdAsync(int productId)
        {
            return await GetProductsWithDependencies().FirstOrDefaultAsync(p => p.Id == productId);
        }

        public async Task<SellableProduct> CreateProductAsync(CreateSellableProductRequest request)
        {
            // Throws KeyNotFoundException before anything is built if the category id is unknown.
            var category = await _context.ProductCategories.Include(c => c.Products).FirstOrDefaultAsync(c => c.Id == request.CategoryId);
            if (category == null)
            {
                throw new KeyNotFoundException($"ProductCategory not found by ID {request.CategoryId}.");
            }

            var product = new SellableProduct
            {
                ProductNameEN = request.ProductNameEN,
                ProductNameAR = request.ProductNameAR,
                Price = request.Price,
                StockQuantity = request.StockQuantity,
                DescriptionAR = request.DescriptionAR,
                DescriptionEN = request.DescriptionEN,
                Status = request.Status,
                CategoryId = request.CategoryId,
                Names = request.Names.Select(n => new DynamicValue { LanguageTag = n.LanguageTag, Value = n.Value }).ToList(),
                Descriptions = request.Descriptions.Select(d => new DynamicValue { LanguageTag = d.LanguageTag, Value = d.Value }).ToList()
            };

            // Adding through the category's collection and through the DbSet both mark the same
            // instance for insert. The single save writes it and fills in product.Id.
            category.Products.Add(product);
            _context.SellableProducts.Add(product);
            await _context.SaveChangesAsync();

            // Reloads by the new id so the result has its includes. Throws if the row can't be
            // read back.
            return await GetProductByIdAsync(product.Id) ?? throw new InvalidOperationException("Failed to retrieve newly created product.");
        }

        public async Task<SellableProduct?> UpdateProductAsync(int productId, UpdateSellableProductRequest request)
        {
            var product = await GetProductsWithDependencies().FirstOrDefaultAsync(p => p.Id == productId);
            if (product == null) return null;

            // Stays false when the request sets nothing, in which case no save happens and
            // UpdatedAt is kept.
            bool changed = false;

            // A null field means leave as is, so callers send only what they change.
            if (request.ProductNameEN != null) { product.ProductNameEN = request.ProductNameEN; changed = true; }
            if (request.ProductNameAR != null) { product.ProductNameAR = request.ProductNameAR; changed = true; }
            if (request.DescriptionAR != null) { product.DescriptionAR = request.DescriptionAR; changed = true; }
            if (request.DescriptionEN != null) { product.DescriptionEN = request.DescriptionEN; changed = true; }
            if (request.Price.HasValue) { product.Price = request.Price.Value; changed = true; }
            if (request.StockQuantity.HasValue) { product.StockQuantity = request.StockQuantity.Value; changed = true; }
            if (request.Status.HasValue) { product.Status = request.Status.Value; changed = true; }

            // The category is looked up only when it differs from the current one. An unknown id
            // throws before SaveChangesAsync in this call.
            if (request.CategoryId.HasValue && request.CategoryId.Value != product.CategoryId)
            {
                var newCategoryId = request.CategoryId.Value;
                var newCategory = await _context.ProductCategories.FirstOrDefaultAsync(c => c.Id == newCategoryId);
                if (newCategory == null)
                {
                    throw new KeyNotFoundException($"ProductCategory not found by ID {newCategoryId}.");
                }
                product.CategoryId = newCategoryId;
                changed = true;
            }

            // A non-null list replaces every existing entry: the old rows are deleted and new ones
            // created. An empty list clears them; null leaves them untouched.
            if (request.Names != null)
            {
                _context.DynamicValues.RemoveRange(product.Names);
                product.Names.Clear();
                product.Names.AddRange(request.Names.Select(dv => new DynamicValue { LanguageTag = dv.LanguageTag, Value = dv.Value }));
                changed = true;
            }
            if (request.Descriptions != null)
            {
                _context.DynamicValues.RemoveRange(product.Descriptions);
                product.Descriptions.Clear();
                product.Descriptions.AddRange(request.Descriptions.Select(dv => new DynamicValue { LanguageTag = dv.LanguageTag, Value = dv.Value }));
                changed = true;
            }

            if (changed)
            {
                product.UpdatedAt = DateTime.UtcNow;
                _context.SellableProducts.Update(product);
                await _context.SaveChangesAsync();
            }

            // Reloaded by id rather than returning the tracked entity.
            return await GetProductByIdAsync(productId);
        }

        public async Task<SellableProduct?> UpdateProductImageAsync(int productId, FileModel fileModel)
        {
            var product = await GetProductsWithDependencies().FirstOrDefaultAsync(p => p.Id == productId);
            if (product == null) return null;

            // Always saves and stamps UpdatedAt. Returns the already loaded product without
            // reloading it.
            product.SetImage(fileModel);
            product.UpdatedAt = DateTime.UtcNow;

            _context.SellableProducts.Update(product);
            await _context.SaveChangesAsync();

            return product;
        }

        public async Task<bool> DeleteProductAsync(int productId)
        {
            // Returns false when no product has this id, otherwise true after the removal is
            // saved.
            var product = await GetProductsWithDependencies().FirstOrDefaultAsync(p => p.Id == productId);
            if (product == null) return false;

            _context.SellableProducts.Remove(product);
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
