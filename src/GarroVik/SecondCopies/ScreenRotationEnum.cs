/*
 * Four implicit values, 0 to 3, with Normal as the zero default.
 */
namespace GarroVik
{
    public enum ScreenRotationEnum
    {
        Normal,
        Left,
        Bottom,
        Right
    }
}
