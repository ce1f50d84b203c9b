// Stand-in for macOS (Foundation): NSOperationQueue. MainQueue runs on the main thread's loop;
// another queue runs its operations one at a time on pool threads (as a serial queue), or up to
// MaxConcurrentOperationCount at once.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Foundation
{
    [Register("NSOperationQueue", true)]
    public class NSOperationQueue : NSObject
    {
        readonly bool main;
        readonly Queue<Action> waiting = new Queue<Action>();
        int running;

        public NSOperationQueue() { }
        NSOperationQueue(bool main) { this.main = main; }

        public static NSOperationQueue MainQueue { get; } = new NSOperationQueue(true) { Name = "NSOperationQueue Main Queue" };
        internal static NSOperationQueue Serial() => new NSOperationQueue { MaxConcurrentOperationCount = 1 };

        public string Name { get; set; }
        /// <summary>-1: as many as the system likes.</summary>
        public nint MaxConcurrentOperationCount { get; set; } = -1;

        public void AddOperation(Action operation)
        {
            if (operation == null) throw new ArgumentNullException(nameof(operation));
            if (main) { Foundation.MainQueue.Post(operation); return; }
            lock (waiting) waiting.Enqueue(operation);
            Pump();
        }

        void Pump()
        {
            Action next;
            lock (waiting)
            {
                if (waiting.Count == 0 || (MaxConcurrentOperationCount > 0 && running >= MaxConcurrentOperationCount)) return;
                next = waiting.Dequeue();
                running++;
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { next(); }
                finally
                {
                    lock (waiting) running--;
                    Pump();
                }
            });
        }
    }
}
