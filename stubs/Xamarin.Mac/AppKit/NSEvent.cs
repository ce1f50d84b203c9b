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
    public delegate NSEvent LocalEventHandler(NSEvent theEvent);

    [Register("NSEvent", true)]
    public class NSEvent : NSObject
    {
        static readonly List<Tuple<NSObject, NSEventMask, Delegate>> monitors = new List<Tuple<NSObject, NSEventMask, Delegate>>();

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

        public static NSEvent EnterExitEvent(NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum,
            NSGraphicsContext context, nint eNum, nint tNum, IntPtr data)
            => new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags, Timestamp = time, WindowNumber = wNum,
                Context = context, EventNumber = eNum, TrackingNumber = tNum, UserData = data };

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
        public virtual nint ButtonNumber { get; internal set; }
        public virtual nint TrackingNumber { get; internal set; }
        public virtual NSTrackingArea TrackingArea { get; internal set; }
        public virtual IntPtr UserData { get; internal set; }
        public virtual short Subtype { get; internal set; }
        public virtual nint Data1 { get; internal set; }
        public virtual nint Data2 { get; internal set; }
        public virtual nfloat DeltaX { get; internal set; }
        public virtual nfloat DeltaY { get; internal set; }
        public virtual nfloat DeltaZ { get; internal set; }
        public virtual nfloat ScrollingDeltaX { get; internal set; }
        public virtual nfloat ScrollingDeltaY { get; internal set; }
        public virtual bool HasPreciseScrollingDeltas { get; internal set; }
        public virtual bool IsDirectionInvertedFromDevice { get; internal set; }
        public virtual NSEventPhase Phase { get; internal set; }
        public virtual NSEventPhase MomentumPhase { get; internal set; }
        public virtual nfloat Magnification { get; internal set; }
        public virtual float Rotation { get; internal set; }
        internal NSTouch[] Touches = new NSTouch[0];

        public virtual NSSet TouchesMatchingPhase(NSTouchPhase phase, NSView view)
            => new NSSet(Touches.Where(t => (t.Phase & phase) != 0).Cast<NSObject>().ToArray());

        public virtual NSSet AllTouches() => new NSSet(Touches.Cast<NSObject>().ToArray());

        // ---- the input state ----
        public static CGPoint CurrentMouseLocation { get; internal set; }
        public static NSEventModifierMask CurrentModifierFlags { get; internal set; }
        public static nuint CurrentPressedMouseButtons { get; internal set; }
        public static double DoubleClickInterval => 0.5;
        public static double KeyRepeatDelay => 0.5;
        public static double KeyRepeatInterval => 0.083;

        public static NSObject AddGlobalMonitorForEventsMatchingMask(NSEventMask mask, GlobalEventHandler handler) => AddMonitor(mask, handler);
        public static NSObject AddLocalMonitorForEventsMatchingMask(NSEventMask mask, LocalEventHandler handler) => AddMonitor(mask, handler);

        static NSObject AddMonitor(NSEventMask mask, Delegate handler)
        {
            var token = new NSObject();
            lock (monitors) monitors.Add(Tuple.Create(token, mask, handler));
            return token;
        }

        public static void RemoveMonitor(NSObject eventMonitor)
        {
            lock (monitors) monitors.RemoveAll(m => m.Item1 == eventMonitor);
        }

        /// <summary>Runs the monitors for an event; a local monitor may replace it or (null) swallow it.</summary>
        internal static NSEvent RunMonitors(NSEvent theEvent)
        {
            Tuple<NSObject, NSEventMask, Delegate>[] all;
            lock (monitors) all = monitors.ToArray();
            foreach (var m in all)
            {
                if (theEvent == null) break;
                if (((ulong)m.Item2 & (1UL << (int)(ulong)theEvent.Type)) == 0) continue;
                if (m.Item3 is LocalEventHandler local) theEvent = local(theEvent);
                else (m.Item3 as GlobalEventHandler)?.Invoke(theEvent);
            }
            return theEvent;
        }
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
        public virtual bool IsResting { get; internal set; }
        public virtual NSObject Device { get; internal set; }
        public virtual CGSize DeviceSize { get; internal set; } = new CGSize(100, 80);
        public virtual NSTouchType Type { get; internal set; } = NSTouchType.Indirect;
        public virtual CGPoint GetLocation(NSView view) => NormalizedPosition;
    }
}
