/*
 * Six states from RECEIVED to OUT, numbered 0 to 5 in declared order, each with a Description that
 * repeats its own name.
 */
using System.ComponentModel;

namespace zenneDex.Enums
{
    public enum states
    {

        [Description("RECEIVED")]
        RECEIVED,

        [Description("DELIVERED")]
        DELIVERED,

        [Description("READ")]
        READ,

        [Description("WAITING")]
        WAITING,

        [Description("SENDING")]
        SENDING,

        [Description("OUT")]
        OUT,
    }
}
