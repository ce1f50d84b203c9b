/*
 * Mouse event kinds with fixed codes 0 to 3.
 */
namespace GarroVik
{
    public enum MouseEventTypeEnum
    {
        MouseDown = 0, 
        MouseUp = 1,
        MouseMove = 2,
        ScrollWheel = 3,
    }
}
