/*
 * Creates, reads, updates and deletes choice options of a form element, each with a list of
 * DynamicValue labels, through one DataContext. Writes save and then re-query with labels
 * included, so callers get a fully loaded entity. A missing option or parent form element raises a
 * plain Exception, while delete reports absence with false.
 */
using System.Threading.Tasks;
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Requests.FormElementOption;
using Microsoft.EntityFrameworkCore;

namespace zenneDex.Services;

public class FormElementOptionService
{
    private readonly DataContext _context;

    public FormElementOptionService(DataContext context)
    {
        _context = context;
    }

    public async Task<FormElementOption> CreateOptionAsync(CreateFormElementOptionRequest request)
    {
        // The parent is loaded only to confirm it exists before the option references it.
        var formElement = await _context.FormElements.FindAsync(request.FormElementId)
            ?? throw new Exception("FormElement not found");

        var option = new FormElementOption
        {
            FormElementId = request.FormElementId,
            OptionValue = request.OptionValue,
            OptionOrder = request.OptionOrder,
            PriceConfig = request.PriceConfig
        };

        foreach (var labelDto in request.OptionLabel)
        {
            option.OptionLabel.Add(new DynamicValue
            {
                Value = labelDto.Value,
                LanguageTag = labelDto.LanguageTag
            });
        }

        _context.FormElementOptions.Add(option);
        await _context.SaveChangesAsync();
        // Id is filled in by SaveChangesAsync; the re-read brings back the labels.
        return await GetOptionByIdAsync(option.Id);
    }

   public async Task<List<FormElementOption>> CreateOptionsAsync(CreateFormElementOptionsRequest request)
{
    var formElement = await _context.FormElements.FindAsync(request.FormElementId);
    if (formElement == null) throw new Exception("FormElement not found");

    var createdOptions = new List<FormElementOption>();

    foreach (var optionData in request.Options)
    {
        var option = new FormElementOption
        {
            FormElementId = request.FormElementId,
            OptionValue = optionData.OptionValue,
            OptionOrder = optionData.OptionOrder,
            PriceConfig = optionData.PriceConfig
        };

        foreach (var labelDto in optionData.OptionLabel)
        {
            option.OptionLabel.Add(new DynamicValue
            {
                Value = labelDto.Value,
                LanguageTag = labelDto.LanguageTag
            });
        }

        _context.FormElementOptions.Add(option);
        createdOptions.Add(option);
    }

    // One save inserts every option with its labels and fills in the generated IDs used by the
    // query below.
    await _context.SaveChangesAsync();
    
    var optionIds = createdOptions.Select(o => o.Id).ToList();
    // Results are sorted by OptionOrder rather than request order; options sharing an OptionOrder
    // have no defined relative order.
    return await _context.FormElementOptions
        .Include(o => o.OptionLabel)
        .Where(o => optionIds.Contains(o.Id))
        .OrderBy(o => o.OptionOrder)
        .ToListAsync();
}

    public async Task<FormElementOption> UpdateOptionAsync(long id, UpdateFormElementOptionRequest request)
    {
        var option = await _context.FormElementOptions
            .Include(o => o.OptionLabel)
            .FirstOrDefaultAsync(o => o.Id == id) ?? throw new Exception("Option not found");

        // Null fields keep their stored values; OptionOrder is nullable for the same purpose.
        if (request.OptionValue != null)
            option.OptionValue = request.OptionValue;
        if (request.OptionOrder.HasValue)
            option.OptionOrder = request.OptionOrder.Value;
        if (request.PriceConfig != null)
            option.PriceConfig = request.PriceConfig;

        // A non-null label list replaces every existing label, deleting the old DynamicValue rows;
        // an empty list removes all labels.
        if (request.OptionLabel != null)
        {
            _context.DynamicValues.RemoveRange(option.OptionLabel);
            option.OptionLabel.Clear();
            foreach (var labelDto in request.OptionLabel)
            {
                option.OptionLabel.Add(new DynamicValue
                {
                    Value = labelDto.Value,
                    LanguageTag = labelDto.LanguageTag
                });
            }
        }

        // Timestamp is refreshed on every call, even when the request changes nothing.
        option.Timestamp = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return await GetOptionByIdAsync(option.Id);
    }

    public async Task<FormElementOption> GetOptionByIdAsync(long id)
    {
        var option = await _context.FormElementOptions
            .Include(o => o.OptionLabel)
            .FirstOrDefaultAsync(o => o.Id == id);

        // A missing ID throws instead of returning null, so create and update also throw if their
        // re-read finds nothing.
        if (option == null) throw new Exception("Option not found");
        return option;
    }

    public async Task<List<FormElementOption>> GetOptionsByFormElementIdAsync(long formElementId)
    {
        // Returns an empty list when the form element has no options or does not exist.
        return await _context.FormElementOptions
            .Include(o => o.OptionLabel)
            .Where(o => o.FormElementId == formElementId)
            .OrderBy(o => o.OptionOrder)
            .ToListAsync();
    }

    public async Task<bool> DeleteOptionAsync(long id)
    {
        var option = await _context.FormElementOptions.FindAsync(id);
        if (option == null) return false;

        _context.FormElementOptions.Remove(option);
        await _context.SaveChangesAsync();
        return true;
    }
}
