/*
 * Gesture codes start at 1, so the default 0 matches no gesture.
 */
namespace GarroVik
{
    public enum GestureTypeEnum
    {
        Click = 1, //单指单击
        LongClick = 2, //单指长按
        LeftScroll = 3,
        RightScroll = 4,
        UpScroll = 5,
        DownScroll = 6,
    }
}
