/*
 * Customisable product with per-language names and descriptions, pricing, ordering limits,
 * delivery days and a category. It links to configuration steps, mockups, texture slots and up to
 * three files, and keeps quantity pricing and 3D settings in jsonb columns. A new product starts
 * unarchived with a minimum order of 1, 7 delivery days and a UTC timestamp.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace zenneDex.Entities
{
    [Table("customizable_products")]

    public class CustomizableProduct
    {
        [Column("id")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public List<DynamicValue> Names { get; set; } = new List<DynamicValue>();

        public List<DynamicValue> Descriptions { get; set; } = new List<DynamicValue>();

        [Column("base_price")]
        public decimal BasePrice { get; set; }

        [Column("is_canvas_enabled")]
        public bool IsCanvasEnabled { get; set; }

        [Column("minimum_order_quantity")]
        public int MinimumOrderQuantity { get; set; }

        [Column("base_delivery_days")]
        public int BaseDeliveryDays { get; set; }

        [Column("category_id")]
        public long CategoryId { get; set; }

        /// <summary>
        /// null! only silences the nullable warning; the value stays null until the category is
        /// loaded or assigned.
        /// </summary>
        [JsonIgnore]
        public ProductCategory Category { get; set; } = null!;

        // Supported from npgsql
        [Column("quantity_pricing_config", TypeName = "jsonb")]
        public QuantityPricingConfig? QuantityPricingConfig { get; set; }

        [Column("archive")]
        public bool Archive { get; set; }

        [Column("unit_weight")]
        public decimal? UnitWeight { get; set; }

        /// <summary>
        /// Nullable yet initialised to an empty list, so a new product has no allowed quantities
        /// rather than null.
        /// </summary>
        [Column("allowed_quantities", TypeName = "jsonb")]
        public List<decimal>? AllowedQuantities { get; set; } = new();


        [Column("image_id")]
        public long? ImageId { get; set; }

        public FileModel? Image { get; set; }

        [Column("timestmp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Steps are left out of JSON output, so a serialised product does not carry its step tree.
        /// </summary>
        [JsonIgnore]
        public ICollection<Step> Steps { get; set; } = new List<Step>();

        /// <summary>
        /// Nullable flags: null is distinct from false for both the 3D preview and branching
        /// settings.
        /// </summary>
        [Column("has_3d_preview")]
        public bool? Has3DPreview { get; set; }

        [Column("three_d_config", TypeName = "jsonb")]
        public ThreeDConfig? ThreeDConfig { get; set; }

        [Column("is_branching_enabled")]
        public bool? IsBranchingEnabled { get; set; } = false;

        [Column("uv_map_image_id")]
        public long? UvMapImageId { get; set; }
        public FileModel? UvMapImage { get; set; }

        [Column("three_d_model_file_id")]
        public long? ThreeDModelFileId { get; set; }
        public FileModel? ThreeDModelFile { get; set; }

        /// <summary>
        /// Sets defaults a bare new product gets; values read back from the database overwrite
        /// them.
        /// </summary>
        public CustomizableProduct()
        {
            Timestamp = DateTime.UtcNow;
            Archive = false;
            MinimumOrderQuantity = 1;
            BaseDeliveryDays = 7;
        }

        // Helper method for working with files
        public void SetImage(FileModel file)
        {
            // Sets the navigation and the foreign key together; a null file throws when file.Id is
            // read.
            Image = file;
            ImageId = file.Id;
        }

        /// <summary>
        /// Mockup carries a CustomizableProductId column, which EF Core's convention matches to
        /// this collection.
        /// </summary>
        public List<Mockup> Mockups { get; set; } = new();
        public List<TextureSlot> TextureSlots { get; set; } = new();
    }
}
