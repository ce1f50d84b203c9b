// Stand-in for macOS (Foundation): NSThread over System.Threading.Thread (background threads, as
// NSThreads are detached), and NSAutoreleasePool, which has nothing to drain under .NET's GC.
using System;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
    [Register("NSThread", true)]
    public class NSThread : NSObject
    {
        [ThreadStatic] static NSThread current;
        readonly Action body;
        Thread thread;
        volatile bool cancelled;

        public NSThread() { }

        public NSThread(NSObject target, Selector selector, NSObject argument)
        {
            body = () => selector.Perform(target, argument);
        }

        public NSThread(Action action) { body = action; }

        NSThread(Thread running) { thread = running; }

        /// <summary>True on the main thread (the host's).</summary>
        public static bool IsMain => MainQueue.IsMainThread;
        public bool IsMainThread => thread != null && thread == MainQueue.MainThread;

        public static NSThread Current => current ?? (current = new NSThread(Thread.CurrentThread));
        static NSThread main;
        public static NSThread MainThread
        {
            get
            {
                var t = MainQueue.MainThread;
                var m = main;
                return m != null && m.thread == t ? m : (main = new NSThread(t));
            }
        }

        public static void SleepFor(double timeInterval)
        {
            if (timeInterval > 0) Thread.Sleep(TimeSpan.FromSeconds(timeInterval));
        }

        public string Name { get; set; }
        public bool IsCancelled => cancelled;

        public void Cancel() => cancelled = true;

        public void Start()
        {
            if (thread != null) throw new ObjCException(new NSException("NSInvalidArgumentException", "-[NSThread start]: attempt to start the thread again", null));
            thread = new Thread(Run) { IsBackground = true, Name = Name };
            thread.Start();
        }

        /// <summary>The thread's body: the target's selector, or the overriding Main.</summary>
        public virtual void Main() => body?.Invoke();

        void Run()
        {
            current = this;
            Main();
        }
    }

    [Register("NSAutoreleasePool", true)]
    public class NSAutoreleasePool : NSObject
    {
    }
}
