/*
 * Offline 0 and Online 1 are implicit, and Unknown is explicitly 255.
 */
namespace System
{
    public enum PowerLineStatus
    {
        Offline,
        Online,
        Unknown = 255, // 0x000000FF
    }
}
