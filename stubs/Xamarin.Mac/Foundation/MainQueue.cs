// Stand-in for macOS (Foundation): the main thread and its run loop. The host (NSApplication.Main, NSRunLoop)
// pumps this queue; InvokeOnMainThread/BeginInvokeOnMainThread and timers post to it.
// RunLoopCore is one thread's run loop (queued calls, timers, sources such as URL connections);
// the main thread's is MainQueue.Core, every other thread gets its own on first use.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Foundation
{
    internal static class MainQueue
    {
        static readonly object gate = new object();
        static Thread mainThread;
        static int pumping;

        /// <summary>The main thread's run loop.</summary>
        public static readonly RunLoopCore Core = new RunLoopCore(true);

        /// <summary>The thread that called NSApplication.Init, else the first thread that asked.</summary>
        public static Thread MainThread
        {
            get { lock (gate) return mainThread ?? (mainThread = Thread.CurrentThread); }
        }

        public static void SetMainThread(Thread t) { lock (gate) mainThread = t; }

        // Set while Send runs an action on the calling thread for the main thread (no loop running).
        [ThreadStatic] static bool standingIn;

        public static bool IsMainThread => standingIn || Thread.CurrentThread == MainThread;

        /// <summary>True while some thread runs the loop (NSApplication.Main, NSRunLoop.Run*).</summary>
        public static bool IsPumping => Volatile.Read(ref pumping) > 0;

        /// <summary>Queues an action for the main thread (BeginInvokeOnMainThread).</summary>
        public static void Post(Action action) => Core.Post(action);

        /// <summary>Runs an action on the main thread and waits (InvokeOnMainThread). When nothing runs
        /// the loop (no host started, as in a test) the action runs on the calling thread, which
        /// counts as the main thread while it does.</summary>
        public static void Send(Action action)
        {
            if (action == null) return;
            if (IsMainThread) { action(); return; }
            if (!IsPumping)
            {
                standingIn = true;
                try { action(); } finally { standingIn = false; }
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Wakes a loop waiting in RunOnce (a timer was added, Terminate was asked).</summary>
        public static void Wake() => Core.Wake();

        /// <summary>Runs the queued actions and the due timers, or waits up to timeout for one.
        /// Returns whether any ran.</summary>
        public static bool RunOnce(TimeSpan timeout)
        {
            using (Pumping()) return Core.RunOnce(timeout, false);
        }

        /// <summary>Marks the calling thread as running the loop until the returned handle is disposed.</summary>
        public static IDisposable Pumping()
        {
            Interlocked.Increment(ref pumping);
            return new Releaser();
        }

        sealed class Releaser : IDisposable
        {
            int done;
            public void Dispose() { if (Interlocked.Exchange(ref done, 1) == 0) Interlocked.Decrement(ref pumping); }
        }
    }

    /// <summary>One thread's run loop: queued calls, timers and sources (connections in flight).
    /// A loop other than the main one finishes when it has nothing left, as a CFRunLoop does.</summary>
    internal sealed class RunLoopCore
    {
        [ThreadStatic] static RunLoopCore threadCore;

        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<NSTimer> timers = new List<NSTimer>();
        readonly bool isMain;
        int sources;
        bool stopped, woken;
        NSRunLoop nsLoop;
        CoreFoundation.CFRunLoop cfLoop;

        public RunLoopCore(bool isMain) { this.isMain = isMain; }

        /// <summary>The calling thread's loop.</summary>
        public static RunLoopCore Current => MainQueue.IsMainThread ? MainQueue.Core : (threadCore ?? (threadCore = new RunLoopCore(false)));

        public bool IsMain => isMain;
        public NSRunLoop NSRunLoop { get { lock (gate) return nsLoop ?? (nsLoop = new NSRunLoop(this)); } }
        public CoreFoundation.CFRunLoop CFRunLoop { get { lock (gate) return cfLoop ?? (cfLoop = new CoreFoundation.CFRunLoop(this)); } }

        public void Post(Action action)
        {
            if (action == null) return;
            lock (gate) { queue.Enqueue(action); Monitor.PulseAll(gate); }
        }

        public void AddTimer(NSTimer timer)
        {
            lock (gate) { if (!timers.Contains(timer)) timers.Add(timer); Monitor.PulseAll(gate); }
        }

        public void RemoveTimer(NSTimer timer)
        {
            lock (gate) { timers.Remove(timer); Monitor.PulseAll(gate); }
        }

        /// <summary>A source (a connection in flight) keeps the loop running until it is removed.</summary>
        public void AddSource() { lock (gate) sources++; }
        public void RemoveSource() { lock (gate) { if (sources > 0) sources--; Monitor.PulseAll(gate); } }

        /// <summary>Makes a RunOnce waiting on this loop return.</summary>
        public void Wake() { lock (gate) { woken = true; Monitor.PulseAll(gate); } }

        /// <summary>CFRunLoopStop: the run in progress (or the next one) returns.</summary>
        public void Stop() { lock (gate) { stopped = true; Monitor.PulseAll(gate); } }

        bool HasWorkLocked => isMain || queue.Count > 0 || timers.Count > 0 || sources > 0;

        /// <summary>Runs the queued calls and the due timers, waiting up to timeout for one.</summary>
        public bool RunOnce(TimeSpan timeout, bool wakeOnStop)
        {
            int count;
            List<NSTimer> due;
            lock (gate)
            {
                DateTime deadline = timeout == Timeout.InfiniteTimeSpan || timeout >= TimeSpan.FromDays(3650)
                    ? DateTime.MaxValue : DateTime.UtcNow + timeout;
                while (true)
                {
                    DateTime now = DateTime.UtcNow;
                    if (woken) { woken = false; break; }
                    if (queue.Count > 0 || (wakeOnStop && stopped) || !HasWorkLocked) break;
                    DateTime next = deadline;
                    foreach (var t in timers) if (t.DueUtc < next) next = t.DueUtc;
                    if (next <= now) break;
                    TimeSpan wait = next - now;
                    if (wait > TimeSpan.FromMinutes(1)) wait = TimeSpan.FromMinutes(1);
                    Monitor.Wait(gate, wait);
                }
                count = queue.Count;
                DateTime at = DateTime.UtcNow;
                due = timers.FindAll(t => t.DueUtc <= at);
                due.Sort((a, b) => a.DueUtc.CompareTo(b.DueUtc));
            }
            bool ran = false;
            for (int i = 0; i < count; i++)
            {
                Action a;
                lock (gate) { if (queue.Count == 0) break; a = queue.Dequeue(); }
                ran = true;
                a();
            }
            foreach (var t in due)
            {
                ran = true;
                t.FireFromLoop(this);
            }
            return ran;
        }

        /// <summary>CFRunLoopRunInMode: runs until the limit, a Stop, or (when asked) the first
        /// source handled. A loop with nothing to run returns at once.</summary>
        public CoreFoundation.CFRunLoopExitReason Run(DateTime limitUtc, bool returnAfterSourceHandled)
        {
            using (isMain ? MainQueue.Pumping() : null)
            {
                while (true)
                {
                    lock (gate)
                    {
                        if (stopped) { stopped = false; return CoreFoundation.CFRunLoopExitReason.Stopped; }
                        if (!HasWorkLocked) return CoreFoundation.CFRunLoopExitReason.Finished;
                    }
                    DateTime now = DateTime.UtcNow;
                    if (limitUtc <= now) return CoreFoundation.CFRunLoopExitReason.TimedOut;
                    bool ran = RunOnce(limitUtc == DateTime.MaxValue ? Timeout.InfiniteTimeSpan : limitUtc - now, true);
                    if (ran && returnAfterSourceHandled) return CoreFoundation.CFRunLoopExitReason.HandledSource;
                }
            }
        }
    }
}
