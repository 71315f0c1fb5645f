/*
 * Three primitive shapes, box, cylinder and plane, each with a matching lowercase Description.
 */
using System.ComponentModel;

namespace zenneDex.Enums
{
    public enum PrimitiveType
    {

        [Description("box")]
        box,

        [Description("cylinder")]
        cylinder,

        [Description("plane")]
        plane,
    }
}
