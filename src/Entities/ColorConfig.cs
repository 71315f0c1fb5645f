/*
 * Plain classes with no table of their own; FormElement stores a ColorPricingConfig in its jsonb
 * color_pricing_config column, with free and standard colour lists.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace zenneDex.Entities
{

    public class ColorPricingConfig
    {
        public bool CustomColorsEnabled { get; set; }
        public decimal CustomColorPrice { get; set; }
        public decimal CustomColorDeliveryImpact { get; set; }
        public bool RequiresApprovalForCustom { get; set; }
        public bool ConditionalHiding { get; set; }

        // Structured properties
        public List<ColorConfig> FreeColors { get; set; } = new();
        public List<ColorConfig> StandardColors { get; set; } = new();
    }

    /// <summary>
    /// One colour choice: an id string, per-language label, colour value, and optional price and
    /// delivery impact.
    /// </summary>
    public class ColorConfig
    {
        public string Id { get; set; } = string.Empty;
        public List<DynamicValue> Label { get; set; } = new();
        public string Color { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, so a colour can leave its price and delivery impact unset.
        /// </summary>
        public decimal? Price { get; set; }
        public decimal? DeliveryImpact { get; set; }
    }
}
