// Stand-in for macOS (Foundation): NSTimer. A timer fires on the thread of the run loop it is
// scheduled on (CreateScheduledTimer: the calling thread's loop; on the main thread, the host's
// loop), while that loop runs. A repeating timer skips the ticks it missed, as macOS does.
using System;
using System.Collections.Generic;
using ObjCRuntime;

namespace Foundation
{
    [Register("NSTimer", true)]
    public class NSTimer : NSObject
    {
        readonly object sync = new object();
        readonly List<RunLoopCore> loops = new List<RunLoopCore>();
        readonly Action<NSTimer> block;
        readonly NSObject target;
        readonly Selector selector;
        DateTime due;
        bool valid = true;

        public NSTimer(NSDate date, double seconds, NSObject target, Selector selector, NSObject userInfo, bool repeats)
        {
            this.target = target;
            this.selector = selector;
            UserInfo = userInfo;
            Init(date, seconds, repeats);
        }

        public NSTimer(NSDate date, TimeSpan when, Action<NSTimer> action, bool repeats)
        {
            block = action ?? throw new ArgumentNullException(nameof(action));
            Init(date, when.TotalSeconds, repeats);
        }

        public NSTimer(NSDate date, double seconds, bool repeats, Action<NSTimer> block)
        {
            this.block = block ?? throw new ArgumentNullException(nameof(block));
            Init(date, seconds, repeats);
        }

        void Init(NSDate date, double seconds, bool repeats)
        {
            // As on macOS, an interval of 0 or less becomes 0.1 ms.
            TimeInterval = seconds <= 0 ? 0.0001 : seconds;
            Repeats = repeats;
            due = date != null ? date.ToUtcDateTime() : DateTime.UtcNow.AddSeconds(TimeInterval);
        }

        public double TimeInterval { get; private set; }
        public bool Repeats { get; private set; }
        public NSObject UserInfo { get; private set; }
        public bool IsValid { get { lock (sync) return valid; } }

        /// <summary>Target, selector and argument of a delayed NSObject.PerformSelector.</summary>
        internal Tuple<NSObject, Selector, NSObject> PerformRequest;

        internal DateTime DueUtc { get { lock (sync) return due; } }

        // ---- creating ----

        public static NSTimer CreateTimer(double seconds, NSObject target, Selector selector, NSObject userInfo, bool repeats)
            => new NSTimer(NSDate.FromTimeIntervalSinceNow(seconds), seconds, target, selector, userInfo, repeats);
        public static NSTimer CreateTimer(double interval, bool repeats, Action<NSTimer> block)
            => new NSTimer(NSDate.FromTimeIntervalSinceNow(interval), interval, repeats, block);
        public static NSTimer CreateTimer(double seconds, Action<NSTimer> action) => CreateTimer(seconds, false, action);

        /// <summary>Creates the timer and schedules it on the calling thread's run loop.</summary>
        public static NSTimer CreateScheduledTimer(double seconds, NSObject target, Selector selector, NSObject userInfo, bool repeats)
            => Schedule(CreateTimer(seconds, target, selector, userInfo, repeats));
        public static NSTimer CreateScheduledTimer(double interval, bool repeats, Action<NSTimer> block)
            => Schedule(CreateTimer(interval, repeats, block));
        public static NSTimer CreateScheduledTimer(double seconds, Action<NSTimer> action) => Schedule(CreateTimer(seconds, action));
        public static NSTimer CreateScheduledTimer(TimeSpan when, Action<NSTimer> action) => Schedule(CreateTimer(when.TotalSeconds, action));
        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> action) => Schedule(CreateTimer(seconds, true, action));
        public static NSTimer CreateRepeatingScheduledTimer(TimeSpan when, Action<NSTimer> action) => Schedule(CreateTimer(when.TotalSeconds, true, action));

        static NSTimer Schedule(NSTimer t)
        {
            t.AddTo(RunLoopCore.Current);
            return t;
        }

        internal void AddTo(RunLoopCore loop)
        {
            lock (sync)
            {
                if (!valid) return;
                if (!loops.Contains(loop)) loops.Add(loop);
            }
            loop.AddTimer(this);
        }

        List<RunLoopCore> Loops() { lock (sync) return new List<RunLoopCore>(loops); }

        // ---- firing ----

        internal void FireFromLoop(RunLoopCore loop)
        {
            lock (sync)
            {
                if (!valid) return;
                DateTime now = DateTime.UtcNow;
                if (due > now) return;
                if (Repeats)
                {
                    var step = TimeSpan.FromSeconds(TimeInterval);
                    var next = due + step;
                    if (next <= now) next = now + step;
                    due = next;
                }
                else
                {
                    due = DateTime.MaxValue;
                }
            }
            if (!Repeats) loop.RemoveTimer(this);
            try { Call(); }
            finally { if (!Repeats) Invalidate(); }
        }

        void Call()
        {
            if (block != null) block(this);
            else selector?.Perform(target, this);
        }

        public void Invalidate()
        {
            List<RunLoopCore> from;
            lock (sync)
            {
                valid = false;
                from = new List<RunLoopCore>(loops);
                loops.Clear();
            }
            foreach (var l in from) l.RemoveTimer(this);
        }
    }
}
