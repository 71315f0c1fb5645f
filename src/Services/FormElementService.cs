/*
 * Creates, reads, updates and deletes form elements that belong to a step, all through one
 * DataContext. Create and update write the element and its per-language Label rows, save, then
 * read the element back. That read includes Label, Options sorted by OptionOrder, and each
 * option's OptionLabel, so callers get the same shape as the other reads. A missing step or
 * element throws a plain Exception, except in DeleteFormElementAsync, which returns false instead.
 */
using Microsoft.EntityFrameworkCore;
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Requests.FormElement;
using zenneDex.DTOs;

namespace zenneDex.Services;

public class FormElementService
{
    private readonly DataContext _context;

    public FormElementService(DataContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Adds one element to an existing step. A StepId with no Step row throws before anything is
    /// added to the context, and FindAsync may answer from entities the context already tracks.
    /// </summary>
    public async Task<FormElement> CreateFormElementAsync(CreateFormElementRequest request)
    {
        var step = await _context.Steps.FindAsync(request.StepId);
        if (step == null)
            throw new Exception("Step not found");

        var formElement = new FormElement
        {
            StepId = request.StepId,
            InputType = request.InputType,
            FieldName = request.FieldName,
            IsRequired = request.IsRequired,
            ElementOrder = request.ElementOrder,
            DefaultValue = request.DefaultValue,
            ValidationRules = request.ValidationRules,
            Placeholder = request.Placeholder,
            PriceConfigType = request.PriceConfigType,
            ColorPricingConfig = request.ColorPricingConfig,
            QuantityPricingConfig = request.QuantityPricingConfig
        };

        // Create DynamicValues for Label
        foreach (var labelDto in request.Label)
        {
            // Each label DTO becomes a new DynamicValue owned by the element, so the languages are
            // stored as separate rows. No check is made for repeated LanguageTag values.
            formElement.Label.Add(new DynamicValue
            {
                Value = labelDto.Value,
                LanguageTag = labelDto.LanguageTag
            });
        }

        _context.FormElements.Add(formElement);
        await _context.SaveChangesAsync();

        // Reads the saved row back instead of returning formElement, so the result carries Options
        // and OptionLabel like every other read. The Id is read only after the save has run.
        return await GetFormElementByIdAsync(formElement.Id);
    }

    /// <summary>
    /// Batch form of CreateFormElementAsync. Every element gets the request's StepId, and all are
    /// inserted by a single SaveChangesAsync call. An empty FormElements list saves nothing and
    /// returns an empty list.
    /// </summary>
    public async Task<List<FormElement>> CreateFormElementsAsync(CreateFormElementsRequest request)
    {
        var step = await _context.Steps.FindAsync(request.StepId);
        if (step == null)
            throw new Exception("Step not found");

        var createdElements = new List<FormElement>();

        foreach (var elementData in request.FormElements)
        {
            var formElement = new FormElement
            {
                StepId = request.StepId,
                InputType = elementData.InputType,
                FieldName = elementData.FieldName,
                IsRequired = elementData.IsRequired,
                ElementOrder = elementData.ElementOrder,
                DefaultValue = elementData.DefaultValue,
                ValidationRules = elementData.ValidationRules,
                Placeholder = elementData.Placeholder,
                PriceConfigType = elementData.PriceConfigType,
                ColorPricingConfig = elementData.ColorPricingConfig,
                QuantityPricingConfig = elementData.QuantityPricingConfig
            };

            // Create DynamicValues for Label
            foreach (var labelDto in elementData.Label)
            {
                formElement.Label.Add(new DynamicValue
                {
                    Value = labelDto.Value,
                    LanguageTag = labelDto.LanguageTag
                });
            }

            _context.FormElements.Add(formElement);
            createdElements.Add(formElement);
        }

        await _context.SaveChangesAsync();

        // Get all created element IDs and query them back with relationships
        var elementIds = createdElements.Select(e => e.Id).ToList();

        // Results follow ElementOrder, not request order: elements sent with ElementOrder 3 then 1
        // come back as 1 then 3.
        return await _context.FormElements
            .Include(fe => fe.Label)
            .Include(fe => fe.Options.OrderBy(o => o.OptionOrder))
            .ThenInclude(o => o.OptionLabel)
            .Where(fe => elementIds.Contains(fe.Id))
            .OrderBy(fe => fe.ElementOrder)
            .ToListAsync();
    }

    /// <summary>
    /// Partial update: a null field, or a nullable field with no value, keeps its stored value, so
    /// this method cannot set a field back to null.
    /// </summary>
    public async Task<FormElement> UpdateFormElementAsync(long id, UpdateFormElementRequest request)
    {
        // Label is included so the replacement below can see the existing rows and delete them.
        var formElement = await _context.FormElements
            .Include(fe => fe.Label)
            .FirstOrDefaultAsync(fe => fe.Id == id);

        if (formElement == null)
            throw new Exception("FormElement not found");

        if (request.InputType.HasValue) formElement.InputType = request.InputType.Value;
        if (request.FieldName != null) formElement.FieldName = request.FieldName;
        if (request.IsRequired.HasValue) formElement.IsRequired = request.IsRequired.Value;
        if (request.ElementOrder.HasValue) formElement.ElementOrder = request.ElementOrder.Value;
        if (request.DefaultValue != null) formElement.DefaultValue = request.DefaultValue;
        if (request.ValidationRules != null) formElement.ValidationRules = request.ValidationRules;
        if (request.Placeholder != null) formElement.Placeholder = request.Placeholder;
        if (request.PriceConfigType.HasValue) formElement.PriceConfigType = request.PriceConfigType;
        if (request.ColorPricingConfig != null) formElement.ColorPricingConfig = request.ColorPricingConfig;
        if (request.QuantityPricingConfig != null) formElement.QuantityPricingConfig = request.QuantityPricingConfig;

        // Clear existing Labels if needed
        if (request.Label != null)
        {
            // A non-null Label list replaces every existing label, and an empty list removes them
            // all. The old rows are marked for deletion and the collection is emptied, so after
            // the save only the request's labels remain.
            _context.DynamicValues.RemoveRange(formElement.Label);
            formElement.Label.Clear();
            foreach (var labelDto in request.Label)
            {
                formElement.Label.Add(new DynamicValue
                {
                    Value = labelDto.Value,
                    LanguageTag = labelDto.LanguageTag
                });
            }
        }

        // Timestamp is refreshed on every call, even when the request changes no field.
        formElement.Timestamp = DateTime.UtcNow;

        await _context.SaveChangesAsync();

        return await GetFormElementByIdAsync(formElement.Id);
    }

    /// <summary>
    /// Shared read behind both create methods' single-element path and the update method. An
    /// unknown id throws rather than returning null.
    /// </summary>
    public async Task<FormElement> GetFormElementByIdAsync(long id)
    {
        var formElement = await _context.FormElements
            .Include(fe => fe.Label)
            .Include(fe => fe.Options.OrderBy(o => o.OptionOrder))
            .ThenInclude(o => o.OptionLabel)
            .FirstOrDefaultAsync(fe => fe.Id == id);

        if (formElement == null)
            throw new Exception("FormElement not found");

        return formElement;
    }

    /// <summary>
    /// An unknown step id gives an empty list, because the step's existence is not checked here.
    /// </summary>
    public async Task<List<FormElement>> GetFormElementsByStepIdAsync(long stepId)
    {
        return await _context.FormElements
            .Include(fe => fe.Label)
            .Include(fe => fe.Options.OrderBy(o => o.OptionOrder))
            .ThenInclude(o => o.OptionLabel)
            .Where(fe => fe.StepId == stepId)
            .OrderBy(fe => fe.ElementOrder)
            .ToListAsync();
    }

    /// <summary>
    /// A missing element returns false instead of throwing. FindAsync loads no labels or options,
    /// so what happens to those rows is left to the model's delete configuration.
    /// </summary>
    public async Task<bool> DeleteFormElementAsync(long id)
    {
        var formElement = await _context.FormElements.FindAsync(id);
        if (formElement == null)
            return false;

        _context.FormElements.Remove(formElement);
        await _context.SaveChangesAsync();

        return true;
    }
}
