/*
 * Report periods from DAILY to RANDOM, numbered 0 to 4, each with a Description equal to its own
 * name.
 */
using System.ComponentModel;

namespace zenneDex.Enums
{
    public enum ReportDateEum
    {
        [Description("DAILY")]
        DAILY,

        [Description("WEEKLY")]
        WEEKLY,

        [Description("MONTHLY")]
        MONTHLY,

        [Description("YEARLY")]
        YEARLY,

        [Description("RANDOM")]
        RANDOM,
    }
}
