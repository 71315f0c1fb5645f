/*
 * Reads and writes carousel items through the EF Core DataContext. Reads eager-load the three
 * localized text collections (title, description, button text), and the list methods also load the
 * image; entities are then turned into CarouselItemDto objects with each text entry copied into a
 * DynamicValueDto. Writes build new DynamicValue entities from incoming DynamicValueDto lists and
 * save at once. UpdateAsync replaces a whole collection only when its list is non-null. Order
 * uniqueness is enforced only in UpdateAsync; AddAsync stores any order it is given, so callers
 * can check with DoesOrderExistAsync or pick a value with GetNextOrderAsync first.
 */
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Data;
using Microsoft.EntityFrameworkCore;

namespace zenneDex.Services
{
    public class CarouselService
    {
        private readonly DataContext _context;
        public CarouselService(DataContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns every item in store order with no filter, and copies neither Order nor Status
        /// into the DTOs.
        /// </summary>
        public async Task<List<CarouselItemDto>> GetAllAsync()
        {
            var items = await _context.CarouselItems
                .Include(c => c.Title)
                .Include(c => c.Description)
                .Include(c => c.ButtonText)
                .Include(c => c.Image)
                .ToListAsync();

            // The mapping runs in memory after ToListAsync. Image?.Url yields null for items with
            // no linked image.
            return items.Select(c => new CarouselItemDto
            {
                Id = c.Id,
                Title = c.Title.Select(t => new DynamicValueDto
                {
                    Value = t.Value,
                    LanguageTag = t.LanguageTag
                }).ToList(),
                Description = c.Description.Select(d => new DynamicValueDto
                {
                    Value = d.Value,
                    LanguageTag = d.LanguageTag
                }).ToList(),
                ButtonText = c.ButtonText.Select(b => new DynamicValueDto
                {
                    Value = b.Value,
                    LanguageTag = b.LanguageTag
                }).ToList(),
                RedirectUrl = c.RedirectUrl,
                ImageUrl = c.Image?.Url
            }).ToList();
        }

        /// <summary>
        /// A null status returns all items; true or false keeps only items whose Status matches.
        /// Either way the results are sorted by ascending Order, so items with orders 7, 2 and 5
        /// come back as 2, 5, 7.
        /// </summary>
        public async Task<List<CarouselItemDto>> GetAllFIltredAsync(bool? status = null)
        {
            var query = _context.CarouselItems
                .Include(c => c.Title)
                .Include(c => c.Description)
                .Include(c => c.ButtonText)
                .Include(c => c.Image).AsQueryable();

            if (status.HasValue)
                query = query.Where(c => c.Status == status.Value);

            var items = await query.OrderBy(c => c.Order).ToListAsync();

            return items.Select(c => new CarouselItemDto
            {
                Id = c.Id,
                Title = c.Title.Select(t => new DynamicValueDto
                {
                    Value = t.Value,
                    LanguageTag = t.LanguageTag
                }).ToList(),

                Description = c.Description.Select(d => new DynamicValueDto
                {
                    Value = d.Value,
                    LanguageTag = d.LanguageTag
                }).ToList(),

                ButtonText = c.ButtonText.Select(b => new DynamicValueDto
                {
                    Value = b.Value,
                    LanguageTag = b.LanguageTag
                }).ToList(),

                RedirectUrl = c.RedirectUrl,
                ImageUrl = c.Image?.Url,
                Order = c.Order,
                Status = c.Status
            }).ToList();
        }

        /// <summary>
        /// Returns the tracked entity rather than a DTO. It loads the text collections but not
        /// Image, and UpdateCarouselImageAsync relies on this method.
        /// </summary>
        public async Task<CarouselItem?> GetByIdAsync(long id)
        {
            return await _context.CarouselItems
                .Include(c => c.Title)
                .Include(c => c.Description)
                .Include(c => c.ButtonText)
                .FirstOrDefaultAsync(x => x.Id == id);
        }

        public async Task<CarouselItem> AddAsync(
            List<DynamicValueDto> titles,
            List<DynamicValueDto> descriptions,
            List<DynamicValueDto> buttonTexts,
            string? redirectUrl,
            int order,
            bool status)
        {
            // Order is stored as given, with no collision check, unlike UpdateAsync.
            var item = new CarouselItem
            {
                RedirectUrl = redirectUrl,
                Title = titles.Select(t => new DynamicValue { Value = t.Value, LanguageTag = t.LanguageTag }).ToList(),
                Description = descriptions.Select(d => new DynamicValue { Value = d.Value, LanguageTag = d.LanguageTag }).ToList(),
                ButtonText = buttonTexts.Select(b => new DynamicValue { Value = b.Value, LanguageTag = b.LanguageTag }).ToList(),
                Order = order,
                Status = status
            };

            _context.CarouselItems.Add(item);
            await _context.SaveChangesAsync();
            return item;
        }

        /// <summary>
        /// A null argument leaves that field unchanged. An empty list still passes the non-null
        /// check, so it clears the collection. Returns null when no item has the id.
        /// </summary>
        public async Task<CarouselItem?> UpdateAsync(
            long id,
            List<DynamicValueDto>? titles,
            List<DynamicValueDto>? descriptions,
            List<DynamicValueDto>? buttonTexts,
            string? redirectUrl,
            int? order = null,
            bool? status = null )
        {
            // The text collections must be loaded here, because RemoveRange below can only remove
            // rows that are already loaded.
            var existing = await _context.CarouselItems
                .Include(c => c.Title)
                .Include(c => c.Description)
                .Include(c => c.ButtonText)
                .FirstOrDefaultAsync(x => x.Id == id);

            if (existing == null)
                return null;

            // RedirectUrl cannot be reset to null through this method, but an empty string is
            // stored as given.
            if (redirectUrl != null)
            {
                existing.RedirectUrl = redirectUrl;
            }

            if (titles != null)
            {
                // The old rows are marked for deletion before the collection is replaced. The new
                // texts are then saved as fresh rows, and the old ones are not kept alongside
                // them.
                _context.DynamicValues.RemoveRange(existing.Title);
                existing.Title = titles.Select(t => new DynamicValue
                {
                    Value = t.Value,
                    LanguageTag = t.LanguageTag
                }).ToList();
            }

            if (descriptions != null)
            {
                _context.DynamicValues.RemoveRange(existing.Description);
                existing.Description = descriptions.Select(d => new DynamicValue
                {
                    Value = d.Value,
                    LanguageTag = d.LanguageTag
                }).ToList();
            }

            if (buttonTexts != null)
            {
                _context.DynamicValues.RemoveRange(existing.ButtonText);
                existing.ButtonText = buttonTexts.Select(b => new DynamicValue
                {
                    Value = b.Value,
                    LanguageTag = b.LanguageTag
                }).ToList();
            }

            // The check is skipped when the order is unchanged, so the item never clashes with
            // itself. For example, if the item is at 2 and others hold 1 and 3, passing 3 throws
            // and passing 4 is stored.
            if (order.HasValue && order.Value != existing.Order)
            {
                var exists = await _context.CarouselItems.AnyAsync(c => c.Order == order.Value);
                // This throws before SaveChangesAsync, so the text and redirect changes made above
                // are not saved by this call, although they stay tracked in the context.
                if (exists)
                    throw new InvalidOperationException($"Carousel with order {order.Value} already exists.");

                existing.Order = order.Value;
            }

            if (status.HasValue)
                existing.Status = status.Value;

            await _context.SaveChangesAsync();
            return existing;
        }

        public async Task<bool> DeleteAsync(long id)
        {
            // FindAsync looks up the primary key, and no related collections are loaded before the
            // remove.
            var item = await _context.CarouselItems.FindAsync(id);
            if (item == null)
                return false;

            _context.CarouselItems.Remove(item);
            await _context.SaveChangesAsync();
            return true;
        }

        public async Task<CarouselItem?> UpdateCarouselImageAsync(long carouselId, FileModel fileModel)
        {
            // Returns null for an unknown id without saving anything.
            var carousel = await GetByIdAsync(carouselId);
            
            if (carousel == null)
            {
                return null;
            }
            
            carousel.SetImage(fileModel);
            _context.CarouselItems.Update(carousel);
            await _context.SaveChangesAsync();
            
            return carousel;
        }

        /// <summary>
        /// Lets callers check for a clash before AddAsync, which does not check itself.
        /// </summary>
        public async Task<bool> DoesOrderExistAsync(int order)
        {
            return await _context.CarouselItems.AnyAsync(c => c.Order == order);
        }

        public async Task<int> GetNextOrderAsync()
        {
            // The cast to int? makes MaxAsync return null on an empty table instead of throwing,
            // so the first order is 1. When the highest order is 5, the result is 6.
            var lastOrder = await _context.CarouselItems.MaxAsync(c => (int?)c.Order) ?? 0;
            return lastOrder + 1;
        }
    }
}
