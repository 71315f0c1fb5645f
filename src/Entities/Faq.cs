/*
 * FAQ entry in faqs holding the question and answer twice: as required English and Arabic columns
 * and as per-language DynamicValue lists. Nothing in the class keeps the two forms in step.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenneDex.Entities
{

    [Table("faqs")]
    public class Faq
    {
        [Key]
        [Column("id")]
        public int Id { get; set; }

        /// <summary>
        /// Required applies to validation; the empty-string initialiser satisfies non-null but
        /// fails a Required check.
        /// </summary>
        [Column("question_en")]
        [Required]
        public string QuestionEN { get; set; } = string.Empty;

        [Column("question_ar")]
        [Required]
        public string QuestionAR { get; set; } = string.Empty;

        [Column("answer_en")]
        [Required]
        public string AnswerEN { get; set; } = string.Empty;

        [Column("answer_ar")]
        [Required]
        public string AnswerAR { get; set; } = string.Empty;

        [Column("created_at")]
        public DateTime CreatedAt { get; set; }

        [Column("updated_at")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// New entries start active.
        /// </summary>
        [Column("is_active")]
        public bool Active { get; set; } = true;

        public List<DynamicValue> Question { get; set; } = new List<DynamicValue>();
        public List<DynamicValue> Answer { get; set; } = new List<DynamicValue>();

        public Faq()
        {
            // Two separate UtcNow reads, so the two timestamps can differ by a tick.
            CreatedAt = DateTime.UtcNow;
            UpdatedAt = DateTime.UtcNow;
        }
    }
}
