/*
 * Provides the data-access operations for customizable products through an Entity Framework Core
 * DataContext. It covers creating, patching, reading, listing, paging and deleting products, and
 * managing their mockups, texture slots, 3D files and step branching links. Write methods load the
 * tracked entity, change only what the request supplies, and commit with one SaveChangesAsync;
 * create and update then reload through GetProductByIdAsync so callers get the full graph. Read
 * methods differ in how much of the graph they include, and the detail read bypasses tracking and
 * maps to DTOs. A missing record surfaces as an exception or as null/false, depending on the
 * method.
 */
using zenneDex.Data;
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Requests.CustomizableProduct;
using Microsoft.EntityFrameworkCore;
using zenneDex.Enums;
using zenneDex.Requests;
using zenneDex.Responses;

namespace zenneDex.Services;

/// <summary>
/// All methods work on the single injected DataContext, so entities returned by the tracked queries
/// stay attached to that context after the call.
/// </summary>
public class CustomizableProductService
{
    private readonly DataContext _context;

    public CustomizableProductService(DataContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The category is checked first, so no product row is written for an unknown CategoryId;
    /// FindAsync looks in the context's tracked entities before querying the database.
    /// </summary>
    public async Task<CustomizableProduct> CreateProductAsync(CreateCustomizableProductRequest request)
    {
        var category = await _context.ProductCategories.FindAsync(request.CategoryId);
        if (category == null) throw new Exception("Category not found");

        // A pricing config is stored only when it has at least one tier. A config with null or
        // empty Tiers is saved as null, so an empty config and no config look the same afterwards.
        var product = new CustomizableProduct
        {
            BasePrice = request.BasePrice,
            IsCanvasEnabled = request.IsCanvasEnabled,
            MinimumOrderQuantity = request.MinimumOrderQuantity,
            BaseDeliveryDays = request.BaseDeliveryDays,
            CategoryId = request.CategoryId,
            QuantityPricingConfig = request.QuantityPricingConfig?.Tiers != null && request.QuantityPricingConfig.Tiers.Any()
                ? request.QuantityPricingConfig : null,
            UnitWeight = request.UnitWeight
        };

        // Handle AllowedQuantities
        if (request.AllowedQuantities != null && request.AllowedQuantities.Count > 0)
        {
            // The request's list instance is assigned directly here, whereas UpdateProductAsync
            // copies the incoming list into a new List.
            product.AllowedQuantities = request.AllowedQuantities;
        }
        else
        {
            // A missing list and an empty list both end up as an empty list, so AllowedQuantities
            // is never null after creation.
            product.AllowedQuantities = new List<decimal>();
        }

        // Each localized name becomes a new DynamicValue row. Duplicate language tags are not
        // merged, and a null Names list adds nothing.
        if (request.Names != null)
        {
            foreach (var nameDto in request.Names)
            {
                product.Names.Add(new DynamicValue
                {
                    Value = nameDto.Value,
                    LanguageTag = nameDto.LanguageTag
                });
            }
        }

        // Descriptions follow the same rule as names: one new DynamicValue per entry, and none
        // when the list is null.
        if (request.Descriptions != null)
        {
            foreach (var descDto in request.Descriptions)
            {
                product.Descriptions.Add(new DynamicValue
                {
                    Value = descDto.Value,
                    LanguageTag = descDto.LanguageTag
                });
            }
        }

        // The product and its new name and description values are inserted together in one
        // SaveChangesAsync. EF Core then fills in the generated Id, which the following reload
        // uses to return the product with category, image, mockups and steps included.
        _context.CustomizableProducts.Add(product);
        await _context.SaveChangesAsync();

        // Reload with all dynamic values
        return await GetProductByIdAsync(product.Id);
    }

    /// <summary>
    /// Applies a partial update in which each null or valueless request field means leave
    /// unchanged. Names and Descriptions are loaded so they can be replaced, and other collections
    /// are not touched.
    /// </summary>
    public async Task<CustomizableProduct> UpdateProductAsync(long id, UpdateCustomizableProductRequest request)
    {
        var product = await _context.CustomizableProducts
            .Include(p => p.Names)
            .Include(p => p.Descriptions)
            .FirstOrDefaultAsync(p => p.Id == id);

        if (product == null) throw new Exception("Product not found");

        if (request.BasePrice.HasValue) product.BasePrice = request.BasePrice.Value;
        if (request.UnitWeight.HasValue) product.UnitWeight = request.UnitWeight.Value;
        
        // An empty AllowedQuantities list is treated like an absent one, so this method cannot
        // clear the quantities. A supplied list is copied into a new List before assignment.
        if (request.AllowedQuantities != null && request.AllowedQuantities.Any())
        {
            product.AllowedQuantities = new List<decimal>(request.AllowedQuantities);
        }
        if (request.IsCanvasEnabled.HasValue) product.IsCanvasEnabled = request.IsCanvasEnabled.Value;
        if (request.MinimumOrderQuantity.HasValue) product.MinimumOrderQuantity = request.MinimumOrderQuantity.Value;
        if (request.BaseDeliveryDays.HasValue) product.BaseDeliveryDays = request.BaseDeliveryDays.Value;
        // A new CategoryId is validated before it is assigned, and for an unknown category the
        // exception is thrown before any SaveChangesAsync runs in this method.
        if (request.CategoryId.HasValue)
        {
            var category = await _context.ProductCategories.FindAsync(request.CategoryId.Value);
            if (category == null) throw new Exception("Category not found");
            product.CategoryId = request.CategoryId.Value;
        }
        if (request.Archive.HasValue) product.Archive = request.Archive.Value;
        // The request carries a collection of pricing configs, and only its first element is kept.
        // An empty collection sets the product's config to the default value that FirstOrDefault
        // yields.
        if (request.QuantityPricingConfig != null) product.QuantityPricingConfig = request.QuantityPricingConfig.FirstOrDefault();

        // A non-null Names list replaces all existing names: the old rows are marked for deletion
        // and the collection is emptied before the new entries are added. A list with zero entries
        // therefore deletes every name.
        if (request.Names != null)
        {
            _context.DynamicValues.RemoveRange(product.Names);
            product.Names.Clear();
            foreach (var nameDto in request.Names)
            {
                product.Names.Add(new DynamicValue
                {
                    Value = nameDto.Value,
                    LanguageTag = nameDto.LanguageTag
                });
            }
        }

        // Descriptions are replaced the same way. Passing null keeps them, and passing an empty
        // list removes them all.
        if (request.Descriptions != null)
        {
            _context.DynamicValues.RemoveRange(product.Descriptions);
            product.Descriptions.Clear();
            foreach (var descDto in request.Descriptions)
            {
                product.Descriptions.Add(new DynamicValue
                {
                    Value = descDto.Value,
                    LanguageTag = descDto.LanguageTag
                });
            }
        }

        // The timestamp is refreshed on every update, which moves the product to the front of the
        // newest-first listings below.
        product.Timestamp = DateTime.UtcNow;
        await _context.SaveChangesAsync();

        return await GetProductByIdAsync(product.Id);
    }

    /// <summary>
    /// Tracked full-graph read used after create and update. Filtered includes sort steps by
    /// StepOrder, form elements by ElementOrder and options by OptionOrder, so the collections
    /// arrive in order. Archived steps and archived products are still returned here. A plain
    /// Exception is thrown when the Id is unknown.
    /// </summary>
    public async Task<CustomizableProduct> GetProductByIdAsync(long id)
    {
        var product = await _context.CustomizableProducts
            .Include(p => p.Names)
            .Include(p => p.Descriptions)
            .Include(p => p.Category)
            .Include(p => p.Image)
            .Include(p => p.Mockups)
            .ThenInclude(m => m.File)
            .Include(p => p.Mockups)
            .ThenInclude(m => m.Thumbnail)
            .Include(p => p.TextureSlots)
            .ThenInclude(ts => ts.File)
            .Include(p => p.UvMapImage)
            .Include(p => p.ThreeDModelFile)
            .Include(p => p.Steps.OrderBy(s => s.StepOrder))
            .ThenInclude(s => s.StepName)
            .Include(p => p.Steps)
            .ThenInclude(s => s.FormElements.OrderBy(fe => fe.ElementOrder))
            .ThenInclude(fe => fe.Label)
            .Include(p => p.Steps)
            .ThenInclude(s => s.FormElements)
            .ThenInclude(fe => fe.Options.OrderBy(o => o.OptionOrder))
            .ThenInclude(o => o.OptionLabel)
            .FirstOrDefaultAsync(p => p.Id == id);

        if (product == null) throw new Exception("Product not found");

        return product;
    }

    /// <summary>
    /// Detail read that is untracked, split into several SQL queries by AsSplitQuery rather than
    /// one large join, and restricted to non-archived products and non-archived steps. An archived
    /// product and a missing one both raise KeyNotFoundException, unlike the plain Exception from
    /// GetProductByIdAsync.
    /// </summary>
    public async Task<CustomizableProductDetailDto> GetProductDetailByIdAsync(long id)
    {
        var product = await _context.CustomizableProducts
            .AsNoTracking()
            .Include(p => p.Names)
            .Include(p => p.Descriptions)
            .Include(p => p.Category)
            .ThenInclude(c => c.Name)
            .Include(p => p.Image)
            .Include(p => p.Mockups)
            .ThenInclude(m => m.File)
            .Include(p => p.Mockups)
            .ThenInclude(m => m.Thumbnail)
            .Include(p => p.TextureSlots)
            .ThenInclude(ts => ts.File)
            .Include(p => p.UvMapImage)
            .Include(p => p.ThreeDModelFile)
            .Include(p => p.Steps.Where(s => !s.Archive).OrderBy(s => s.StepOrder))
            .ThenInclude(s => s.StepName)
            .Include(p => p.Steps)
            .ThenInclude(s => s.FormElements.OrderBy(fe => fe.ElementOrder))
            .ThenInclude(fe => fe.Label)
            .Include(p => p.Steps)
            .ThenInclude(s => s.FormElements)
            .ThenInclude(fe => fe.Options.OrderBy(o => o.OptionOrder))
            .ThenInclude(o => o.OptionLabel)
            .AsSplitQuery()
            .FirstOrDefaultAsync(p => p.Id == id && !p.Archive);

        if (product == null) throw new KeyNotFoundException("Product not found");

        // Maps the graph into DTOs. Enum values such as StepType, InputType and TextureType become
        // their names via ToString, and a null PriceConfigType stays null through the
        // null-conditional call. File models and config objects are passed through as the loaded
        // objects.
        return new CustomizableProductDetailDto
        {
            Id = product.Id,
            Names = product.Names.Select(n => new DynamicValueDto { Value = n.Value, LanguageTag = n.LanguageTag }).ToList(),
            Descriptions = product.Descriptions.Select(d => new DynamicValueDto { Value = d.Value, LanguageTag = d.LanguageTag }).ToList(),
            AllowedQuantities = product.AllowedQuantities,
            BasePrice = product.BasePrice,
            IsCanvasEnabled = product.IsCanvasEnabled,
            MinimumOrderQuantity = product.MinimumOrderQuantity,
            BaseDeliveryDays = product.BaseDeliveryDays,
            UnitWeight = product.UnitWeight,
            Image = product.Image,
            Archive = product.Archive,
            QuantityPricingConfig = product.QuantityPricingConfig,
            Has3DPreview = product.Has3DPreview,
            ThreeDConfig = product.ThreeDConfig,
            UvMapImage = product.UvMapImage,
            ThreeDModelFile = product.ThreeDModelFile,
            TextureSlots = product.TextureSlots.Select(ts => new TextureSlotDto
            {
                Id = ts.Id,
                Name = ts.Name,
                TextureType = ts.TextureType.ToString(),
                UvCoordinates = ts.UvCoordinates,
                File = ts.File
            }).ToList(),
            Category = new CategoryDto
            {
                Id = product.Category.Id,
                Name = product.Category.Name.Select(n => new DynamicValueDto { Value = n.Value, LanguageTag = n.LanguageTag }).ToList()
            },
            Steps = product.Steps.Select(s => new StepDetailDto
            {
                Id = s.Id,
                StepOrder = s.StepOrder,
                StepType = s.StepType.ToString(),
                StepName = s.StepName.Select(n => new DynamicValueDto { Value = n.Value, LanguageTag = n.LanguageTag }).ToList(),
                FormElements = s.FormElements.Select(fe => new FormElementDetailDto
                {
                    Id = fe.Id,
                    Label = fe.Label.Select(l => new DynamicValueDto { Value = l.Value, LanguageTag = l.LanguageTag }).ToList(),
                    InputType = fe.InputType.ToString(),
                    FieldName = fe.FieldName,
                    IsRequired = fe.IsRequired,
                    ElementOrder = fe.ElementOrder,
                    DefaultValue = fe.DefaultValue,
                    ValidationRules = fe.ValidationRules,
                    Placeholder = fe.Placeholder,
                    PriceConfigType = fe.PriceConfigType?.ToString(),
                    ColorPricingConfig = fe.ColorPricingConfig,
                    QuantityPricingConfig = fe.QuantityPricingConfig,
                    Options = fe.Options.Select(o => new FormElementOptionDetailDto
                    {
                        Id = o.Id,
                        OptionLabel = o.OptionLabel.Select(l => new DynamicValueDto { Value = l.Value, LanguageTag = l.LanguageTag }).ToList(),
                        OptionValue = o.OptionValue,
                        OptionOrder = o.OptionOrder,
                        PriceConfig = o.PriceConfig
                    }).ToList()
                }).ToList()
            }).ToList(),
            Mockups = product.Mockups.Select(m => new MockupDetailDto
            {
                Id = m.Id,
                Name = m.Name,
                DesignWidth = m.DesignWidth,
                DesignHeight = m.DesignHeight,
                PrintWidth = m.PrintWidth,
                PrintHeight = m.PrintHeight,
                File = m.File,
                Thumbnail = m.Thumbnail
            }).ToList()
        };
    }

    /// <summary>
    /// Lists products newest first by Timestamp with names, descriptions, category, image and
    /// mockup files loaded; steps and 3D data are not loaded. Archived products are excluded unless
    /// includeArchived is true.
    /// </summary>
    public async Task<List<CustomizableProduct>> GetAllProductsAsync(bool includeArchived = false)
    {
        var query = _context.CustomizableProducts
            .Include(p => p.Names)
            .Include(p => p.Descriptions)
            .Include(p => p.Category)
            .Include(p => p.Image)
            .Include(p => p.Mockups)
            .ThenInclude(m => m.File)
            .Include(p => p.Mockups)
            .ThenInclude(m => m.Thumbnail)
            .AsQueryable();

        if (!includeArchived) query = query.Where(p => !p.Archive);

        return await query.OrderByDescending(p => p.Timestamp).ToListAsync();
    }

    /// <summary>
    /// Paged and filtered variant of the list. The page number is zero-based: page 2 with size 5
    /// skips 10 rows and returns rows 11 to 15. The total is counted after all filters and before
    /// paging, so it reflects every matching product.
    /// </summary>
    public async Task<PagedResult<CustomizableProduct>> GetAllProductsPgAsync(
        int page = 0, 
        int size = 5, 
        bool includeArchived = false,
        long? categoryId = null,
        decimal? lowPrice = null,
        decimal? highPrice = null,
        string? search = null)
    {
        var query = _context.CustomizableProducts
            .Include(p => p.Names)
            .Include(p => p.Descriptions)
            .Include(p => p.Category)
            .Include(p => p.Image)
            .Include(p => p.Mockups)
            .ThenInclude(m => m.File)
            .Include(p => p.Mockups)
            .ThenInclude(m => m.Thumbnail)
            .AsQueryable();

        if (!includeArchived) query = query.Where(p => !p.Archive);

        // Dynamic filtering
        if (categoryId.HasValue) query = query.Where(p => p.CategoryId == categoryId.Value);
        // Both price bounds are exclusive. With lowPrice 10 and highPrice 20, products priced
        // exactly 10 or 20 are left out.
        if (lowPrice.HasValue) query = query.Where(p => p.BasePrice > lowPrice.Value);
        if (highPrice.HasValue) query = query.Where(p => p.BasePrice < highPrice.Value);
        
        // Search matches any name in any language, case-insensitively by lowering both sides, and
        // descriptions are not searched. A null, empty or whitespace-only search string applies no
        // filter.
        if (!string.IsNullOrWhiteSpace(search))
        {
            var lowerSearch = search.ToLower();
            query = query.Where(p => p.Names.Any(n => n.Value.ToLower().Contains(lowerSearch)));
        }

        var totalItems = await query.CountAsync();
        // Ordering by Timestamp before Skip and Take gives the paging a defined order.
        var items = await query
            .OrderByDescending(p => p.Timestamp)
            .Skip(page * size)
            .Take(size)
            .ToListAsync();

        return new PagedResult<CustomizableProduct>(items, totalItems, page, size);
    }

    /// <summary>
    /// Hard delete by primary key. It returns false instead of throwing when the product does not
    /// exist.
    /// </summary>
    public async Task<bool> DeleteProductAsync(long id)
    {
        var product = await _context.CustomizableProducts.FindAsync(id);
        if (product == null) return false;

        _context.CustomizableProducts.Remove(product);
        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Always excludes archived products, and unlike the other lists it loads neither category nor
    /// mockups.
    /// </summary>
    public async Task<List<CustomizableProduct>> GetProductsByCategoryAsync(long categoryId)
    {
        return await _context.CustomizableProducts
            .Include(p => p.Names)
            .Include(p => p.Descriptions)
            .Include(p => p.Image)
            .Where(p => p.CategoryId == categoryId && !p.Archive)
            .OrderByDescending(p => p.Timestamp)
            .ToListAsync();
    }

    /// <summary>
    /// Returns null for an unknown product rather than throwing. The image change itself is done by
    /// the entity's SetImage before saving.
    /// </summary>
    public async Task<CustomizableProduct?> UpdateProductImageAsync(long productId, FileModel fileModel)
    {
        var product = await _context.CustomizableProducts
            .FirstOrDefaultAsync(p => p.Id == productId);

        if (product == null)
        {
            return null;
        }

        product.SetImage(fileModel);
        await _context.SaveChangesAsync();
        
        return product;
    }

    /// <summary>
    /// Checks that the product exists, then inserts a mockup that references already-stored file
    /// records by Id only; the thumbnail reference is optional. Design and print sizes are stored
    /// as given.
    /// </summary>
    public async Task<Mockup> AddMockupToProductAsync(long productId, FileModel fileModel, FileModel? thumbnail, string name,
        double dWidth, double dHeight, double pWidth, double pHeight)
    {
        var product = await _context.CustomizableProducts.FindAsync(productId);
        if (product == null) throw new Exception("Product not found");

        var mockup = new Mockup
        {
            CustomizableProductId = productId,
            FileId = fileModel.Id,
            Name = name,
            DesignWidth = dWidth,
            DesignHeight = dHeight,
            PrintWidth = pWidth,
            PrintHeight = pHeight
        };
        
        if (thumbnail != null)
        {
            mockup.ThumbnailFileId = thumbnail.Id;
        }

        _context.Mockups.Add(mockup);
        await _context.SaveChangesAsync();
        return mockup;
    }

    /// <summary>
    /// Partial update in which every null argument keeps the current value, so a file or thumbnail
    /// can be replaced but not removed here. Returns null for an unknown mockup.
    /// </summary>
    public async Task<Mockup?> UpdateMockupAsync(long mockupId, FileModel? fileModel, FileModel? thumbnail, string? name,
        double? dWidth, double? dHeight, double? pWidth, double? pHeight)
    {
        var mockup = await _context.Mockups.FindAsync(mockupId);
        if (mockup == null) return null;

        if (fileModel != null)
        {
            mockup.FileId = fileModel.Id;
        }
        
        if (thumbnail != null)
        {
            mockup.ThumbnailFileId = thumbnail.Id;
        }
        
        if (name != null) mockup.Name = name;
        if (dWidth.HasValue) mockup.DesignWidth = dWidth.Value;
        if (dHeight.HasValue) mockup.DesignHeight = dHeight.Value;
        if (pWidth.HasValue) mockup.PrintWidth = pWidth.Value;
        if (pHeight.HasValue) mockup.PrintHeight = pHeight.Value;

        await _context.SaveChangesAsync();
        return mockup;
    }

    /// <summary>
    /// Includes the mockup's File so that file record is deleted in the same SaveChangesAsync as
    /// the mockup. Returns false for an unknown mockup.
    /// </summary>
    public async Task<bool> DeleteMockupAsync(long mockupId)
    {
        var mockup = await _context.Mockups.Include(m => m.File).FirstOrDefaultAsync(m => m.Id == mockupId);
        if (mockup == null) return false;

        if (mockup.File != null)
        {
            _context.FileModels.Remove(mockup.File);
        }
        
        _context.Mockups.Remove(mockup);
        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Patches the 3D settings, with null request fields keeping their current values. Texture
    /// slots are loaded so entries in the request can be matched against them. Returns null for an
    /// unknown product.
    /// </summary>
    public async Task<CustomizableProduct?> Patch3DConfiguration(long id, Patch3DRequest request)
    {
        var product = await _context.CustomizableProducts
            .Include(p => p.TextureSlots)
            .FirstOrDefaultAsync(p => p.Id == id);

        if (product == null) return null;

        if (request.Has3DPreview.HasValue) product.Has3DPreview = request.Has3DPreview.Value;
        if (request.ThreeDConfig != null) product.ThreeDConfig = request.ThreeDConfig;
        if (request.UvMapImageId != null) product.UvMapImageId = request.UvMapImageId;
        if (request.ThreeDModelFileId != null) product.ThreeDModelFileId = request.ThreeDModelFileId;

        // Update texture slots if provided
        if (request.TextureSlots != null)
        {
            foreach (var slotReq in request.TextureSlots)
            {
                // A positive Id updates the matching slot of this product, and an Id not found
                // among its slots is ignored. A null, zero or negative Id adds a new slot. Slots
                // absent from the request are kept as they are.
                if (slotReq.Id.HasValue && slotReq.Id > 0)
                {
                    var existingSlot = product.TextureSlots.FirstOrDefault(s => s.Id == slotReq.Id);
                    if (existingSlot != null)
                    {
                        if (slotReq.Name != null) existingSlot.Name = slotReq.Name;
                        if (slotReq.TextureType.HasValue) existingSlot.TextureType = slotReq.TextureType.Value;
                        if (slotReq.UvCoordinates != null) existingSlot.UvCoordinates = slotReq.UvCoordinates;
                        if (slotReq.FileId != null) existingSlot.FileId = slotReq.FileId;
                    }
                }
                else
                {
                    // New slots get fallbacks for missing fields: the name "Default Slot", the
                    // enum's default TextureType and fresh UvCoordinates. FileId may stay null.
                    product.TextureSlots.Add(new TextureSlot
                    {
                        Name = slotReq.Name ?? "Default Slot",
                        TextureType = slotReq.TextureType.GetValueOrDefault(),
                        UvCoordinates = slotReq.UvCoordinates ?? new UvCoordinates(),
                        FileId = slotReq.FileId
                    });
                }
            }
        }

        await _context.SaveChangesAsync();
        return product;
    }

    /// <summary>
    /// Projects only the 3D fields into an anonymous object, so EF Core loads the texture slots, UV
    /// map and model file without Include. Returns null when no product has this Id.
    /// </summary>
    public async Task<object?> GetProduct3DData(long id)
    {
        return await _context.CustomizableProducts
            .Where(p => p.Id == id)
            .Select(p => new
            {
                p.Id,
                p.Has3DPreview,
                p.ThreeDConfig,
                p.TextureSlots,
                p.UvMapImage,
                p.ThreeDModelFile
            })
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Throws for an unknown slot. Setting both FileId and File keeps the key and navigation in
    /// agreement on the returned entity, and a null fileModel leaves the slot unchanged.
    /// </summary>
    public async Task<TextureSlot> UpdateTextureSlotFileAsync(long textureSlotId, FileModel fileModel)
    {
        var slot = await _context.TextureSlots.FirstOrDefaultAsync(s => s.Id == textureSlotId);
        if (slot == null) throw new Exception("Texture slot not found");

        if (fileModel != null)
        {
            slot.FileId = fileModel.Id;
            slot.File = fileModel;
        }
        await _context.SaveChangesAsync();
        return slot;
    }
    
    /// <summary>
    /// Replaces the UV map, the 3D model file or both, with a null argument keeping the current
    /// file. Both key and navigation are set so the returned product carries the new files.
    /// </summary>
    public async Task<CustomizableProduct> Update3DFilesAsync(long productId, FileModel? uvMapFile, FileModel? model3dFile)
    {
        var product = await _context.CustomizableProducts.FirstOrDefaultAsync(p => p.Id == productId);
        if (product == null) throw new Exception("Product not found");

        if (uvMapFile != null)
        {
            product.UvMapImageId = uvMapFile.Id;
            product.UvMapImage = uvMapFile;
        }

        if (model3dFile != null)
        {
            product.ThreeDModelFileId = model3dFile.Id;
            product.ThreeDModelFile = model3dFile;
        }

        await _context.SaveChangesAsync();
        return product;
    }    

    /// <summary>
    /// Writes step-to-step and option-to-step links for one product and switches branching on.
    /// Connections whose step or option Id does not belong to this product are skipped, and
    /// branching is enabled even when no connection matched.
    /// </summary>
    public async Task<bool> SyncBranchingScenarioAsync(long productId, SyncBranchingScenarioRequest request)
    {
        var product = await _context.CustomizableProducts
            .Include(p => p.Steps)
                .ThenInclude(s => s.FormElements)
                .ThenInclude(fe => fe.Options)
            .FirstOrDefaultAsync(p => p.Id == productId);

        if (product == null) return false;

        // Update step connections
        foreach (var stepConn in request.StepConnections)
        {
            var step = product.Steps.FirstOrDefault(s => s.Id == stepConn.StepId);
            if (step != null)
            {
                step.NextStepId = stepConn.TargetStepId;
            }
        }

        // Update option connections
        var allOptions = product.Steps.SelectMany(s => s.FormElements).SelectMany(fe => fe.Options);
        // allOptions is a lazy sequence over the loaded in-memory collections that is walked again
        // for each connection. With n options and m connections, the lookups take up to n times m
        // comparisons.
        foreach (var optConn in request.OptionConnections)
        {
            var option = allOptions.FirstOrDefault(o => o.Id == optConn.OptionId);
            if (option != null)
            {
                option.NextStepId = optConn.TargetStepId;
            }
        }

        product.IsBranchingEnabled = true;
        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Turns branching off and clears NextStepId on every step and every option of the product. No
    /// links remain from before if branching is later re-enabled with a sync that sets only some of
    /// them.
    /// </summary>
    public async Task<bool> DisableBranchingAsync(long productId)
    {
        var product = await _context.CustomizableProducts
            .Include(p => p.Steps)
                .ThenInclude(s => s.FormElements)
                .ThenInclude(fe => fe.Options)
            .FirstOrDefaultAsync(p => p.Id == productId);

        if (product == null) return false;

        product.IsBranchingEnabled = false;

        // Clear all connections
        foreach (var step in product.Steps)
            step.NextStepId = null;

        var allOptions = product.Steps.SelectMany(s => s.FormElements).SelectMany(fe => fe.Options);
        foreach (var opt in allOptions)
            opt.NextStepId = null;

        await _context.SaveChangesAsync();
        return true;
    }
}
