/*
 * Language record with a name, a tag of up to 10 characters and a text direction of up to 3
 * characters, defaulting to "ltr".
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenneDex.Entities
{

    public class Language
    {
        [Key]
        public long Id { get; set; }

        [Required]
        [MaxLength(50)]
        [Column("name")]
        public string Name { get; set; } = string.Empty;

        [Required]
        [MaxLength(10)]
        [Column("tag")]
        public string Tag { get; set; } = string.Empty;

        /// <summary>
        /// MaxLength 3 fits "ltr" and "rtl".
        /// </summary>
        [Required]
        [MaxLength(3)]
        [Column("direction")]
        public string Direction { get; set; } = "ltr"; 
    }
}
