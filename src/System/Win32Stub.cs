/*
 * Stands in for Windows-style system services on macOS. SystemInformation and WlanMgr return fixed
 * values. SystemEvents declares SystemConfiguration and CoreFoundation bindings and raises managed
 * events: it turns a list of changed dynamic-store keys into a text log raised through PrintLog,
 * and forwards an NSNotification as DisplaySettingsChanged.
 */
using System.Runtime.InteropServices;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace System
{
    public class SystemInformation
    {
        public static PowerStatus PowerStatus
        {
            // Callers get null rather than a status object, so reading any member of the result
            // throws unless they check for null first.
            get { return null; }
        }
    }
}

namespace System.Windows.Forms
{
    [ComVisibleAttribute(true)]
    public class LinkClickedEventArgs : EventArgs
    {
        private string linkText;
        public LinkClickedEventArgs(string linkText)
        {
            // The text is stored exactly as given, null included.
            this.linkText = linkText;
        }

        public string LinkText { get { return linkText; } }
    }
}

namespace System
{
    public class SystemEvents
    {
        [DllImport(
            "/System/Library/Frameworks/SystemConfiguration.framework/SystemConfiguration",
            CharSet = CharSet.Ansi)]

        private static extern IntPtr SCDynamicStoreCreate(
                                                IntPtr allocator,
                                                IntPtr name,
                                                StoreChangedHandler callout,
                                                IntPtr context
                                                );

        [DllImport(
            "/System/Library/Frameworks/SystemConfiguration.framework/SystemConfiguration",
            CharSet = CharSet.Ansi)]

        private static extern bool SCDynamicStoreSetNotificationKeys(
                                                            IntPtr store,
                                                            IntPtr keys,
                                                            IntPtr patterns
                                                            );

        [DllImport(
                "/System/Library/Frameworks/SystemConfiguration.framework/SystemConfiguration",
                CharSet = CharSet.Ansi)]

        private static extern IntPtr CFArrayCreate(
                                        IntPtr allocator,
                                        IntPtr[] values,
                                        IntPtr numValues,
                                        IntPtr callBacks
                                        );

        [DllImport(
                "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
                CharSet = CharSet.Ansi)]

        private static extern IntPtr CFArrayGetCount(IntPtr array);

        [DllImport(
                    "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
                    CharSet = CharSet.Ansi)]

        private static extern IntPtr CFArrayGetValueAtIndex(IntPtr array, IntPtr index);

        /// <summary>
        /// The parameters follow the native store callout: the store handle, a CFArray of changed
        /// key strings, and the context info pointer.
        /// </summary>
        private delegate void StoreChangedHandler(
                                IntPtr store,
                                IntPtr changedKeys,
                                IntPtr info
                                );

        /// <summary>
        /// A delegate handed to native code must stay referenced from managed code; otherwise the
        /// garbage collector can free it while native code may still call it.
        /// </summary>
        private static StoreChangedHandler storeChangedHandler;

        public static event EventHandler DisplaySettingsChanged;
        public static event EventHandler<SystemLogArgs> PrintLog;
        public static event EventHandler<SessionEndingEventArgs> SessionEnding;
        public static event EventHandler<SessionEndedEventArgs> SessionEnded;
        public static event EventHandler<SessionSwitchEventArgs> SessionSwitch;

        protected static void WriteLine(string msg, string prefix = "")
        {
            // If PrintLog has no subscribers, the message is dropped; the null-conditional call
            // keeps an empty event from throwing.
            PrintLog?.Invoke(null, new SystemLogArgs { Msg = msg, Prifex = prefix });
        }

        protected static void StoreChangedCallback(IntPtr store, IntPtr changedKeys, IntPtr info)
        {
            var sb = new System.Text.StringBuilder();
            try
            {
                sb.AppendLine("StoreChangedCallback");
                // CFArrayGetCount returns a pointer-sized CFIndex, so it is bound as IntPtr and
                // widened to long here.
                long cnt = CFArrayGetCount(changedKeys).ToInt64();
                sb.AppendLine("Count : " + cnt.ToString());
                sb.AppendLine("---------------------");

                // For example, with two changed keys the count is 2, and indexes 0 and 1 each add
                // one "Key:" line.
                for (long i = 0; i < cnt; i++)
                {
                    // CFString is toll-free bridged to NSString, so the key handle can be read as
                    // a managed string.
                    string elem = (
                        NSString.FromHandle(CFArrayGetValueAtIndex(changedKeys, new IntPtr(i)))
                    );
                    sb.AppendLine($"Key:{elem}");
                }
            }
            catch (Exception ec)
            {
                // The exception text is added to whatever lines were already built, so the log
                // still shows the keys read before the failure.
                sb.AppendLine("Exception" + ec.ToString());
            }
            WriteLine(sb.ToString());
        }

        protected static void OnDisplaySettingsChanged(NSNotification notification)
        {
            // The notification itself is passed as the sender, so handlers can cast sender to
            // NSNotification to inspect it.
            DisplaySettingsChanged?.Invoke(notification, EventArgs.Empty);
        }
    }

    public class WlanMgr
    {
        public static int GetQuality() {
            // Always reports zero quality; no measurement is taken.
            return 0;
        }
    }
}
