using System;
using System.Collections.Generic;
using System.Threading;

namespace GarroVik
{
    public class AirWatchKeys
    {
        public const string UseKey = "UseWatch";
        public const string SafeModeKey = "SafeModeWatch";
        public const string ConnectKey = "ConnectWatch";
        public const string GetTurnServerKey = "GetTurnServerWatch";
        public const string RunApiKey = "RunApiWatch";
        public const string ControlKey = "Control";
    }

    /// <summary>
    /// Named watches keyed by the strings in AirWatchKeys or by any other caller string.
    /// </summary>
    public class AirWatchs
    {
        private Dictionary<string, AirWatch> _watchs = null;
        public AirWatchs()
        {
            _watchs = new Dictionary<string, AirWatch>();
        }

        /// <summary>
        /// Missing keys are ignored rather than throwing.
        /// </summary>
        public void Remove(string key)
        {
            if(_watchs != null && _watchs.ContainsKey(key))
            {
                _watchs.Remove(key);
            }
        }

        public void RemoveAll()
        {
            if(_watchs != null)
            {
                _watchs.Clear();
            }
        }

        /// <summary>
        /// Reading an unknown key creates, stores and returns a fresh AirWatch named after the key,
        /// so a lookup never yields null.
        /// </summary>
        public AirWatch this[string key]
        {
            get
            {
                if(_watchs == null)
                {
                    _watchs = new Dictionary<string, AirWatch>();
                }
                if (_watchs.ContainsKey(key) == false)
                    _watchs[key] = new AirWatch(key);
                return _watchs[key];
            }
            set
            {
                _watchs[key] = value;
            }
        }
    }

    /// <summary>
    /// Times one step and lets threads block on its event until Finish, Cancel or a timeout
    /// releases them.
    /// </summary>
    public class AirWatch
    {
        private DateTime _startDate;
        private DateTime _endDate;
        private double _totalSeconds;
        private double _elapsedMilliseconds;
        private double _continueDuration;

        private int _timer = 1000 * 15;
        private int _waitCount = 0;
        private int _maxWaitCount = 1;
        private string _name = "";
        private ManualResetEvent _manualResetEvent = null;
        private AirDevice _device = null;

        /// <summary>
        /// Shared by every instance and reached only through ManualResetEventsList, which creates
        /// it on first use.
        /// </summary>
        private static Dictionary<string, ManualResetEvent> _dicManualResetEvents = null;
        private static readonly object _waitListLock = new object();
        private readonly object _eventLock = new object();

        public static void StartWait(int timer, string key)
        {
            // A new event replaces any earlier one under the same key, so a StopWait that ran
            // before this call finds nothing to release; timer is in seconds, e.g. 5 waits up to
            // 5000 ms.
            ManualResetEvent waitEvent = new ManualResetEvent(false);
            lock (_waitListLock)
            {
                ManualResetEventsList[key] = waitEvent;
            }
            waitEvent.WaitOne(timer * 1000);
        }

        public static void StopWait(string key)
        {
            lock (_waitListLock)
            {
                if(ManualResetEventsList.ContainsKey(key))
                {
                    // Set wakes the waiter before the entry is dropped; removing first would leave it
                    // blocked until its timeout.
                    ManualResetEventsList[key].Set();
                    ManualResetEventsList.Remove(key);
                }
            }
        }

        public AirWatch()
        {
            _startDate = DateTime.UtcNow;
            _endDate = DateTime.UtcNow;
            _timer = 15000;
            _maxWaitCount = 1;
            _name = "";
        }

        public AirWatch(string name)
        {
            _startDate = DateTime.UtcNow;
            _endDate = DateTime.UtcNow;
            _timer = 15000;
            _maxWaitCount = 1;
            _name = "";
            _name = name;
        }

        public AirWatch(AirDevice dev)
        {
            _startDate = DateTime.UtcNow;
            _endDate = DateTime.UtcNow;
            _timer = 15000;
            _maxWaitCount = 1;
            _name = "";
            _name = dev.Name;
            _device = dev;
        }

        public bool? IsStarted;
        /// <summary>
        /// With continueTime true the time gathered by earlier Pause calls is kept; all other
        /// counters restart. An existing event is Set then Reset so current waiters are released
        /// and later ones block.
        /// </summary>
        public bool Start(bool continueTime = false)
        {
            _waitCount = 0;
            _totalSeconds = 0;
            _elapsedMilliseconds = 0;
            if(continueTime == false)
            {
                _continueDuration = 0;
            }
            IsStarted = true;
            _startDate = DateTime.UtcNow;
            _endDate = DateTime.UtcNow;
            lock (_eventLock)
            {
                if (_manualResetEvent != null)
                {
                    _manualResetEvent.Set();
                    _manualResetEvent.Reset();
                }
                else
                {
                    _manualResetEvent = new ManualResetEvent(false);
                }
            }
            return true;
        }

        /// <summary>
        /// Adds the time since the last Start to the carried duration, e.g. 4 s carried plus 3 s
        /// since start gives 7, then finishes the run.
        /// </summary>
        public void Pause()
        {
            Log.Debug("Continue Duration next time execute end Time second: {0}", _continueDuration);
            _continueDuration = _continueDuration + (DateTime.UtcNow - _startDate).TotalSeconds;
            Log.Debug("Continue Duration: {0}", _continueDuration);
            Finish();
        }

        public double ContinueDuration
        {
            get
            {
                return _continueDuration;
            }
        }
        

        public long StartUnixSeconds()
        {
            return DateTimeHelper.ToUnixSeconds(_startDate);
        }

        public long EndUnixSeconds()
        {
            return DateTimeHelper.ToUnixSeconds(_endDate);
        }

        /// <summary>
        /// Also releases and drops the wait event, so any thread blocked in Wait or Continues
        /// returns at once.
        /// </summary>
        public void Finish()
        {
            IsStarted = false;
            _endDate = DateTime.UtcNow;
            _elapsedMilliseconds = (_endDate - _startDate).TotalMilliseconds;
            _totalSeconds = (_endDate - _startDate).TotalSeconds;
            cancelWaitSignal();
        }

        public DateTime FinishTime
        {
            get
            {
                return _endDate;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public double CurrentSeconds
        {
            get
            {
                DateTime now = DateTime.UtcNow;
                return (now - _startDate).TotalSeconds;
            }
        }

        public double CurrentMilliseconds
        {
            get
            {
                DateTime now = DateTime.UtcNow;
                return (now - _startDate).TotalMilliseconds;
            }
        }

        /// <summary>
        /// Reading this restarts the clock, so two reads return the lap since the previous read,
        /// not the total.
        /// </summary>
        public double Timing
        {
            get
            {
                DateTime now = DateTime.UtcNow;
                double _elapsedMs = (now - _startDate).TotalMilliseconds;
                _startDate = DateTime.UtcNow;
                return _elapsedMs;
            }
        }

        /// <summary>
        /// Blocks with no timeout; only Finish, Cancel or Start can release it.
        /// </summary>
        public void Wait()
        {
            resetWaitEvent().WaitOne();
        }

        public void Wait(int seconds)
        {
            // Stores the timeout, so a later Continues with no seconds uses this value too.
            _timer = seconds * 1000;
            resetWaitEvent().WaitOne(_timer);
        }

        public void Cancel()
        {
            cancelWaitSignal();
        }

        /// <summary>
        /// Null marks a watch never started or reset, apart from the false set by Finish.
        /// </summary>
        public void Clear()
        {
            IsStarted = null;
        }

        /// <summary>
        /// Counts each call in WaitCount; seconds of zero or less falls back to the stored timeout,
        /// 15000 ms unless Wait(int) changed it.
        /// </summary>
        public void Continues(int seconds = 0)
        {
            _waitCount = _waitCount + 1;
            ManualResetEvent waitEvent = resetWaitEvent();
            if (seconds > 0)
            {
                waitEvent.WaitOne(seconds * 1000);
            }
            else
            {
                waitEvent.WaitOne(_timer);
            }
        }

        /// <summary>
        /// Makes the wait event, or resets the one there is, under the lock and returns it, so a
        /// Cancel that clears the field meanwhile cannot leave the caller without one.
        /// </summary>
        private ManualResetEvent resetWaitEvent()
        {
            lock (_eventLock)
            {
                if (_manualResetEvent == null)
                {
                    _manualResetEvent = new ManualResetEvent(false);
                }
                else
                {
                    _manualResetEvent.Reset();
                }
                return _manualResetEvent;
            }
        }

        /// <summary>
        /// Nulling the event after Set means the next wait creates a new unsignalled one instead of
        /// passing straight through.
        /// </summary>
        private void cancelWaitSignal()
        {
            lock (_eventLock)
            {
                if (_manualResetEvent != null)
                {
                    _manualResetEvent.Set();
                }
                _manualResetEvent = null;
            }
        }

        public int WaitCount
        {
            get
            {
                return _waitCount;
            }
        }

        public int MaxWaitCount
        {
            get
            {
                return _maxWaitCount;
            }
        }

        public double ElapsedMilliseconds
        {
            get
            {
                return _elapsedMilliseconds;
            }
        }

        public double TotalSeconds
        {
            get
            {
                return _totalSeconds;
            }
        }

        private static Dictionary<string, ManualResetEvent> ManualResetEventsList
        {
            get
            {
                if(_dicManualResetEvents == null)
                {
                    _dicManualResetEvents = new Dictionary<string, ManualResetEvent>();
                }
                return _dicManualResetEvents;
            }
        }
    }
}
