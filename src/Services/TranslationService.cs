using zenneDex.Data;
using zenneDex.Entities;
using Microsoft.EntityFrameworkCore;

namespace zenneDex.Services
{
    /// <summary>
    /// Keeps which interface languages are active. The settings row always has Id 1.
    /// </summary>
    public class TranslationService
    {
        private readonly DataContext _context;

        // Arabic and English are strictly mandatory in this ecosystem
        private readonly List<string> MandatoryTags = new() { "en", "ar" };

        public TranslationService(DataContext context)
        {
            _context = context;
        }

        // List ALL languages available in your database
        public async Task<List<Language>> GetAllAvailableLanguagesAsync()
        {
            // Fetches all language options stored in your master Languages table
            return await _context.Languages.OrderBy(l => l.Id).ToListAsync();
        }

        // Fetch the current configuration (which languages are turned ON?)
        public async Task<TranslationSetting> GetTranslationSettingAsync()
        {
            // The settings live in a single row with id 1, which is created on first read.
            var setting = await _context.TranslationSettings.FindAsync(1L);

            if (setting == null)
            {
                // First-time setup: Default to Arabic and English turned ON
                setting = new TranslationSetting
                {
                    Id = 1,
                    ActiveLanguageTags = MandatoryTags
                };

                _context.TranslationSettings.Add(setting);
                await _context.SaveChangesAsync();
            }

            // ActiveLanguages is filled from the Languages table on each read. Tags without a
            // matching language row are dropped from that list, but they stay in
            // ActiveLanguageTags.
            if (setting.ActiveLanguageTags != null && setting.ActiveLanguageTags.Any())
            {
                var activeTags = setting.ActiveLanguageTags;
                setting.ActiveLanguages = await _context.Languages
                    .Where(l => activeTags.Contains(l.Tag))
                    .ToListAsync();
            }
            return setting;
        }

        // Update which languages are ACTIVE
        public async Task<TranslationSetting> UpdateActiveLanguagesAsync(List<string> selectedTags)
        {
            var setting = await GetTranslationSettingAsync();

            // 1. Fetch which language tags actually exist in the master Languages table
            var validDatabaseTags = await _context.Languages
                .Select(l => l.Tag)
                .ToListAsync();

            // 2. Filter the selection: Only keep tags that match a real language tag
            var confirmedActiveTags = selectedTags
                .Where(tag => validDatabaseTags.Contains(tag))
                .Distinct()
                .ToList();

            // Force include English and Arabic ONLY if they exist in the validDatabaseTags list
            var finalActiveTags = confirmedActiveTags
                .Union(MandatoryTags.Where(m => validDatabaseTags.Contains(m)))
                .ToList();

            setting.ActiveLanguageTags = finalActiveTags;
            setting.ActiveLanguages = await _context.Languages.Where(l => finalActiveTags.Contains(l.Tag)).ToListAsync();

            _context.TranslationSettings.Update(setting);
            await _context.SaveChangesAsync();

            return setting;
        }
    }
}
