/*
 * Two model kinds, primitive and custom, with matching lowercase Description labels.
 */
using System.ComponentModel;

namespace zenneDex.Enums
{
    public enum ModelType
    {
        [Description("primitive")]
        primitive,

        [Description("custom")]
        custom,
    }
}
