/*
 * Answers questions about an AirDevice and acts on it. Capability checks parse the device's
 * SDKApiLevel or AppVersion string as an integer and compare it with fixed thresholds. The network
 * helpers ping through the shared AirSocket, probe a direct TCP connection, or ping on a
 * ThreadManager job and set UIStatus to Lan or Wan from the result. StartUpdateTimer marks a
 * device OffLine once LatestUpdateTime is older than UpdateTimeout, so other code must keep that
 * time fresh. SetAirMirrorActivated switches the AirMirror flag off on the socket's other user
 * devices.
 */
using System;
using Foundation;
using System.Linq;
using System.Threading;

namespace GarroVik
{
	public static class AirDeviceExtensions
    {
        /// <summary>
        /// A level that fails to parse leaves ver at 0, which counts as below 21, so an empty
        /// string returns true; a null device returns false.
        /// </summary>
        public static bool IsLessAndroid5x(this AirDevice dev)
        {
            if(dev != null)
            {
                int ver = 0;
                int.TryParse(dev.SDKApiLevel, out ver);
                return ver < 21;
            }
            return false;
        }

        /// <summary>
        /// Unparsable levels read as 0 and give false; "24" or higher gives true.
        /// </summary>
        public static bool IsEQAndroid7x(this AirDevice dev)
        {
            if(dev != null)
            {
                int ver = 0;
                int.TryParse(dev.SDKApiLevel, out ver);
                return ver >= 24;
            }
            return false;
        }

        /// <summary>
        /// This uses the same parsing with a threshold of 28, so "27" gives false and "28" gives
        /// true.
        /// </summary>
        public static bool IsEQAndroid9x(this AirDevice dev)
        {
            if (dev != null)
            {
                int ver = 0;
                int.TryParse(dev.SDKApiLevel, out ver);
                return ver >= 28;
            }
            return false;
        }

        /// <summary>
        /// The OS check runs first and wins. After it, any non-null device gets the global
        /// AllowUseStream setting, so the answer is the same for every device.
        /// </summary>
        public static bool CanUseStream(this AirDevice dev)
        {
            var value = false;
            if (Common.IsLessOS10x09())
            {
                return false;
            }
            if(dev != null)
            {
                value = AirConfig.ShareInstance.AllowUseStream;
            }
            return value;
        }

        /// <summary>
        /// This needs an AppVersion not below 100031 and an API level of 24 or more. A null device
        /// gives false. An unparsable AppVersion makes IsLessVer1031 false, so the API level alone
        /// decides.
        /// </summary>
        public static bool CanUseAccessibility(this AirDevice dev)
        {
            return !IsLessVer1031(dev) && IsEQAndroid7x(dev);
        }

        public static bool IsOnline(this AirDevice device)
        {
            if (device == null) return false;
            // This reads UIStatus, not Status, and only Lan and Wan count as online.
            return device.UIStatus == AirDeviceStatus.Lan || device.UIStatus == AirDeviceStatus.Wan;
        }

        public static bool SendPing(this AirDevice device, Action action = null)
        {
            if (device == null) return false;
            bool result = false;
            try
            {
                // The optional callback runs on the caller's thread before the request is sent.
                if (action != null) action();
                var ret = AirSocket.ShareInstance.GetDataFromPhone(device, AirPhoneInterface.URL_PING, 15, 30,
                                                                   false, true, null, "", "", true, "SendPing").ToString();

                // An empty reply from a linked device sets Status to OffLine and gives false. An
                // empty reply from an unlinked device falls through to the JSON check.
                if (ret.IsEmpty() && device.IsLinked)
                {
                    Log.Debug("SendPing device:{0} -> return value is empty", device.Info);
                    device.Status = AirDeviceStatus.OffLine;
                    return false;
                }

                var j = JsonParser.ParseJson(ret) as JsonObject;
                // Success needs a JSON object with a "port" key; any other reply leaves result
                // false.
                if (j != null && j.ContainsKey("port"))
                {
                    result = true;
                }
            }
            catch (ThreadAbortException)
            {
                //这里故意不输出错误日志
            }
            catch (Exception e)
            {
                // Failures are logged and the method returns false.
                Log.Warning(e, "AirSocket.SendPing");
            }
            return result;
        }

        /// <summary>
        /// 通过此方法来设定AirMirror当前设备
        /// </summary>
        /// <param name="device">Device</param>
        public static void SetAirMirrorActivated(this AirDevice device)
        {
            if (device == null) return;
            var deviceId = device.DeviceID;

            var socket = AirSocket.ShareInstance;
            if (!socket.Invalid())
            {
                // Every other user device with an active mirror is collected, with IDs matched
                // through Compare, and each is switched off before this one is turned on. When the
                // socket is invalid, the other devices are left as they are.
                var liveDevices = socket.UserDevices.Where(aa => aa.AirMirror.IsActivated && !deviceId.Compare(aa.DeviceID)).ToList();
                if (liveDevices != null) {
                    foreach (var ld in liveDevices) {
                        ld.AirMirror.IsActivated = false;
                    }
                }
            }
            device.AirMirror.IsActivated = true;
        }

        /// <summary>
        /// 设定AirMirorr为关闭状态
        /// </summary>
        /// <param name="device">Device.</param>
        public static void SetAirMirrorDeActivated(this AirDevice device)
        {
            if (device == null) return;
            // Nothing is written when the flag is already off.
            if (device.AirMirror.IsActivated)
            {
                device.AirMirror.IsActivated = false;
            }
        }

        public static void TryLinkLan(this AirDevice dev, Action<AirDevice> afterAction)
        {
            // The key contains DeviceID, so each device gets its own named job in ThreadManager.
            var key = string.Format("TryLinkLan.{0}", dev.DeviceID);
            ThreadManager.ShareInstance.Start(key, () =>
            {
                // Once the socket is terminating, the job returns without setting a status or
                // calling afterAction.
                if (AirSocket.ShareInstance.IsTerminate) return;
                // A successful ping sets UIStatus to Lan and a failed one sets it to Wan.
                // afterAction then runs on this worker thread with the updated device.
                if (AirSocket.ShareInstance.SendPingDevice(dev))
                {
                    dev.SetUIStatus(AirDeviceStatus.Lan, "TryLinkLan");
                }
                else
                {
                    dev.SetUIStatus(AirDeviceStatus.Wan, "TryLinkLan");
                }
                if (afterAction != null)
                {
                    afterAction(dev);
                }
            });
        }

        /// <summary>
        /// 启动更新定时器
        /// </summary>
        /// <param name="dev">Dev.</param>
        public static void StartUpdateTimer(this AirDevice dev)
        {
            try
            {
                Log.Information("StartUpdateTimer.Start->{0},UpdateTimeout={1},LatestUpdateTime=({2})", dev.Info, dev.UpdateTimeout, dev.LatestUpdateTime);
                // Starting counts as an update, so the timeout is measured from now.
                dev.LatestUpdateTime = DateTime.Now;
                // The previous timer is stopped first, so a restart does not leave an older timer
                // running.
                if (dev.UpdateTimer != null)
                {
                    dev.UpdateTimer.Invalidate();
                    dev.UpdateTimer = null;
                }

                // A timeout of zero or less schedules nothing. The old timer has already been
                // cleared, so a call with such a timeout works as a stop.
                if (dev.UpdateTimeout > 0)
                {
                    // A scheduled NSTimer is added to the current run loop, so it is created on
                    // the main thread to run there.
                    dev.InvokeOnMainThread(() =>
                    {
                        dev.UpdateTimer = NSTimer.CreateScheduledTimer(dev.UpdateTimeout, (a) =>
                        {
                            // A cleared UpdateTimer field means the timer was replaced or stopped,
                            // so the check is skipped.
                            if (dev.UpdateTimer == null) return;
                            var sec = (int)DateTimeHelper.SecondDiff(dev.LatestUpdateTime, DateTime.Now);
                            // Example: with UpdateTimeout 30 and LatestUpdateTime set 12 seconds
                            // before the check, sec is 12 and the status stays. With no update
                            // since the start, sec is about 30 and the device goes OffLine.
                            if (sec >= dev.UpdateTimeout)
                            {
                                dev.SetUIStatus(AirDeviceStatus.OffLine, "StartUpdateTimer");
                            }
                            Log.Information("StartUpdateTimer.Check->{0},seconds:{1},UIStatus:{2},LatestUpdateTime:{3},Status:{4},UpdateTimeout:[{5}],IsRunning:{6}", dev.Info, sec, dev.UIStatus, dev.LatestUpdateTime, dev.Status, dev.UpdateTimeout, dev.AirMirror.IsRunning);
                        });
                    });
                }
            }
            catch (Exception err)
            {
                Log.Warning(err, "StartUpdateTimer");
            }
        }

        public static bool CheckNearbyConnectStatus(this AirDevice dev, string fromModule)
        {
            bool result = false;
            if (dev.NetOption.IPAddress.Compare("0.0.0.0")) return result;
            var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork,
                                                       System.Net.Sockets.SocketType.Stream,
                                                       System.Net.Sockets.ProtocolType.Tcp);
            try
            {
                var waitEvent = new ManualResetEvent(false);
                // The callback only signals the event; success is read from Connected after the
                // wait.
                socket.BeginConnect(dev.NetOption.IPAddress,
                                    dev.NetOption.FilePort, (ar) =>
                {
                    waitEvent.Set();
                }, null);
                // The wait lasts at most 5000 ms, and a connection still pending then reads as not
                // connected.
                waitEvent.WaitOne(5000);
                result = socket != null && socket.Connected;
                return result;
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirSocket.ParseDevice.CreateSocket");
            }
            finally
            {
                // The socket is closed on every path, including after a successful connect, so
                // this only tests whether FilePort is reachable.
                if (socket != null) socket.Close();
            }
            return result;
        }

        public static bool IsLessVer1010(this AirDevice dev)
        {
            bool result = false;
            int ver = 100000;
            // AppVersion is parsed as an integer, and a parse failure or a null device gives
            // false, unlike the API level checks where an unparsable level means 0. Example:
            // "100011" is below 100012 but not below 100010.
            if(dev != null && int.TryParse(dev.AppVersion, out ver))
            {
                result = ver < 100010;
            }
            return result;
        }

        /// <summary>
        /// This uses the same parsing and false-on-failure rule as IsLessVer1010. The thresholds
        /// are 100012 here, then 100013, 100020 and 100031 in the methods that follow.
        /// </summary>
        public static bool IsLessVer1012(this AirDevice dev)
        {
            bool result = false;
            int ver = 100000;
            if (dev != null && int.TryParse(dev.AppVersion, out ver))
            {
                result = ver < 100012;
            }
            return result;
        }

        public static bool IsLessVer1013(this AirDevice dev)
        {
            bool result = false;
            int ver = 100000;
            if (dev != null && int.TryParse(dev.AppVersion, out ver))
            {
                result = ver < 100013;
            }
            return result;
        }

        public static bool IsLessVer1020(this AirDevice dev)
        {
            bool result = false;
            int ver = 100000;
            if (dev != null && int.TryParse(dev.AppVersion, out ver))
            {
                result = ver < 100020;
            }
            return result;
        }

        public static bool IsLessVer1031(this AirDevice dev)
        {
            bool result = false;
            int ver = 100000;
            if (dev != null && int.TryParse(dev.AppVersion, out ver))
            {
                result = ver < 100031;
            }
            return result;
        }

        public static bool IsEqualOrGreaterV1050(this AirDevice dev)
        {
            // This passes AppVersion to the string overload below.
            return dev.AppVersion.IsEqualOrGreaterV1050();
        }

        public static bool IsEqualOrGreaterV1062(this AirDevice dev)
        {
            return dev.AppVersion.IsEqualOrGreaterV1062();
        }

        /// <summary>
        /// This compares against 100022, and unparsable strings give false.
        /// </summary>
        public static bool IsEqualOrGreaterV1050(this string ver)
        {
            bool result = false;
            int verInt = 100000;
            if (int.TryParse(ver, out verInt))
            {
                result = verInt >= 100022;
            }
            return result;
        }

        public static bool IsEqualOrGreaterV1062(this string ver)
        {
            bool result = false;
            int verInt = 100000;
            if (int.TryParse(ver, out verInt))
            {
                // The threshold works out to 100029, so "100030" passes here but fails the 100038
                // check below.
                result = verInt >= (100022+7);
            }
            return result;
        }

        public static bool IsEqualOrGreaterV1092(this string ver)
        {
            bool result = false;
            int verInt = 100000;
            if (int.TryParse(ver, out verInt))
            {
                // The threshold works out to 100038.
                result = verInt >= (100022 + 7 + 9);
            }
            return result;
        }

        public static bool IsEqualOrGreaterV1092(this AirDevice dev)
        {
            return dev.AppVersion.IsEqualOrGreaterV1092();
        }
    }
}
