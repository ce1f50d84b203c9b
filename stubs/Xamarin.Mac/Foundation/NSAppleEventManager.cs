// Stand-in for macOS (Foundation): NSAppleEventManager and NSAppleEventDescriptor. Handlers are
// registered as on macOS; this host has no other application to send Apple events (such as a
// browser opening the app's URL scheme), so none arrive.
using System.Collections.Generic;
using ObjCRuntime;

namespace Foundation
{
    public enum AEEventClass : uint
    {
        AppleEvent = 0x61657674,  // 'aevt'
        Internet = 0x4755524c,    // 'GURL'
    }

    public enum AEEventID : uint
    {
        OpenApplication = 0x6f617070,   // 'oapp'
        ReopenApplication = 0x72617070, // 'rapp'
        OpenDocuments = 0x6f646f63,     // 'odoc'
        PrintDocuments = 0x70646f63,    // 'pdoc'
        QuitApplication = 0x71756974,   // 'quit'
        GetURL = 0x4755524c,            // 'GURL'
    }

    [Register("NSAppleEventManager", true)]
    public class NSAppleEventManager : NSObject
    {
        readonly Dictionary<(AEEventClass, AEEventID), (NSObject, Selector)> handlers = new Dictionary<(AEEventClass, AEEventID), (NSObject, Selector)>();

        public static NSAppleEventManager SharedAppleEventManager { get; } = new NSAppleEventManager();

        public void SetEventHandler(NSObject handler, Selector handleEventSelector, AEEventClass eventClass, AEEventID eventID)
        {
            lock (handlers) handlers[(eventClass, eventID)] = (handler, handleEventSelector);
        }
    }

    [Register("NSAppleEventDescriptor", true)]
    public class NSAppleEventDescriptor : NSObject
    {
        public string StringValue { get; }

        /// <summary>The parameter for the keyword (none here: no event carries parameters).</summary>
        public NSAppleEventDescriptor ParamDescriptorForKeyword(uint keyword) => null;
    }
}
