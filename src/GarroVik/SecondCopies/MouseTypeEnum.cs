/*
 * Pointer input kinds 0 to 4, from mouse buttons to touches.
 */
namespace GarroVik
{
    public enum MouseTypeEnum
    {
        LeftMouse = 0,
        RightMouse = 1,
        MiddleMouse = 2,
        ScrollWheel = 3,
        Touches = 4,
    }
}
