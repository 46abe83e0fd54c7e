/*
 * Three cases, numbered 0 to 2 in the order declared.
 */
namespace DravaRo.Client.Views.Modal
{
    public enum ModalLineSelectorType
    {
        Manufacturer,
        Brand,
        Line
    }
}
