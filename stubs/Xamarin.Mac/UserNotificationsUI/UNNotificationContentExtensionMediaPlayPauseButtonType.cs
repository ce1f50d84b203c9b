// Stand-in for macOS (UserNotificationsUI): the namespace the code imports; it calls none of its types.
namespace UserNotificationsUI
{
    public enum UNNotificationContentExtensionMediaPlayPauseButtonType : ulong
    {
        None = 0,
        Default = 1,
        Overlay = 2,
    }
}
