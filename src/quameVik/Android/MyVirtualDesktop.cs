using System;
using AppKit;
using Foundation;

namespace quameVik.Android
{
    /// <summary>
    /// The desktop's screens: ScreenChanged is raised when macOS reports that the screens or their
    /// arrangement changed (NSApplication's screen parameters notification).
    /// </summary>
    public static class MyVirtualDesktop
    {
        public static event EventHandler ScreenChanged;

        static MyVirtualDesktop()
        {
            NSNotificationCenter.DefaultCenter.AddObserver(NSApplication.DidChangeScreenParametersNotification, notification =>
            {
                ScreenChanged?.Invoke(null, EventArgs.Empty);
            });
        }
    }
}
