/*
 * Docking positions: None is the zero default, followed by Top and Bottom.
 */
namespace GarroVik
{
    public enum DockModeEnum
    {
        None = 0,
        Top = 1,
        Bottom = 2
    }
}
