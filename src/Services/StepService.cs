/*
 * Creates, updates, reads and deletes the ordered steps of a customizable product through the
 * Entity Framework data context, with each step holding localized names as DynamicValue rows.
 * Create and update methods save first and then reload through one eager-loading shape: names,
 * form elements sorted by ElementOrder with labels, and options sorted by OptionOrder with labels.
 * Missing products or steps raise a generic Exception, except in deletion, which returns false.
 * Product listings leave out archived steps and sort by StepOrder.
 */
using zenneDex.Data;
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Requests.Step;
using Microsoft.EntityFrameworkCore;

namespace zenneDex.Services
{
    public class StepService
    {
        private readonly DataContext _context;

        public StepService(DataContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The product is checked before anything is tracked, so a bad ProductId adds nothing; each
        /// supplied name becomes one DynamicValue, and the reload uses the Id that SaveChangesAsync
        /// assigned.
        /// </summary>
        public async Task<Step> CreateStepAsync(CreateStepRequest request)
        {
            var product = await _context.CustomizableProducts.FindAsync(request.ProductId);
            if (product == null) throw new Exception("Product not found");

            var step = new Step
            {
                ProductId = request.ProductId,
                StepOrder = request.StepOrder,
                StepType = request.StepType
            };

            foreach (var nameDto in request.StepName)
            {
                step.StepName.Add(new DynamicValue { Value = nameDto.Value, LanguageTag = nameDto.LanguageTag });
            }

            _context.Steps.Add(step);
            await _context.SaveChangesAsync();

            return await GetStepByIdAsync(step.Id);
        }

        // CREATE MULTIPLE STEPS
        public async Task<List<Step>> CreateStepsAsync(CreateStepsRequest request)
        {
            var product = await _context.CustomizableProducts.FindAsync(request.ProductId);
            if (product == null) throw new Exception("Product not found");

            // Keeps the tracked entities so their database-assigned ids can be read after the
            // single save below.
            var createdSteps = new List<Step>();

            foreach (var stepData in request.Steps)
            {
                var step = new Step
                {
                    ProductId = request.ProductId,
                    StepOrder = stepData.StepOrder,
                    StepType = stepData.StepType
                };

                foreach (var nameDto in stepData.StepName)
                {
                    step.StepName.Add(new DynamicValue { Value = nameDto.Value, LanguageTag = nameDto.LanguageTag });
                }

                _context.Steps.Add(step);
                createdSteps.Add(step);
            }

            // One save call inserts every step built in the loop.
            await _context.SaveChangesAsync();

            var stepIds = createdSteps.Select(s => s.Id).ToList();

            // The result is sorted by StepOrder rather than request order, so steps sent with
            // orders 3 then 1 come back as 1, 3; FormElements is included twice so one path loads
            // labels and the other loads ordered options with their labels.
            return await _context.Steps
                .Include(s => s.StepName)
                .Include(s => s.FormElements.OrderBy(fe => fe.ElementOrder)) // Order elements
                    .ThenInclude(fe => fe.Label)
                .Include(s => s.FormElements)
                    .ThenInclude(fe => fe.Options.OrderBy(o => o.OptionOrder)) // Order options
                        .ThenInclude(o => o.OptionLabel)
                .Where(s => stepIds.Contains(s.Id))
                .OrderBy(s => s.StepOrder)
                .ToListAsync();
        }

        /// <summary>
        /// Only the nullable fields that carry a value overwrite the stored ones; StepName is
        /// loaded so the old name rows can be removed.
        /// </summary>
        public async Task<Step> UpdateStepAsync(long id, UpdateStepRequest request)
        {
            var step = await _context.Steps
                .Include(s => s.StepName)
                .FirstOrDefaultAsync(s => s.Id == id);
            if (step == null) throw new Exception("Step not found");

            if (request.StepOrder.HasValue) step.StepOrder = request.StepOrder.Value;
            if (request.StepType.HasValue) step.StepType = request.StepType.Value;
            if (request.Archive.HasValue) step.Archive = request.Archive.Value;

            // Null keeps the existing names, while any list, even an empty one, replaces them all:
            // the old rows are marked for deletion, the collection is emptied, then the new rows
            // are added.
            if (request.StepName != null)
            {
                _context.DynamicValues.RemoveRange(step.StepName);
                step.StepName.Clear();
                foreach (var nameDto in request.StepName)
                {
                    step.StepName.Add(new DynamicValue { Value = nameDto.Value, LanguageTag = nameDto.LanguageTag });
                }
            }

            // Timestamp is refreshed on every call, even when the request changed nothing.
            step.Timestamp = DateTime.UtcNow;
            await _context.SaveChangesAsync();
            return await GetStepByIdAsync(step.Id);
        }

        public async Task<Step> GetStepByIdAsync(long id)
        {
            var step = await _context.Steps
                .Include(s => s.StepName)
                .Include(s => s.FormElements.OrderBy(fe => fe.ElementOrder)) // Order elements
                    .ThenInclude(fe => fe.Label)
                .Include(s => s.FormElements)
                    .ThenInclude(fe => fe.Options.OrderBy(o => o.OptionOrder)) // Order options
                        .ThenInclude(o => o.OptionLabel)
                .FirstOrDefaultAsync(s => s.Id == id);

            if (step == null) throw new Exception("Step not found");
            return step;
        }

        /// <summary>
        /// An unknown or empty product yields an empty list rather than an exception.
        /// </summary>
        public async Task<List<Step>> GetStepsByProductIdAsync(long productId)
        {
            return await _context.Steps
                .Include(s => s.StepName)
                .Include(s => s.FormElements.OrderBy(fe => fe.ElementOrder)) // Order elements
                    .ThenInclude(fe => fe.Label)
                .Include(s => s.FormElements)
                    .ThenInclude(fe => fe.Options.OrderBy(o => o.OptionOrder)) // Order options
                        .ThenInclude(o => o.OptionLabel)
                .Where(s => s.ProductId == productId && !s.Archive)
                .OrderBy(s => s.StepOrder)
                .ToListAsync();
        }

        /// <summary>
        /// Returns false instead of throwing when no step has this id.
        /// </summary>
        public async Task<bool> DeleteStepAsync(long id)
        {
            var step = await _context.Steps.FindAsync(id);
            if (step == null) return false;

            _context.Steps.Remove(step);
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
