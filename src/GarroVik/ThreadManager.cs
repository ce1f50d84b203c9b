/*
 * Runs work on named background threads and keeps a registry of them so they can be looked up,
 * checked and aborted by name. ThreadItem wraps one Thread with its name, whether it may be
 * aborted, an aborted flag and an optional callback run after an abort. ThreadManager, reached
 * through the ShareInstance singleton, offers two paths. Start launches a thread that is never
 * registered. Add registers the item before starting it and removes it by name when the body
 * returns, unless it was aborted. Add returns the existing item, instead of starting a second one,
 * while a registered thread of that name is alive.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace GarroVik
{
    public class ThreadItem
    {
        public System.Threading.Thread Thread { get; set; }

        /// <summary>
        /// Runs after Abort or AbortWithJoin, whether or not the abort call itself succeeded.
        /// </summary>
        public Action AbortAction;

        public string Name { get; set; }

        public bool CanAbort { get; set; }

        /// <summary>
        /// Set before aborting, so the finishing body can tell an abort from a normal end and leave
        /// the registry alone.
        /// </summary>
        public bool IsAbort { get; set; }

        public ThreadItem(System.Threading.ThreadStart threadStart) : this("", true, threadStart) { }
        public ThreadItem(string name, System.Threading.ThreadStart threadStart) : this(name, true, threadStart) { }

        public ThreadItem(string name, bool canAbort, System.Threading.ThreadStart threadStart)
            : this(name, canAbort, threadStart, true, null)
        {
        }

        /// <summary>
        /// The thread is always a background thread, so it does not keep the process alive. Its
        /// name gets a suffix from ThreadManager.ThreadIndex, for example "sync.7", and reading
        /// that index advances the shared counter. With start false the caller must call Start
        /// later. A failure here is only logged and can leave Thread null.
        /// </summary>
        public ThreadItem(string name, bool canAbort, System.Threading.ThreadStart threadStart, bool start, Action abortAction)
        {
            try
            {
                Name = name;
                CanAbort = canAbort;
                Thread = new System.Threading.Thread(threadStart)
                {
                    Name = string.Format("{0}.{1}", name, ThreadManager.ShareInstance.ThreadIndex),
                    IsBackground = true
                };
                AbortAction = abortAction;
                if (start)
                {
                    Thread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadItem(name,canAbort,threadStart,start)");
            }
        }

        public bool IsAlive
        {
            get
            {
                return Thread.IsALiveExt();
            }
        }

        /// <summary>
        /// A ThreadAbortException raised here is swallowed and other failures are logged;
        /// AbortAction runs in every case.
        /// </summary>
        public void Abort()
        {
            try
            {
                IsAbort = true;
                Thread.AbortExt();
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Abort");
            }
            
            AbortAction?.Invoke();
        }

        public void AbortWithJoin()
        {
            try
            {
                IsAbort = true;
                Thread.AbortWithJoinExt();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AbortWithJoin");
            }
            AbortAction?.Invoke();
        }

        /// <summary>
        /// Starting a thread that has already started throws ThreadStateException in .NET, which is
        /// logged here instead of propagating.
        /// </summary>
        public void Start()
        {
            try
            {
                if (Thread != null) {
                    Thread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Start");
            }
        }
    }

    public class ThreadManager : NSObject
    {
        private readonly List<ThreadItem> _lstThreads = new List<ThreadItem>();

        /// <summary>
        /// Counts bodies launched through Start that have begun and not yet ended; threads created
        /// by Add are not counted.
        /// </summary>
        public int ThreadCount = 0;

        private int _ThreadIndex = 0;
        /// <summary>
        /// Every read increments the counter, so each value is handed out once; the first read
        /// returns 1.
        /// </summary>
        public int ThreadIndex
        {
            get
            {
                _ThreadIndex++;
                return _ThreadIndex;
            }
        }

        public ThreadManager() : base()
        {
            
        }

        public string RandomName
        {
            get
            {
                var index = ThreadIndex;
                return "thd." + index;
            }
        }

        private static ThreadManager _instance = null;
        private static readonly object _locker = new object();

        public static ThreadManager Shares => ShareInstance;
        /// <summary>
        /// Lazily creates the single instance with double-checked locking on _locker; Shares
        /// returns the same object.
        /// </summary>
        public static ThreadManager ShareInstance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        if (_instance == null)
                        {
                            _instance = new ThreadManager();
                        }
                    }
                }
                return _instance;
            }
        }

        public ThreadItem GetItem(string name)
        {
            return threads.Find(a =>
            {
                return a != null && a.Name.Compare(name);
            });
        }

        /// <summary>
        /// An empty name gets a generated "thd.N" name.
        /// </summary>
        public ThreadItem Start(string name, System.Threading.ThreadStart threadStart, Action afterAction = null)
        {
            if (name.IsEmpty()) {
                name = RandomName;
            }

            return Start(name, true, threadStart, afterAction);
        }

        /// <summary>
        /// Threads started here are not added to the registry, so GetItem, IsAlive(name),
        /// Abort(name) and AbortAll cannot reach them. afterAction runs in the finally block after
        /// both success and exceptions, and isFinish only decides which console line is written.
        /// </summary>
        public ThreadItem Start(string name, bool canAbort, System.Threading.ThreadStart threadStart, Action afterAction = null)
        {
            var isFinish = false;
            return new ThreadItem(name, canAbort, () =>
            {
                try {
                    ThreadCount++;
                    threadStart();
                    isFinish = true;
                }
                catch (Exception e) {
                    Log.Warning(e, name);
                }
                finally
                {
                    ThreadCount--;

                    afterAction?.Invoke();
                    if (isFinish) {
                        Console.WriteLine("=========>Thread(Start)->{0} is finish", name);
                    }
                    else {
                        Console.WriteLine("=========>Thread(Start)->{0} is not finish", name);
                    }
                }
            });
        }

        private List<ThreadItem> threads => _lstThreads;

        public ThreadItem Add(string name, bool canAbort, System.Threading.ThreadStart threadStart, Action afterAction = null, Action abortAction = null)
        {
            ThreadItem thd = null;
            // The whole find, remove, create and add sequence runs under the registry lock. Remove
            // takes the same lock again, which Monitor allows on the same thread.
            lock (_lstThreads)
            {
                try
                {
                    thd = threads.Find(a =>
                    {
                        return a != null && a.Name.Compare(name);
                    });
                    if (thd != null)
                    {
                        if (thd.IsAlive)
                        {
                            // A live thread with this name is returned as it is, and the new
                            // threadStart and callbacks are dropped.
                            return thd;
                        }

                        // A finished entry still listed under this name is dropped before the new
                        // one is made.
                        Remove(name);
                    }

                    // The item is created unstarted and started only after it is added, so the
                    // body's call to doThreadFinish finds its own entry. thd is assigned before
                    // the thread runs, so the closure sees the item.
                    thd = new ThreadItem(name, canAbort, () =>
                    {
                        try
                        {
                            threadStart();
                            Console.WriteLine("=========>Thread(Add)->{0} is finish", name);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, name);
                        }
                        finally
                        {
                            doThreadFinish(thd, name, afterAction);
                        }
                    }, false, abortAction);

                    if (thd != null)
                    {
                        threads.Add(thd);
                        thd.Start();
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "ThreadManager.Add(name,canAbort,threadStart)");
                }
            }
            return thd;
        }

        /// <summary>
        /// Removes by name only when the thread was not aborted, because the abort paths remove the
        /// entry themselves and a same-named replacement may already be registered. afterAction
        /// runs in either case, after the removal.
        /// </summary>
        private void doThreadFinish(ThreadItem thd, string name, Action afterAction = null)
        {
            try
            {
                if (thd != null && !thd.IsAbort)
                {
                    Remove(name);
                }
                if (afterAction != null) {
                    afterAction();
                }
                Console.WriteLine("=========>doThreadFinish. {0}", name);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "doThreadFinish");
            }
        }

        public ThreadItem Add(string name, System.Threading.ThreadStart threadStart, Action afterAction = null)
        {
            return Add(name, true, threadStart, afterAction, null);
        }

        public ThreadItem Add(string name, System.Threading.ThreadStart threadStart, bool replace)
        {
            return Add(name, true, threadStart, replace);
        }

        /// <summary>
        /// With replace true, a live thread of that name is aborted and unregistered first, so the
        /// following Add starts a fresh one. With replace false this is the plain Add, which
        /// returns a live same-named thread unchanged.
        /// </summary>
        public ThreadItem Add(string name, bool canAbort, System.Threading.ThreadStart threadStart, bool replace)
        {
            ThreadItem thd = null;
            try
            {
                thd = threads.Find(a =>
                {
                    return a != null && a.Name.Compare(name);
                });
                if (thd != null && replace)
                {
                    if (thd.IsAlive)
                    {
                        thd.Abort();
                    }
                    Remove(name);
                }

                thd = Add(name, canAbort, threadStart, null, null);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadManager.Add");
            }
            return thd;
        }

        /// <summary>
        /// The entry is removed whether or not its thread was alive, and CanAbort false does not
        /// prevent this abort. fromModule is only logged.
        /// </summary>
        public void Abort(string name, string fromModule = "")
        {
            try
            {
                Log.Debug("ThreadManager.Abort: {0}, from: {1}", name, fromModule);
                var thd = _lstThreads.Find(a =>
                {
                    return a != null && a.Name.Compare(name);
                });
                if (thd != null)
                {
                    if (thd.IsAlive)
                    {
                        thd.Abort();
                    }
                    Remove(name);
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, string.Format("ThreadManager.Abort:{0}", name));
            }
        }

        public void AbortWithJoin(string name)
        {
            try
            {
                var thd = _lstThreads.Find(a =>
                {
                    return a != null && a.Name.Compare(name);
                });
                if (thd != null)
                {
                    if (thd.IsAlive)
                    {
                        thd.AbortWithJoin();
                    }
                    Remove(name);
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, string.Format("ThreadManager.Abort:{0}", name));
            }
        }

        /// <summary>
        /// The prefix match ignores case. Only abortable, live threads are aborted, yet every
        /// matching entry is removed, so a thread with CanAbort false keeps running but is no
        /// longer tracked.
        /// </summary>
        public void AbortAll(string startWith)
        {
            try
            {
                lock (_lstThreads)
                {
                    threads.ForEach(thd =>
                    {
                        if (thd != null && thd.Name.StartsWith(startWith, StringComparison.OrdinalIgnoreCase) && thd.CanAbort && thd.IsAlive)
                        {
                            thd.Abort();
                        }
                    });
                    threads.Removes(a =>
                    {
                        return a != null && a.Name.StartsWith(startWith, StringComparison.OrdinalIgnoreCase);
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, string.Format("ThreadManager.AbortAll:{0}", startWith));
            }
        }

        public bool IsAlive(string name)
        {
            var ret = false;
            try{
                var thd = threads.Find(a =>
                {
                    return a != null && a.Name.Compare(name);
                });
                if (thd != null && thd.IsAlive) {
                    ret = true;
                }
            }
            catch (Exception ex) {
                Log.Warning(ex, "ThreadManager.IsAlive");
            }

            return ret;
        }

        /// <summary>
        /// Applies the prefix version's logic to every entry: non-abortable threads keep running,
        /// and the registry is cleared.
        /// </summary>
        public void AbortAll()
        {
            try
            {
                if (threads.Count > 0)
                {
                    lock (_lstThreads)
                    {
                        threads.ForEach(thd =>
                        {
                            if (thd != null && thd.CanAbort && thd.IsAlive)
                            {
                                thd.Abort();
                            }
                        });
                        threads.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "ThreadManager.AbortAll");
            }
        }

        /// <summary>
        /// True for any listed entry, including one whose thread has ended but has not yet been
        /// removed; IsAlive(name) additionally checks that the thread is running.
        /// </summary>
        public bool Exists(string name)
        {
            var exists =false;

            try
            {
                exists = threads.Exists(a =>
                {
                    return a != null && a.Name.Compare(name);
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadManager.Exists");
            }
            return exists;
        }

        /// <summary>
        /// Drops the entries listed under this name while holding the registry lock.
        /// </summary>
        private void Remove(string name)
        {
            try
            {
                lock (_lstThreads)
                {
                    threads.Removes(a =>
                    {
                        return a != null && a.Name.Compare(name);
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, string.Format("ThreadManager.Remove:{0}", name));
            }
        }
    }
}
