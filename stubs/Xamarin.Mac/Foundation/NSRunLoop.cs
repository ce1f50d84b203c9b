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

    [Register("NSRunLoop", true)]
    public class NSRunLoop : NSObject
    {
        internal readonly RunLoopCore Core;

        internal NSRunLoop(RunLoopCore core) { Core = core; }

        public static NSString NSDefaultRunLoopMode { get; } = new NSString("kCFRunLoopDefaultMode");

        /// <summary>The calling thread's run loop.</summary>
        public static NSRunLoop Current => RunLoopCore.Current.NSRunLoop;

        /// <summary>The main thread's run loop (the host's).</summary>
        public static NSRunLoop Main => MainQueue.Core.NSRunLoop;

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

        /// <summary>runMode:beforeDate:: runs the loop until the date, a Stop or the first source
        /// handled; false when it has nothing to run.</summary>
        public bool RunUntil(NSRunLoopMode mode, NSDate limitDate) =>
            Core.Run(limitDate?.ToUtcDateTime() ?? DateTime.UtcNow, true) != CoreFoundation.CFRunLoopExitReason.Finished;

        public void Stop() => Core.Stop();
        public void WakeUp() => Core.Wake();
    }
}
