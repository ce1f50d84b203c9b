/*
 * Keeps a list of named worker threads so callers can start one per name, query it, interrupt it
 * or abort it by name or by name prefix. Add wraps the body in a delegate that logs failures and,
 * on exit, unregisters the entry through ThreadComplete before running the caller's after-action.
 * Remove, Abort and the AbortAll overloads unregister entries from outside. Start only builds a
 * wrapped ThreadItem without registering it. Single-name lookups take the first entry that the
 * Compare extension accepts.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GarroVik
{
    public class ThreadManager : Foundation.NSObject
    {
        /// <summary>
        /// Changed only by the wrappers Start builds, so it counts those bodies currently running;
        /// threads created through Add are not counted.
        /// </summary>
        public int ThreadCount;
        /// <summary>
        /// Add, Remove and the prefix AbortAll lock on this list itself.
        /// </summary>
        private readonly List<ThreadItem> mThreads;
        private int mThreadIndex;
        private static ThreadManager thd;

        private static readonly object Lock = new object();

        public ThreadManager()
        {
            mThreads = new List<ThreadItem>();
        }

        /// <summary>
        /// Every read advances the counter, so two reads yield two different numbers.
        /// </summary>
        public int ThreadIndex
        {
            get
            {
                mThreadIndex++;
                return mThreadIndex;
            }
        }

        /// <summary>
        /// Yields Thd1, Thd2 and so on, taking a new number on each read.
        /// </summary>
        public string RandomName => "Thd" + ThreadIndex;

        /// <summary>
        /// Double-checked lazy singleton; the constructor is public, so separate instances with
        /// their own lists can still exist.
        /// </summary>
        public static ThreadManager Shares
        {
            get
            {
                if (thd == null)
                    lock (Lock)
                    {
                        if (thd == null) thd = new ThreadManager();
                    }

                return thd;
            }
        }

        /// <summary>
        /// Returns null when no entry matches.
        /// </summary>
        public ThreadItem GetItem(string name)
        {
            var d = mThreads.Find(a =>
            {
                var isOk = false;
                if (a != null && a.Name.Compare(name)) isOk = true;

                return isOk;
            });

            return d;
        }

        public ThreadItem Start(string name, ThreadStart threadStart, Action afterAction = null)
        {
            // A name that IsEmpty accepts is replaced by a generated one such as Thd3, so unnamed
            // calls get distinct names.
            if (name.IsEmpty()) name = RandomName;

            return Start(name, true, threadStart, afterAction);
        }

        /// <summary>
        /// Builds the item but neither adds it to mThreads nor calls its Start here, so the name
        /// lookups below cannot find it.
        /// </summary>
        public ThreadItem Start(string name, bool canAbort, ThreadStart threadStart, Action afterAction = null)
        {
            var a = new ThreadStart(delegate
            {
                var isFinish = false;
                try
                {
                    ThreadCount++;
                    threadStart();
                    isFinish = true;
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, name);
                }
                finally
                {
                    ThreadCount--;
                    // Exceptions from afterAction are swallowed so the exit message below is still
                    // written.
                    try
                    {
                        afterAction?.Invoke();
                    }
                    catch
                    {
                    }

                    // isFinish is set only after the body returns, so an abort or an exception
                    // prints the second message.
                    if (isFinish)
                        Console.WriteLine("{0} thread finish .. ", name);
                    else
                        Console.WriteLine("{0} thread exit by exception .. ", name);
                }
            });
            return new ThreadItem(name, canAbort, a);
        }

        public void Interrupt(string threadName)
        {
            try
            {
                // Looks up the shared instance's list, not this instance's.
                var thread = Shares.GetItem(threadName);
                // Interrupt is issued only while the thread is blocked in a sleep, wait or join; a
                // running thread is left alone.
                if (thread != null)
                    if (thread.Thread != null && (thread.Thread.ThreadState & ThreadState.WaitSleepJoin) == ThreadState.WaitSleepJoin)
                        thread.Thread?.Interrupt();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Interrupt 在线程中抛出了异常");
            }
        }

        /// <summary>
        /// An alive entry with the same name is returned as is, and the new body and actions are
        /// dropped; a dead one is unregistered and replaced.
        /// </summary>
        public ThreadItem Add(string name, bool canAbort, ThreadStart threadStart, Action afterAction = null,
            Action abortAction = null)
        {
            ThreadItem thd = null;
            lock (mThreads)
            {
                try
                {
                    thd = mThreads.Find(a =>
                    {
                        bool isOk = false;
                        if (a != null && a.Name.Compare(name))
                        {
                            isOk = true;
                        }
                        return isOk;
                    });
                    if (thd != null)
                    {
                        if (thd.IsAlive)
                        {
                            Log.Debug("ThreadManager {0} thread has exist", name);
                            return thd;
                        }

                        Remove(name);
                    }

                    // The wrapper reads the captured variable thd when it ends; thd is assigned
                    // before thd.Start below, so ThreadComplete receives this new item.
                    thd = new ThreadItem(name, canAbort, new ThreadStart(delegate
                    {
                        try
                        {
                            threadStart();
                            Console.WriteLine("->threadfinish:{0}", name);
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, name);
                        }
                        finally
                        {
                            ThreadComplete(thd, name, afterAction);
                        }
                    }), false, abortAction);
                    if (thd != null)
                    {
                        // The item is registered before it starts, and the list lock is still
                        // held. A body that ends at once therefore blocks in Remove until this
                        // method leaves the lock, and then finds its entry.
                        mThreads.Add(thd);
                        thd.Start();
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "多线程中抛出了异常");
                }
            }

            return thd;
        }

        /// <summary>
        /// Runs on the worker thread as it exits. An entry flagged IsAbort is left in the list
        /// here; any other entry is unregistered before afterAction runs. Exceptions from
        /// afterAction are logged, not rethrown.
        /// </summary>
        void ThreadComplete(ThreadItem thd, string name, Action afterAction = null)
        {
            try
            {
                if (thd != null && thd.IsAbort == false) Remove(name);
                if (afterAction != null) afterAction();

                Console.WriteLine("{0}线程退出 .. ", name);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadComplete抛出了异常");
            }
        }

        public ThreadItem Add(string name, ThreadStart threadStart, Action afterAction = null)
        {
            return Add(name, true, threadStart, afterAction);
        }

        /// <summary>
        /// Resolves to the bool-replace overload below, with canAbort true.
        /// </summary>
        public ThreadItem Add(string name, ThreadStart threadStart, bool replace)
        {
            return Add(name, true, threadStart, replace);
        }


        /// <summary>
        /// Without replace, this behaves as the main Add. With replace, a matching entry is aborted
        /// if it is alive and removed first, so a fresh body starts. CanAbort is not checked here.
        /// </summary>
        public ThreadItem Add(string name, bool canAbort, ThreadStart threadStart, bool replace)
        {
            ThreadItem thd = null;
            try
            {
                thd = mThreads.Find(a =>
                {
                    bool isOk = false;
                    if (a != null && a.Name.Compare(name))
                    {
                        isOk = true;
                    }
                    return isOk;
                });
                if (thd != null && replace)
                {
                    if (thd.IsAlive) thd.Abort();

                    Remove(name);
                }

                thd = Add(name, canAbort, threadStart);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Warning(ex, "启动线程抛出了异常");
            }
            return thd;
        }

        /// <summary>
        /// Aborts the first matching entry if it is alive, whatever its CanAbort, then removes
        /// entries of that name; fromModule is only logged.
        /// </summary>
        public void Abort(string name, string fromModule = "")
        {
            try
            {
                Log.Debug("ThreadManager Abort:{0};from:{1}", name, fromModule);
                var thd = mThreads.Find(a =>
                {
                    bool isOk = false;
                    if (a != null && a.Name.Compare(name))
                    {
                        isOk = true;
                    }
                    return isOk;
                });
                if (thd != null)
                {
                    if (thd.IsAlive) thd.Abort();
                    Remove(name);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Debug(e, string.Format("Abort:{0}线程抛出了异常", name));
            }
        }

        /// <summary>
        /// As Abort, but waits until the thread has ended before returning; no log line.
        /// </summary>
        public void AbortWithJoin(string name)
        {
            try
            {
                var thd = mThreads.Find(a =>
                {
                    var isOk = false;
                    if (a != null && a.Name.Compare(name)) isOk = true;

                    return isOk;
                });
                if (thd != null)
                {
                    if (thd.IsAlive) thd.AbortWithJoin();

                    Remove(name);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Debug(e, string.Format("Abort:{0}线程抛出了异常", name));
            }
        }

        /// <summary>
        /// The prefix match ignores case, e.g. push matches PushLoop and PUSH2, and an empty prefix
        /// matches every entry. Entries whose CanAbort is false are not aborted but are still
        /// removed from the list, so they keep running untracked. A null prefix throws inside the
        /// lambda and is logged.
        /// </summary>
        public void AbortAll(string startWith)
        {
            try
            {
                lock (mThreads)
                {
                    mThreads.ForEach(thd =>
                    {
                        if (thd != null && thd.Name.StartsWith(startWith, StringComparison.OrdinalIgnoreCase) && thd.CanAbort && thd.IsAlive)
                            thd.Abort();
                    });
                    mThreads.Removes(a => a != null && a.Name.StartsWith(startWith, StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Debug(e, string.Format("AbortAll:{0}线程抛出了异常", startWith));
            }
        }

        /// <summary>
        /// True only when a matching entry exists and reports IsAlive; any exception yields false.
        /// </summary>
        public bool IsAlive(string name)
        {
            bool isOk = false;
            try
            {
                var thd = mThreads.Find(a =>
                {
                    bool isMax = false;
                    if (a != null && a.Name.Compare(name))
                    {
                        isMax = true;
                    }
                    return isMax;
                });
                if (thd != null && thd.IsAlive) isOk = true;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "IsAlive获取线程是否存活状态抛出了异常");
            }

            return isOk;
        }

        /// <summary>
        /// Iterates over a snapshot and aborts the abortable live entries, then clears the whole
        /// list, including non-abortable entries that were not aborted.
        /// </summary>
        public void AbortAll()
        {
            try
            {
                if (mThreads.Count > 0)
                {
                    foreach (var thd in mThreads.ToArray())
                    {
                        if (thd != null && thd.CanAbort && thd.IsAlive) thd.Abort();
                    }

                    mThreads.Clear();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Debug(e, "Abort线程组抛出了异常");
            }
        }

        /// <summary>
        /// Unlike IsAlive, this counts a registered entry even when its thread has ended.
        /// </summary>
        public bool Exists(string name)
        {
            var isExist = false;
            try
            {
                isExist = mThreads.Exists(a =>
                {
                    bool isMax = false;
                    if (a != null && a.Name.Compare(name))
                    {
                        isMax = true;
                    }
                    return isMax;
                });
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Exists判断线程是否存在抛出了异常");
            }

            return isExist;
        }

        /// <summary>
        /// Monitor locks are reentrant, so calls made from inside Add's lock do not block here.
        /// </summary>
        private void Remove(string name)
        {
            try
            {
                lock (mThreads)
                {
                    mThreads.Removes(a =>
                    {
                        var isMax = false;
                        if (a != null && a.Name.Compare(name))
                            isMax = true;
                        return isMax;
                    });
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Debug(e, string.Format("Remove:{0}线程抛出了异常", name));
            }
        }
    }
}
