/*
 * Site branding record holding colour strings, platform name and email, and optional logo and
 * favicon files. Each file is held as a navigation plus a foreign-key id, and the helper setters
 * keep the two in step.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace zenneDex.Entities
{
    [Table("branding_colors")]
    public class BrandingColor
    {

        [Column("id")]
        public long  Id { get; set; }

        /// <summary>
        /// Declared nullable but initialised to empty strings, so a new record has "" rather than
        /// null in each colour.
        /// </summary>
        [Column("primary_color")]
        public string? PrimaryColor { get; set; } = "";

        [Column("secondary_color")]
        public string? SecondaryColor { get; set; } = "";

        [Column("accent_color")]
        public string? AccentColor { get; set; } = "";

        [Column("button_color")]
        public string? ButtonColor { get; set; } = "";

        [Column("header_color")]
        public string? HeaderColor { get; set; } = "";

        [Column("platform_name")]
        public string PlatformName { get; set; } = "";

        [Column("platform_email")]
        public string PlatformEmail { get; set; } = "";

        /// <summary>
        /// The raw ids are left out of JSON output; a serialised record shows only the Logo and
        /// Favicon objects, when they are loaded.
        /// </summary>
        [JsonIgnore]
        [Column("logo_id")]
        public long? LogoId { get; set; }

        [ForeignKey("LogoId")]
        public FileModel? Logo { get; set; }

        [JsonIgnore]
        [Column("favicon_id")]
        public long? FaviconId { get; set; }

        [ForeignKey("FaviconId")]
        public FileModel? Favicon { get; set; }


        // Helper methods for working with files
        public void SetLogo(FileModel file)
        {
            // Assigning only Logo would leave LogoId at its old value until the context fixes it
            // up; setting both keeps the object consistent at once.
            Logo = file;
            LogoId = file.Id;
        }

        public void SetFavicon(FileModel file)
        {
            // Same pairing as SetLogo; a null file throws when file.Id is read.
            Favicon = file;
            FaviconId = file.Id;
        }

    }

}
