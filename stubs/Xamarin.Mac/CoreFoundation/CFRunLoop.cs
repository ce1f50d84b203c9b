// Stand-in for macOS (CoreFoundation): CFRunLoop, the loop under NSRunLoop. As CFRunLoopRun does,
// Run() runs the calling thread's loop (whichever CFRunLoop it is called on) until a Stop or until
// that loop has nothing left; Stop() stops the loop it is called on.
using System;
using Foundation;

namespace CoreFoundation
{
    public enum CFRunLoopExitReason
    {
        Finished = 1,
        Stopped = 2,
        TimedOut = 3,
        HandledSource = 4,
    }

    public class CFRunLoop : NativeObject
    {
        internal readonly RunLoopCore Core;

        internal CFRunLoop(RunLoopCore core) { Core = core; }

        public static NSString ModeDefault { get; } = NSRunLoop.NSDefaultRunLoopMode;

        public static CFRunLoop Current => RunLoopCore.Current.CFRunLoop;
        public static CFRunLoop Main => MainQueue.Core.CFRunLoop;

        public void Run()
        {
            RunLoopCore.Current.Run(DateTime.MaxValue, false);
        }

        public void Stop() => Core.Stop();
        public void WakeUp() => Core.Wake();
    }
}
