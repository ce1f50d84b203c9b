/*
 * Press starts at 1, so Update, Release and ScrollWheel take 2 to 4.
 */
namespace GarroVik
{
    public enum TouchEventTypeEnum
    {
        Press = 1,
        Update,
        Release,
        ScrollWheel
    }
}
