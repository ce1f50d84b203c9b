// Stand-in for macOS (Foundation): NSUserNotification and its center. Delivering one shows it on
// this host's screen: one line on stderr (AppKit.HostScreen).

namespace Foundation
{
    [Register("NSUserNotification", true)]
    public class NSUserNotification : NSObject
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string InformativeText { get; set; }
        public string SoundName { get; set; }
    }

    [Register("NSUserNotificationCenter", true)]
    public class NSUserNotificationCenter : NSObject
    {
        public static NSUserNotificationCenter DefaultUserNotificationCenter { get; } = new NSUserNotificationCenter();

        public void DeliverNotification(NSUserNotification notification)
        {
            AppKit.HostScreen.Notification(notification.Title, notification.Subtitle, notification.InformativeText);
        }
    }
}
