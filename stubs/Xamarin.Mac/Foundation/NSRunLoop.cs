// Stand-in for macOS (Foundation): NSRunLoop and its modes. Each thread has its own loop; the main
// thread's is the host's loop (MainQueue). Modes are kept as names only: every timer and call runs
// in every mode.
using System;
using System.Threading;

namespace Foundation
{
    public enum NSRunLoopMode
    {
        Default = 0,
        Common = 1,
        ConnectionReply = 2,
        ModalPanel = 3,
        EventTracking = 4,
        Other = 1000,
    }

    public static class NSRunLoopModeExtensions
    {
        public static NSString GetConstant(this NSRunLoopMode self)
        {
            switch (self)
            {
                case NSRunLoopMode.Common: return NSRunLoop.NSRunLoopCommonModes;
                case NSRunLoopMode.ConnectionReply: return NSRunLoop.NSRunLoopConnectionReplyMode;
                case NSRunLoopMode.ModalPanel: return NSRunLoop.NSRunLoopModalPanelMode;
                case NSRunLoopMode.EventTracking: return NSRunLoop.NSRunLoopEventTracking;
                default: return NSRunLoop.NSDefaultRunLoopMode;
            }
        }
    }

    [Register("NSRunLoop", true)]
    public class NSRunLoop : NSObject
    {
        internal readonly RunLoopCore Core;

        internal NSRunLoop(RunLoopCore core) { Core = core; }

        public static NSString NSDefaultRunLoopMode { get; } = new NSString("kCFRunLoopDefaultMode");
        public static NSString NSRunLoopCommonModes { get; } = new NSString("kCFRunLoopCommonModes");
        public static NSString NSRunLoopConnectionReplyMode { get; } = new NSString("NSConnectionReplyMode");
        public static NSString NSRunLoopModalPanelMode { get; } = new NSString("NSModalPanelRunLoopMode");
        public static NSString NSRunLoopEventTracking { get; } = new NSString("NSEventTrackingRunLoopMode");

        /// <summary>The calling thread's run loop.</summary>
        public static NSRunLoop Current => RunLoopCore.Current.NSRunLoop;

        /// <summary>The main thread's run loop (the host's).</summary>
        public static NSRunLoop Main => MainQueue.Core.NSRunLoop;

        public NSString CurrentMode => NSDefaultRunLoopMode;

        public CoreFoundation.CFRunLoop GetCFRunLoop() => Core.CFRunLoop;

        public void AddTimer(NSTimer timer, NSString forMode) => timer?.AddTo(Core);
        public void AddTimer(NSTimer timer, NSRunLoopMode forMode) => timer?.AddTo(Core);

        /// <summary>Runs the loop on the calling thread while it has timers or sources (the main
        /// thread's loop always has).</summary>
        public void Run()
        {
            while (Core.Run(DateTime.MaxValue, false) != CoreFoundation.CFRunLoopExitReason.Finished) { }
        }

        /// <summary>Runs the loop until the date (returns at once when it has nothing to run).</summary>
        public void RunUntil(NSDate date)
        {
            DateTime limit = date?.ToUtcDateTime() ?? DateTime.UtcNow;
            while (DateTime.UtcNow < limit)
            {
                if (Core.Run(limit, false) == CoreFoundation.CFRunLoopExitReason.Finished) return;
            }
        }

        /// <summary>runMode:beforeDate: runs once, returning after the first source handled or at the
        /// date; false when the loop has nothing to run.</summary>
        public bool RunUntil(NSString runLoopMode, NSDate limitDate)
            => Core.Run(limitDate?.ToUtcDateTime() ?? DateTime.UtcNow, true) != CoreFoundation.CFRunLoopExitReason.Finished;
        public bool RunUntil(NSRunLoopMode mode, NSDate limitDate) => RunUntil(mode.GetConstant(), limitDate);

        public void Stop() => Core.Stop();
        public void WakeUp() => Core.Wake();

        /// <summary>Queues a block on this loop.</summary>
        public void Perform(Action block) => Core.Post(block);
        public void Perform(NSString[] modes, Action block) => Core.Post(block);
        public void Perform(NSRunLoopMode[] modes, Action block) => Core.Post(block);
    }
}
