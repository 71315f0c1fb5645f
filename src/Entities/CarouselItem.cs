/*
 * Home carousel slide with an optional image, display order, per-language title, description and
 * button text, a redirect link and an on/off status.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace zenneDex.Entities
{
    [Table("carousel_items")]
    public class CarouselItem
    {
        [Column("id")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Column("image_id")]
        public long? ImageId { get; set; }

        /// <summary>
        /// No ForeignKey attribute here; EF Core's naming convention pairs Image with ImageId.
        /// </summary>
        public FileModel? Image { get; set; }

        /// <summary>
        /// Stored as order_index; sorting by this value is left to the queries that read slides.
        /// </summary>
        [Column("order_index")]
        public int Order { get; set; }


        public void SetImage(FileModel file)
        {
            Image = file;
            ImageId = file.Id;
        }

        public List<DynamicValue> Title { get; set; } = new List<DynamicValue>();
        public List<DynamicValue> Description { get; set; } = new List<DynamicValue>();
        public List<DynamicValue> ButtonText { get; set; } = new List<DynamicValue>();

        [Column("redirect_url")]
        public string RedirectUrl { get; set; } = string.Empty;

        /// <summary>
        /// New slides start enabled.
        /// </summary>
        [Column("status")]
        public bool Status { get; set; } = true;
    }
}
