/*
 * Product kinds numbered 1 to 3, so the default value 0 names none.
 */
namespace zenneDex.Enums
{
    public enum ProductTypeEnum
    {
        Sellable = 1,
        Customizable = 2,
        Both = 3
    }
}
