/*
 * Two enum values, each carrying a display label in a Description attribute.
 */
using System.ComponentModel;

namespace zenneDex.Enums
{
    public enum Gendre
    {
        [Description("ذكر")]
        MALE,

        [Description("انثى")]
        FEMALE,
    }
}
