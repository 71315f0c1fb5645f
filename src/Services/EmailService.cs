/*
 * Reads SMTP host, port and credentials from configuration once at construction, then sends one
 * report email per call. Each call builds a MIME message whose subject depends on the report type,
 * reuses that subject in the HTML body and attachment name, attaches the given PDF bytes, and
 * delivers it over a STARTTLS connection. Send failures are only written to the console and not
 * rethrown, so callers cannot tell whether the mail went out.
 */
using MailKit.Net.Smtp;
using MimeKit;
using zenneDex.Enums;

namespace zenneDex.Services
{
    public class EmailService
    {
        // --- DIRECT SMTP CONFIG ---
        private readonly string _host;
        private readonly int _port;
        private readonly string _username;
        private readonly string _password;

        public EmailService(IConfiguration configuration)
        {
            _host = configuration["Smtp:Host"]!;
            // int.Parse throws if Smtp:Port is absent or not numeric, so a bad port fails
            // construction rather than sending.
            _port = int.Parse(configuration["Smtp:Port"]!);
            _username = configuration["Smtp:Username"]!;
            _password = configuration["Smtp:Password"]!;
        }

        public async Task SendReportEmailAsync(byte[] pdfFile, ReportDateEum reportType, string adminEmail)
        {
            var message = new MimeMessage();
            // The SMTP login name also serves as the sender address.
            message.From.Add(new MailboxAddress("Print Dashboard", _username));
            message.To.Add(new MailboxAddress("Admin", adminEmail));

            // Determine Subject based on report type
            message.Subject = reportType switch
            {
                ReportDateEum.DAILY => "Daily print report",
                ReportDateEum.WEEKLY => "Weekly print report",
                ReportDateEum.MONTHLY => "Monthly print report",
                ReportDateEum.YEARLY => "Yearly print report",
                _ => "Print dashboard report"
            };

            var bodyBuilder = new BodyBuilder
            {
                HtmlBody = $@"
                <h2 style='color: #2e6c80;'>{message.Subject}</h2>
                <p>Hello Admin,</p>
                <p>Please find attached the requested statistics report for the Print Dashboard.</p>
                <br>
                <p>Best Regards,<br>Automated Reporting System</p>"
            };

            // Attach the PDF byte array
            string fileName = $"{message.Subject.Replace(" ", "_")}_{DateTime.Now:yyyyMMdd}.pdf";
            // The attachment is named from the subject with spaces turned into underscores plus
            // the local date, so a WEEKLY report becomes "Weekly_print_report_yyyyMMdd.pdf".
            bodyBuilder.Attachments.Add(fileName, pdfFile, new ContentType("application", "pdf"));

            // Must follow adding the attachment, because the body is built from the builder's
            // current contents.
            message.Body = bodyBuilder.ToMessageBody();

            using var client = new SmtpClient();
            try
            {
                await client.ConnectAsync(_host, _port, MailKit.Security.SecureSocketOptions.StartTls);
                await client.AuthenticateAsync(_username, _password);
                await client.SendAsync(message);
            }
            catch (Exception ex)
            {
                // Only the message text is logged; the task still completes normally.
                Console.WriteLine($"Email Error: {ex.Message}");
            }
            finally
            {
                // Runs on success and failure alike, before the client is disposed.
                await client.DisconnectAsync(true);
            }
        }
    }
}
