/*
 * Serves create, read, paging, update and delete for FAQ entries, each with EN/AR text fields and
 * two DynamicValue lists, Question and Answer, through one EF Core DataContext. Reads, update and
 * toggle go through GetFaqsQuery, so both lists arrive loaded with the entity. Update and toggle
 * change the tracked entity and save only when their checks find a change. A missing ID yields
 * null, or false from delete.
 */
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Requests;
using zenneDex.Responses;
using Microsoft.EntityFrameworkCore;

namespace zenneDex.Services;

public class FaqService
{
    private readonly DataContext _context;

    public FaqService(DataContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Base query that eager-loads Question and Answer; callers add filters, ordering and paging
    /// before it runs.
    /// </summary>
    private IQueryable<Faq> GetFaqsQuery()
    {
        return _context
            .Faqs.Include(f => f.Question)
            .Include(f => f.Answer);
    }

    public async Task<List<Faq>> GetAllFaqsAsync()
    {
        return await GetFaqsQuery().ToListAsync();
    }

    public async Task<Faq> GetFaqByIdAsync(int faqId)
    {
        return await GetFaqsQuery().FirstOrDefaultAsync(f => f.Id == faqId);
    }

    /// <summary>
    /// Request Question and Answer must be non-null, since Select is called on them directly; each
    /// entry is copied into a new DynamicValue rather than attached as is.
    /// </summary>
    public async Task<Faq> CreateFaqAsync(CreateFaqRequest request)
    {
        var faq = new Faq
        {
            QuestionEN = request.QuestionEN,
            QuestionAR = request.QuestionAR,
            AnswerEN = request.AnswerEN,
            AnswerAR = request.AnswerAR,
            Active = request.Active,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow,

            Question = request
                .Question.Select(dv => new DynamicValue
                {
                    Value = dv.Value,
                    LanguageTag = dv.LanguageTag,
                })
                .ToList(),

            Answer = request
                .Answer.Select(dv => new DynamicValue
                {
                    Value = dv.Value,
                    LanguageTag = dv.LanguageTag,
                })
                .ToList(),
        };

        _context.Faqs.Add(faq);
        await _context.SaveChangesAsync();
        return faq;
    }

    public async Task<PagedResult<Faq>> GetFaqsPaginatedAsync(int page, int size)
    {
        // Page is zero-based: page 2 with size 10 skips 20 rows and returns rows 21 to 30. A
        // negative page becomes 0 and a size below 1 becomes 1, so Skip and Take stay valid.
        page = Math.Max(0, page);
        size = Math.Max(1, size);

        var query = GetFaqsQuery();
        // Counted before paging, so the total covers every FAQ, not just this page.
        var totalCount = await query.CountAsync();
        var faqs = await query
            .OrderByDescending(f => f.CreatedAt)
            .Skip(page * size)
            .Take(size)
            .ToListAsync();

        return new PagedResult<Faq>(faqs, totalCount, page, size);
    }

    public async Task<Faq> UpdateFaqAsync(int faqId, UpdateFaqRequest request)
    {
        var faq = await GetFaqsQuery().FirstOrDefaultAsync(f => f.Id == faqId);

        if (faq == null)
        {
            return null;
        }

        var changed = false;

        // Null leaves the field as stored; any non-null string, even an equal one, counts as a
        // change and refreshes UpdatedAt.
        if (request.QuestionEN != null)
        {
            faq.QuestionEN = request.QuestionEN;
            changed = true;
        }

        if (request.QuestionAR != null)
        {
            faq.QuestionAR = request.QuestionAR;
            changed = true;
        }

        if (request.AnswerEN != null)
        {
            faq.AnswerEN = request.AnswerEN;
            changed = true;
        }

        if (request.AnswerAR != null)
        {
            faq.AnswerAR = request.AnswerAR;
            changed = true;
        }

        // A non-null list replaces the whole collection, marking the old DynamicValue rows for
        // deletion; an empty list clears it.
        if (request.Question != null)
        {
            _context.DynamicValues.RemoveRange(faq.Question);
            faq.Question.Clear();
            faq.Question.AddRange(
                request.Question.Select(dv => new DynamicValue
                {
                    LanguageTag = dv.LanguageTag,
                    Value = dv.Value,
                })
            );
            changed = true;
        }

        if (request.Answer != null)
        {
            _context.DynamicValues.RemoveRange(faq.Answer);
            faq.Answer.Clear();
            faq.Answer.AddRange(
                request.Answer.Select(dv => new DynamicValue
                {
                    LanguageTag = dv.LanguageTag,
                    Value = dv.Value,
                })
            );
            changed = true;
        }

        // Active counts as changed only when it differs from the stored value.
        if (request.Active.HasValue && faq.Active != request.Active.Value)
        {
            faq.Active = request.Active.Value;
            changed = true;
        }

        if (changed)
        {
            faq.UpdatedAt = DateTime.UtcNow;
            _context.Faqs.Update(faq);
            await _context.SaveChangesAsync();
        }

        // Reloads through the base query so the result carries its Question and Answer lists.
        return await GetFaqByIdAsync(faqId);
    }

    public async Task<Faq> ToggleFaqStatusAsync(int faqId, bool newStatus)
    {
        var faq = await GetFaqsQuery().FirstOrDefaultAsync(f => f.Id == faqId);

        if (faq == null)
        {
            return null;
        }
        // Setting the current status again neither saves nor touches UpdatedAt.
        if (faq.Active != newStatus)
        {
            faq.Active = newStatus;
            faq.UpdatedAt = DateTime.UtcNow;
            _context.Faqs.Update(faq);
            await _context.SaveChangesAsync();
        }

        return faq;
    }

    public async Task<bool> DeleteFaqAsync(int faqId)
    {
        // Looks up by key alone, without loading the two lists.
        var faq = await _context.Faqs.FindAsync(faqId);
        if (faq == null)
        {
            return false;
        }

        _context.Faqs.Remove(faq);
        await _context.SaveChangesAsync();
        return true;
    }
}
