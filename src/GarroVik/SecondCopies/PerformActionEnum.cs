/*
 * Device actions with codes 0 to 10; None is 0 and the default, and the others name system keys
 * and screen actions.
 */
namespace GarroVik
{
    public enum PerformActionEnum
    {
        None = 0,
        Back = 1,
        Home = 2,
        TaskList = 3,
        Volumn_Down = 4,
        Volumn_Up = 5,
        Restart = 6,
        ScrollDown = 7,
        ScrollUp = 8,
        DeblockingScreen = 9,
        LockScreen = 10,
    }
}
