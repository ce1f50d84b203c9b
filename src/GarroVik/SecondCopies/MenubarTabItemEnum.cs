/*
 * Menubar tabs indexed from 0, with Transfer first.
 */
namespace GarroVik
{
    public enum MenubarTabItemEnum
    {
        Transfer = 0, 
        Notification = 1,
    }
}
