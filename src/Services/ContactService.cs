using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Requests;
using Microsoft.EntityFrameworkCore;

namespace zenneDex.Services
{
    public class ContactService
    {
        private readonly DataContext _context;

        public ContactService(DataContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Static, so the cached id is shared by every instance across requests, while each call
        /// still reads the row through its own context.
        /// </summary>
        private static int? _uniqueContactId = null;

        /// <summary>
        /// Gets or creates the default contact settings that will be used throughout the application
        /// </summary>
        public async Task<ContactSettings> GetOrInitializeContactSettingsAsync()
        {
            // Try to get existing settings
            ContactSettings? settings;
            // The cached id is only a shortcut; if that row has since vanished, the lookup below
            // falls back to whichever settings row comes first.
            if (_uniqueContactId != null)
            {
                settings = await _context.ContactSettings.FirstOrDefaultAsync(c => c.Id == _uniqueContactId);
                if (settings != null) 
                {
                    return settings;
                }
            }
            
            // Without an ordering, FirstOrDefault returns an arbitrary row if more than one
            // exists, so the service relies on there being a single settings record.
            settings = await _context.ContactSettings.FirstOrDefaultAsync();

            // If no settings exist, create default settings
            if (settings == null)
            {
                // Empty strings and an empty recipient list rather than nulls let callers read
                // every field without null checks.
                settings = new ContactSettings
                {
                    Email = string.Empty,
                    Phone = string.Empty,
                    Address = string.Empty,
                    MapUrl = string.Empty,
                    WorkingHours = string.Empty,
                    EmailRecipients = new List<string>()
                };
                _context.ContactSettings.Add(settings);
                await _context.SaveChangesAsync();
            }

            // Store the ID for future calls
            _uniqueContactId = settings.Id;
            return settings;
        }

        /// <summary>
        /// Updates the contact information for the company
        /// </summary>
        public async Task<ContactSettings> UpdateContactInfoAsync(UpdateContactInfoRequest request)
        {
            var settings = await GetOrInitializeContactSettingsAsync();

            // Tracks whether any field was supplied so that a request with all fields null causes
            // no write and leaves UpdatedAt as it was.
            bool changed = false;

            if (request.Email != null)
            {
                settings.Email = request.Email;
                changed = true;
            }

            if (request.Phone != null)
            {
                settings.Phone = request.Phone;
                changed = true;
            }

            if (request.Address != null)
            {
                settings.Address = request.Address;
                changed = true;
            }

            if (request.MapUrl != null)
            {
                settings.MapUrl = request.MapUrl;
                changed = true;
            }

            if (request.WorkingHours != null)
            {
                settings.WorkingHours = request.WorkingHours;
                changed = true;
            }

            if (changed)
            {
                settings.UpdatedAt = DateTime.UtcNow;
                _context.ContactSettings.Update(settings);
                await _context.SaveChangesAsync();
            }

            return settings;
        }

        /// <summary>
        /// Adds an email recipient to the notification list
        /// </summary>
        public async Task<ContactSettings> AddEmailRecipientAsync(string email)
        {
            var settings = await GetOrInitializeContactSettingsAsync();

            // Add email if it doesn't already exist in the list
            if (!settings.EmailRecipients.Any(e => e.Equals(email, StringComparison.OrdinalIgnoreCase)))
            {
                settings.EmailRecipients.Add(email);
                settings.UpdatedAt = DateTime.UtcNow;
                _context.ContactSettings.Update(settings);
                await _context.SaveChangesAsync();
            }

            return settings;
        }

        /// <summary>
        /// Removes an email recipient from the notification list
        /// </summary>
        public async Task<ContactSettings> RemoveEmailRecipientAsync(string email)
        {
            var settings = await GetOrInitializeContactSettingsAsync();
            var initialCount = settings.EmailRecipients.Count;

            // Remove the email if it exists in the list
            settings.EmailRecipients.RemoveAll(e => e.Equals(email, StringComparison.OrdinalIgnoreCase));

            // Only update if changes were made
            if (settings.EmailRecipients.Count != initialCount)
            {
                settings.UpdatedAt = DateTime.UtcNow;
                _context.ContactSettings.Update(settings);
                await _context.SaveChangesAsync();
            }

            return settings;
        }
    }
}
