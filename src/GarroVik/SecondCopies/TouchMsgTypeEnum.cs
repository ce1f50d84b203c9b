/*
 * Numbers touch phases 1 to 3 and six touch message field keys 1 to 6. Zero names neither.
 */
namespace GarroVik
{
    public enum TouchEventTypeEnum : int
    {
        Press = 1,
        Update = 2,
        Release = 3,
    }

    public enum TouchMsgTypeEnum : int
    {
        TouchKind = 1,
        TouchId = 2,
        TouchX = 3,
        TouchY = 4,
        TouchKeepCs = 5,
        TouchPressure = 6,
    }
}
