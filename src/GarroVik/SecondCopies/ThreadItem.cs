using GarroVik;
using System;
using System.Threading;

namespace GarroVik
{
    /// <summary>
    /// Wraps one background thread with a name, an abort flag and an optional callback that runs
    /// after stopping.
    /// </summary>
    public class ThreadItem
    {
        private Thread _Thread;
        private string _Name;
        private bool _CanAbort;
        private bool _IsAbort;

        public Thread Thread
        {
            get { return _Thread; }
            set { _Thread = value; }
        }
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public bool CanAbort
        {
            get { return _CanAbort; }
            set { _CanAbort = value; }
        }
        public bool IsAbort
        {
            get { return _IsAbort; }
            set { _IsAbort = value; }
        }
        public ThreadItem(ThreadStart threadStart)
            : this("", true, threadStart)
        {
        }
        public ThreadItem(string name, ThreadStart threadStart)
            : this(name, true, threadStart)
        {
        }
        public ThreadItem(string name, bool canAbort, ThreadStart threadStart)
            : this(name, canAbort, threadStart, true, null)
        {
        }
        public Action AbortAction;
        /// <summary>
        /// With start false the thread is created but not run until Start is called.
        /// </summary>
        public ThreadItem(string name, bool canAbort, ThreadStart threadStart, bool start, Action abortAction)
        {
            try
            {
                this.Name = name;
                this.CanAbort = canAbort;
                // The name gets the shared thread index as a suffix.
                Thread = new Thread(threadStart) { Name = (name + ThreadManager.Shares.ThreadIndex) };
                // Background threads do not keep the process alive on exit.
                Thread.IsBackground = true;
                AbortAction = abortAction;
                if (start)
                    Thread.Start();
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "线程异常");
            }
        }
        public bool IsAlive
        {
            get { return Thread.IsALiveExt(); }
        }
        public void Abort()
        {
            try
            {
                // Set before aborting so the thread body can see the flag and finish on its own.
                IsAbort = true;

                Thread.AbortExt();
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "线程退出");
            }
            // Runs even when the abort attempt threw and was logged.
            AbortAction?.Invoke();
        }
        /// <summary>
        /// 等子线程结束，父线程在往下走
        /// </summary>
        public void AbortWithJoin()
        {
            try
            {
                IsAbort = true;
                Thread.AbortWithJoinExt();
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "线程退出");
            }
            AbortAction?.Invoke();
        }
        public void Start()
        {
            try
            {
                // Starting a thread that has already been started throws; that exception is caught
                // and logged here.
                Thread?.Start();
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "线程开始");
            }
        }
    }
}
