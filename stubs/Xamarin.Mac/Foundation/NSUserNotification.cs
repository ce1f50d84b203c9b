// Stand-in for macOS (Foundation): NSUserNotification and its center. Delivering one shows it on
// this host's screen: one line on stderr (AppKit.HostScreen), and it is kept as delivered.
using System.Collections.Generic;

namespace Foundation
{
    [Register("NSUserNotification", true)]
    public class NSUserNotification : NSObject
    {
        public static NSString NSUserNotificationDefaultSoundName { get; } = new NSString("DefaultSoundName");

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string InformativeText { get; set; }
        public string SoundName { get; set; }
        public string Identifier { get; set; }
        public NSDictionary UserInfo { get; set; }
        public NSDate DeliveryDate { get; internal set; }
        public bool Presented { get; internal set; }
    }

    [Register("NSUserNotificationCenter", true)]
    public class NSUserNotificationCenter : NSObject
    {
        readonly List<NSUserNotification> delivered = new List<NSUserNotification>();

        public static NSUserNotificationCenter DefaultUserNotificationCenter { get; } = new NSUserNotificationCenter();

        public NSUserNotification[] DeliveredNotifications { get { lock (delivered) return delivered.ToArray(); } }

        public void DeliverNotification(NSUserNotification notification)
        {
            notification.DeliveryDate = NSDate.Now;
            notification.Presented = true;
            lock (delivered) delivered.Add(notification);
            AppKit.HostScreen.Notification(notification.Title, notification.Subtitle, notification.InformativeText);
        }

        public void RemoveDeliveredNotification(NSUserNotification notification) { lock (delivered) delivered.Remove(notification); }
        public void RemoveAllDeliveredNotifications() { lock (delivered) delivered.Clear(); }
    }
}
