/*
 * Sends push heartbeats through AirSocket on a repeating System.Timers.Timer held by a
 * process-wide singleton. StartHeartBeat creates the timer only when none exists; StopHeartBeat
 * disposes it and sets it to null, which lets a later start take effect. Each tick pauses the
 * timer, sends a heartbeat and retries on failure. When every try fails, it stops itself and asks
 * the socket to restart the push server.
 */
using System.Timers;

namespace GarroVik
{
	public class PushHeartBeatMgr
	{
		System.Timers.Timer _tmrHearbeat =null;

		AirPushConfig _config;
		AirSocket _socket;
		bool _hasStarted = false;

		static PushHeartBeatMgr _instance;
		static readonly object _locker = new object();

		public static PushHeartBeatMgr ShareInstance
		{
			get
			{ 
				if(_instance == null)
				{
					lock(_locker)
					{
						if(_instance == null)
						{
							_instance = new PushHeartBeatMgr();
						}
					}
				}
				return _instance;
			}
		}

		private PushHeartBeatMgr()
		{
			
		}


		public bool HasStarted
		{
			get
			{ 
				return _hasStarted; }
			set
			{ 
				_hasStarted = value;	}
		}

		public void StartHeartBeat(AirPushConfig config, AirSocket socket)
		{
			if (_tmrHearbeat == null)
			{
				this._config = config;
				this._socket = socket;
				// The interval leaves room for two ping timeouts; with PingInterval 300 and
				// PingTimeout 30 the timer fires every 240 seconds. A ping interval with no room
				// left becomes 300, and where even 300 has none the timer fires every 300 seconds.
				if (_config.PingInterval - _config.PingTimeout * 2 <= 0)
				{
					_config.PingInterval = 300;
				}
				int period = _config.PingInterval - _config.PingTimeout * 2;
				_tmrHearbeat = new System.Timers.Timer();
				_tmrHearbeat.Interval = (period > 0 ? period : _config.PingInterval) * 1000;
				_tmrHearbeat.Elapsed += onHeartBeat;
				_tmrHearbeat.Start();
				_hasStarted = true;
			}
		}

		public void StopHeartBeat()
		{
			_hasStarted = false;
			if (_tmrHearbeat != null)
			{
				_tmrHearbeat.Elapsed -= onHeartBeat;
				_tmrHearbeat.Stop();
				_tmrHearbeat.Dispose();
				_tmrHearbeat = null;
			}
		}


		private void onHeartBeat(object sender, ElapsedEventArgs e)
		{
			if (_tmrHearbeat != null)
			{
				// The timer is paused during the send and retries so that a slow tick cannot
				// overlap the next Elapsed, which runs on a pool thread.
				_tmrHearbeat.Stop();
			}


			bool isSucceed = sendHeartBeat();

			if (!isSucceed)
			{
				bool isSendok = false;
				// One first send plus PingFailTry retries, each followed by a wait of
				// PingFailTryInterval seconds; with PingFailTry 0, a single failure leads straight
				// to a restart.
				for (int i = 0; i < _config.PingFailTry; i++)
				{
					isSucceed = sendHeartBeat();

					if (isSucceed)
					{
						isSendok = true;
						break;
					}
					Utility.WaitSeconds(_config.PingFailTryInterval);
				}

				if (!isSendok && isSucceed == false)
				{
					Log.Information("send heartbeat fail, restart push server!");
					// Stopping first sets the timer to null, so the check below does not resume
					// the old timer.
					StopHeartBeat();
					_socket.RestartPushServer("onHeartBeat.retryConnect");
				}
			}

			if (_tmrHearbeat != null)
			{
				_tmrHearbeat.Start();
			}


		}

		private bool sendHeartBeat()
		{
			Log.Information("HeartBeatMgr->Send HeartBeat");
			return _socket.SendPushHeartBeat(_config.PingTimeout);
		}
	}
}
