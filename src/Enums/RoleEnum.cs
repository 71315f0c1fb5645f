/*
 * Members carry a ROLE_ prefix, but their Description labels drop it and read ADMIN, USER and
 * SUB_ADMIN.
 */
using System.ComponentModel;

namespace zenneDex.Enums
{
    public enum RoleEnum
    {

        [Description("ADMIN")]
        ROLE_ADMIN,

        [Description("USER")]
        ROLE_USER,

        [Description("SUB_ADMIN")]
        ROLE_SUB_ADMIN,
    }
}
