/*
 * Keeps a single settings row with Id 1 that holds third-party credentials and a message template,
 * and creates it on first access. GetOrCreateSettingsAsync loads or inserts the row and fills in
 * TwilioShippmentTemplate when it is empty. UpdateSettingsAsync starts from that same call, so the
 * row exists before any edit, then copies only the DTO fields that are not null. Both methods save
 * through the injected DataContext.
 */
using Microsoft.EntityFrameworkCore;
using zenneDex.Data;
using zenneDex.DTOs;
using zenneDex.Entities;

namespace zenneDex.Services
{
    public class OAuthSettingsService
    {
        private readonly DataContext _context;

        public OAuthSettingsService(DataContext context)
        {
            _context = context;
        }

        public async Task<OAuthSettings> GetOrCreateSettingsAsync()
        {
            // Only the row with Id 1 is read, and any other rows are ignored.
            var settings = await _context.OAuthSettings.FirstOrDefaultAsync(s => s.Id == 1);
            if (settings == null)
            {
                // The default template holds four numbered placeholders, {{1}} to {{4}}.
                settings = new OAuthSettings 
                { 
                    Id = 1,
                    TwilioShippmentTemplate = "Hi {{1}}! Great news: your order #{{2}} has been shipped and is on its way. You can track your package here: {{3}}. Use your tracking key {{4}} for details."
                };
                _context.OAuthSettings.Add(settings);
                await _context.SaveChangesAsync();
            }
            else if (string.IsNullOrEmpty(settings.TwilioShippmentTemplate))
            {
                // The entity is tracked, so changing the property is enough for SaveChangesAsync
                // to write it.
                settings.TwilioShippmentTemplate = "Hi {{1}}! Great news: your order #{{2}} has been shipped and is on its way. You can track your package here: {{3}}. Use your tracking key {{4}} for details.";
                await _context.SaveChangesAsync();
            }
            // The returned entity stays tracked by this context, and UpdateSettingsAsync relies on
            // that when it edits the entity in place.
            return settings;
        }

        public async Task<OAuthSettings> UpdateSettingsAsync(OAuthSettingsDto dto)
        {
            var settings = await GetOrCreateSettingsAsync();
            // Tracks whether any field was supplied, so an empty DTO causes no write and no
            // UpdatedAt change.
            bool changed = false;

            // Null means "leave unchanged", but an empty string is not null. So GoogleClientId =
            // "" overwrites the stored value with "".
            if (dto.GoogleClientId != null) { settings.GoogleClientId = dto.GoogleClientId; changed = true; }
            if (dto.GoogleClientSecret != null) { settings.GoogleClientSecret = dto.GoogleClientSecret; changed = true; }
            if (dto.FacebookAppId != null) { settings.FacebookAppId = dto.FacebookAppId; changed = true; }
            if (dto.FacebookAppSecret != null) { settings.FacebookAppSecret = dto.FacebookAppSecret; changed = true; }
            if (dto.InstagramAppId != null) { settings.InstagramAppId = dto.InstagramAppId; changed = true; }
            if (dto.InstagramAppSecret != null) { settings.InstagramAppSecret = dto.InstagramAppSecret; changed = true; }
            if (dto.LinkedInClientId != null) { settings.LinkedInClientId = dto.LinkedInClientId; changed = true; }
            if (dto.LinkedInClientSecret != null) { settings.LinkedInClientSecret = dto.LinkedInClientSecret; changed = true; }
            if (dto.AIApiKey != null) { settings.AIApiKey = dto.AIApiKey; changed = true; }
            if (dto.CanvaKey != null) { settings.CanvaKey = dto.CanvaKey; changed = true; }
            if (dto.ThawaniRoot != null) { settings.ThawaniRoot = dto.ThawaniRoot; changed = true; }
            if (dto.ThawaniCheckoutModelUrl != null) { settings.ThawaniCheckoutModelUrl = dto.ThawaniCheckoutModelUrl; changed = true; }
            if (dto.ThawaniApiKey != null) { settings.ThawaniApiKey = dto.ThawaniApiKey; changed = true; }
            if (dto.ThawaniPublicKey != null) { settings.ThawaniPublicKey = dto.ThawaniPublicKey; changed = true; }
            if (dto.AssiadExpressUserName != null) { settings.AssiadExpressUserName = dto.AssiadExpressUserName; changed = true; }
            if (dto.AssiadExpressPassword != null) { settings.AssiadExpressPassword = dto.AssiadExpressPassword; changed = true; }
            if (dto.TwilioAccountSid != null) { settings.TwilioAccountSid = dto.TwilioAccountSid; changed = true; }
            if (dto.TwilioAuthToken != null) { settings.TwilioAuthToken = dto.TwilioAuthToken; changed = true; }
            if (dto.TwilioPhoneNumber != null) { settings.TwilioPhoneNumber = dto.TwilioPhoneNumber; changed = true; }

            if (changed)
            {
                // UpdatedAt is set in UTC, and only when at least one field changed.
                settings.UpdatedAt = DateTime.UtcNow;
                // Update marks the whole entity as modified, so every column is written, not just
                // the changed ones.
                _context.OAuthSettings.Update(settings);
                await _context.SaveChangesAsync();
            }

            return settings;
        }
    }
}
