/*
 * Tells left, right and other mouse-button presses apart; left is zero.
 */
namespace GarroVik
{
    public enum MouseDownType
    {
        LeftMouseDown = 0,
        RightMouseDown = 1,
        OtherMouseDown = 2
    }
}
