/*
 * Holds connection and ping tuning values, most in seconds, each starting from a built-in default.
 * Convert builds one from the "mqtt" object of a JSON dictionary: it overrides each value whose
 * key is present, then clamps the ping timeout and interval. ToString writes every value on one
 * line for logging.
 */
using System;

namespace GarroVik
{
	public class AirPushConfig
	{
		public int ActiveUser = 10;
		public int ConnectingTimeout = 30;//Seconds
		public int CnnInterval = 10;//Seconds
		public int CnnMax = 10;
		public int PingInterval = 300;//Seconds
		public int PingFailTry = 5;
		public int PingFailTryInterval = 30;//Seconds
		public int PingTimeout = 10;//Seconds
		public int PingDeviceMax = 5;
		public int PingDeviceInterval = 60;//Seconds
		/// <summary>
		/// Defaults to 0, and Convert copies 0 from the input as is.
		/// </summary>
		public int PingDeviceOfflineExpire = 0;
		public int BatchRetryCount = 5;

		/// <summary>
		/// Values appear in declaration order as Name:value pairs joined by commas, e.g.
		/// "PingActiveUser:10,ConnectingTimeout:30,...".
		/// </summary>
		public string ToString()
		{
			var result = "PingActiveUser:" + ActiveUser.ToString() +
				",ConnectingTimeout:" + ConnectingTimeout.ToString() +
				",CnnInterval:" + CnnInterval.ToString() +
				",CnnMax:" + CnnMax.ToString() +
				",PingInterval:" + PingInterval.ToString() +
				",PingFailTry:" + PingFailTry.ToString() +
				",PingFailTryInterval:" + PingFailTryInterval.ToString() +
				",PingTimeout:" + PingTimeout.ToString() +
				",PingDeviceMax:" + PingDeviceMax.ToString() +
				",PingDeviceInterval:" + PingDeviceInterval.ToString() +
				",PingDeviceOfflineExpire:" + PingDeviceOfflineExpire.ToString() +
				",BatchRetryCount:" + BatchRetryCount.ToString();
			return result;
		}

		/// <summary>
		/// Returns null when dict is null or has no "mqtt" key; otherwise an object with defaults
		/// for every key not supplied.
		/// </summary>
		public static AirPushConfig Convert(JsonObject dict)
		{
			AirPushConfig result = null;
			if (dict != null && dict.ContainsKey("mqtt"))
			{
				int value = 0;
				var config = dict["mqtt"] as JsonObject;
				result = new AirPushConfig();

				// ActiveUser, CnnMax and PingDeviceOfflineExpire take the input even when it is 0,
				// while every other key ignores 0 and keeps its default.
				if (config.ContainsKey("active_user"))
				{
					result.ActiveUser = config.GetInt("active_user");
				}
				if (config.ContainsKey("connecting_timeout"))
				{
					value = config.GetInt("connecting_timeout");
					if (value != 0)
						result.ConnectingTimeout = value;
				}
				if (config.ContainsKey("ping_fail_try"))
				{
					value = config.GetInt("ping_fail_try");
					if (value != 0)
						result.PingFailTry = value;
				}
				if (config.ContainsKey("max_cnn"))
				{
					result.CnnMax = config.GetInt("max_cnn");
				}
				if (config.ContainsKey("ping_interval"))
				{
					value = config.GetInt("ping_interval");
					if (value != 0)
						result.PingInterval = value;
				}
				// Both "ping_fail_try" and "max_ping_try" set PingFailTry; this check runs later,
				// so "max_ping_try" wins when both are present.
				if (config.ContainsKey("max_ping_try"))
				{
					value = config.GetInt("max_ping_try");
					if (value != 0)
						result.PingFailTry = value;
				}
				if (config.ContainsKey("ping_try_interval"))
				{
					value = config.GetInt("ping_try_interval");
					if (value != 0)
						result.PingFailTryInterval = value;
				}
				if (config.ContainsKey("ping_timeout"))
				{
					value = config.GetInt("ping_timeout");
					if (value != 0)
						result.PingTimeout = value;
				}
				if (config.ContainsKey("ping_device_max"))
				{
					value = config.GetInt("ping_device_max");
					if (value != 0)
						result.PingDeviceMax = value;
				}
				if (config.ContainsKey("ping_device_interval"))
				{
					value = config.GetInt("ping_device_interval");
					if (value != 0)
						result.PingDeviceInterval = value;
				}
				if (config.ContainsKey("offline_expire_device"))
				{
					result.PingDeviceOfflineExpire = config.GetInt("offline_expire_device");
				}
				if (config.ContainsKey("max_batch_retry_count"))
				{
					value = config.GetInt("max_batch_retry_count");
					if (value != 0)
						result.BatchRetryCount = value;
				}

				// Clamping runs after all keys are read, so no input can leave PingTimeout below
				// 10.
				if (result.PingTimeout < 10)
					result.PingTimeout = 10;
				// Keeps PingInterval at least twice PingTimeout: with timeout 60 and interval 100,
				// 100 - 120 < 0, so the interval becomes 60 * 2 + 100 = 220.
				if (result.PingInterval - result.PingTimeout * 2 < 0)
					result.PingInterval = result.PingTimeout * 2 + 100;
			}
			return result;
		}

	}
}
