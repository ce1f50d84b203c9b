// Stand-in for macOS (AppKit.NSEvent, NSTouch): an event is the record of an input (type,
// location, modifiers, keys, clicks, scroll deltas, touches) made by the factories that AppKit
// has; the host makes its events with them. Monitors are kept and run by RunMonitors.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public delegate void GlobalEventHandler(NSEvent theEvent);

    [Register("NSEvent", true)]
    public class NSEvent : NSObject
    {
        static readonly List<Tuple<NSObject, NSEventMask, GlobalEventHandler>> monitors = new List<Tuple<NSObject, NSEventMask, GlobalEventHandler>>();

        public NSEvent() { }
        public NSEvent(NSCoder coder) { }
        protected internal NSEvent(IntPtr handle) : base(handle) { }

        // ---- factories ----
        public static NSEvent MouseEvent(NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum,
            NSGraphicsContext context, nint eNum, nint cCount, float pressure)
            => new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags, Timestamp = time, WindowNumber = wNum,
                Context = context, EventNumber = eNum, ClickCount = cCount, Pressure = pressure };

        public static NSEvent KeyEvent(NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum,
            NSGraphicsContext context, string keys, string ukeys, bool isARepeat, ushort code)
            => new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags, Timestamp = time, WindowNumber = wNum,
                Context = context, Characters = keys, CharactersIgnoringModifiers = ukeys, IsARepeat = isARepeat, KeyCode = code };

        public static NSEvent OtherEvent(NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum,
            NSGraphicsContext context, short subtype, nint d1, nint d2)
            => new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags, Timestamp = time, WindowNumber = wNum,
                Context = context, Subtype = subtype, Data1 = d1, Data2 = d2 };

        // ---- what the event says ----
        public virtual NSEventType Type { get; internal set; }
        public virtual CGPoint LocationInWindow { get; internal set; }
        public virtual NSEventModifierMask ModifierFlags { get; internal set; }
        public virtual double Timestamp { get; internal set; }
        public virtual nint WindowNumber { get; internal set; }
        public virtual NSWindow Window => NSApplication.SharedApplication?.WindowWithWindowNumber(WindowNumber);
        public virtual NSGraphicsContext Context { get; internal set; }
        public virtual string Characters { get; internal set; } = string.Empty;
        public virtual string CharactersIgnoringModifiers { get; internal set; } = string.Empty;
        public virtual bool IsARepeat { get; internal set; }
        public virtual ushort KeyCode { get; internal set; }
        public virtual nint EventNumber { get; internal set; }
        public virtual nint ClickCount { get; internal set; } = 1;
        public virtual float Pressure { get; internal set; }
        public virtual NSTrackingArea TrackingArea { get; internal set; }
        public virtual short Subtype { get; internal set; }
        public virtual nint Data1 { get; internal set; }
        public virtual nint Data2 { get; internal set; }
        public virtual nfloat DeltaY { get; internal set; }
        public virtual nfloat ScrollingDeltaX { get; internal set; }
        public virtual nfloat ScrollingDeltaY { get; internal set; }
        public virtual NSEventPhase Phase { get; internal set; }
        public virtual NSEventPhase MomentumPhase { get; internal set; }
        public virtual nfloat Magnification { get; internal set; }
        public virtual float Rotation { get; internal set; }
        internal NSTouch[] Touches = new NSTouch[0];

        public virtual NSSet TouchesMatchingPhase(NSTouchPhase phase, NSView view)
            => new NSSet(Touches.Where(t => (t.Phase & phase) != 0).Cast<NSObject>().ToArray());

        // ---- the input state ----
        public static CGPoint CurrentMouseLocation { get; internal set; }

        public static NSObject AddGlobalMonitorForEventsMatchingMask(NSEventMask mask, GlobalEventHandler handler)
        {
            var token = new NSObject();
            lock (monitors) monitors.Add(Tuple.Create(token, mask, handler));
            return token;
        }

        /// <summary>Gives an event to the monitors whose mask matches it.</summary>
        internal static void RunMonitors(NSEvent theEvent)
        {
            Tuple<NSObject, NSEventMask, GlobalEventHandler>[] all;
            lock (monitors) all = monitors.ToArray();
            foreach (var m in all)
                if (theEvent.Matches(m.Item2)) m.Item3(theEvent);
        }

        /// <summary>Whether the mask has this event's type.</summary>
        internal bool Matches(NSEventMask mask) => ((ulong)mask & (1UL << (int)(ulong)Type)) != 0;
    }

    public enum NSTouchType : long { Direct = 0, Indirect = 1 }

    [Register("NSTouch", true)]
    public class NSTouch : NSObject
    {
        public NSTouch() { Identity = new NSObject(); }
        protected internal NSTouch(IntPtr handle) : base(handle) { }

        public virtual NSObject Identity { get; internal set; }
        public virtual NSTouchPhase Phase { get; internal set; }
        public virtual CGPoint NormalizedPosition { get; internal set; }
        public virtual NSObject Device { get; internal set; }
        public virtual CGSize DeviceSize { get; internal set; } = new CGSize(100, 80);
        public virtual NSTouchType Type { get; internal set; } = NSTouchType.Indirect;
    }
}
