/*
 * Input event kinds; None is 3, so the default 0 means DidChange, not None.
 */
namespace GarroVik
{
    public enum EventTypeEnum
    {
        DidChange = 0,
        KeyDown = 1,
        MouseDown = 2,
        None = 3,
        EndEditing = 4,
        KeyUp = 5,
    }
}
