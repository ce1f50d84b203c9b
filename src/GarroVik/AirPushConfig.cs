/*
 * Holds push connection tuning values with defaults and builds them from the "body" object of a
 * server reply. Convert returns null when the reply is null or has no "body" key. Otherwise it
 * starts from the defaults and overrides each field whose key is present. Most keys are ignored
 * when they hold 0, but active_users_threshold, reconnect_max_num and ping_device_expire are
 * copied as given, zero included. After all keys are read, the timeout is raised to at least 10,
 * and the ping interval is made at least twice the timeout.
 */
using System;

namespace GarroVik
{
    public class AirPushConfig
    {
        public int ActiveUser = 10;
        public int ConnectingTimeout = 30;
        public int CnnInterval = 10;
        public int CnnMax = 10;
        public int PingInterval = 300;
        public int PingFailTry = 5;
        public int PingFailTryInterval = 30;
        public int PingTimeout = 10;
        public int PingDeviceMax = 5;
        public int PingDeviceInterval = 60;
        /// <summary>
        /// Has no initializer, so it stays 0 unless the reply carries ping_device_expire.
        /// </summary>
        public int PingDeviceOfflineExpire;
        public int BatchRetryCount = 5;

        public override string ToString()
        {
            // With the defaults this yields
            // "ActiveUser=10,ConnectingTimeout=30,...,PingDeviceOfflineExpire=0,BatchRetryCount=5"
            // on one line.
            return "ActiveUser=" + ActiveUser
                + ",ConnectingTimeout=" + ConnectingTimeout
                + ",CnnInterval=" + CnnInterval
                + ",CnnMax=" + CnnMax
                + ",PingInterval=" + PingInterval
                + ",PingFailTry=" + PingFailTry
                + ",PingFailTryInterval=" + PingFailTryInterval
                + ",PingTimeout=" + PingTimeout
                + ",PingDeviceMax=" + PingDeviceMax
                + ",PingDeviceInterval=" + PingDeviceInterval
                + ",PingDeviceOfflineExpire=" + PingDeviceOfflineExpire
                + ",BatchRetryCount=" + BatchRetryCount;
        }

        public static AirPushConfig Convert(JsonObject dict)
        {
            AirPushConfig config = null;
            if (dict != null && dict.ContainsKey("body"))
            {
                // Reused for every key, but each check reads it right after its own GetInt, so a
                // value left from an earlier key never decides a later one.
                int value = 0;
                var body = dict["body"] as JsonObject;
                config = new AirPushConfig();

                if (body.ContainsKey("active_users_threshold"))
                {
                    // Copied as given, so a 0 from the server replaces the default of 10, unlike
                    // the zero-guarded keys below.
                    config.ActiveUser = body.GetInt("active_users_threshold");
                }

                if (body.ContainsKey("connecting_timeout"))
                {
                    value = body.GetInt("connecting_timeout");
                    // A 0 here means the default of 30 is kept.
                    if (value != 0)
                        config.ConnectingTimeout = value;
                }

                if (body.ContainsKey("reconnect_interval"))
                {
                    value = body.GetInt("reconnect_interval");
                    if (value != 0)
                        config.CnnInterval = value;
                }

                if (body.ContainsKey("reconnect_max_num"))
                {
                    // Copied as given, so a 0 replaces the default of 10.
                    config.CnnMax = body.GetInt("reconnect_max_num");
                }

                if (body.ContainsKey("heartbeat_interval"))
                {
                    value = body.GetInt("heartbeat_interval");
                    if (value != 0)
                        config.PingInterval = value;
                }

                if (body.ContainsKey("heartbeat_retry_num"))
                {
                    value = body.GetInt("heartbeat_retry_num");
                    if (value != 0)
                        config.PingFailTry = value;
                }

                if (body.ContainsKey("heartbeat_retry_interval"))
                {
                    value = body.GetInt("heartbeat_retry_interval");
                    if (value != 0)
                        config.PingFailTryInterval = value;
                }

                if (body.ContainsKey("heartbeat_timeout"))
                {
                    value = body.GetInt("heartbeat_timeout");
                    if (value != 0)
                        config.PingTimeout = value;
                }

                if (body.ContainsKey("ping_device_max_number"))
                {
                    value = body.GetInt("ping_device_max_number");
                    if (value != 0)
                        config.PingDeviceMax = value;
                }

                if (body.ContainsKey("ping_device_interval"))
                {
                    value = body.GetInt("ping_device_interval");
                    if (value != 0)
                        config.PingDeviceInterval = value;
                }

                if (body.ContainsKey("ping_device_expire"))
                {
                    // Copied as given, including 0 and negative values.
                    config.PingDeviceOfflineExpire = body.GetInt("ping_device_expire");
                }

                if (body.ContainsKey("push_reconnect_alert_count"))
                {
                    value = body.GetInt("push_reconnect_alert_count");
                    if (value != 0)
                        config.BatchRetryCount = value;
                }

                // Runs after every key is read, so it also applies to server values:
                // heartbeat_timeout 5 becomes 10.
                if (config.PingTimeout < 10)
                {
                    config.PingTimeout = 10;
                }

                // Uses the already-clamped timeout. Example: timeout 200 and interval 300 give 300
                // - 400 < 0, so the interval becomes 200 * 2 + 100 = 500. An interval exactly
                // twice the timeout is left unchanged.
                if (config.PingInterval - config.PingTimeout * 2 < 0)
                {
                    config.PingInterval = config.PingTimeout * 2 + 100;
                }
            }

            return config;
        }
    }
}
