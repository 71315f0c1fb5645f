/*
 * Manages product categories stored through DataContext: creating them from a DTO, partial
 * updates, archive toggling, image replacement, deletion, and filtered listing with or without
 * paging. Reads mostly go through one base query that loads the localized names and the image, so
 * returned entities carry both. Writes change the entities and then read them again through that
 * base query, so callers get the category with its related data. A last method pages a category's
 * sellable and customizable products side by side.
 */
using Microsoft.EntityFrameworkCore;
using zenneDex.Data;
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Responses;

namespace zenneDex.Services
{
    public class ProductCategoryService
    {
        private readonly DataContext _context;

        public ProductCategoryService(DataContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Base query to fetch categories with all necessary related data.
        /// </summary>
        private IQueryable<ProductCategory> GetCategoriesQuery()
        {
            // Every category from this query has its Name values and Image loaded. The lookup,
            // update and listing methods that return categories build on it.
            return _context.ProductCategories
                .Include(pc => pc.Name)
                .Include(pc => pc.Image)
                .AsQueryable();
        }

        /// <summary>
        /// Copies only Archive and the name entries into new DynamicValue objects. The image is set
        /// separately through UpdateCategoryImageAsync.
        /// </summary>
        private ProductCategory ConvertDtoToEntity(ProductCategoryDto dto)
        {
            return new ProductCategory
            {
                Archive = dto.Archive,
                Name = dto.Name.Select(n => new DynamicValue
                {
                    Value = n.Value,
                    LanguageTag = n.LanguageTag
                }).ToList()
            };
        }
        public async Task<ProductCategory> AddCategoryAsync(ProductCategoryDto dto)
        {
            var category = ConvertDtoToEntity(dto);
            _context.ProductCategories.Add(category);
            await _context.SaveChangesAsync();

            // After the save the generated Id is on the entity, and the category is read again
            // through the base query. Throws InvalidOperationException if that read finds nothing.
            return await GetCategoriesQuery().FirstOrDefaultAsync(pc => pc.Id == category.Id)
                   ?? throw new InvalidOperationException("Failed to retrieve newly created category.");
        }

        public async Task<ProductCategory?> GetCategoryByIdAsync(long id)
        {
            return await GetCategoriesQuery().FirstOrDefaultAsync(pc => pc.Id == id);
        }

        public async Task<ProductCategory?> UpdateCategoryAsync(long categoryId, UpdateProductCategoryRequest request)
        {
            // Unlike GetCategoryByIdAsync, a missing category throws KeyNotFoundException here
            // instead of returning null.
            var category = await GetCategoriesQuery().FirstOrDefaultAsync(c => c.Id == categoryId);

            if (category == null)
            {
                throw new KeyNotFoundException($"ProductCategory with ID {categoryId} not found.");
            }

            bool changed = false;
            // Archive changes only when the request gives a value that differs from the current
            // one; a null leaves it as it is.
            if (request.Archive.HasValue && request.Archive.Value != category.Archive)
            {
                category.Archive = request.Archive.Value;
                changed = true;
            }

            // A null or empty Name list keeps the current names. Otherwise the existing name rows
            // are replaced, not merged: sending one entry to a category that has two leaves only
            // that one.
            if (request.Name != null && request.Name.Any())
            {
                // Removing the rows through DynamicValues before clearing the collection deletes
                // them from the database, not just from the category.
                _context.DynamicValues.RemoveRange(category.Name);
                category.Name.Clear();
                category.Name.AddRange(request.Name.Select(dv => new DynamicValue
                {
                    LanguageTag = dv.LanguageTag,
                    Value = dv.Value
                }));
                changed = true;
            }
            // Saves only when something changed; the read that follows returns the current state
            // either way.
            if (changed)
            {
                _context.ProductCategories.Update(category);
                await _context.SaveChangesAsync();
            }

            return await GetCategoryByIdAsync(categoryId);
        }

        /// <summary>
        /// Returns false for an unknown id and true after deleting.
        /// </summary>
        public async Task<bool> DeleteCategoryAsync(long id)
        {
            var category = await _context.ProductCategories.FindAsync(id);
            if (category == null)
            {
                return false;
            }
            _context.ProductCategories.Remove(category);
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Flips Archive on each call, so two calls restore the first value. Throws
        /// KeyNotFoundException for an unknown id.
        /// </summary>
        public async Task<ProductCategory> UpdateArchiveStatusAsync(long id)
        {
            var category = await _context.ProductCategories.FindAsync(id);
            if (category == null)
            {
                throw new KeyNotFoundException($"ProductCategory with ID {id} not found.");
            }
            category.Archive = !category.Archive;
            _context.ProductCategories.Update(category);
            await _context.SaveChangesAsync();

            // Return the updated entity with all details loaded
            return await GetCategoriesQuery().FirstOrDefaultAsync(pc => pc.Id == id) 
                   ?? throw new InvalidOperationException("Failed to retrieve category after archive update.");
        }

        // --- Query Logic with Server-Side Filtering ---

        private IQueryable<ProductCategory> ApplyFilters(IQueryable<ProductCategory> query, string? search, bool? archive)
        {
            // The two filters combine with AND, and a null archive keeps both archived and active
            // categories.
            if (archive.HasValue)
            {
                query = query.Where(pc => pc.Archive == archive.Value);
            }

            if (!string.IsNullOrWhiteSpace(search))
            {
                // Both sides are lowercased, so matching ignores case. A category matches when any
                // of its names contains the term; "shir" matches "T-Shirt". A blank or
                // whitespace-only search applies no filter.
                var searchLower = search.ToLower();
                // EF Core translates .Any() on related collections to EXISTS subqueries efficiently
                query = query.Where(pc => pc.Name.Any(n => n.Value.ToLower().Contains(searchLower)));
            }

            return query;
        }

        public async Task<List<ProductCategory>> GetAllCategoriesListAsync(string? search, bool? archive)
        {
            var query = GetCategoriesQuery();
            query = ApplyFilters(query, search, archive);

            var categories = await query.ToListAsync();

            // The list is sorted in memory after loading, newest Timestamp first.
            return categories.OrderByDescending(pc => pc.Timestamp).ToList();
        }

        /// <summary>
        /// page is zero-based, so page 2 with size 5 returns rows 10 to 14 of the sorted result.
        /// totalCount counts every filtered row before paging.
        /// </summary>
        public async Task<PagedResult<ProductCategory>> GetAllCategoriesPagedAsync(string? search, bool? archive, int page = 0, int size = 5)
        {
            var query = GetCategoriesQuery();
            query = ApplyFilters(query, search, archive);

            // Execute Count in DB
            int totalCount = await query.CountAsync();

            // Execute Paging in DB
            var pagedItems = await query
                .OrderByDescending(pc => pc.Timestamp)
                .Skip(page * size)
                .Take(size)
                .ToListAsync();

            return new PagedResult<ProductCategory>(pagedItems, totalCount, page, size);
        }

        /// <summary>
        /// Returns null for an unknown id; SetImage on the entity decides how the file is attached.
        /// </summary>
        public async Task<ProductCategory?> UpdateCategoryImageAsync(long categoryId, FileModel fileModel)
        {
            var category = await GetCategoryByIdAsync(categoryId);
            if (category == null)
            {
                return null;
            }

            category.SetImage(fileModel);
            _context.ProductCategories.Update(category);
            await _context.SaveChangesAsync();

            // No need to manually attach since FileModel objects should be fully bound by EF Tracking
            return category;
        }


        public async Task<PagedResult<CategoryProductsData>?> GetCategoryProductsPagedAsync(long categoryId, int page, int size)
        {
            // 1. Verify category existence
            var categoryExists = await _context.ProductCategories.AnyAsync(pc => pc.Id == categoryId);
            // Returns null only when the category does not exist; an existing category with no
            // products gives an empty page.
            if (!categoryExists) return null;

    // 2. If size is 0 the query returns nothing, so default to a standard page size of 10
    int effectiveSize = size > 0 ? size : 10;
    // page is zero-based: page 1 with size 0 uses 10 as the size and skips 10 rows.
    int skip = page * effectiveSize;

            // 3. Execute paged queries in the database using Skip and Take
            var pagedProducts = await _context.SellableProducts
                .Where(p => p.CategoryId == categoryId)
                .Include(p => p.Names)
                .Include(p => p.Descriptions)
                .Include(p => p.Image)
                .OrderBy(p => p.Id)
                .Skip(skip) 
                .Take(effectiveSize) 
                .ToListAsync();

            var pagedCustomizable = await _context.CustomizableProducts
                .Where(cp => cp.CategoryId == categoryId)
                .Include(cp => cp.Names)
                .Include(cp => cp.Descriptions)
                .Include(cp => cp.Image)
                .OrderBy(cp => cp.Id)
                .Skip(skip)
                .Take(effectiveSize)
                .ToListAsync();

            // Get totals to calculate total mixed count
            var totalProducts = await _context.SellableProducts.CountAsync(p => p.CategoryId == categoryId);
            var totalCustomizable = await _context.CustomizableProducts.CountAsync(cp => cp.CategoryId == categoryId);
            // The total is the larger of the two counts, so the page count follows the longer
            // list. With 7 sellable and 23 customizable products the total is 23, which makes 3
            // pages of 10.
            var totalCount = Math.Max(totalProducts, totalCustomizable);

            var data = new CategoryProductsData
            {
                Products = pagedProducts,
                CustomizableProducts = pagedCustomizable
            };

            // The page holds a single CategoryProductsData that wraps both lists, and it reports
            // effectiveSize, not the requested size.
            return new PagedResult<CategoryProductsData>(new List<CategoryProductsData> { data }, totalCount, page, effectiveSize);
        }
    }
}
