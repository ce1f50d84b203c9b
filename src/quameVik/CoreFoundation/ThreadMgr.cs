/*
 * Keeps a process-wide registry of named background threads, guarded by one lock, and creates,
 * checks and aborts threads through it. Start and StartWithPara wrap the caller's delegate,
 * register the new thread under a unique name before starting it, and unregister it when the
 * delegate returns or throws. Abort, AbortAll and the check methods all read or change that same
 * dictionary through AtomThreadOperation or mLockObj. A small class also exposes the version of
 * the entry assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace quameVik.CoreFoundation
{
    public class ThreadMgr
    {
        #region Field Members
        /// <summary>
        /// Guards every read and write of _dictThread made through AtomThreadOperation and
        /// AbortAll.
        /// </summary>
        private static object mLockObj = new object();
        /// <summary>
        /// Maps thread name to Thread. An entry exists from registration until the wrapped delegate
        /// finishes or the thread is aborted through this class.
        /// </summary>
        private static Dictionary<string, Thread> _dictThread = new Dictionary<string, Thread>();
        private static bool mShowLog = false;
        #endregion

        #region Public Properties
        /// <summary>
        /// Hands out the live dictionary itself, so callers who touch it bypass mLockObj.
        /// </summary>
        public static Dictionary<string, Thread> DictThread 
        {
            get
            {
                return _dictThread;
            }
        }

        public static bool ShowLog
        {
            get
            {
                return mShowLog;
            }

            set
            {
                mShowLog = value;
            }
        }

        #endregion


        #region Private Methods
        public static void Log(string strMsg)
        {
            // With ShowLog false, which is the default, the method returns at once and the
            // formatting below never runs.
            if (!ShowLog)
            {
                return;
            }

            // The file name carries the current day, so each day gets its own "ThreadMgr" name.
            string strPath = Path.Combine(Folder.LogFolder, "ThreadMgr" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
            string format = "[{0}]:{1}\n";
            string str = string.Format(format, DateTime.Now.ToString("HH:mm:ss.ffff"), strMsg);
        }
        public static void LogException(string exMsg, string funcTitle = "")
        {
            // An empty title passes the message through unchanged. Otherwise it is prefixed, for
            // example "Start Exception:<message>".
            if (string.IsNullOrEmpty(funcTitle))
            {
                Log(exMsg);
            }
            else
            {
                Log(string.Format("{0} Exception:{1}", funcTitle, exMsg));
            }
        }
        public static void LogException(System.Exception ex, string funcTitle = "")
        {
            LogException(ex.ToString(), funcTitle);
        }

        /// <summary>
        /// Runs one registry operation under mLockObj and returns an object whose type depends on
        /// the operation. Get returns a bool. Add returns the added thread. Remove returns the
        /// removed thread, or null if the name was absent. Exceptions are logged and yield null.
        /// </summary>
        private static object AtomThreadOperation(ThreadOP threadOP, string strName, Thread thd = null)
        {
            object vResult = null;
            var tmpNote = string.Format("线程操作({0}-{1})", threadOP.ToString(), strName);
            try
            {
                Log(tmpNote + "开始");
                lock (mLockObj)
                {
                    Log(tmpNote + "——开始加锁");
                    try
                    {
                        switch (threadOP)
                        {

                            case ThreadOP.Get:
                                {
                                    // The result only says whether the name is registered, not
                                    // whether the thread is still running.
                                    vResult = _dictThread.ContainsKey(strName);
                                    break;
                                }
                            case ThreadOP.Add:
                                {
                                    if (thd != null)
                                    {
                                        // Indexer assignment silently replaces any thread already
                                        // stored under the same name. A null thread adds nothing
                                        // and returns null.
                                        _dictThread[strName] = thd;
                                        vResult = thd;
                                    }
                                    break;
                                }
                            case ThreadOP.Remove:
                                {
                                    // Lookup is by name only, so a thread passed in by the caller
                                    // is ignored and overwritten by the stored one.
                                    if (_dictThread.ContainsKey(strName))
                                    {
                                        thd = _dictThread[strName];
                                        _dictThread.Remove(strName);
                                        vResult = thd;
                                    }
                                    break;
                                }

                        }
                    }
                    catch (Exception exMMW)
                    {
                        ThreadMgr.LogException(exMMW, "");
                    }
                    finally
                    {
                        Log(tmpNote + "——结束加锁");
                    }
                }
            }
            catch (Exception ex3)
            {
                ThreadMgr.LogException(ex3, "");
            }
            finally
            {
                Log(tmpNote + "结束");
            }

            return vResult;
        }

        
        /// <summary>
        /// Aborts one thread, either on a fresh background thread so the caller does not wait, or
        /// inline when bInNewThead is false. Failures are printed to the console rather than
        /// rethrown.
        /// </summary>
        private static void ThreadAbort(Thread thd, bool bInNewThead=true)
        {
            if (thd == null)
            {
                return;
            }
            // The name and state are captured before the abort, so both log lines show the state
            // at request time.
            string tmpAbortInfo=string.Format("{0}({1})",thd.Name,thd.ThreadState.ToString());
            if (bInNewThead)
            {
                Thread tmpThd = new Thread(() =>
                {
                    Log(tmpAbortInfo + "——开始Abort");
                    try
                    {
                        thd.Abort();
                    }
                    catch (Exception vEx)
                    {
                        Console.WriteLine(vEx.ToString());
                    }
                    finally
                    {
                        Log(tmpAbortInfo + "——结束Abort");
                    }
                });
                tmpThd.IsBackground = true;
                // Gives the helper a name such as "ThreadAbort-" followed by the first 16 hex
                // digits of a new GUID.
                tmpThd.Name = string.Format("ThreadAbort-{0}", Guid.NewGuid().ToString("N").Substring(0,16));
                tmpThd.Start();

            }
            else
            {
                Log(tmpAbortInfo + "——开始Abort");
                try
                {
                    thd.Abort();
                }
                catch (Exception vEx)
                {
                    Console.WriteLine(vEx.ToString());
                }
                finally
                {
                    Log(tmpAbortInfo + "——结束Abort");
                }
            }
        }
        #endregion


        #region Public Methods
        public static void Abort(Thread thd)
        {
            try
            {
                if (thd == null)
                {
                    return;
                }
                // The thread is found again by its name, so only a thread registered under
                // thd.Name is aborted. An unnamed or unregistered thread makes Remove return null,
                // and nothing happens.
                Thread vThdNeedAbort=(Thread)AtomThreadOperation(ThreadOP.Remove,thd.Name??"", thd);
                if (vThdNeedAbort==null)
                {
                    return;
                }
                ThreadMgr.ThreadAbort(vThdNeedAbort);
            }
            catch (Exception vEx)
            {
                ThreadMgr.LogException(vEx, "ThreadAbort");
            }
        }
        public static void Abort(string threadName)
        {
            try
            {
                if (string.IsNullOrEmpty(threadName))
                {
                    return;
                }


                // Removing before aborting means the wrapper's own Remove in its finally block
                // later finds nothing, and a second Abort call for the same name returns early.
                Thread vThdNeedAbort = (Thread)AtomThreadOperation(ThreadOP.Remove, threadName, null);
                if (vThdNeedAbort == null)
                {
                    return;
                }
                ThreadMgr.ThreadAbort(vThdNeedAbort);
            }
            catch (Exception vEx)
            {
                ThreadMgr.LogException(vEx, "ThreadAbort");
            }
        }
        public static void AbortAll()
        {
            try
            {
                List<Thread> listThreadNeedAbort = new List<Thread>();
                lock (mLockObj)
                {
                    foreach (Thread thdTmp in _dictThread.Values)
                    {
                        listThreadNeedAbort.Add(thdTmp);
                    }
                    // The registry is copied and cleared under mLockObj. Each abort runs inline on
                    // the caller's thread, unlike the single-thread Abort overloads.
                    _dictThread.Clear();
                }
                // Aborting after the lock is released matters because each aborted wrapper runs
                // Remove, which needs mLockObj.
                foreach (Thread thdTmp in listThreadNeedAbort)
                {
                    ThreadAbort(thdTmp, false);
                }

            }
            catch (Exception vEx)
            {
                ThreadMgr.LogException(vEx, "ThreadAbort");
            }
        }

        /// <summary>
        /// True only while the name is registered, that is, from StartWithPara or Start registering
        /// it until its delegate ends or it is aborted here. An unknown name gives false.
        /// </summary>
        public static bool CheckThreadIsAlive(string threadName)
        {
            bool vRet = false;
            object vObj = AtomThreadOperation(ThreadOP.Get, threadName, null);
            if (vObj != null && vObj is bool)
            {
                vRet = (bool)vObj;
            }

            return vRet;

        }
        public static bool CheckThreadIsStop(string threadName)
        {
            return !CheckThreadIsAlive(threadName);
        }
        public static bool CheckThreadIsAlive(Thread thd)
        {
            return !CheckThreadIsStop(thd);
        }
        /// <summary>
        /// Treats null, Stopped, Aborted, AbortRequested and StopRequested as stopped. Otherwise
        /// the thread counts as stopped only when its name is not in the registry, so a running
        /// thread started outside this class reports as stopped. If an exception is caught, the
        /// method returns false.
        /// </summary>
        public static bool CheckThreadIsStop(Thread thd)
        {
            bool isStop = false;
            
            try
            {
                if (thd == null)
                {
                    isStop= true;
                    return isStop;
                }
                // ThreadState is a flag set, so each state is tested by masking rather than
                // equality. For example, Background|AbortRequested still matches the
                // AbortRequested test.
                if ((thd.ThreadState & ThreadState.Stopped) == ThreadState.Stopped)
                {
                    isStop = true;
                    return isStop;
                }
                if ((thd.ThreadState & ThreadState.Aborted) == ThreadState.Aborted)
                {
                    isStop=true;
                    return isStop;
                }
                if ((thd.ThreadState & ThreadState.AbortRequested) == ThreadState.AbortRequested)
                {
                    isStop= true;
                    return isStop;
                }
                if ((thd.ThreadState & ThreadState.StopRequested) == ThreadState.StopRequested)
                {
                    isStop = true;
                    return isStop;
                }

                // An unnamed thread is looked up as "", which normally is not registered, so it
                // reports as stopped.
                bool tmpRegistered = (bool)AtomThreadOperation(ThreadOP.Get, thd.Name ?? "");
                if (!tmpRegistered)
                {
                    isStop = true;
                    return isStop;
                }

                


            }
            catch (Exception vEx)
            {
                LogException(vEx, "CheckThreadIsStop");
            }
            return isStop;


        }

        /// <summary>
        /// Same flow as Start, except the delegate takes an object and para is passed to
        /// Thread.Start. Returns null when handle is null. Returns whatever thread exists so far if
        /// a later step throws.
        /// </summary>
        public static Thread StartWithPara(ParameterizedThreadStart handle, object para=null, string threadName = "", bool autoStart = true, ApartmentState apartment = ApartmentState.Unknown, int maxStackSize = -1)
        {
            Thread vThd = null;
            try
            {
                if (handle == null)
                {
                    LogException("[Fatal]:参数handel为空", "StartWithPara");
                    return vThd;
                }
                // A missing or already-registered name is replaced by one built from the delegate.
                // For example, target type App.Worker and method Run give "App.Worker.Run-" plus
                // the first 8 hex digits of a new GUID. A static method has no target, so the name
                // starts with ".Run-".
                if (string.IsNullOrEmpty(threadName) || _dictThread.ContainsKey(threadName))
                {
                    string tmpClassName = "";
                    string tmpFuncName = "";
                    if (handle.Target != null)
                    {
                        tmpClassName = handle.Target.GetType().FullName;
                    }
                    if (handle.Method != null)
                    {
                        tmpFuncName = handle.Method.Name;
                    }
                    threadName = string.Format("{0}.{1}-{2}", tmpClassName, tmpFuncName, Guid.NewGuid().ToString("N").Substring(0,8));
                }

                // The wrapper keeps delegate exceptions from escaping the thread and always
                // unregisters the name on exit, so the registry holds only unfinished threads.
                ParameterizedThreadStart tmpHandle = (state) =>
                {
                    try
                    {
                        handle(state);
                    }
                    catch (Exception vEx)
                    {
                        ThreadMgr.LogException(vEx,string.Format("线程{0}handle抛出异常", threadName));
                    }
                    finally
                    {
                        AtomThreadOperation(ThreadOP.Remove, threadName, null);
                    }
                };
                // A size of zero or less falls back to the runtime's default stack size.
                if (maxStackSize > 0)
                {
                    vThd = new Thread(tmpHandle, maxStackSize);
                }
                else
                {
                    vThd = new Thread(tmpHandle);
                }
                // Background threads do not keep the process alive when foreground threads end.
                vThd.IsBackground = true;
                vThd.Name = threadName;
                // The apartment state must be set before Start, which is why this step comes
                // before the thread is started.
                if (apartment != ApartmentState.Unknown)
                {
                    vThd.SetApartmentState(apartment);
                }
                // Registration happens before Start, so the wrapper's Remove in its finally block
                // can never run ahead of the Add and leave a stale entry.
                AtomThreadOperation(ThreadOP.Add, threadName, vThd);
                // With autoStart false the thread is registered but not running, so
                // CheckThreadIsAlive already returns true for it and the caller must call Start
                // itself.
                if (autoStart)
                {
                    
                    vThd.Start(para);
                }

            }
            catch (Exception vEx)
            {
                ThreadMgr.LogException(vEx, "StartWithPara");
            }

            return vThd;
        }

        /// <param name="threadName">线程名</param>
        /// <param name="autoStart">创建后是否立刻启动</param>
        /// <param name="apartment">
        /// COM multi-threading architecture (CMTA) state of a thread. Specifies apartment state, 
        /// which is used in applications that host legacy COM components that are not thread-safe.</param>
        public static Thread Start(ThreadStart handle, string threadName = "", bool autoStart = true, ApartmentState apartment = ApartmentState.Unknown, int maxStackSize = -1)
        {
            // Stays null if handle is null. If a step after construction throws, the partly set-up
            // thread is returned instead.
            Thread vThd=null;
            try
            {
                if (handle == null)
                {
                    LogException("[Fatal]:参数handel为空","Start");
                    return vThd;
                }
                // A missing or already-registered name is replaced, following the same scheme as
                // in StartWithPara.
                if (string.IsNullOrEmpty(threadName) || _dictThread.ContainsKey(threadName))
                {
                    string tmpClassName = "";
                    string tmpFuncName = "";
                    if (handle.Target != null)
                    {
                        tmpClassName = handle.Target.GetType().FullName;
                    }
                    if (handle.Method!=null)
                    {
                        tmpFuncName = handle.Method.Name;
                    }
                    threadName = string.Format("{0}.{1}-{2}", tmpClassName, tmpFuncName, Guid.NewGuid().ToString("N").Substring(0, 8));
                }

                // Captures the final threadName, so the log prefix and the Remove call use the
                // name actually registered.
                ThreadStart tmpHandle = () =>
                {
                    try
                    {
                        handle();
                        
                    }
                    catch (Exception vEx)
                    {
                        ThreadMgr.LogException(vEx, string.Format("线程{0}handle抛出异常", threadName));
                    }
                    finally
                    {
                        AtomThreadOperation(ThreadOP.Remove, threadName, null);
                    }
                };
                // A maxStackSize of zero or less keeps the runtime default.
                if (maxStackSize > 0)
                {
                    vThd = new Thread(tmpHandle, maxStackSize);
                }
                else
                {
                    vThd = new Thread(tmpHandle);
                }
                vThd.IsBackground = true;
                vThd.Name = threadName;
                if (apartment != ApartmentState.Unknown)
                {
                    vThd.SetApartmentState(apartment);
                }
                // The Add happens before Start so the wrapper's final Remove always finds the
                // entry, or finds it already gone if Abort ran first.
                AtomThreadOperation(ThreadOP.Add,threadName,vThd);
                if (autoStart)
                {
                    vThd.Start();
                }

            }
            catch (Exception vEx)
            {
                ThreadMgr.LogException(vEx, "Start");
            }

            return vThd;
        }

        #endregion
    }
    /// <summary>
    /// Reads the assembly version once, in the static constructor, and serves that cached value
    /// afterwards.
    /// </summary>
    public class tbAssemblyInfo
    {
        #region Field Members
        /// <summary>
        /// GetEntryAssembly can return null, for example when managed code is hosted without a
        /// managed entry point. The static constructor handles that case.
        /// </summary>
        private static Assembly mAssembly = Assembly.GetEntryAssembly();
        private static System.Version mVersion;
        #endregion

        #region Constructors
        static tbAssemblyInfo()
        {
            if (mAssembly == null)
            {
                // In a static constructor the calling assembly is the one whose code first touches
                // this type.
                mAssembly = Assembly.GetCallingAssembly();
            }
            mVersion = mAssembly.GetName().Version;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The value is fixed after type initialisation and does not change for the rest of the
        /// process.
        /// </summary>
        public static System.Version Version
        {
            get

            {
                return mVersion;
            }
        }
        #endregion
    }
}
