using System;
using System.Collections.Generic;
using System.Threading;

namespace GarroVik
{
	/// <summary>
	/// This Object is easier to controll the wait status than Thread.Sleep
	/// </summary>
	public class AirWatch
	{
		/// <summary>
		/// The is started.
		/// </summary>
		public bool? IsStarted = null;

		DateTime _dtStart = DateTime.UtcNow;
		DateTime _dtEnd = DateTime.UtcNow;
		double _lngTotalMilliseconds = 0;
		double _lngTotalSeconds = 0;

		int _millisecondsTimeout = 15000;
		int _waitCount = 0;
		int _waitMaxCount = 1;
		string _name = "";
		ManualResetEvent _waitOne;
		AirDevice _device;

		public AirWatch ()
		{
		}

		public AirWatch(string name)
		{
			_name = name;
		}

		public AirWatch(AirDevice dev)
		{
			_name = dev.Name;
			_device = dev;
		}

		/// <summary>
		/// 操作开始
		/// </summary>
		/// <returns></returns>
		public bool Start()
		{
			IsStarted = true;
			if (_waitOne != null)
				_waitOne.Set();
			
			_waitOne = null;
			_waitCount = 0;
			_lngTotalSeconds = 0;
			_lngTotalMilliseconds = 0;
			_dtStart = DateTime.UtcNow;
			// Any thread waiting on the previous event was released above before this new event is
			// made.
			_waitOne = new ManualResetEvent(false);
			return true;
		}

		/// <summary>
		/// 获取开始Unix时间戳，秒
		/// </summary>
		/// <returns></returns>
		public long StartUnixSeconds()
		{
			return DateTimeHelper.ToUnixSeconds(this._dtStart);
		}

		/// <summary>
		/// 获取结束Unix时间戳，秒
		/// </summary>
		/// <returns></returns>
		public long EndUnixSeconds()
		{
			return DateTimeHelper.ToUnixSeconds(this._dtEnd);
		}

		/// <summary>
		/// 操作结束
		/// </summary>
		public void Finish()
		{
			IsStarted = false;
			_dtEnd = DateTime.UtcNow;
			_lngTotalMilliseconds = (_dtEnd - _dtStart).TotalMilliseconds;
			_lngTotalSeconds = (_dtEnd - _dtStart).TotalSeconds;
			stopWait();
		}

		public DateTime FinishTime
		{
			get { return this._dtEnd; }
		}

		public string Name
		{
			get { return this._name; }
		}

		public double CurrentSeconds
		{
			get { return (DateTime.UtcNow - this._dtStart).TotalSeconds; }
		}

		public double CurrentMilliseconds
		{
			get { return (DateTime.UtcNow - this._dtStart).TotalMilliseconds; }
		}

		public double Timing
		{
			get
			{
				var lngmill = (DateTime.UtcNow - this._dtStart).TotalMilliseconds;
				// Reading Timing resets the start point, so each read gives the time since the
				// previous read or Start.
				this._dtStart = DateTime.UtcNow;
				return lngmill;
			}
		}

		public void Wait()
		{
			var waitOne = _waitOne;
			if (waitOne == null)
				_waitOne = waitOne = new ManualResetEvent(false);
			
			waitOne.WaitOne();
		}

		public void Wait(int seconds)
		{
			// The timeout set here is also the default for later calls to Continues with no
			// seconds.
			_millisecondsTimeout = seconds * 1000;
			var waitOne = _waitOne;
			if (waitOne == null)
				_waitOne = waitOne = new ManualResetEvent(false);
			
			waitOne.WaitOne(_millisecondsTimeout);
		}

		public void Cancel()
		{
			stopWait();
		}

		public void Clear()
		{
			IsStarted = null;
		}

		public void Continues(int seconds = 0)
		{
			_waitCount++;
			var waitOne = _waitOne;
			if (waitOne == null)
				_waitOne = waitOne = new ManualResetEvent(false);
			// Reset makes this call block again even if the event was set before.
			waitOne.Reset();
			if (seconds > 0)
			{
				waitOne.WaitOne(seconds * 1000);
				return;
			}
			
			waitOne.WaitOne(_millisecondsTimeout);
		}

		void stopWait()
		{
			if (_waitOne != null)
				_waitOne.Set();
			_waitOne = null;
		}

		public int WaitCount
		{
			get { return _waitCount; }
		}

		public int MaxWaitCount
		{
			get { return _waitMaxCount; }
		}

		public double ElapsedMilliseconds
		{
			get { return this._lngTotalMilliseconds;}
		}

		public double TotalSeconds
		{
			get { return this._lngTotalSeconds;}
		}


		/// <summary>
		/// The _dict wait.
		/// </summary>
		static Dictionary<string, ManualResetEvent> _dictWait;
		static readonly object _dictWaitLock = new object();

		/// <summary>
		/// Starts the wait.
		/// </summary>
		/// <param name="timer">Timer.</param>
		/// <param name="key">Key.</param>
		public static void StartWait(int timer, string key)
		{
			var waitOne = new ManualResetEvent(false);
			lock (_dictWaitLock)
			{
				if (_dictWait == null)
					_dictWait = new Dictionary<string, ManualResetEvent>();
				// A new event replaces any earlier one under the same key, so StopWait then releases
				// only the newest waiter.
				_dictWait[key] = waitOne;
			}
			var wait = waitOne.WaitOne(timer * 1000);
		}

		/// <summary>
		/// Stops the wait.
		/// </summary>
		/// <param name="key">Key.</param>
		public static void StopWait(string key)
		{
			lock (_dictWaitLock)
			{
				if (_dictWait == null)
					_dictWait = new Dictionary<string, ManualResetEvent>();
				if (_dictWait.ContainsKey(key))
				{
					_dictWait[key].Set();
					_dictWait.Remove(key);
				}
			}
		}
	}
}
