/// <summary>
/// Event kinds, each with a readable label in a Description attribute, except IDLE, which has none.
/// </summary>
public enum Action
{
    IDLE,

    [System.ComponentModel.Description("New Product Created")]
    NEW_PRODUCT_CREATED,

    [System.ComponentModel.Description("New Customizable Product Created")]
    NEW_CUSTOMIZABLE_PRODUCT_CREATED,

    [System.ComponentModel.Description("New Offer Added")]
    NEW_OFFER_ADDED,

    [System.ComponentModel.Description("Offer Expired")]
    OFFER_EXPIRED,
}
