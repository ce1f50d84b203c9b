/*
 * Choices for closing notifications; the members are indexes 0 to 5, not the numbers in their
 * names.
 */
namespace GarroVik
{
    public enum CloseNotifyTimeEnum
    {
        t5 = 0,
        t7,
        t15,
        t30,
        t60,
        Never,
    }
}
