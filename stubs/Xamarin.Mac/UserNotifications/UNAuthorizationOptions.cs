// Stand-in for macOS (UserNotifications): the namespace the code imports; it calls none of its types.
using System;

namespace UserNotifications
{
    [Flags]
    public enum UNAuthorizationOptions : ulong
    {
        None = 0,
        Badge = 1,
        Sound = 2,
        Alert = 4,
    }
}
