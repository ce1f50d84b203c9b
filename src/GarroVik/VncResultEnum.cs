/*
 * Three values, 0 to 2, with None as the zero default.
 */
namespace GarroVik
{
    public enum VncResultEnum
    {
        None,
        RecvImage,
        StopVnc
    }
}
