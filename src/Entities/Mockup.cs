/*
 * Product mockup: a named design area with design and print dimensions, tied to a customisable
 * product, and pointing to an optional image file and thumbnail file.
 */
using System.Text.Json.Serialization;

namespace zenneDex.Entities
{
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("product_mockups")]
    public class Mockup
    {
        [Column("id")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// null! only silences the nullable warning; a new mockup has a null name until one is set.
        /// </summary>
        [Column("name")]
        public string Name { get; set; } = null!;

        /// <summary>
        /// Design and print sizes are stored separately; units are not stated by this class.
        /// </summary>
        [Column("design_width")]
        public double DesignWidth { get; set; }

        [Column("design_height")]
        public double DesignHeight { get; set; }

        [Column("print_width")]
        public double PrintWidth { get; set; }

        [Column("print_height")]
        public double PrintHeight { get; set; }

        /// <summary>
        /// Foreign key to the owning product, left out of JSON output.
        /// </summary>
        [JsonIgnore]
        [Column("customizable_product_id")]
        public long CustomizableProductId { get; set; }

        [Column("file_id")]
        public long? FileId { get; set; }
        public FileModel? File { get; set; }


        [Column("thumbnail_file_id")]
        public long? ThumbnailFileId { get; set; }
        public FileModel? Thumbnail { get; set; }

        /// <summary>
        /// Creation time in UTC, set by the initialiser on every new instance.
        /// </summary>
        [Column("timestmp")]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    }
}
