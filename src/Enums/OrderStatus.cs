/*
 * Order states from PENDING to REFUNDED, each with a Description equal to its own name; without
 * explicit values they take 0 to 6.
 */
using System.ComponentModel;

namespace zenneDex.Enums
{
    public enum OrderStatus
    {
        [Description("PENDING")]
        PENDING,

        [Description("PAID")]
        PAID,

        [Description("PROCESSING")]
        PROCESSING,

        [Description("SHIPPED")]
        SHIPPED,

        [Description("COMPLETED")]
        COMPLETED,

        [Description("CANCELLED")]
        CANCELLED,

        [Description("REFUNDED")]
        REFUNDED
    }
}
