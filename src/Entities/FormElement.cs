/*
 * One input field inside a configuration step: label, field name, input type, order, default,
 * validation and placeholder text. It can carry a price configuration type plus colour and
 * quantity pricing in jsonb columns, and owns a list of options.
 */
using zenneDex.Enums;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace zenneDex.Entities
{

    [Table("form_elements")]
    public class FormElement
    {
        [Column("id")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Column("step_id")]
        public long StepId { get; set; }

        /// <summary>
        /// null! only silences the nullable warning; the step stays null until loaded or assigned.
        /// </summary>
        [JsonIgnore]
        public Step Step { get; set; } = null!;

        public List<DynamicValue> Label { get; set; } = new List<DynamicValue>();

        [Column("field_name")]
        public string FieldName { get; set; } = string.Empty;

        /// <summary>
        /// Stored through the enum type, so adding or reordering enum members affects what stored
        /// values mean.
        /// </summary>
        [Column("input_type")]
        public InputTypeEnum InputType { get; set; }

        [Column("is_required")]
        public bool IsRequired { get; set; }

        /// <summary>
        /// Position of the element within its step; ordering is up to the code that reads elements.
        /// </summary>
        [Column("element_order")]
        public int ElementOrder { get; set; }

        [Column("default_value")]
        public string? DefaultValue { get; set; }

        [Column("validation_rules")]
        public string? ValidationRules { get; set; }

        [Column("placeholder")]
        public string? Placeholder { get; set; }

        [Column("price_config_type")]
        public PriceConfigTypeEnum? PriceConfigType { get; set; }

        /// <summary>
        /// Both pricing configs are jsonb and nullable, so an element can carry either, both or
        /// neither.
        /// </summary>
        [Column("color_pricing_config", TypeName = "jsonb")]
        public ColorPricingConfig? ColorPricingConfig { get; set; }

        [Column("quantity_pricing_config", TypeName = "jsonb")]
        public QuantityPricingConfig? QuantityPricingConfig { get; set; }

        [Column("timestmp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Options are left out of JSON output, so a serialised element does not list its choices.
        /// </summary>
        [JsonIgnore]
        public ICollection<FormElementOption> Options { get; set; } = new List<FormElementOption>();

        public FormElement()
        {
            Timestamp = DateTime.UtcNow;
            // Matches the bool default; elements are optional unless set otherwise.
            IsRequired = false;
        }
    }
}
