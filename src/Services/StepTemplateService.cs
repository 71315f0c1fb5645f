/*
 * Stores reusable step templates with their multilingual names, and copies a template into a new
 * concrete step of a customizable product, together with its form elements, element labels,
 * options and option labels. Every read that returns a template loads the same include chain, so
 * callers get names, elements, labels and options in one object graph. Cloning writes in stages
 * inside one database transaction. The step is saved first to get its Id, then each element is
 * saved to get the Id its options reference. Listing skips archived templates.
 */
using Microsoft.EntityFrameworkCore;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Requests.StepTemplate;

namespace zenneDex.Services
{
    public class StepTemplateService
    {
        private readonly DataContext _context;

        public StepTemplateService(DataContext context)
        {
            _context = context;
        }

        // Create template
        public async Task<StepTemplate> CreateTemplateAsync(CreateStepTemplateRequest request)
        {
            // Only the step type and names are taken from the request, so a newly created template
            // has no form elements.
            var template = new StepTemplate
            {
                StepType = request.StepType,
            };

            // Add template names with dynamic values
            foreach (var nameDto in request.TemplateName)
            {
                template.TemplateName.Add(new DynamicValue
                {
                    Value = nameDto.Value,
                    LanguageTag = nameDto.LanguageTag
                });
            }

            _context.StepTemplates.Add(template);
            // Saving assigns the database-generated Id that the reload below looks up.
            await _context.SaveChangesAsync();

            // The reload returns the template with its full include graph rather than the
            // in-memory instance, and throws if the row is not found.
            return await GetTemplateByIdAsync(template.Id);
        }

        // Clone template to product/step
        public async Task<Step> CloneTemplateToProductAsync(CloneStepTemplateRequest request)
        {
            // Get the template with all its form elements
            var template = await _context.StepTemplates
                .Include(t => t.TemplateName)
                .Include(t => t.FormElements)
                    .ThenInclude(fe => fe.Label)
                .Include(t => t.FormElements)
                    .ThenInclude(fe => fe.Options)
                        .ThenInclude(o => o.OptionLabel)
                .FirstOrDefaultAsync(t => t.Id == request.TemplateId);

            // Both existence checks run before the transaction opens, so a missing template or
            // product throws without writing anything.
            if (template == null)
                throw new Exception("Template not found");

            // The product is loaded only to confirm it exists; the step takes its ProductId from
            // the request.
            var product = await _context.CustomizableProducts.FindAsync(request.ProductId);
            if (product == null)
                throw new Exception("Product not found");

            // The step, its elements and options are saved together or not at all.
            await using var transaction = await _context.Database.BeginTransactionAsync();

            // Create new step
            var newStep = new Step
            {
                ProductId = request.ProductId,
                StepOrder = request.StepOrder,
                StepType = template.StepType,
                IsTemplate = false
            };

            // Clone step name
            foreach (var name in template.TemplateName)
            {
                newStep.StepName.Add(new DynamicValue
                {
                    Value = name.Value,
                    LanguageTag = name.LanguageTag
                });
            }

            _context.Steps.Add(newStep);
            // This save gives the step its Id, which every cloned element needs as its StepId.
            await _context.SaveChangesAsync();

            // Clone form elements
            foreach (var templateElement in template.FormElements)
            {
                // Element fields are copied by value, but labels get new DynamicValue rows, so the
                // clone never shares label rows with the template.
                var newElement = new FormElement
                {
                    StepId = newStep.Id,
                    InputType = templateElement.InputType,
                    FieldName = templateElement.FieldName,
                    IsRequired = templateElement.IsRequired,
                    ElementOrder = templateElement.ElementOrder,
                    DefaultValue = templateElement.DefaultValue,
                    ValidationRules = templateElement.ValidationRules,
                    Placeholder = templateElement.Placeholder
                };

                // Clone element labels
                foreach (var label in templateElement.Label)
                {
                    newElement.Label.Add(new DynamicValue
                    {
                        Value = label.Value,
                        LanguageTag = label.LanguageTag
                    });
                }

                _context.FormElements.Add(newElement);
                // Each element is saved on its own so its generated Id is ready for the options
                // built next. A template with three elements therefore causes six saves in this
                // loop: one per element and one per element's options.
                await _context.SaveChangesAsync();

                // Clone element options
                foreach (var templateOption in templateElement.Options)
                {
                    var newOption = new FormElementOption
                    {
                        FormElementId = newElement.Id,
                        OptionValue = templateOption.OptionValue,
                        OptionOrder = templateOption.OptionOrder
                    };

                    // Clone option labels
                    foreach (var optionLabel in templateOption.OptionLabel)
                    {
                        newOption.OptionLabel.Add(new DynamicValue
                        {
                            Value = optionLabel.Value,
                            LanguageTag = optionLabel.LanguageTag
                        });
                    }

                    _context.FormElementOptions.Add(newOption);
                }

                // All options of this element are written in one save, which still runs when the
                // element has no options.
                await _context.SaveChangesAsync();
            }

            // Commit happens only after every stage succeeds; if a save throws first, the
            // transaction is disposed uncommitted and the staged rows are rolled back.
            await transaction.CommitAsync();
            // The new step is reread with the same include shape used for templates, so the caller
            // sees the cloned names, elements, labels and options as stored.
            return await _context.Steps
                .Include(s => s.StepName)
                .Include(s => s.FormElements)
                    .ThenInclude(fe => fe.Label)
                .Include(s => s.FormElements)
                    .ThenInclude(fe => fe.Options)
                        .ThenInclude(o => o.OptionLabel)
                .FirstOrDefaultAsync(s => s.Id == newStep.Id);
        }

        // Get template by ID
        public async Task<StepTemplate> GetTemplateByIdAsync(long id)
        {
            var template = await _context.StepTemplates
                .Include(t => t.TemplateName)
                .Include(t => t.FormElements)
                    .ThenInclude(fe => fe.Label)
                .Include(t => t.FormElements)
                    .ThenInclude(fe => fe.Options)
                        .ThenInclude(o => o.OptionLabel)
                .FirstOrDefaultAsync(t => t.Id == id);

            // A missing Id raises an exception instead of returning null, so CreateTemplateAsync
            // never returns null.
            if (template == null)
                throw new Exception("Template not found");

            return template;
        }

        // Get all templates
        public async Task<List<StepTemplate>> GetAllTemplatesAsync()
        {
            // Only names are loaded here, not form elements, and results are ordered newest
            // Timestamp first.
            return await _context.StepTemplates
                .Include(t => t.TemplateName)
                .Where(t => !t.Archive)
                .OrderByDescending(t => t.Timestamp)
                .ToListAsync();
        }

        // Delete template
        public async Task<bool> DeleteTemplateAsync(long id)
        {
            // FindAsync matches by key alone and ignores Archive, so archived templates can be
            // deleted too; an unknown Id returns false instead of throwing.
            var template = await _context.StepTemplates.FindAsync(id);
            if (template == null)
                return false;

            _context.StepTemplates.Remove(template);
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
