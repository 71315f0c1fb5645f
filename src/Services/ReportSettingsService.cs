using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using zenneDex.Data;
using zenneDex.Entities;

namespace zenneDex.Services
{
    /// <summary>
    /// Holds a single settings row; the first row found is used and new rows are created only when
    /// the table is empty.
    /// </summary>
    public class ReportSettingsService
    {
        private readonly DataContext _context;

        public ReportSettingsService(DataContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Fetches the config if it exists, or generates and saves one based on actual Admins in the DB.
        /// </summary>
        public async Task<ReportSettings> GetOrInitializeSettingsAsync()
        {
            var settings = await _context.ReportSettings.FirstOrDefaultAsync();

            // On first use, recipients are every active, undeleted admin, with all four
            // frequencies enabled; an empty list is saved if no admin matches.
            if (settings == null)
            {
                // Scan the Users table for anyone with ROLE_ADMIN and an Active, undeleted account
                var adminEmails = await _context.Users
                    .Where(u => u.Role == Enums.RoleEnum.ROLE_ADMIN && !u.Deleted && u.Active)
                    .Select(u => u.Email)
                    .ToListAsync();

                settings = new ReportSettings
                {
                    AdminEmailList = adminEmails,
                    DailyReports = true,
                    WeeklyReports = true,
                    MonthlyReports = true,
                    YearlyReports = true
                };

                _context.ReportSettings.Add(settings);
                await _context.SaveChangesAsync();
            }

            return settings;
        }

        /// <summary>
        /// Updates the frequency switches or admin email recipients.
        /// </summary>
        public async Task<ReportSettings> UpdateSettingsAsync(ReportSettings updateReq)
        {
            // Calling this first means an update on an empty table still starts from the
            // auto-filled recipient list.
            var existing = await GetOrInitializeSettingsAsync();

            // The four switches are always overwritten, so a request that omits one sets it to
            // false.
            existing.DailyReports = updateReq.DailyReports;
            existing.WeeklyReports = updateReq.WeeklyReports;
            existing.MonthlyReports = updateReq.MonthlyReports;
            existing.YearlyReports = updateReq.YearlyReports;

            // A null list keeps the current recipients, while an empty list clears them; a copy is
            // stored rather than the caller's list.
            if (updateReq.AdminEmailList != null)
            {
                existing.AdminEmailList = new List<string>(updateReq.AdminEmailList);
            }

            await _context.SaveChangesAsync();
            return existing;
        }
    }
}
