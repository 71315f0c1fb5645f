/*
 * Account providers from IDE to LINKEDIN, each with an uppercase Description equal to its name,
 * numbered 0 to 4.
 */
using System.ComponentModel;

namespace zenneDex.Enums
{
    public enum Provider
    {
        [Description("IDE")]
        IDE,

        [Description("GOOGLE")]
        GOOGLE,

        [Description("FACEBOOK")]
        FACEBOOK,

        [Description("INSTAGRAM")]
        INSTAGRAM,

        [Description("LINKEDIN")]
        LINKEDIN,
    }
}
