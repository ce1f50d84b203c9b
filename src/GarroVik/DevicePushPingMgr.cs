/*
 * Sends push ping commands to a set of devices on a background thread: at most PingDeviceMax plain
 * pings, then one final ping carrying PingDeviceOfflineExpire for each device. A dictionary maps
 * each device to its count of pings sent and is shared under _objLock by the ping thread,
 * AddDevice and RemoveDevice. The thread is registered with ThreadManager under a fixed key. It
 * exits when Stop clears the flag or no device has pings left, and AddDevice resets a device to
 * zero and starts it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarroVik
{
	public class DevicePushPingMgr
	{
		const string _cntThreadPingkey = "dp.ThreadPing";
		AirPushConfig mConfig;
		AirSocket mSocket;
		Dictionary<AirDevice, int> mDevicesToPush = new Dictionary<AirDevice, int>();
		bool _isStart = false;
		object _objLock = new object();

		public DevicePushPingMgr(AirPushConfig config, AirSocket socket)
		{
			mConfig = config;
			mSocket = socket;


			foreach (AirDevice d in mSocket.UserDevices)
			{
				mDevicesToPush[d] = 0;
			}
		}

		#region 线程

		public void Start()
		{
			_isStart = true;
			// A thread still alive under the key is reused rather than started twice.
			if (ThreadManager.ShareInstance.IsAlive(_cntThreadPingkey))
				return;
			Log.Information("DevicePushPingMgr.Start");
			ThreadManager.ShareInstance.Add(_cntThreadPingkey, pingThread);
		}

		public void Stop()
		{
			try
			{
				Log.Information("DevicePushPingMgr.Stop");
				_isStart = false;
				lock (_objLock)
				{
					mDevicesToPush.Clear();
				}
				ThreadManager.ShareInstance.Abort(_cntThreadPingkey);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "DevicePushPingMgr.Stop");
			}

		}

		private void pingThread()
		{

			try
			{
				while (true)
				{
					if (_isStart == false)
						break;

					lock (_objLock)
					{
						// Keys are copied with ToList so counts can change inside the loop; the
						// filter keeps devices whose count is at most PingDeviceMax. With
						// PingDeviceMax 3, counts 0 to 2 send a plain ping, count 3 sends the
						// expiring ping, and count 4 drops out.
						var lst = from aa in mDevicesToPush.Keys.ToList()
							where aa != null && mDevicesToPush[aa] < (mConfig.PingDeviceMax + 1)
						select aa;

						if (!lst.Any())
							break;
						try
						{
							foreach (var dev in lst)
							{
								if (mDevicesToPush.ContainsKey(dev))
								{
									if (mDevicesToPush[dev] < mConfig.PingDeviceMax)
									{
										mSocket.SendPushPingCmd(dev);
									}
									else if (mDevicesToPush[dev] < mConfig.PingDeviceMax + 1)
									{
										mSocket.SendPushPingCmd(dev, mConfig.PingDeviceOfflineExpire);
									}

									if (mDevicesToPush.ContainsKey(dev))
										mDevicesToPush[dev] = mDevicesToPush[dev] + 1;
								}
							}
						}
						catch (System.Threading.ThreadAbortException ex)
						{
						}
						catch (Exception eee)
						{
							Log.Warning(eee, "ThreadPing");
						}
					}

					if (mDevicesToPush.Count == 0)
						break;
					Utility.WaitSeconds(mConfig.PingDeviceInterval);
				}
			}
			catch (System.Threading.ThreadAbortException ex)
			{
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ThreadPing");
			}
		}



		#endregion



		public void AddDevice(AirDevice dev)
		{
			lock (_objLock)
			{
				// Adding a device already present resets its count, so it gets a full new round of
				// pings.
				mDevicesToPush[dev] = 0;
			}
			Start();
		}

		public void RemoveDevice(AirDevice dev)
		{
			lock (_objLock)
			{
				if (mDevicesToPush.ContainsKey(dev))
				{
					mDevicesToPush.Remove(dev);
				}
			}
		}
	}
}
