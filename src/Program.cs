/*
 * Builds and starts the web API. It registers the PostgreSQL context, controllers, JWT
 * authentication, an S3-compatible storage client, typed HTTP clients, the scoped services and a
 * Quartz report schedule. It then seeds the database and maps the controllers. Services are
 * registered before Build, and seeding runs before Run so the schema exists before the first
 * request. Authentication comes before authorization in the pipeline.
 */
using System.Text.Json.Serialization;
using Amazon.Runtime;
using Amazon.S3;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Quartz;
using zenneDex.Data;
using zenneDex.Enums;
using zenneDex.Interfaces;
using zenneDex.Services;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;

builder.Services.AddDbContext<DataContext>(options =>
    options.UseNpgsql(configuration.GetConnectionString("DefaultConnection"),
        // The jsonb columns hold plain classes (pricing configs, 3D config, UV coordinates).
        npgsql => npgsql.ConfigureDataSource(dataSource => dataSource.EnableDynamicJson())));

// IgnoreCycles skips any reference back to an object already being written, so entities with
// two-way navigations serialize without error.
builder.Services.AddControllers().AddJsonOptions(options =>
    options.JsonSerializerOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles);

// Incoming tokens are checked with the same parameters that TokenService builds from
// configuration.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options => options.TokenValidationParameters = TokenService.ValidationParameters(configuration));
builder.Services.AddAuthorization();

// Created once from the S3Config settings. ForcePathStyle puts the bucket name in the URL path
// instead of the host name.
builder.Services.AddSingleton<IAmazonS3>(_ => new AmazonS3Client(
    new BasicAWSCredentials(configuration["S3Config:AccessKey"], configuration["S3Config:SecretKey"]),
    new AmazonS3Config
    {
        ServiceURL = configuration["S3Config:ServiceUrl"],
        AuthenticationRegion = configuration["S3Config:Region"],
        ForcePathStyle = true
    }));

// Registers IHttpClientFactory for general use; the typed registrations below inject their own
// HttpClient into each of those classes.
builder.Services.AddHttpClient();
builder.Services.AddHttpClient<ThawaniServices>();
builder.Services.AddHttpClient<CalviNopressService>();
builder.Services.AddHttpClient<IGeminiService, GeminiService>();

builder.Services.AddScoped<IFileStorageService, FileStorageService>();
builder.Services.AddScoped<IUserCustomizationService, UserCustomizationService>();
builder.Services.AddScoped<IPaymentService, PaymentService>();
builder.Services.AddScoped<TokenService>();
builder.Services.AddScoped<UserService>();
builder.Services.AddScoped<SubAdminService>();
builder.Services.AddScoped<GoogleOAuthService>();
builder.Services.AddScoped<FacebookOAuthService>();
builder.Services.AddScoped<LinkedInOAuthService>();
builder.Services.AddScoped<InstagramOAuthService>();
builder.Services.AddScoped<OAuthSettingsService>();
builder.Services.AddScoped<ReportSettingsService>();
builder.Services.AddScoped<BlogService>();
builder.Services.AddScoped<FaqService>();
builder.Services.AddScoped<BrandingColorService>();
builder.Services.AddScoped<ContactService>();
builder.Services.AddScoped<CarouselService>();
builder.Services.AddScoped<TranslationService>();
builder.Services.AddScoped<ProductCategoryService>();
builder.Services.AddScoped<ProductService>();
builder.Services.AddScoped<CustomizableProductService>();
builder.Services.AddScoped<StepService>();
builder.Services.AddScoped<StepTemplateService>();
builder.Services.AddScoped<FormElementService>();
builder.Services.AddScoped<FormElementOptionService>();
builder.Services.AddScoped<OfferService>();
builder.Services.AddScoped<OrderService>();
builder.Services.AddScoped<InvoiceService>();
builder.Services.AddScoped<StatsService>();
builder.Services.AddScoped<NotificationService>();
builder.Services.AddScoped<EmailService>();
builder.Services.AddScoped<TwilioService>();
builder.Services.AddScoped<FirebaseNotificationService>();

// One trigger per report period; each run reads the report settings to see whether it is enabled.
builder.Services.AddQuartz(quartz =>
{
    // One durable job that is kept even without triggers of its own. The four triggers below all
    // fire it, each with a different ReportType value in its job data.
    var jobKey = new JobKey(nameof(ReportSchedulerJob));
    quartz.AddJob<ReportSchedulerJob>(jobKey, job => job.StoreDurably());
    // Quartz cron fields are seconds, minutes, hours, day of month, month and day of week. All
    // four triggers fire at 23:55 UTC: daily, on Saturdays, on the last day of each month (L), and
    // on 31 December.
    foreach (var (period, cron) in new[]
             {
                 (ReportDateEum.DAILY, "0 55 23 * * ?"),
                 (ReportDateEum.WEEKLY, "0 55 23 ? * SAT"),
                 (ReportDateEum.MONTHLY, "0 55 23 L * ?"),
                 (ReportDateEum.YEARLY, "0 55 23 31 12 ?")
             })
    {
        quartz.AddTrigger(trigger => trigger.ForJob(jobKey).WithIdentity($"{period}Report")
            .UsingJobData("ReportType", period.ToString()).WithCronSchedule(cron, cron => cron.InTimeZone(TimeZoneInfo.Utc)));
    }
});
// On shutdown, a report job that is already running may finish.
builder.Services.AddQuartzHostedService(options => options.WaitForJobsToComplete = true);

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    // Disposing the scope after seeding releases its DataContext.
    await DataSeeder.SeedAsync(scope.ServiceProvider);
}

app.UseStaticFiles();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();
