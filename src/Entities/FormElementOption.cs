/*
 * One selectable choice of a form element, with a per-language label, stored value, order, a jsonb
 * price config and an optional next step id.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace zenneDex.Entities
{

    [Table("form_element_options")]
    public class FormElementOption
    {
        [Column("id")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Column("form_element_id")]
        public long FormElementId { get; set; }

        /// <summary>
        /// null! only silences the nullable warning; the element stays null until loaded or
        /// assigned.
        /// </summary>
        [JsonIgnore]
        public FormElement FormElement { get; set; } = null!;

        public List<DynamicValue> OptionLabel { get; set; } = new List<DynamicValue>();

        [Column("option_value")]
        public string OptionValue { get; set; } = string.Empty;

        [Column("option_order")]
        public int OptionOrder { get; set; }

        /// <summary>
        /// Initialised to an empty PriceConfig, so a new option never has a null price config.
        /// </summary>
        [Column("price_config", TypeName = "jsonb")]
        public PriceConfig PriceConfig { get; set; } = new PriceConfig();

        [Column("timestmp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// A bare id with no navigation property; null means the option names no following step.
        /// </summary>
        [Column("next_step_id")]
        public long? NextStepId { get; set; }


        public FormElementOption()
        {
            // Stamps creation time in UTC; loaded rows overwrite it.
            Timestamp = DateTime.UtcNow;
        }
    }
}
