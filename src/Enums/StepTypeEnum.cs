/*
 * Step kinds numbered 1 to 5, so the default value 0 names no step.
 */
namespace zenneDex.Enums
{
    public enum StepTypeEnum
    {

        Custom = 1,
        Payment = 2,
        ColorSelection = 3,
        Canvas = 4,
        Shipping = 5,


    }
}
