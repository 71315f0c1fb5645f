/*
 * Currency entry keyed by its code, with English and Arabic names, a symbol and a default flag;
 * the wrapper deserialises a JSON document that lists currencies.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace zenneDex.Entities
{
    public class Currency
    {
        [Key]
        public string Code { get; set; } = string.Empty;

        /// <summary>
        /// JSON uses snake_case names for the two name fields; other properties keep their C#
        /// names.
        /// </summary>
        [JsonPropertyName("english_name")]
        public string EnglishName { get; set; } = string.Empty;

        [JsonPropertyName("arabic_name")]
        public string ArabicName { get; set; } = string.Empty;

        public string Symbol { get; set; } = string.Empty;

        /// <summary>
        /// Indicates whether this is the default currency
        /// </summary>
        public bool IsDefault { get; set; } = false;
    }

    /// <summary>
    /// Holds the deserialised Currencies list.
    /// </summary>
    public class CurrencyJsonWrapper
    {
        public List<Currency> Currencies { get; set; }
    }
}
