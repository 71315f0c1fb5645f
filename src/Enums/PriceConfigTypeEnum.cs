namespace zenneDex.Enums
{
    /// <summary>
    /// NONE is last, so the default value 0 is FIXED_Per_OPTION, not NONE.
    /// </summary>
    public enum PriceConfigTypeEnum
    {
        FIXED_Per_OPTION,   // Fixed price for this specific option
        COLOR_PRICING,      // Price varies by color
        PER_ITEM,
        NONE
    }
}
