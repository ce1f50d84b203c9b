// Stand-in for macOS: the main thread and its run loop. The host (NSApplication.Main, NSRunLoop)
// pumps this queue; InvokeOnMainThread/BeginInvokeOnMainThread and timers post to it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Foundation
{
    internal static class MainQueue
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static Thread mainThread;
        static int pumping;

        /// <summary>The thread that called NSApplication.Init, else the first thread that asked.</summary>
        public static Thread MainThread
        {
            get { lock (gate) return mainThread ?? (mainThread = Thread.CurrentThread); }
        }

        public static void SetMainThread(Thread t) { lock (gate) mainThread = t; }

        public static bool IsMainThread => Thread.CurrentThread == MainThread;

        /// <summary>True while some thread runs the loop (NSApplication.Main, NSRunLoop.Run*).</summary>
        public static bool IsPumping => Volatile.Read(ref pumping) > 0;

        /// <summary>Queues an action for the main thread (BeginInvokeOnMainThread).</summary>
        public static void Post(Action action)
        {
            if (action == null) return;
            lock (gate) { queue.Enqueue(action); Monitor.PulseAll(gate); }
        }

        /// <summary>Runs an action on the main thread and waits (InvokeOnMainThread). When nothing runs
        /// the loop (no host started, as in a test) the action runs on the calling thread.</summary>
        public static void Send(Action action)
        {
            if (action == null) return;
            if (IsMainThread || !IsPumping) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Wakes a loop waiting in RunOnce (a timer was added, Terminate was asked).</summary>
        public static void Wake() { lock (gate) Monitor.PulseAll(gate); }

        /// <summary>Runs the queued actions, or waits up to timeout for one. Returns whether any ran.</summary>
        public static bool RunOnce(TimeSpan timeout)
        {
            Interlocked.Increment(ref pumping);
            try
            {
                List<Action> batch;
                lock (gate)
                {
                    if (queue.Count == 0 && timeout > TimeSpan.Zero) Monitor.Wait(gate, timeout);
                    if (queue.Count == 0) return false;
                    batch = new List<Action>(queue);
                    queue.Clear();
                }
                foreach (var a in batch) a();
                return true;
            }
            finally { Interlocked.Decrement(ref pumping); }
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
}
