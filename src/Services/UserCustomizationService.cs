/*
 * Stores and reads users' customizations of a customizable product through the EF Core
 * DataContext. A customization is created InProgress with its steps already marked completed.
 * Steps can then be added or updated one at a time while the status stays InProgress, until the
 * customization is switched to Completed. Each write method loads the entity, changes the tracked
 * objects and commits them with a single SaveChangesAsync. The read methods load the product,
 * steps, field values and mockups with their file and thumbnail. The list methods return only
 * Completed customizations, newest CompletedAt first.
 */
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Interfaces;
using zenneDex.Requests;
using Microsoft.EntityFrameworkCore;

namespace zenneDex.Services
{
    /// <summary>
    /// Every method works through the same scoped context, so entities loaded in one call stay
    /// tracked by that context until it is disposed.
    /// </summary>
    public class UserCustomizationService : IUserCustomizationService
    {
        private readonly DataContext _context;
        private readonly IFileStorageService _fileService;

        public UserCustomizationService(DataContext context, IFileStorageService fileService)
        {
            _context = context;
            _fileService = fileService;
        }

        /// <summary>
        /// Checks that the product exists, builds the whole customization graph in memory and saves
        /// it in one call. It then reloads the result so the caller gets the product, file and
        /// thumbnail navigations. A missing product throws KeyNotFoundException before anything is
        /// saved.
        /// </summary>
        public async Task<UserCustomization> CreateAndSaveStepsAsync(long userId, long productId, IEnumerable<SaveCustomizationStepRequest> steps)
        {
            var product = await _context.CustomizableProducts.FindAsync(productId);
            if (product == null)
                throw new KeyNotFoundException($"Product with ID {productId} not found");

            var customization = new UserCustomization
            {
                UserId = userId,
                ProductId = productId,
                Status = CustomizationStatusEnum.InProgress,
                Steps = new List<UserCustomizationStep>()
            };

            // A null steps argument still saves a customization, just with no steps.
            if (steps != null)
            {
                foreach (var stepRequest in steps)
                {
                    // Null names and values become empty strings, and a null FieldValues list
                    // becomes an empty list. A mockup is built only when the request carries one.
                    // StepIds are not compared, so two requests with the same StepId become two
                    // separate steps.
                    var newStep = new UserCustomizationStep
                    {
                        StepId = stepRequest.StepId,
                        StepOrder = stepRequest.StepOrder,
                        StepName = stepRequest.StepName ?? string.Empty,
                        IsCompleted = true,
                        CompletedAt = DateTime.UtcNow,
                        FieldValues = stepRequest.FieldValues?.Select(fv => new UserCustomizationFieldValue
                        {
                            FormElementId = fv.FormElementId,
                            FieldName = fv.FieldName ?? string.Empty,
                            FieldLabel = fv.FieldLabel ?? string.Empty,
                            InputType = fv.InputType,
                            FieldValue = fv.FieldValue ?? string.Empty
                        }).ToList() ?? new List<UserCustomizationFieldValue>(),
                        UserMockup = stepRequest.UserMockup == null ? null : new UserMockup
                        {
                            PrintWidth = stepRequest.UserMockup.PrintWidth,
                            PrintHeight = stepRequest.UserMockup.PrintHeight,
                            FileId = stepRequest.UserMockup.FileId,
                            ThumbnailFileId = stepRequest.UserMockup.ThumbnailFileId,
                            Timestamp = DateTime.UtcNow
                        }
                    };
                    customization.Steps.Add(newStep);
                }
            }

            // Adding only the root is enough, because EF Core reaches the steps, field values and
            // mockups through the navigation collections and inserts them too.
            _context.UserCustomizations.Add(customization);
            await _context.SaveChangesAsync();

            // The Id is read after SaveChangesAsync has run, and the reload returns the fully
            // included graph rather than the bare object built above.
            return await GetUserCustomizationByIdAsync(customization.Id);
        }

        // Save or update a single customization step for an existing customization
        public async Task<UserCustomization> SaveStepAsync(Guid customizationId, SaveCustomizationStepRequest request)
        {
            // Loads steps with their field values and mockups but not the Product, File or
            // Thumbnail navigations, so the returned entity lacks those.
            var customization = await _context.UserCustomizations
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.FieldValues)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.UserMockup)
                .FirstOrDefaultAsync(uc => uc.Id == customizationId);

            if (customization == null)
                throw new KeyNotFoundException($"Customization with ID {customizationId} not found");

            // Only InProgress customizations accept steps; Completed or any other status throws.
            if (customization.Status != CustomizationStatusEnum.InProgress)
                throw new InvalidOperationException("Cannot save steps for non-in-progress customizations");

            // Find or create the step
            var existingStep = customization.Steps.FirstOrDefault(s => s.StepId == request.StepId);
            
            // Steps are matched by StepId alone, not by StepOrder. The state is set to Added
            // explicitly so the new step is inserted rather than treated as an existing row.
            if (existingStep == null)
            {
                existingStep = new UserCustomizationStep
                {
                    Id = Guid.Empty,
                    UserCustomizationId = customizationId,
                    StepId = request.StepId,
                    StepOrder = request.StepOrder,
                    StepName = request.StepName ?? string.Empty,
                    IsCompleted = true,
                    CompletedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                };
                customization.Steps.Add(existingStep);
                _context.Entry(existingStep).State = EntityState.Added;
            }
            else
            {
                // A null StepName keeps the stored name, but StepOrder is always overwritten and
                // CreatedAt is left unchanged.
                existingStep.StepName = request.StepName ?? existingStep.StepName;
                existingStep.StepOrder = request.StepOrder;
                existingStep.IsCompleted = true;
                existingStep.CompletedAt = DateTime.UtcNow;
                existingStep.UpdatedAt = DateTime.UtcNow;
                // Marking the entry Modified flags every property as changed, so the whole row is
                // written back, not just the fields set above.
                _context.Entry(existingStep).State = EntityState.Modified;
            }

            // Update or create field values
            if (request.FieldValues?.Any() == true)
            {
                foreach (var fieldValue in request.FieldValues)
                {
                    // Matching is by FormElementId within this step. For example, if the step
                    // stores element 5 as "red" and the request sends 5 as "blue" and 7 as "L",
                    // element 5 becomes "blue" and element 7 is inserted.
                    var existingValue = existingStep.FieldValues.FirstOrDefault(fv =>
                        fv.FormElementId == fieldValue.FormElementId);

                    if (existingValue == null)
                    {
                        // The new value gets no explicit step key; its link to the step comes from
                        // being added to existingStep.FieldValues.
                        var newValue = new UserCustomizationFieldValue
                        {
                            Id = Guid.Empty,
                            FormElementId = fieldValue.FormElementId,
                            FieldName = fieldValue.FieldName ?? string.Empty,
                            FieldLabel = fieldValue.FieldLabel ?? string.Empty,
                            InputType = fieldValue.InputType,
                            FieldValue = fieldValue.FieldValue ?? string.Empty,
                            CreatedAt = DateTime.UtcNow,
                            UpdatedAt = DateTime.UtcNow
                        };
                        existingStep.FieldValues.Add(newValue);
                        _context.Entry(newValue).State = EntityState.Added;
                    }
                    else
                    {
                        // For an existing value only FieldValue and UpdatedAt change; the
                        // request's FieldName, FieldLabel and InputType are ignored. A null
                        // FieldValue keeps the stored text.
                        existingValue.FieldValue = fieldValue.FieldValue ?? existingValue.FieldValue;
                        existingValue.UpdatedAt = DateTime.UtcNow;
                        _context.Entry(existingValue).State = EntityState.Modified;
                    }
                }
            }

            // Update or create user mockup
            if (request.UserMockup != null)
            {
                if (existingStep.UserMockup == null)
                {
                    // When the step was created above, its Id is still Guid.Empty at this point,
                    // so the relationship rests on the UserMockup navigation.
                    existingStep.UserMockup = new UserMockup
                    {
                        UserCustomizationStepId = existingStep.Id
                    };
                    _context.Entry(existingStep.UserMockup).State = EntityState.Added;
                }
                else
                {
                    _context.Entry(existingStep.UserMockup).State = EntityState.Modified;
                }

                // PrintWidth and PrintHeight keep their stored values when the request sends null.
                // FileId and ThumbnailFileId are always replaced with whatever the request
                // carries.
                existingStep.UserMockup.PrintWidth = request.UserMockup.PrintWidth ?? existingStep.UserMockup.PrintWidth;
                existingStep.UserMockup.PrintHeight = request.UserMockup.PrintHeight ?? existingStep.UserMockup.PrintHeight;
                existingStep.UserMockup.FileId = request.UserMockup.FileId;
                existingStep.UserMockup.ThumbnailFileId = request.UserMockup.ThumbnailFileId;
                existingStep.UserMockup.Timestamp = DateTime.UtcNow;
            }

            // Bumping UpdatedAt matters because GetLastInProgressCustomizationByUserAsync orders
            // by it to pick the current draft.
            customization.UpdatedAt = DateTime.UtcNow;
            _context.Entry(customization).State = EntityState.Modified;

            await _context.SaveChangesAsync();
            // Returns the tracked entity as loaded plus these changes; it is not reloaded, so
            // Product, File and Thumbnail stay unloaded.
            return customization;
        }

        /// <summary>
        /// Several InProgress customizations can exist for the same user and product. The one with
        /// the latest UpdatedAt is returned, or null if there is none.
        /// </summary>
        public async Task<UserCustomization?> GetLastInProgressCustomizationByUserAsync(long userId, long productId)
        {
            return await _context.UserCustomizations
                .Where(uc => uc.UserId == userId && uc.ProductId == productId && uc.Status == CustomizationStatusEnum.InProgress)
                .Include(uc => uc.Product)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.FieldValues)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.UserMockup)
                        .ThenInclude(um => um.File)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.UserMockup)
                        .ThenInclude(um => um.Thumbnail)
                .OrderByDescending(uc => uc.UpdatedAt)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Any status other than Completed can be completed, and completing an already Completed
        /// customization throws InvalidOperationException. Every loaded step is forced to
        /// completed, and each timestamp comes from its own UtcNow call, so they can differ
        /// slightly.
        /// </summary>
        public async Task<UserCustomization> CompleteCustomizationAsync(Guid customizationId)
        {
            var customization = await _context.UserCustomizations
                .Include(uc => uc.Steps)
                .FirstOrDefaultAsync(uc => uc.Id == customizationId);

            if (customization == null)
                throw new KeyNotFoundException($"Customization with ID {customizationId} not found");

            if (customization.Status == CustomizationStatusEnum.Completed)
                throw new InvalidOperationException("Customization is already completed");

            customization.Status = CustomizationStatusEnum.Completed;
            customization.CompletedAt = DateTime.UtcNow;
            customization.UpdatedAt = DateTime.UtcNow;

            foreach (var step in customization.Steps)
            {
                step.IsCompleted = true;
                step.CompletedAt = DateTime.UtcNow;
                step.UpdatedAt = DateTime.UtcNow;
            }

            // One save commits the customization and all its steps together.
            await _context.SaveChangesAsync();
            return customization;
        }

        /// <summary>
        /// Loads the same full graph as the list queries but for one Id, and throws
        /// KeyNotFoundException instead of returning null.
        /// </summary>
        public async Task<UserCustomization> GetUserCustomizationByIdAsync(Guid customizationId)
        {
            var customization = await _context.UserCustomizations
                .Include(uc => uc.Product)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.FieldValues)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.UserMockup)
                        .ThenInclude(um => um.File)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.UserMockup)
                        .ThenInclude(um => um.Thumbnail)
                .FirstOrDefaultAsync(uc => uc.Id == customizationId);

            if (customization == null)
                throw new KeyNotFoundException($"Customization with ID {customizationId} not found");

            return customization;
        }

        /// <summary>
        /// Returns only Completed customizations of the user, newest CompletedAt first; a user with
        /// none gets an empty list.
        /// </summary>
        public async Task<IEnumerable<UserCustomization>> GetUserCustomizationsByUserIdAsync(long userId)
        {
            return await _context.UserCustomizations
                .Where(uc => uc.UserId == userId && uc.Status == CustomizationStatusEnum.Completed)
                .Include(uc => uc.Product)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.FieldValues)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.UserMockup)
                        .ThenInclude(um => um.File)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.UserMockup)
                        .ThenInclude(um => um.Thumbnail)
                .OrderByDescending(uc => uc.CompletedAt)
                .ToListAsync();
        }

        /// <summary>
        /// Same query as GetUserCustomizationsByUserIdAsync, narrowed to one product.
        /// </summary>
        public async Task<IEnumerable<UserCustomization>> GetUserCustomizationsByProductAsync(long userId, long productId)
        {
            return await _context.UserCustomizations
                .Where(uc => uc.UserId == userId && uc.ProductId == productId && uc.Status == CustomizationStatusEnum.Completed)
                .Include(uc => uc.Product)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.FieldValues)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.UserMockup)
                        .ThenInclude(um => um.File)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.UserMockup)
                        .ThenInclude(um => um.Thumbnail)
                .OrderByDescending(uc => uc.CompletedAt)
                .ToListAsync();
        }

        /// <summary>
        /// Not filtered by user, so the result holds every user's completed customizations with
        /// their full graphs, in the same CompletedAt order as the per-user lists.
        /// </summary>
        public async Task<IEnumerable<UserCustomization>> GetAllCompletedCustomizationsAsync()
        {
            // Return all completed customizations across users
            return await _context.UserCustomizations
                .Where(uc => uc.Status == CustomizationStatusEnum.Completed)
                .Include(uc => uc.Product)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.FieldValues)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.UserMockup)
                        .ThenInclude(um => um.File)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.UserMockup)
                        .ThenInclude(um => um.Thumbnail)
                .OrderByDescending(uc => uc.CompletedAt)
                .ToListAsync();
        }

        /// <summary>
        /// Applies only the parts of the request that are present. StepName is used only when it is
        /// non-empty and a loaded step has request.StepId; an unknown StepId is ignored. Status is
        /// set directly, without the InProgress or Completed checks of the other methods, and
        /// CompletedAt is not touched.
        /// </summary>
        public async Task<UserCustomization> UpdateCustomizationAsync(Guid customizationId, UpdateCustomizationRequest request)
        {
            var customization = await _context.UserCustomizations
                .Include(uc => uc.Steps)
                .FirstOrDefaultAsync(uc => uc.Id == customizationId);

            if (customization == null)
                throw new KeyNotFoundException($"Customization with ID {customizationId} not found");

            // An empty string counts as absent here, so a step name cannot be cleared through this
            // method.
            if (!string.IsNullOrEmpty(request.StepName))
            {
                var step = customization.Steps.FirstOrDefault(s => s.StepId == request.StepId);
                if (step != null)
                {
                    step.StepName = request.StepName;
                    step.UpdatedAt = DateTime.UtcNow;
                }
            }

            if (request.TotalPrice.HasValue)
                customization.TotalPrice = request.TotalPrice.Value;

            if (request.Status.HasValue)
                customization.Status = request.Status.Value;

            customization.UpdatedAt = DateTime.UtcNow;

            // Only the steps were included, so the returned entity has no Product, field values or
            // mockups loaded.
            await _context.SaveChangesAsync();
            return customization;
        }

        /// <summary>
        /// Loads the steps with their field values and mockups so they are tracked when the
        /// customization is removed. The model's delete behavior then decides what happens to them.
        /// </summary>
        public async Task DeleteCustomizationAsync(Guid customizationId)
        {
            var customization = await _context.UserCustomizations
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.FieldValues)
                .Include(uc => uc.Steps)
                    .ThenInclude(s => s.UserMockup)
                .FirstOrDefaultAsync(uc => uc.Id == customizationId);

            // A missing Id throws KeyNotFoundException, so deleting twice fails on the second
            // call.
            if (customization == null)
                throw new KeyNotFoundException($"Customization with ID {customizationId} not found");

            // Remove only marks the graph for deletion; nothing reaches the database until
            // SaveChangesAsync runs.
            _context.UserCustomizations.Remove(customization);
            await _context.SaveChangesAsync();
        }
    }
}
