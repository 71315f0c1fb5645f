/*
 * Blog post record in the blog_posts table, with an optional image file and per-language title and
 * content lists; a new post is stamped with UTC times, author "Admin" and published on.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace zenneDex.Entities
{


    [Table("blog_posts")]
    public class Blog
    {
        [Key]
        [Column("id")]
        public int Id { get; set; }

        [Column("image_id")]
        public long? ImageId { get; set; }

        [ForeignKey("ImageId")]
        public FileModel Image { get; set; }

        [Column("created_at")]
        public DateTime CreatedAt { get; set; }

        [Column("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [Column("author")]
        public string Author { get; set; } = string.Empty;

        [Column("published")]
        public bool Published { get; set; } = true;

        /// <summary>
        /// Each list entry pairs a text with a language tag, so one post holds its title and
        /// content in several languages.
        /// </summary>
        public List<DynamicValue> TitleDynamic { get; set; } = new List<DynamicValue>();
        public List<DynamicValue> ContentDynamic { get; set; } = new List<DynamicValue>();

        public Blog()
        {
            // Two separate UtcNow reads, so CreatedAt and UpdatedAt can differ by a tick on a new
            // post.
            CreatedAt = DateTime.UtcNow;
            UpdatedAt = DateTime.UtcNow;
            // The constructor body runs after the property initializers, so "Admin" replaces the
            // empty-string initializer.
            Author = "Admin";
        }

        public void SetImage(FileModel file)
        {
            // Sets the navigation and the foreign key together; a null file throws when file.Id is
            // read.
            Image = file;
            ImageId = file.Id;
        }
    }

}
