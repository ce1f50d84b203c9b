/*
 * Pasteboard content kinds with fixed codes; Text is 0 and the default.
 */
namespace GarroVik
{
    public enum PasteboardDataType
    {
        Text = 0,
        Image = 1,
    }
}
