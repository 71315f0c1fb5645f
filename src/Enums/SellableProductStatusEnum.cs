/*
 * Stock states for sellable products, numbered 0 to 2 in declared order.
 */
namespace zenneDex.Enums
{
    public enum SellableProductStatusEnum
    {
        Active,
        Out_Of_Stock,
        Discontinued
    }
}
