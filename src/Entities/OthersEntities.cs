/*
 * Defines three small records: revoked tokens with their revocation time and optional expiry, a
 * single-row store of credentials and endpoint strings for external login, AI, payment, shipping
 * and messaging services, and report toggles with a list of admin email addresses.
 */
using zenneDex.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenneDex.Entities;

public class RevokedToken
{
    public int Id { get; set; }
    /// <summary>
    /// Token holds the full token string; nothing in this class limits its length or makes it
    /// unique.
    /// </summary>
    public string Token { get; set; } = string.Empty;
    public DateTime RevokedAt { get; set; }
    public DateTime? ExpiresAt { get; set; } // optional: set when refresh token expires
}

/// <summary>
/// Every setting starts as an empty string, so a new instance holds no null values.
/// </summary>
[Table("oauth_settings")]
public class OAuthSettings
{
    [Key]
    [Column("id")]
    public long Id { get; set; } = 1; // Single-row settings

    /// <summary>
    /// Each id, secret, key, user name or password column belongs to one external service, and this
    /// table stores the values as strings.
    /// </summary>
    [Column("google_client_id")]
    public string GoogleClientId { get; set; } = "";

    [Column("google_client_secret")]
    public string GoogleClientSecret { get; set; } = "";

    [Column("facebook_app_id")]
    public string FacebookAppId { get; set; } = "";

    [Column("facebook_app_secret")]
    public string FacebookAppSecret { get; set; } = "";

    [Column("instagram_app_id")]
    public string InstagramAppId { get; set; } = "";

    [Column("instagram_app_secret")]
    public string InstagramAppSecret { get; set; } = "";

    [Column("linkedin_client_id")]
    public string LinkedInClientId { get; set; } = "";

    [Column("linkedin_client_secret")]
    public string LinkedInClientSecret { get; set; } = "";

    [Column("ai_api_key")]
    public string AIApiKey { get; set; } = "";

    [Column("canva_key")]
    public string CanvaKey { get; set; } = "";

    [Column("thawani_root")]
    public string ThawaniRoot { get; set; } = "";

    [Column("thawani_checkout_model_url")]
    public string ThawaniCheckoutModelUrl { get; set; } = "";

    [Column("thawani_api_key")]
    public string ThawaniApiKey { get; set; } = "";

    [Column("thawani_public_key")]
    public string ThawaniPublicKey { get; set; } = "";

    [Column("assiyad_express_user_name")]
    public string AssiadExpressUserName { get; set; } = "";

    [Column("assiyad_express_password")]
    public string AssiadExpressPassword { get; set; } = "";

    [Column("twilio_account_sid")]
    public string TwilioAccountSid { get; set; } = "";

    [Column("twilio_auth_token")]
    public string TwilioAuthToken { get; set; } = "";

    [Column("twilio_phone_number")]
    public string TwilioPhoneNumber { get; set; } = "";

    [Column("twilio_shippment_template")]
    public string TwilioShippmentTemplate { get; set; } = "";

    /// <summary>
    /// UpdatedAt is set only at construction; nothing in this class refreshes it when a setting
    /// changes.
    /// </summary>
    [Column("updated_at")]
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// All four report frequencies are on by default and the recipient list starts empty, not null; Id
/// has no attributes, so EF treats it as the key by naming convention.
/// </summary>
public class ReportSettings
{
    public int Id { get; set; }
    public bool DailyReports { get; set; } = true;
    public bool WeeklyReports { get; set; } = true;
    public bool MonthlyReports { get; set; } = true;
    public bool YearlyReports { get; set; } = true;
    public List<string> AdminEmailList { get; set; } = new();
}
