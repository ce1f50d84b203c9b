/*
 * Five encoding choices numbered 0 to 4, with Ascii as the default.
 */
namespace GarroVik
{
    public enum TextEncodings
    {
        Ascii,
        UTF_16,
        UTF_16BE,
        UTF8,
        GB2312
    }
}
