// Stand-in for macOS (Foundation): NSAppleEventManager and NSAppleEventDescriptor. Handlers are
// registered as on macOS; this host has no other application to send Apple events, so the only
// ones that arrive are the host's `url <link>` (HostScreen): a GetURL event with the link as its
// direct parameter, as when a browser opens the app's URL scheme.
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

        /// <summary>Sends the event to the handler registered for it (with an empty reply event), as
        /// macOS does; false when none is registered.</summary>
        internal bool Dispatch(AEEventClass eventClass, AEEventID eventID, NSAppleEventDescriptor theEvent)
        {
            (NSObject handler, Selector selector) h;
            lock (handlers) if (!handlers.TryGetValue((eventClass, eventID), out h)) return false;
            return h.selector.Perform(h.handler, theEvent, new NSAppleEventDescriptor());
        }
    }

    [Register("NSAppleEventDescriptor", true)]
    public class NSAppleEventDescriptor : NSObject
    {
        readonly Dictionary<uint, NSAppleEventDescriptor> parameters = new Dictionary<uint, NSAppleEventDescriptor>();

        public string StringValue { get; private set; }

        public static NSAppleEventDescriptor DescriptorWithString(string str) => new NSAppleEventDescriptor { StringValue = str };

        public void SetParamDescriptorforKeyword(NSAppleEventDescriptor descriptor, uint keyword) => parameters[keyword] = descriptor;

        /// <summary>The parameter for the keyword ('----' is the direct one), or null.</summary>
        public NSAppleEventDescriptor ParamDescriptorForKeyword(uint keyword) => parameters.TryGetValue(keyword, out var d) ? d : null;
    }
}
