/*
 * Customization lifecycle states numbered from 1, so the default value 0 names no state.
 */
namespace zenneDex.Enums
{
    public enum CustomizationStatusEnum
    {
        InProgress = 1,
        Completed = 2,
        Ordered = 3,
        Cancelled = 4
    }
}
