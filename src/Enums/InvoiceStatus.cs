/*
 * Invoice states whose Description labels repeat each member's name; declaration order numbers
 * them 0 to 3.
 */
using System.ComponentModel;

namespace zenneDex.Enums
{
    public enum InvoiceStatus
    {
        [Description("SUBMITTED")]
        SUBMITTED,

        [Description("PAID")]
        PAID,

        [Description("REJECTED")]
        REJECTED,

        [Description("REFUNDED")]
        REFUNDED,
    }
}
