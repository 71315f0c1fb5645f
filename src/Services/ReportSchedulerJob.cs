/*
 * Runs as a Quartz job that sends a periodic stats report by email. The ReportType value in the
 * job data chooses daily, weekly, monthly or yearly. The job then reads the admin report settings
 * and stops if that frequency is switched off or the email list is empty. Otherwise it asks
 * StatsService to build and send the report to each address in turn.
 */
using Quartz;
using zenneDex.Services;
using Microsoft.Extensions.DependencyInjection;
using zenneDex.Enums;

namespace zenneDex.Services
{
    public class ReportSchedulerJob : IJob
    {
        private readonly IServiceProvider _serviceProvider;

        public ReportSchedulerJob(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            // 1. Get the report type from the job data
            var reportTypeStr = context.MergedJobDataMap.GetString("ReportType");

            // A missing or unrecognised ReportType ends the job silently, with no log entry. The
            // match is case-sensitive. A numeric string also parses, and one that names no member
            // falls to the default case and is treated as disabled.
            if (!Enum.TryParse<ReportDateEum>(reportTypeStr, out var reportType))
                return;

            // Services are resolved from a new scope on each run, because the job holds only the
            // root provider. The scope and everything resolved from it are disposed when the run
            // ends.
            using (var scope = _serviceProvider.CreateScope())
            {
                // 2. Resolve Services
                var reportSettingsService = scope.ServiceProvider.GetRequiredService<ReportSettingsService>();
                var statsService = scope.ServiceProvider.GetRequiredService<StatsService>();
                var logger = scope.ServiceProvider.GetRequiredService<ILogger<ReportSchedulerJob>>();

                // 3. Retrieve Admin Reports Settings directly from the table
                var settings = await reportSettingsService.GetOrInitializeSettingsAsync();

                // 4. Check if this specific report frequency is enabled by the admin
                bool isEnabled = reportType switch
                {
                    ReportDateEum.DAILY => settings.DailyReports,
                    ReportDateEum.WEEKLY => settings.WeeklyReports,
                    ReportDateEum.MONTHLY => settings.MonthlyReports,
                    ReportDateEum.YEARLY => settings.YearlyReports,
                    _ => false
                };

                if (!isEnabled)
                {
                    logger.LogInformation("{Type} reports are disabled in Admin Settings. Skipping.", reportType);
                    return;
                }

                // 5. Iterate over the configured email list (AdminEmailList)
                if (settings.AdminEmailList == null || !settings.AdminEmailList.Any())
                {
                    logger.LogWarning("The Admin Email List is empty. No {Type} reports sent.", reportType);
                    return;
                }

                foreach (var email in settings.AdminEmailList)
                {
                    // Each address has its own try block, so one failed send is logged and the
                    // remaining addresses still get the report.
                    try
                    {
                        // Process stats and send email to every address in the list
                        await statsService.ProcessAndSendReport(reportType, email);
                        logger.LogInformation("Successfully sent {Type} report to {Email}", reportType, email);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Failed to send {Type} report to {Email}", reportType, email);
                    }
                }
            }
        }
    }
}
