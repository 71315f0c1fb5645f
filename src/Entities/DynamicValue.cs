/*
 * One localised text value with its language tag and a database-generated id; other entities keep
 * lists of these for multilingual fields.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace zenneDex.Entities
{

    [Table("dynamic_values")]
    public class DynamicValue
    {
        [Column("id")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Column("value")]
        public string Value { get; set; } = string.Empty;

        [Column("language_tag")]
        public string LanguageTag { get; set; } = string.Empty;
    }
}
