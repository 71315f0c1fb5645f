/*
 * Sellable product categories, numbered 0 to 3 in the order they are declared.
 */
namespace zenneDex.Enums
{
    public enum SellableProductCategoryEnum
    {
        Stationer,
        Books,
        Packaging, 
        MarketingMaterials
    }
}
