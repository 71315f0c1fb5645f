/*
 * Form input kinds with explicit numbers, and 1 is skipped: Text is 0 and TextArea is 2, and the
 * controller sends these names, not the numbers.
 */
namespace zenneDex.Enums
{
    public enum InputTypeEnum
    {
        Text = 0,
        TextArea = 2,
        Number = 3,
        Email = 4,
        Phone = 5,
        Dropdown = 6,
        Radio = 7,
        Checkbox = 8,
        MultiSelect = 9,
        DatePicker = 10,
        FileUpload = 11,
        ColorPicker = 12,
        RangeSlider = 13,
        Toggle = 14
    }
}
