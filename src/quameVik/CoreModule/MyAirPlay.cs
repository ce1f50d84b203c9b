/*
 * Tracks screen-mirroring source devices in one shared dictionary of AirPlayDevice objects, keyed
 * by device ID. Three sources feed it: native plug callbacks and JSON device lists for iOS over
 * USB, callbacks from a native AirPlay receiver whose callback table the static constructor
 * builds, and polling of `adb devices` for Android. Slow work runs on background threads stored in
 * static fields, and each starter returns early while its previous thread is still alive. Native
 * callbacks update frame counters, turn raw pixels into images and raise RenderVideo, while state
 * changes raise ConnectChanged and UsbDeviceChanged. Every handler runs on whichever background or
 * native thread raised the event.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using System.Windows.Forms;
using quameVik.CoreFoundation;

namespace quameVik.CoreModule
{
    /// <summary>
    /// 投屏模块
    /// </summary>
    public class MyAirPlay
    {
        /// <summary>
        /// The delegates handed to native code stay in static fields so the garbage collector
        /// cannot reclaim them while the native side still holds their function pointers.
        /// </summary>
        private static QT_VideoCallback_Delegate _videoCallback_delegate;
        private static QT_AudioCallback_Delegate _audioCallback_delegate;
        private static USBDeviceConnectionStatusCallback _usbCallback_delegate;

        /// <summary>
        /// Each field holds the one thread used for one kind of job. The method that starts that
        /// job does nothing while the stored thread is still alive.
        /// </summary>
        private static Thread Agent_ReadDevice;
        private static Thread Agent_LoadDevice;
        private static Thread Agent_StartQuicktime;
        private static Thread Agent_InstallDriver;

        /// <summary>
        /// Serializes ReadiOSDevice, which the device-load thread, the plug-event thread and the
        /// channel-switch thread can all call.
        /// </summary>
        private static object ls_ReadiOSDevice_Lock = new object();
        /// <summary>
        /// Used two ways: InitUsb makes it a folder name under the common application-data folder,
        /// and OpenUsbService passes it after "-d" when GarroVikCast.exe is present.
        /// </summary>
        private static string URL_FileOfGetDeviceVer1050 = "GetDeviceVer1050";
        private static string FileOfGetDeviceVer1050 = string.Empty;

        /// <summary>
        /// Lookups and inserts in _deviceDict go through FindAirPlayDevice while holding this lock.
        /// Other methods only read the dictionary's values.
        /// </summary>
        private static object _deviceCacheLock;
        private static Dictionary<string, AirPlayDevice> _deviceDict;
        /// <summary>
        /// Holds the six AirPlay callback delegates, which keeps them alive. _pointerToCallbacks is
        /// the unmanaged copy of this table that the static constructor makes and StartService
        /// passes to the native library.
        /// </summary>
        private static struct_callbacks_t _AirPlayCallback;
        private static IntPtr _pointerToCallbacks = IntPtr.Zero;
        /// <summary>
        /// Stores the result of the most recent StartService call, and is false when that call
        /// threw.
        /// </summary>
        private static bool _blnStart_Bonjour = false;
        private static string _deviceName = string.Empty;
        /// <summary>
        /// Default ports, exposed through PortRaop, PortAirPlay and PortMirror. StartService sends
        /// its own arguments to the library instead of these fields.
        /// </summary>
        private static int _portRoap = 5000;
        private static int _portAirPlay = 7000;
        private static int _portMirror = 8100;

        private static Thread Agent_LoadDeviceForAndroid;
        private static Thread Agent_StartAndroid;
        private static string _adbFolderPath = string.Empty;
        private static string _PathOfADB = string.Empty;
        private static string _PathOfADBKeys = string.Empty;
        private static Android_VideoCallback_Delegate _android_VideoCallback_delegate;
        private static Android_VideoCallback_Disconnect_Delegate _android_VideoCallback_disconnect_delegate;
        /// <summary>
        /// Starting point of the free-port search in WaitForStartAndroid. It is raised by one after
        /// each use, so later sessions search from the next port. For example, if 5900 is free it
        /// is used and the next search starts at 5901.
        /// </summary>
        private static int _portAndroid = 5900;
        /// <summary>
        /// StopAndroid sets this before calling stop_android, and WaitForStartAndroid clears it
        /// when it starts. While it is set, StopAndroid will not call stop_android again, and a
        /// failed start_android result is neither retried nor reported.
        /// </summary>
        private static bool isChangingDims = false;

        /// <summary>
        /// USB设备连接状态改变时触发
        /// </summary>
        public static event EventHandler UsbDeviceChanged;

        /// <summary>
        /// USB设备正在连接
        /// </summary>
        public static event EventHandler<UsbDeviceArgs> UsbDeviceReading;

        #region USB模式iOS设备

        /// <summary>
        /// 初始化 USB
        /// </summary>
        public static void InitUsb()
        {
            try
            {
                // The folder path is set on every call, before the early return below, so a
                // repeated call still refreshes it.
                FileOfGetDeviceVer1050 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), URL_FileOfGetDeviceVer1050);

                // The native side is initialized only once. A later call only updates the folder
                // path.
                if (_usbCallback_delegate != null)
                {
                    return;
                }

                // The delegate is stored in its static field before it is registered, so it stays
                // alive for as long as the native side may call it.
                _usbCallback_delegate = new USBDeviceConnectionStatusCallback(usbCallback_delegate);
                DllHelper.do_initialize(_usbCallback_delegate, IntPtr.Zero);

                // Starts the first device scan on its own background thread, so InitUsb does not
                // wait for the device list.
                LoadUsbDevice();

                Common.LogVersion("do_lib_version", "usb_gateway");
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端InitUsb方法");
            }
        }

        /// <summary>
        /// 即插即用
        /// </summary>
        /// <param name="status">USB连接状态</param>
        /// <param name="name">产品名称，如：iPad</param>
        /// <param name="SerialNumber">序列号</param>
        /// <param name="id">设备ID</param>
        private static void usbCallback_delegate(USBConnectionStatus status, string name, string SerialNumber, IntPtr id)
        {
            // Dashes are removed so the key matches the form LoadDevice uses. For example, "AB-CD"
            // becomes "ABCD".
            string udid = SerialNumber.Replace("-", "");
            // Creates an entry if this ID has not been seen before. The flags below are reset on
            // both plug-in and unplug.
            AirPlayDevice dev = FindAirPlayDevice(udid);
            dev.DeviceName = name;
            dev.IsPlaying = false;
            dev.IsRecvImage = false;
            dev.IsUsbMode = true;

            if (status == USBConnectionStatus.DEVICE_ADD)
            {
                dev.State = AirPlayState.Connected;
                // QT_CheckUSBDriver is asked on every plug-in, so IsDriverInstalled reflects the
                // state at connection time.
                dev.IsDriverInstalled = DllHelper.QT_CheckUSBDriver(udid);

                // When a read thread is already running, the method returns here. UsbDeviceChanged
                // at the end is then not raised for this plug-in.
                if (Utility.CheckThreadIsAlive(Agent_ReadDevice) == true)
                {
                    return;
                }

                // The thread receives the udid, but Startusb_LoadDevice reads the whole device
                // list rather than this one device.
                Agent_ReadDevice = new Thread(new ParameterizedThreadStart(Startusb_LoadDevice))
                {
                    IsBackground = true
                };

                Agent_ReadDevice.Start(udid);
            }
            else
            {
                dev.State = AirPlayState.Disconnected;
            }

            // While WaitForStartQuicktime is switching this device's channel, plug events caused
            // by the switch are not reported as list changes. The switch reports its outcome
            // through UsbDeviceReading instead.
            if (dev.IsSwitchUsbProtocol == false)
            {
                UsbDeviceChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        private static void Startusb_LoadDevice(object obj)
        {
            try
            {
                // An empty ID makes ReadiOSDevice refresh details for every listed device and
                // return null.
                string device = string.Empty;

                AirPlayDevice dev = ReadiOSDevice(device);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "Startusb_LoadDevice方法");
            }
        }

        /// <summary>
        /// 热插拔触发
        /// </summary>
        public static void OnUsbDeviceChanged()
        {
            UsbDeviceChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// 停止 USB
        /// </summary>
        public static void StopUsb()
        {
            try
            {
                // The native stop call takes no device ID. Failures are only logged.
                DllHelper.QT_StopReading();
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端StopUsb方法");
            }
        }

        /// <summary>
        /// 启动 USB
        /// </summary>
        public static void StartUsb(AirPlayDevice dev)
        {
            try
            {
                // The video callback is registered once per process. Later calls reuse the
                // registration.
                if (_videoCallback_delegate == null)
                {
                    _videoCallback_delegate = new QT_VideoCallback_Delegate(Receive_QT_helper_data_callback);
                    DllHelper.QT_VideoCallback(_videoCallback_delegate, IntPtr.Zero);
                }

                if (_videoCallback_delegate == null)
                {
                    _audioCallback_delegate = new QT_AudioCallback_Delegate(Receive_QT_audio_data_callback);
                    DllHelper.QT_AudioCallback(_audioCallback_delegate, IntPtr.Zero);
                }

                // While a channel switch is running, a new request is dropped without raising
                // UsbDeviceReading.
                if (Utility.CheckThreadIsAlive(Agent_StartQuicktime) == true)
                {
                    return;
                }

                Agent_StartQuicktime = new Thread(new ParameterizedThreadStart(WaitForStartQuicktime))
                {
                    IsBackground = true
                };

                Agent_StartQuicktime.Start(dev);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端StartUsb方法");
            }
        }

        /// <summary>
        /// Runs the command tool with "-b &lt;deviceID&gt; &lt;temp file&gt;" and counts a
        /// non-empty output file as success. The file is deleted after it is read.
        /// forceRefreshPairData changes only the log text, not the command.
        /// </summary>
        private static bool BindiTunesHostFile(string deviceID, bool forceRefreshPairData = false)
        {
            bool result = false;

            Common.Log($"{nameof(BindiTunesHostFile)}: [{deviceID}] {(forceRefreshPairData ? "强制刷新配对信息" : "获取配对信息")}...", "切换USB通道", true);

            string pairFile = Folder.GetTempFilePath();
            string content = string.Empty;
            List<string> list = new List<string>();
            list.Add("-b");
            list.Add(deviceID);
            list.Add(pairFile);

            // The temp folder must exist before the tool can write the pairing file into it.
            Folder.CheckFolder(Folder.TempFolder);

            Common.CallCmdExe(list.ToArray());

            // If the tool wrote no file, content stays empty and the result is false.
            if (File.Exists(pairFile))
            {
                content = File.ReadAllText(pairFile);
                Utility.DeleteFile(pairFile);
            }

            result = !string.IsNullOrEmpty(content);

            Common.Log($"{nameof(BindiTunesHostFile)}: [{deviceID}] {(forceRefreshPairData ? "强制刷新配对信息" : "获取配对信息")} {(result ? "成功" : "失败")}", "切换USB通道", true);

            return result;
        }

        /// <summary>
        /// Switches an iOS device to USB capture in stages: read the device, pair it (normally,
        /// then forced), read it again, then start native reading. If reading fails, it calls
        /// QT_EnableConfig and tries once more. Failed stages force a service restart, and any
        /// overall failure raises UsbDeviceReading with Result false and starts a fresh device
        /// scan. Success raises no event here.
        /// </summary>
        private static void WaitForStartQuicktime(object data)
        {
            bool result = false;
            AirPlayDevice airPlayDevice = data as AirPlayDevice;

            if (airPlayDevice != null)
            {
                try
                {
                    // Mutes UsbDeviceChanged in usbCallback_delegate and ConnectChanged in
                    // LoadDevice for this device while the switch re-enumerates it.
                    airPlayDevice.IsSwitchUsbProtocol = true;

                    // The first read uses the replacement-driver mode of ReadUsbDevice, which
                    // allows 7 attempts and force-restarts the service on its later attempts.
                    result = ReadUsbDevice(airPlayDevice, true, false);

                    if (result == true)
                    {
                        // 第一次连接Apple设备，信任提示
                        result = BindiTunesHostFile(airPlayDevice.DeviceID);

                        if (!result)
                        {
                            // A failed first pairing is retried once with the forced variant.
                            result = BindiTunesHostFile(airPlayDevice.DeviceID, true);
                        }

                        if (result == true)
                        {
                            // After pairing, the device is read again with 4 attempts, and the
                            // service is only started if it is not already running.
                            result = ReadUsbDevice(airPlayDevice, false, true);

                            if (result == false)
                            {
                                OpenUsbService(true);
                            }
                            else
                            {
                                result = OpenUsbDevice(airPlayDevice);
                                if (!result)
                                {
                                    string deviceID = airPlayDevice.DeviceID;
                                    Common.Log($"{nameof(WaitForStartQuicktime)}: 监听设备 [{deviceID}] 失败，尝试 {nameof(DllHelper.QT_EnableConfig)}", "切换USB通道", true);

                                    // QT_EnableConfig is tried only after OpenUsbDevice has
                                    // failed, and reading is retried once after it succeeds.
                                    result = DllHelper.QT_EnableConfig(deviceID);

                                    Common.Log($"{nameof(WaitForStartQuicktime)}: [{deviceID}] {nameof(DllHelper.QT_EnableConfig)} 结果: [{result}]", "切换USB通道", true);

                                    if (result == true)
                                    {
                                        result = OpenUsbDevice(airPlayDevice);
                                    }
                                }

                                if (result == false)
                                {
                                    OpenUsbService(true);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "C#端WaitForStartQuicktime方法");
                }
            }
            // A null or non-device argument also ends here, and the event is then raised with a
            // null sender and Device.
            if (result == false)
            {
                UsbDeviceReading?.Invoke(airPlayDevice, new UsbDeviceArgs()
                {
                    Device = airPlayDevice,
                    Result = false
                });
            }
            // The flag is cleared in a separate try block so it is reset even when the switch
            // above threw.
            try
            {
                if (airPlayDevice != null)
                {
                    airPlayDevice.IsSwitchUsbProtocol = false;

                    if (result == false)
                    {
                        // After a failure, the device list is rebuilt so the UI sees the device's
                        // real state.
                        LoadUsbDevice();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端WaitForStartQuicktime结束这块");
            }
        }

        /// <summary>
        /// The loop runs readCount + 1 times: 4 attempts normally, or 7 with
        /// isLoadReplacementDriver. It sleeps 2 s after each failed attempt, including the last.
        /// From the fourth attempt on (i &gt;= 3), it also calls OpenUsbService, with a forced
        /// restart only in replacement-driver mode. Each ReadiOSDevice call also starts the service
        /// if it is not running.
        /// </summary>
        private static bool ReadUsbDevice(AirPlayDevice dev, bool isLoadReplacementDriver = false, bool forceRefreshPairData = false)
        {
            bool result = false;
            AirPlayDevice device = null;

            Common.Log($"{nameof(ReadUsbDevice)}: [{dev.DeviceID}] {(forceRefreshPairData ? "强制刷新配对信息" : "获取配对信息")}，读取设备...", "切换USB通道", true);

            int retryCount = 3;
            int readCount = isLoadReplacementDriver ? retryCount * 2 : retryCount;

            for (int i = 0; i <= readCount; i++)
            {
                // ReadiOSDevice returns non-null only when this device's ID appears in the native
                // connected-device list.
                device = ReadiOSDevice(dev.DeviceID);

                if (device != null)
                {
                    break;
                }

                Common.Log($"{nameof(ReadUsbDevice)}: 读取 USB 设备失败，[{dev.DeviceID}] 尝试重连服务 GarroVikUsbService.exe", "切换USB通道", true);

                // 读取设备列表时服务可能正在启动，所以做重试
                Thread.Sleep(2000);

                if (i >= retryCount)
                {
                    OpenUsbService(isLoadReplacementDriver);
                }
            }

            result = device != null;

            Common.Log($"{nameof(ReadUsbDevice)}: [{dev.DeviceID}] {(forceRefreshPairData ? "强制刷新配对信息" : "获取配对信息")} 读取设备 {(result ? "成功" : "失败")}", "切换USB通道", true);

            return result;
        }

        private static bool OpenUsbDevice(AirPlayDevice dev)
        {
            bool result = false;

            Common.Log($"{nameof(OpenUsbDevice)}: [{dev.DeviceID}] 监听设备...", "切换USB通道", true);

            try
            {
                // The counters are reset so that byte and frame statistics count only from this
                // capture.
                dev.BytesRecv = 0;
                dev.AllFrames = 0;
                // The native call returns 0 on success. Any other value, or an exception, gives
                // false.
                result = DllHelper.QT_StartReading(dev.DeviceID) == 0;
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端OpenUsbDevice方法");
            }

            Common.Log($"{nameof(OpenUsbDevice)}: 监听设备 {(result ? "成功" : "失败")} [{dev.DeviceID}]", "切换USB通道", true);

            return result;
        }

        public static void LoadUsbDevice()
        {
            if (Utility.CheckThreadIsAlive(Agent_LoadDevice) == true)
            {
                return;
            }

            // Only one scan runs at a time. A scan request made while one is running is dropped,
            // not queued.
            Agent_LoadDevice = new Thread(new ThreadStart(LoadDevice))
            {
                IsBackground = true
            };
            Agent_LoadDevice.Start();
        }

        /// <summary>
        /// 加载 USB 设备
        /// </summary>
        private static void LoadDevice()
        {
            try
            {
                IntPtr list = IntPtr.Zero;
                // plen points to native memory that receives the length of the returned buffer,
                // and IntPtrRead copies that many bytes from list.
                IntPtr plen = Common.IntPtrAllocate();

                DllHelper.QT_ListIOSDevices(ref list, plen);

                byte[] bdata = Common.IntPtrRead(list, plen);
                string strjson = Encoding.ASCII.GetString(bdata);

                Common.Log($"Device info list: {strjson}", "切换USB通道", true, false);

                List<AirPlayDevice> list_added = new List<AirPlayDevice>();
                List<AirPlayDevice> list_removed = new List<AirPlayDevice>();

                foreach (AirPlayDevice item in _deviceDict.Values)
                {
                    if (item.IsAndroid == false && item.IsUsbMode == true)
                    {
                        list_removed.Add(item);
                    }
                }

                // An empty string or "{}" means no devices. Every candidate is then marked
                // removed.
                if (string.IsNullOrEmpty(strjson) == false && strjson != "{}")
                {
                    JsonObject jo = JsonParser.ParseString(strjson);

                    if (jo.ContainsKey("usb_devices"))
                    {
                        JsonArray ja = jo["usb_devices"] as JsonArray;
                        if (ja != null && ja.Count > 0)
                        {
                            foreach (JsonObject item in ja)
                            {
                                string udid = item["UDID"].ToString().Replace("-", "");

                                // After dashes are removed, IDs shorter than 24 characters or
                                // containing a dot are skipped. Such entries are not counted as
                                // present, so any matching dictionary entry is marked
                                // disconnected.
                                if (udid.Length < 24 || udid.Contains("."))
                                {
                                    continue;
                                }

                                // 因为有可能连续插拔多次设备,导致DLL里返回的设备列表相同sn有多份。
                                bool added = _deviceDict.ContainsKey(udid) == false;

                                AirPlayDevice dev = FindAirPlayDevice(udid);
                                dev.IsUsbMode = true;
                                dev.IsDriverInstalled = DllHelper.QT_CheckUSBDriver(udid);

                                // VID/PID are read and the device counted as added only when it is
                                // new or was disconnected. Devices that stay connected keep their
                                // earlier values.
                                if (added == true || dev.State == AirPlayState.Disconnected)
                                {
                                    dev.VID_PID = item["vid_pid"].ToString();
                                    // The number is written as lowercase hex padded to four
                                    // digits. For example, 171 becomes "ab" and then "00ab".
                                    dev.VID = (item["VID"] as JsonNumber).ValueInt.ToString("x").PadLeft(4, '0');
                                    dev.PID = (item["PID"] as JsonNumber).ValueInt.ToString("x").PadLeft(4, '0');

                                    dev.State = AirPlayState.Connected;
                                    list_added.Add(dev);

                                    Folder.CheckFolder(Folder.CacheFolder);
                                    // The file is overwritten for each added device, so it holds
                                    // the vid_pid of the last device processed in this scan.
                                    File.WriteAllText(Path.Combine(Folder.CacheFolder, "vid-pid"), dev.VID_PID);
                                }

                                // Duplicate list entries for one device are harmless: the entry is
                                // removed from the candidates once, and later repeats find nothing
                                // to remove.
                                if (list_removed.Contains(dev))
                                {
                                    list_removed.Remove(dev);
                                }
                            }
                        }
                    }
                }

                // With no ID, this call refreshes name, OS version, type and MAC for every
                // connected device.
                ReadiOSDevice();

                foreach (AirPlayDevice item in list_removed)
                {
                    item.State = AirPlayState.Disconnected;
                    item.IsPlaying = false;
                    item.IsRecvImage = false;

                    // Devices in the middle of a channel switch are still marked disconnected, but
                    // no ConnectChanged is raised for them.
                    if (item.IsSwitchUsbProtocol == true)
                    {
                        continue;
                    }

                    ConnectChanged?.Invoke(null, item);
                }

                if (list_added.Count > 0 || list_removed.Count > 0)
                {
                    UsbDeviceChanged?.Invoke(null, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端LoadDevice方法总");
            }
        }

        /// <summary>
        /// 判断特定设备是否连接中
        /// </summary>
        /// <param name="specialDeviceID"></param>
        /// <returns></returns>
        private static AirPlayDevice ReadiOSDevice(string specialDeviceID = "")
        {
            AirPlayDevice result = null;

            lock (ls_ReadiOSDevice_Lock)
            {
                try
                {
                    OpenUsbService();

                    IntPtr list = IntPtr.Zero;
                    IntPtr plen = Common.IntPtrAllocate();

                    DllHelper.connectedDevices(ref list, plen);
                    byte[] bdata = Common.IntPtrRead(list, plen);
                    string strjson = Encoding.ASCII.GetString(bdata);

                    Common.Log($"{nameof(ReadiOSDevice)}: {strjson}", "切换USB通道", true, false);

                    if (string.IsNullOrEmpty(strjson) == false && strjson != "{}")
                    {
                        JsonObject jo = JsonParser.ParseString(strjson);
                        if (jo.ContainsKey("usb_devices"))
                        {
                            JsonArray ja = jo["usb_devices"] as JsonArray;
                            if (ja != null && ja.Count > 0)
                            {
                                foreach (JsonObject item in ja)
                                {
                                    AirPlayDevice dev = FindAirPlayDevice(item["name"].ToString().Replace("-", ""));

                                    // 1.留存设备表里的设备 UUID。要去掉UUID带有"-"
                                    string uniqueDeviceID = item["name"].ToString();
                                    dev.UniqueDeviceID = uniqueDeviceID;

                                    // 2.留存系统版本号
                                    dev.OSVersion = item["os-version"].ToString();

                                    // 3.留存设备类型
                                    dev.DeviceType = item["device-class"].ToString();

                                    // 4.留存设备名称
                                    string ascii = item["product"].ToString();
                                    // The product field is passed through
                                    // Common.ConvertFromAsciiString before it becomes DeviceName.
                                    dev.DeviceName = Common.ConvertFromAsciiString(ascii);

                                    // wifi_address is optional. When it is missing, the stored
                                    // MacAddress is left unchanged.
                                    if (item.ContainsKey("wifi_address"))
                                    {
                                        dev.MacAddress = item["wifi_address"].ToString();
                                    }

                                    if (!string.IsNullOrEmpty(specialDeviceID) && dev.DeviceID == specialDeviceID)
                                    {
                                        result = dev;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), nameof(ReadiOSDevice));
                }
            }

            // Runs outside the lock and only logs whether the pairing file exists and whether the
            // driver is installed. Neither check affects the returned value.
            if (!string.IsNullOrEmpty(specialDeviceID))
            {
                string pairFile = Path.Combine(FileOfGetDeviceVer1050, string.Format("{0}", specialDeviceID));
                bool pairFileExists = File.Exists(pairFile);
                Common.Log($"{nameof(ReadiOSDevice)}: 配对文件是否存在: [{pairFileExists}] {pairFile}", "切换USB通道", true, false);

                bool isDriverInstalled = DllHelper.QT_CheckUSBDriver(specialDeviceID);
                Common.Log($"{nameof(ReadiOSDevice)}: [{specialDeviceID}] 驱动是否安装: [{isDriverInstalled}]", "切换USB通道", true, false);
            }

            return result;
        }

        public static bool IsGarroVikCast()
        {
            // The presence of this file selects variants elsewhere: the "-d" service argument, the
            // adb folder, the isBindAll6 setting and the driver-install route.
            return File.Exists(Path.Combine(Folder.AppFolder, "GarroVikCast.exe"));
        }

        /// <summary>
        /// 加载GarroVikUsbService的进程，用来读取是否有设备连接
        /// </summary>
        /// <param name="forceRestartUsbService">是否强制重启Usb Service服务</param>
        public static bool OpenUsbService(bool forceRestartUsbService = false)
        {
            bool result = false;

            try
            {
                string processName = "GarroVikUsbService";
                bool forceRestart = forceRestartUsbService;
                bool runed = false;
                List<string> processes = new List<string>();

                processes.Add("DesktopService");
                processes.Add("PlugService");

                foreach (Process item in Process.GetProcesses())
                {
                    if (processes.Contains(item.ProcessName))
                    {
                        forceRestart = true;
                    }

                    if (item.ProcessName == processName)
                    {
                        runed = true;
                    }
                }

                if (forceRestart)
                {
                    // 结束正在运行的进程
                    foreach (var item in processes)
                    {
                        // Both helper processes are killed whether or not they were seen running.
                        Common.KillProcess(item);
                    }

                    if (runed)
                    {
                        Common.KillProcess(processName);

                        runed = false;
                    }
                }

                if (runed)
                {
                    result = true;
                }
                else
                {
                    List<string> list = new List<string>();

                    if (IsGarroVikCast())
                    {
                        list.Add("-d");
                        list.Add(URL_FileOfGetDeviceVer1050);
                    }

                    string binPath = Path.Combine(Path.Combine(Folder.AppFolder, processName), string.Format("{0}.exe", processName));
                    Common.Log($"{nameof(OpenUsbService)}: 启动 USB 服务 {binPath} {string.Join(" ", list.ToArray())}", "切换USB通道", true);

                    Common.ProcessStart(binPath, false, list.ToArray());

                    // The fixed 2 s wait gives the new process time to appear before the name
                    // check below.
                    Thread.Sleep(2000);

                    if (Process.GetProcessesByName(processName).Length >= 1)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端OpenUsbService方法");
            }

            return result;
        }

        /// <summary>
        /// 安装 USB Driver
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="callback"></param>
        public static void InstallUsbDriver(AirPlayDevice dev, EventHandler<InstallDriverArg> callback)
        {
            if (Utility.CheckThreadIsAlive(Agent_InstallDriver) == true)
            {
                return;
            }

            Agent_InstallDriver = new Thread(new ParameterizedThreadStart(WaitForInstallDriver))
            {
                IsBackground = true
            };

            Agent_InstallDriver.Start(new object[] { dev, callback });
        }

        private static void WaitForInstallDriver(object data)
        {
            InstallDriverArg arg = new InstallDriverArg() { Result = false };
            EventHandler<InstallDriverArg> callback = null;
            AirPlayDevice dev = null;

            try
            {
                object[] args = data as object[];
                if (args != null && args.Length >= 2)
                {
                    dev = args[0] as AirPlayDevice;
                    callback = args[1] as EventHandler<InstallDriverArg>;

                    if (dev != null)
                    {
                        // An installed driver short-circuits the install, and Result is already
                        // true.
                        arg.Result = DllHelper.QT_CheckUSBDriver(dev.DeviceID);

                        if (arg.Result == false)
                        {
                            string installPath = Path.Combine(Folder.AppFolder, "loadReplacementDrivers");
                            string driverPath = Path.Combine(Folder.AppFolder, "GarroVikCast.exe");

                            // With GarroVikCast.exe present, it runs the install with the driver
                            // folder and the device's vid_pid and waits up to 180 s. Otherwise it
                            // writes vid_pid into config.ini and runs the two installers in order,
                            // choosing the 64-bit port installer on 64-bit systems.
                            if (File.Exists(driverPath))
                            {
                                Process process = Process.Start(new ProcessStartInfo(driverPath, string.Format("-loadReplacementDrivers \"{0}\" -vid_pid {1}", installPath, dev.VID_PID))
                                {
                                    CreateNoWindow = true
                                }
                                );

                                process.WaitForExit(180000);
                            }
                            else
                            {
                                string loadReplementDriverFolder = Path.Combine(installPath, "config.ini");
                                // 写入 Vid_pid 配置信息
                                IniClass.SetIniSectionKey("Device", "vid_pid", string.Format("{0}", dev.VID_PID), loadReplementDriverFolder);

                                //执行 InstallFiles.exe
                                Common.ProcessStartUntilFinish(Path.Combine(installPath, "InstallFiles.exe"), false, "/install", installPath);

                                //执行 InstallPortDrivers.exe
                                Common.ProcessStartUntilFinish(Path.Combine(installPath, Common.IsOS_Of_64Bit() ? "InstallPortDrivers64.exe" : "InstallPortDrivers.exe"), false, "/install");
                            }

                            // The driver can register a little after the installer exits, so the
                            // check is polled up to 3 times, 1 s apart.
                            for (int i = 0; i < 3; i++)
                            {
                                arg.Result = DllHelper.QT_CheckUSBDriver(dev.DeviceID);
                                if (arg.Result == true)
                                {
                                    break;
                                }

                                Thread.Sleep(1000);
                            }
                        }
                    }
                }
                if (dev != null)
                {
                    dev.IsDriverInstalled = arg.Result;
                }
                // A failed install marks IsDriverInstalledOnce and force-restarts the USB service.
                if (dev != null && dev.IsDriverInstalled == false)
                {
                    Common.Log($"{nameof(WaitForInstallDriver)}: 安装过 [{dev.DeviceName}] 对应的驱动，需要排查 GarroVikService 相关进程是否正常", "切换USB通道", true);

                    dev.IsDriverInstalledOnce = true;
                    OpenUsbService(true);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端WaitForInstallDriver方法");
            }
            finally
            {
                Common.Log($"{nameof(WaitForInstallDriver)} IsDriverInstalled: [{dev?.IsDriverInstalled}]", "切换USB通道", true);

                // 执行安装 usb 驱动的后续逻辑
                callback?.Invoke(dev, arg);
            }
        }

        #endregion

        #region USB模式iOS双向设备  start
        /// <summary>
        /// Stores the size with the smaller side as width. Callers pass the frame's width as
        /// height, so IsLandspace is true when the frame is wider than tall. For example, a
        /// 1170x2532 frame gives (1170, 2532) and portrait; a 2532x1170 frame gives the same size
        /// and landscape.
        /// </summary>
        private static void SetDeviceSize(AirPlayDevice dev, int height, int width)
        {
            if (height > width)
            {
                dev.ScreenSizeFromImage = new CGSize(width, height);
            }
            else
            {
                dev.ScreenSizeFromImage = new CGSize(height, width);
            }

            dev.IsLandspace = height > width;
        }

        public static void SetDeviceScreenScale(AirPlayDevice dev, int resolution)
        {
            // Applies only to iOS devices in USB mode that already have a known ScreenSize.
            if (dev == null || !dev.IsUsbMode || dev.IsAndroid)
            {
                return;
            }

            if (dev.ScreenSize.Width == 0 || dev.ScreenSize.Height == 0)
            {
                return;
            }

            int uiWidth = 0;
            int imageWidth = 0;
            CGRect rect = CGRect.Empty;

            uiWidth = (int)dev.ScreenSizeFromImage.Width;
            imageWidth = (int)(dev.IsLandspace ? rect.Height : rect.Width);

            // A positive resolution caps the image width. The ratio to the UI width is then
            // clamped to at most 1, so the scale never enlarges the image. For example, an image
            // 1000 wide with resolution 720 and UI width 1440 gives 0.5.
            if (resolution > 0 && imageWidth > resolution)
            {
                imageWidth = resolution;
            }

            float scale = (float)imageWidth / (float)uiWidth;

            if (scale > 1.0f)
            {
                scale = 1.0f;
            }

            // An unchanged scale is not written again.
            if (dev.Scale == scale)
            {
                return;
            }

            dev.Scale = scale;
        }

        /// <summary>
        /// Handles each iOS USB frame: validates the arguments, updates counters, records the size
        /// from the first frame, and marks the device as receiving so ConnectChanged fires once per
        /// session. RenderVideo is raised for every frame, and no image is built here.
        /// </summary>
        static void Receive_QT_helper_data_callback(IntPtr obj, string deviceID, IntPtr imageData, int rowBytes, int screenwidth, int screenheight)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceID) || imageData == IntPtr.Zero || screenwidth <= 0 || screenheight <= 0 || rowBytes <= 0)
                {
                    return;
                }

                AirPlayDevice dev = FindAirPlayDevice(deviceID);

                // The counters are updated under the device's lock because frames can arrive while
                // the UI reads them. Bytes count as 4 per pixel regardless of rowBytes: 1170x2532
                // adds 11,849,760.
                lock (dev)
                {
                    dev.BytesRecv += 4 * screenwidth * screenheight;
                    dev.AllFrames++;
                }

                if (dev.ScreenSizeFromImage.IsEmpty)
                {
                    SetDeviceSize(dev, screenwidth, screenheight);
                }

                // IsRecvImage is cleared by plug events and device scans, so ConnectChanged fires
                // again on the first frame after a reconnect.
                if (dev.CanRecvImage && !dev.IsRecvImage)
                {
                    dev.IsRecvImage = true;
                    ConnectChanged?.Invoke(null, dev);
                }

                RenderVideo?.Invoke(null, dev);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端Receive_QT_helper_data_callback方法");
            }
        }


        static void Receive_QT_audio_data_callback(IntPtr obj, string deviceID, IntPtr audioData, int size)
        {
        }

        #endregion  end

        #region AirPlay Mirroring

        /// <summary>
        /// 接收视频画面事件
        /// </summary>
        public static event EventHandler<AirPlayDevice> RenderVideo;

        /// <summary>
        /// 接收音频数据事件
        /// </summary>
        public static event EventHandler<AirPlayDevice> RenderAudio;

        /// <summary>
        /// AirPlay设备状态改变事件
        /// </summary>
        public static event EventHandler<AirPlayDevice> ConnectChanged;

        /// <summary>
        /// AirPlay设备连接后自动投屏事件
        /// </summary>
        public static event EventHandler<AirPlayDevice> AutoConnected;
        /// <summary>
        /// 启动服务所需的端口。默认5000
        /// </summary>
        public static int PortRaop { get { return _portRoap; } }

        /// <summary>
        /// 启动服务所需的端口。默认7000
        /// </summary>
        public static int PortAirPlay { get { return _portAirPlay; } }

        /// <summary>
        /// 启动服务所需的端口。默认8100
        /// </summary>
        public static int PortMirror { get { return _portMirror; } }

        /// <summary>
        /// 本机设备名称
        /// </summary>
        public static string Name { get { return _deviceName; } }

        /// <summary>
        /// 已发现的AirPlay设备列表
        /// </summary>
        public static List<AirPlayDevice> ListDevice
        {
            // Returns a new list on each read, so callers can enumerate it while callbacks add
            // devices. The device objects in it are the shared live instances.
            get
            {
                List<AirPlayDevice> list = new List<AirPlayDevice>();
                foreach (AirPlayDevice dev in _deviceDict.Values)
                {
                    list.Add(dev);
                }
                return list;
            }
        }

        // Staic Constructor
        static MyAirPlay()
        {
            // Runs before any static member of the class is used, so the callback table exists
            // before StartService can pass it on. If something here throws, the error is only
            // logged and _pointerToCallbacks may stay zero.
            try
            {
                _deviceCacheLock = new Object();
                _deviceDict = new Dictionary<string, AirPlayDevice>();
                // The default name has the form "<executable name>@<machine name>".
                _deviceName = string.Format("{0}@{1}", Path.GetFileNameWithoutExtension(Application.ExecutablePath), Environment.MachineName);

                _AirPlayCallback.connected = new ConnectedCallback(connectCallback_websocket);
                _AirPlayCallback.disconnected = new DisconnectedCallback(videoDisconnectCallback_websocket);
                _AirPlayCallback.error = new ErrorCallback(errorCallback_websocket);
                _AirPlayCallback.audio = new AudioDataCallback(audioCallback_ffmpeg);
                _AirPlayCallback.video = new VideoDataCallback(videoCallback_ffmpeg);
                _AirPlayCallback.background = new BackgroundCallback(backgroundCallback_ffmpeg);

                // The table is copied once into unmanaged memory, where each delegate field
                // becomes a function pointer. The last argument is false because the block is
                // freshly allocated and holds nothing to release.
                _pointerToCallbacks = Marshal.AllocHGlobal(Marshal.SizeOf<struct_callbacks_t>(_AirPlayCallback));
                Marshal.StructureToPtr(_AirPlayCallback, _pointerToCallbacks, false);

                Common.LogVersion("do_airplay_lib_version", "airplay_raop");
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端static MyAirPlay方法");
            }
        }

        /// <summary>
        /// 设置AirPlay设备名称。
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="machineName"></param>
        public static void SetName(string appName, string machineName = "")
        {
            if (string.IsNullOrEmpty(appName))
            {
                appName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            }

            if (string.IsNullOrEmpty(machineName))
            {
                machineName = Environment.MachineName;
            }

            _deviceName = string.Format("{0}@{1}", appName, machineName);
        }

        public static void Dispose(bool isAndroid)
        {
            // Both calls from DisposeAll abort the same two Android threads, whichever value
            // isAndroid has.
            Utility.AbortThread(Agent_LoadDeviceForAndroid);
            Utility.AbortThread(Agent_StartAndroid);
        }

        public static void DisposeAll()
        {
            Dispose(true);
            Dispose(false);
        }

        /// <summary>
        /// 端口是否被占用
        /// </summary>
        public static bool PortInUse(int port)
        {
            // Looks only at active TCP listeners. A port used by an outgoing connection or by UDP
            // counts as free.
            bool inUse = false;
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }
            return inUse;
        }

        /// <summary>
        /// Takes one snapshot of the listening ports, then counts up from the start port to the
        /// first one not in it. For example, with 5900 and 5901 listening, a start of 5900 returns
        /// 5902.
        /// </summary>
        public static int GetAvailablePort(int intStartPort)
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();
            List<int> list = new List<int>();
            foreach (var item in ipEndPoints)
            {
                list.Add(item.Port);
            }
            while (list.Contains(intStartPort))
            {
                intStartPort++;
            }
            return intStartPort;
        }

        private static bool CheckIp6Network()
        {
            return true;
        }

        /// <summary>
        /// 启动AirPlay服务
        /// </summary>
        /// <param name="handle">开启服务需要的句柄。每次开启的Handle必须唯一</param>
        public static bool StartService(string handle)
        {
            return MyAirPlay.StartService(handle, string.Empty);
        }

        /// <summary>
        /// 启动AirPlay服务
        /// </summary>
        public static bool StartService(string handle, string airPlayServiceName)
        {
            return StartService(handle, airPlayServiceName, string.Empty, -1, -1, -1);
        }

        /// <summary>
        /// 启动AirPlay服务
        /// </summary>
        /// <param name="handle">开启服务需要的句柄。每次开启的Handle必须唯一</param>
        /// <param name="airPlayServiceName">发送给AirPlay发送端的设备名称</param>
        /// <param name="logFileOfAirPlay">AirPlay库的日志文件路径</param>
        /// <param name="portRoap">启动服务所需的端口，值为-1时会自动分配可用的端口</param>
        /// <param name="portAirPlay">启动服务所需的端口，值为-1时会自动分配可用的端口</param>
        public static bool StartService(string handle, string airPlayServiceName, string logFileOfAirPlay, int portRoap = -1, int portAirPlay = -1, int portMirror = -1)
        {
            bool result = false;
            try
            {
                // The default log file goes into the log folder, named after the time the service
                // starts.
                if (string.IsNullOrEmpty(logFileOfAirPlay))
                {
                    logFileOfAirPlay = Path.Combine(Folder.LogFolder, string.Format("AirPlay_{0}.log", DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss")));
                }

                if (string.IsNullOrEmpty(airPlayServiceName))
                {
                    airPlayServiceName = _deviceName;
                }

                if (string.IsNullOrEmpty(handle))
                {
                    // A blank handle is replaced by a new GUID in "N" format (32 hex digits, no
                    // dashes).
                    handle = Guid.NewGuid().ToString("N");
                }

                // Builds the JSON settings for the native library. The port values are sent as
                // given, including -1.
                JsonObject jo = new JsonObject();
                jo.Add("logfile", logFileOfAirPlay);
                jo.Add("serverName", airPlayServiceName);
                jo.Add("logLevel", 3);
                jo.Add("timeOut", 30);
                jo.Add("readAllCompleteFrame", 0);
                jo.Add("portRaop", portRoap);
                jo.Add("portAirPlay", portAirPlay);
                jo.Add("portMirror", portMirror);                
                // The isBindAll6 setting is sent only when GarroVikCast.exe is absent.
                if (!IsGarroVikCast())
                {
                    jo.Add("isBindAll6", CheckIp6Network());
                }
                string argString = JsonParser.SaveString(jo);
                // Starts the receiver with the callback table made in the static constructor.
                // Connection, error, audio and video events then arrive through the *_websocket
                // and *_ffmpeg methods below.
                result = DllHelper.Start(handle, _pointerToCallbacks, argString);

                Common.Log($"{nameof(StartService)}: [{result}][{argString}]", "AirPlay", true);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端StartService方法");
            }

            // Stored outside the try block, so a thrown start records false.
            _blnStart_Bonjour = result;

            return result;
        }

        public static void StopService(string handle, string deviceId, EventHandler callback = null)
        {
            try
            {
                // Passes the handle and device ID to the native stop call. Failures are only
                // logged.
                DllHelper.Stop(handle, deviceId);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "StopService方法");
            }
        }

        /// <summary>
        /// Get-or-create under _deviceCacheLock, so it never returns null. Any unknown ID, whether
        /// from a native callback, an adb line or a JSON entry, adds a new entry that stays in the
        /// dictionary.
        /// </summary>
        private static AirPlayDevice FindAirPlayDevice(string deviceID)
        {
            AirPlayDevice dev = null;
            lock (_deviceCacheLock)
            {
                if (_deviceDict.ContainsKey(deviceID))
                {
                    dev = _deviceDict[deviceID];
                }
                else
                {
                    dev = new AirPlayDevice();
                    dev.DeviceID = deviceID;
                    _deviceDict[deviceID] = dev;
                }
            }
            return dev;
        }

        /// <summary>
        /// AirPlay设备连接成功
        /// </summary>
        static void connectCallback_websocket(string handle, string deviceId, string remoteArgs)
        {
            AirPlayDevice dev = FindAirPlayDevice(deviceId);
            dev.State = AirPlayState.Connected;
            dev.IsUsbMode = false;
            dev.IsAirPlay = true;
            dev.CanRecvImage = true;
            dev.GuidHandle = handle;

            dev.BytesRecv = 0;
            dev.AllFrames = 0;

            // Every listed key is read without a presence check, and a missing key throws out of
            // this native callback.
            JsonObject json = JsonParser.ParseString(remoteArgs);
            dev.OSBuildVersion = json["OSBuildVersion"].ToString();
            dev.OSName = json["OSName"].ToString();
            dev.OSVersion = json["OSVersion"].ToString();
            dev.DeviceName = json["deviceName"].ToString();
            dev.DeviceType = json["model"].ToString();
            dev.IP = json["ip"].ToString();
            dev.MacAddress = json["macAddress"].ToString();
            Common.Log($"{nameof(connectCallback_websocket)}: DeviceID: {dev.DeviceID}, DeviceName: {dev.DeviceName}, DeviceType: {dev.DeviceType}, IP: {dev.IP}, MacAddress: {dev.MacAddress}", "AirPlay", true);

            ConnectChanged?.Invoke(handle, dev);
            if (!dev.IsPlaying)
            {
                AutoConnected?.Invoke(handle, dev);
            }
        }

        /// <summary>
        /// Records the native error code and message and marks the device ConnectFailed before
        /// notifying listeners.
        /// </summary>
        static void errorCallback_websocket(string handle, string deviceId, int errcode, string errmsg)
        {
            AirPlayDevice dev = FindAirPlayDevice(deviceId);
            dev.ErrCode = errcode;
            dev.ErrMsg = errmsg;
            dev.State = AirPlayState.ConnectFailed;
            Common.Log($"{nameof(errorCallback_websocket)}: DeviceID: {dev.DeviceID}, DeviceName: {dev.DeviceName}, DeviceType: {dev.DeviceType}, IP: {dev.IP}, MacAddress: {dev.MacAddress}, ErrCode: {errcode}", "AirPlay", true);
            ConnectChanged?.Invoke(handle, dev);
        }

        static void backgroundCallback_ffmpeg(string handle, string deviceId, int flag)
        {
        }

        /// <summary>
        /// Clears IsUsbMode as well, so a USB scan will not count this entry as a USB device to
        /// remove.
        /// </summary>
        static void videoDisconnectCallback_websocket(string handle, string deviceId)
        {
            AirPlayDevice dev = FindAirPlayDevice(deviceId);
            dev.State = AirPlayState.Disconnected;
            dev.IsUsbMode = false;
            Common.Log($"{nameof(videoDisconnectCallback_websocket)}: DeviceID: {dev.DeviceID}, DeviceName: {dev.DeviceName}, DeviceType: {dev.DeviceType}, IP: {dev.IP}, MacAddress: {dev.MacAddress}", "AirPlay", true);
            ConnectChanged?.Invoke(handle, dev);
        }

        /// <summary>
        /// 接收音频数据
        /// </summary>
        static void audioCallback_ffmpeg(string handle, string deviceId, IntPtr ptr_audio_data)
        {
            try
            {
                if (ptr_audio_data == IntPtr.Zero)
                {
                    return;
                }
                AirPlayDevice dev = FindAirPlayDevice(deviceId);
                dev.IsAudioPlaying = true;
                RenderAudio?.Invoke(null, dev);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端audioCallback_ffmpeg方法");
            }
        }

        /// <summary>
        /// 接收视频数据
        /// </summary>
        static void videoCallback_ffmpeg(string handle, string deviceId, IntPtr imageData, int screenwidth, int screenheight)
        {
            try
            {
                if (imageData == IntPtr.Zero)
                {
                    return;
                }
                AirPlayDevice dev = FindAirPlayDevice(deviceId);
                lock (dev)
                {
                    dev.BytesRecv += 4 * screenwidth * screenheight;
                    dev.AllFrames++;
                }
                using (var pool = new Foundation.NSAutoreleasePool())
                {
                    CGColorSpace imgColorSpace = CGColorSpace.CreateDeviceRGB();
                    // The buffer is read as 8 bits per component, 4 bytes per pixel with rows
                    // exactly width*4 bytes, little-endian 32-bit order with the first (alpha)
                    // byte skipped.
                    CGBitmapContext ctx = new CGBitmapContext(imageData, screenwidth, screenheight, 8, screenwidth * 4, imgColorSpace, CGBitmapFlags.ByteOrder32Little | CGBitmapFlags.NoneSkipFirst);
                    CGImage cGImage = ctx.ToImage();
                    ctx.Dispose();
                    imgColorSpace.Dispose();

                    // If no CGImage could be made, a null image is stored.
                    NSImage image = cGImage != null ? new NSImage(cGImage, new CGSize(screenwidth, screenheight)) : null;
                    dev.SetImage(image);
                }
                RenderVideo?.Invoke(null, dev);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端videoCallback_ffmpeg方法");
            }
        }
        #endregion

        #region Bonjour
        /// <summary>
        /// 开启Bonjour服务完成事件
        /// </summary>
        public static event EventHandler OnStartBonjour;

        /// <summary>
        /// 关闭Bonjour服务完成事件
        /// </summary>
        public static event EventHandler OnStopBonjour;

        /// <summary>
        /// 启动Bonjour服务。请确认要开启的端口已经被打开
        /// </summary>
        public static void StartBonjourService(string hanlde, int portRoap, int portAirPlay, string serviceName)
        {
            try
            {
                // Arguments go to the thread packed as [portRoap, portAirPlay, handle,
                // serviceName], the order WaitForStartBonjourService unpacks.
                new Thread(new ParameterizedThreadStart(WaitForStartBonjourService))
                {
                    IsBackground = true
                }.Start(new object[] { portRoap, portAirPlay, hanlde, serviceName });
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端StartBonjourService方法");
            }
        }

        private static void WaitForStartBonjourService(object data)
        {
            try
            {
                object[] objs = data as object[];

                if (objs != null && objs.Length >= 3)
                {
                    // Direct casts: an element of the wrong type throws, and the exception is
                    // logged.
                    int portRoap = (int)objs[0];
                    int portAirPlay = (int)objs[1];
                    string handle = (string)objs[2];

                    string serviceName = string.Empty;

                    if (objs.Length >= 4)
                    {
                        serviceName = (string)objs[3];
                    }

                    if (string.IsNullOrEmpty(serviceName))
                    {
                        serviceName = _deviceName;
                    }

                    // Adds one to the last byte of the local MAC, wrapping 255 to 0, and formats
                    // six colon-separated pairs. For example, "001122334455" becomes
                    // "00:11:22:33:44:56". Substring needs at least 6 bytes.
                    byte[] ByteMac1 = Common.FromHexString(Common.GetMacAddress());
                    int LastVal = ByteMac1.Length - 1;
                    if (ByteMac1[LastVal] == 255)
                    {
                        ByteMac1[LastVal] = 0;
                    }
                    else
                    {
                        ByteMac1[LastVal] = ((byte)((ByteMac1[LastVal]) + 1));
                    }

                    string m4 = Common.ToHexString(ByteMac1).ToUpper();
                    string mac = string.Format("{0}:{1}:{2}:{3}:{4}:{5}", m4.Substring(0, 2), m4.Substring(2, 2), m4.Substring(4, 2), m4.Substring(6, 2), m4.Substring(8, 2), m4.Substring(10, 2));

                    OnStartBonjour?.Invoke(null, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端WaitForStartBonjourService方法");
            }
        }

        /// <summary>
        /// 关闭Bonjour服务
        /// </summary>
        public static void StopBonjourService(string handle, EventHandler callback = null)
        {
            // Runs on a background thread, and callback is later invoked on that thread.
            new Thread(new ParameterizedThreadStart(WaitForStopBonjourService))
            {
                IsBackground = true
            }.Start(new object[] { handle, callback });
        }

        public static void StopBonjourAllService()
        {
            // An empty handle and a null callback are passed, so no completion callback runs.
            new Thread(new ParameterizedThreadStart(WaitForStopBonjourService))
            {
                IsBackground = true
            }.Start(new object[] { string.Empty, null });
        }

        private static void WaitForStopBonjourService(object data)
        {
            string handle = string.Empty;
            EventHandler callback = null;
            DateTime now = DateTime.Now;
            try
            {
                object[] objs = data as object[];

                // OnStopBonjour is raised only for a two-element argument. The callback in finally
                // runs whenever it was unpacked, even if a handler threw.
                if (objs != null && objs.Length == 2)
                {
                    handle = (string)objs[0];
                    callback = (EventHandler)objs[1];

                    OnStopBonjour?.Invoke(null, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端WaitForStopBonjourService方法");
            }

            finally
            {
                // Writes the elapsed seconds of the stop to the console.
                System.Console.WriteLine($"{nameof(WaitForStopBonjourService)} {DateTime.Now.Subtract(now).TotalSeconds}");
                now = DateTime.Now;
                if (callback != null)
                {
                    callback(null, EventArgs.Empty);
                }
            }
        }
        #endregion


        /// <summary>
        /// ADB服务错误事件
        /// </summary>
        public static event EventHandler<AdbEventArgs> AdbError;

        public static string AdbPath { get { return _PathOfADB; } }

        /// <summary>
        /// 初始化Android
        /// </summary>
        public static void InitUsbAndroid()
        {
            // Both the adb folder and the key path depend on whether GarroVikCast.exe is present.
            // AdbPath and every adb command use the path set here, so this must run before them.
            _adbFolderPath = Path.Combine(Folder.AppFolder, IsGarroVikCast() ? "Connector/ADC" : "ADB");
            _PathOfADB = Path.Combine(_adbFolderPath, string.Format("{0}.exe", "adb"));
            _PathOfADBKeys = Path.Combine(_adbFolderPath, @".android/adbkey");

            LoadAndroidDevice(false);

            Common.LogVersion("stop_android", "adb");
        }

        /// <summary>
        /// 刷新Android设备列表。会触发DeviceChanged事件
        /// </summary>
        public static void LoadAndroidDevice(bool blnKill = false)
        {
            // Logs each refresh request, including ones dropped below because a refresh is already
            // running.
            Common.Log($"{nameof(LoadAndroidDevice)}: 刷新 Android 设备列表", nameof(MyAirPlay), isWriteToFile: true);

            // 检测是否已经在刷新Android设备列表
            if (Utility.CheckThreadIsAlive(Agent_LoadDeviceForAndroid) == true)
            {
                // With blnKill, a running refresh is aborted and a new one is started. Otherwise
                // the request is dropped.
                if (blnKill)
                {
                    Utility.AbortThread(Agent_LoadDeviceForAndroid);
                }
                else
                {
                    Common.Log($"{nameof(LoadAndroidDevice)}: 检测到Android设备列表刷新线程存在，直接返回", nameof(MyAirPlay), isWriteToFile: true);
                    return;
                }
            }

            Agent_LoadDeviceForAndroid = new Thread(new ThreadStart(WaitForLoadAndroidDevice))
            {
                IsBackground = true
            };
            Agent_LoadDeviceForAndroid.Start();
        }

        /// <summary>
        /// Polls `adb devices` for up to 30 passes, each about 1 s apart, then stops, so it is not
        /// a permanent watcher. Each good pass compares adb's list with the Android entries the
        /// same way LoadDevice does for iOS. A pass whose output lacks "server version" counts as
        /// not ready and uses up one of the 30 passes.
        /// </summary>
        private static void WaitForLoadAndroidDevice()
        {
            Common.Log($"{nameof(WaitForLoadAndroidDevice)}：进入刷新安卓设备列表方法", nameof(MyAirPlay), isWriteToFile: true);

            string deviceID_Log = string.Empty;
            int num_ListForDevices = 0;

            while (num_ListForDevices < 30)
            {
                try
                {
                    // adb runs with the application folder as its working directory.
                    Directory.SetCurrentDirectory(Folder.AppFolder);

                    List<AirPlayDevice> list_Added = new List<AirPlayDevice>();

                    List<AirPlayDevice> list_Removed = new List<AirPlayDevice>();

                    string result_adbDevices;

                    foreach (AirPlayDevice item in _deviceDict.Values)
                    {
                        if (item.IsAndroid == true)
                        {
                            list_Removed.Add(item);
                        }
                    }

                    result_adbDevices = Common.ProcessStartUntilFinish(_PathOfADB, false, Encoding.UTF8, 1, "devices");

                    // The output is written to the console only when it differs from the previous
                    // pass, and always to the log file.
                    Common.Log($"{nameof(WaitForLoadAndroidDevice)}: {result_adbDevices}{_PathOfADB}", nameof(MyAirPlay), isWriteToFile: true, isWriteToConsole: string.Compare(deviceID_Log, result_adbDevices) != 0);
                    deviceID_Log = result_adbDevices;

                    if (result_adbDevices.Contains("server version") == false)
                    {
                        num_ListForDevices++;

                        Utility.WaitSeconds(1);

                        continue;
                    }

                    // Lines are split on CRLF or CR. Only lines containing a tab are treated as
                    // "serial<TAB>state" device lines.
                    foreach (string deviceID in result_adbDevices.Split(new string[2] { "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string value = deviceID;

                        if (deviceID.Contains("	"))
                        {
                            // Unauthorized or offline devices are skipped, so they remain in
                            // list_Removed and are marked disconnected.
                            if (deviceID.Contains("unauthorized") || deviceID.Contains("offline"))
                            {
                                continue;
                            }

                            string udid = value.Split('\t')[0].Trim();

                            bool added = _deviceDict.ContainsKey(udid) == false;

                            AirPlayDevice dev = FindAirPlayDevice(udid);

                            dev.IsUsbMode = true;
                            dev.IsAndroid = true;

                            // Properties are fetched once per device, while DeviceType is still
                            // empty, because each one is a separate adb call.
                            if (string.IsNullOrEmpty(dev.DeviceType))
                            {
                                dev.Brand = GetDevicePropertyForAndroid(udid, "ro.product.brand");
                                dev.DeviceType = GetDevicePropertyForAndroid(udid, "ro.product.model");
                                dev.OSVersion = GetDevicePropertyForAndroid(udid, "ro.build.version.release");
                                dev.OSBuildVersion = GetDevicePropertyForAndroid(udid, "ro.build.display.id");
                            }

                            if (added || dev.State == AirPlayState.Disconnected)
                            {
                                dev.State = AirPlayState.Connected;
                                list_Added.Add(dev);
                            }
                            if (list_Removed.Contains(dev))
                            {
                                list_Removed.Remove(dev);
                            }
                        }
                    }

                    // Unlike LoadDevice, Android removals raise ConnectChanged with no
                    // channel-switch exception.
                    foreach (AirPlayDevice dev in list_Removed)
                    {
                        dev.State = AirPlayState.Disconnected;
                        dev.IsPlaying = false;
                        dev.IsRecvImage = false;
                        ConnectChanged?.Invoke(null, dev);
                    }

                    if (list_Added.Count > 0 || list_Removed.Count > 0)
                    {
                        UsbDeviceChanged?.Invoke(null, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "C#端WaitForLoadAndroidDevice方法截止");
                }
                Thread.Sleep(1000);
                num_ListForDevices++;
            }
        }

        /// <summary>
        /// 判断 adb 端口是否被其他进程占用
        /// </summary>
        private static bool isOccotuImage()
        {
            bool result = true;

            List<Process> list = Common.GetProcessByPort(5037, "adb");

            if (list.Count > 0)
            {
                AdbEventArgs e = new AdbEventArgs() { ListProcess = list };

                AdbError?.Invoke(null, e);

                if (e.KillProcess == false)
                {
                    result = false;
                }
                else
                {
                    try
                    {
                        foreach (Process process in list)
                        {
                            process.Kill();
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.LogException(ex.ToString(), "C#端isOccotuImage方法");
                        result = false;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// 获取安卓设备屏幕尺寸
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        public static CGSize GetDeviceScreenSizeForAndroid(string deviceID)
        {
            CGSize cGSize = CGSize.Empty;

            int num_GetDeviceSize = 0;

            int num_GetNumOfCommands = 3;

            while (true)
            {
                try
                {
                    string result_adbShellWM = Common.ProcessStartUntilFinish(_PathOfADB, false, "-s", deviceID, "shell", "wm", "size");
                    Common.Log($"{nameof(GetDeviceScreenSizeForAndroid)}命令执行结果：" + result_adbShellWM, nameof(MyAirPlay), isWriteToFile: true);

                    string lowerString_adbShellWM = "Physical size: ";

                    foreach (string stringContentForShell in result_adbShellWM.Split(new string[2] { "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (stringContentForShell.Contains(lowerString_adbShellWM))
                        {
                            string[] stringArraySizeForCommand = stringContentForShell.Substring(lowerString_adbShellWM.Length).Split('x');

                            if (stringArraySizeForCommand.Length == 2)
                            {
                                cGSize = new CGSize(Common.GetInteger(stringArraySizeForCommand[0]), Common.GetInteger(stringArraySizeForCommand[1]));

                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "C#端WaitForLoadAndroidDevice方法截止");
                }
                // The counter is checked before it is increased, so the loop ends after the
                // attempts made at counts 0, 1, 2 and 3.
                if (!cGSize.IsEmpty || num_GetDeviceSize >= num_GetNumOfCommands)
                {
                    break;
                }
                num_GetDeviceSize++;
            }

            return cGSize;
        }

        /// <summary>
        /// 获取安卓设备系统属性
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="propertyKey"></param>
        /// <returns></returns>
        public static string GetDevicePropertyForAndroid(string deviceID, string propertyKey = "")
        {
            string result = string.Empty;

            try
            {
                result = Common.ProcessStartUntilFinish(_PathOfADB, false, "-s", deviceID, "shell", "getprop", propertyKey);
                Common.Log($"{nameof(GetDevicePropertyForAndroid)}命令执行结果：" + result + "\r" + result, nameof(MyAirPlay), isWriteToFile: true);

                if (!string.IsNullOrEmpty(propertyKey))
                {
                    foreach (string i in result.Split(new string[2] { "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!string.IsNullOrEmpty(i))
                        {
                            result = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端GetDevicePropertyForAndroid方法");
            }

            return result;
        }

        /// <summary>
        /// 获取安卓设备屏幕是否是键盘输入
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        public static bool GetDeviceKeyboardVisibleForAndroid(string deviceID)
        {
            bool result = false;
            try
            {
                // The pipe and find text are passed as one argument after "input_method". The
                // result is true if any output line contains "mScreenOnFully=true".
                string stringForScreenResult = Common.ProcessStartUntilFinish(_PathOfADB, false, "-s", deviceID, "shell", "dumpsys", "input_method | find \"mScreenOnFully\"");
                Common.Log($"{nameof(GetDevicePropertyForAndroid)}命令执行结果：" + stringForScreenResult + "\r" + stringForScreenResult, nameof(MyAirPlay), isWriteToFile: true);

                if (!string.IsNullOrEmpty(stringForScreenResult))
                {
                    foreach (string i in stringForScreenResult.Split(new string[2] { "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (i.Contains(@"mScreenOnFully=true"))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端GetDeviceKeyboardVisibleForAndroid方法");
            }

            return result;
        }

        /// <summary>
        /// 锁屏灭屏
        /// </summary>
        /// <param name="deviceID"></param>
        public static void SetDeviceScreenOnOrOff(string deviceID)
        {
            // Forwards to the native call. deviceID is not passed to it.
            DllHelper.set_power_mode();
        }

        /// <summary>
        /// 向下滑动通知中心
        /// </summary>
        /// <param name="deviceID"></param>
        public static void SendCenterNotify(string deviceID)
        {
            DllHelper.to_expand_notification_panel();
        }


        /// <summary>
        /// 修改Android设备分辨率
        /// </summary>
        /// <param name="fps"></param>
        /// <param name="resolution"></param>
        public static void SetDeviceScreenFpsAndResolution(int fps, int resolution)
        {
            // Picks the first device that is both playing and in USB mode. If there is none, dev
            // stays null and the overload below returns at once.
            AirPlayDevice dev = null;

            foreach (AirPlayDevice item_Value in _deviceDict.Values)
            {
                if (item_Value.IsPlaying == true && item_Value.IsUsbMode == true)
                {
                    dev = item_Value;
                    break;
                }
            }

            SetDeviceScreenFpsAndResolution(dev, fps, resolution);
        }

        /// <summary>
        /// 修改指定投屏中的设备的画质、分辨率
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="fps"></param>
        /// <param name="resolution"></param>
        public static void SetDeviceScreenFpsAndResolution(AirPlayDevice dev, int fps, int resolution)
        {
            if (dev is null || dev.IsUsbMode == false)
            {
                return;
            }

            // Only Android devices are changed. USB iOS devices pass the checks above, but nothing
            // is done for them.
            if (dev.IsAndroid)
            {
                DllHelper.set_display(fps, resolution);
            }
        }


        /// <summary>
        /// 停止 Android Usb
        /// </summary>
        /// <param name="dev"></param>
        public static void StopAndroid(AirPlayDevice dev)
        {
            try
            {
                // Clearing the image size makes the next Android frame run AdjustDeviceResolution
                // and GetCurrentDeviceInfo again.
                dev.ScreenSizeFromImage = CGSize.Empty;

                if (isChangingDims == false)
                {
                    isChangingDims = true;
                    DllHelper.stop_android(dev.DeviceID);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端StopAndroid方法");
            }
        }

        /// <summary>
        /// 启动 Android Usb
        /// </summary>
        /// <param name="dev"></param>
        public static void StartAndroid(AirPlayDevice dev)
        {
            try
            {
                Common.Log($"{nameof(StartAndroid)}开启Android监听设备，判断是否需要读取SDK、分辨率以及投屏状态入口，此处" + dev.DeviceID, nameof(MyAirPlay), isWriteToFile: true);

                // The video callback and the two environment settings are applied once, with the
                // first registration. The PATH and ADBHOST entries are built from _PathOfADB and
                // _PathOfADBKeys, so InitUsbAndroid must have run first.
                if (_android_VideoCallback_delegate == null)
                {
                    _android_VideoCallback_delegate = new Android_VideoCallback_Delegate(Receive_Android_VideoData_callback);
                    DllHelper.Android_VideoCallback(_android_VideoCallback_delegate, IntPtr.Zero);

                    //把ADB命令加入环境变量
                    DllHelper.set_env($@"PATH={_PathOfADB};%PATH%");
                    //把ADB加入环境变量
                    DllHelper.set_env($@"ADBHOST={_PathOfADBKeys};%ADBHOST%");
                }

                if (_android_VideoCallback_disconnect_delegate == null)
                {
                    _android_VideoCallback_disconnect_delegate = new Android_VideoCallback_Disconnect_Delegate(Android_VideoCallback_Disconnect);
                    DllHelper.Android_VideoDisconnect(_android_VideoCallback_disconnect_delegate, IntPtr.Zero);
                }

                // While a start thread is alive, the caller is blocked for 2 s and the check is
                // repeated once. The request is dropped if the thread is still running.
                if (Utility.CheckThreadIsAlive(Agent_StartAndroid))
                {
                    Common.Log($"{nameof(StartAndroid)}已有线程开启安卓投屏与读取SDK、分辨率", nameof(MyAirPlay), isWriteToFile: true);

                    // 若之前的线程没有关掉，则重试一次
                    Utility.WaitSeconds(2);

                    if (Utility.CheckThreadIsAlive(Agent_StartAndroid))
                    {
                        Common.Log($"{nameof(StartAndroid)}再次检测到已有线程开启安卓投屏与读取SDK、分辨率，不启动", nameof(MyAirPlay), isWriteToFile: true);
                        return;
                    }
                }

                Agent_StartAndroid = new Thread(new ParameterizedThreadStart(WaitForStartAndroid))
                {
                    IsBackground = true
                };
                Agent_StartAndroid.Start(dev);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端StartAndroid方法");
            }
        }

        /// <summary>
        /// Starts Android capture for one device. It reads the screen size through adb and stops
        /// quietly if that fails. It registers the device with MyBluetooth, builds the start string
        /// and calls start_android. The loop exists only so a failed start is retried once. A
        /// second failure raises UsbDeviceReading with Result false unless StopAndroid ran
        /// meanwhile.
        /// </summary>
        private static void WaitForStartAndroid(object data)
        {
            int nStartAndroidRes = 0;
            isChangingDims = false;

            int retryTimes = 0;
            int imaxRetryTimes = 1;
            AirPlayDevice device = data as AirPlayDevice;
            while (true)
            {
                try
                {
                    if (device is null)
                    {
                        break;
                    }

                    Common.Log($"{nameof(WaitForStartAndroid)}开启Android 线程投屏与读取SDK、分辨率 :" + device.DeviceID, nameof(MyAirPlay), isWriteToFile: true);
                    device.BytesRecv = 0;
                    device.AllFrames = 0;

                    CGSize cGSize = GetDeviceScreenSizeForAndroid(device.DeviceID);

                    // A size that could not be read ends the thread without raising any event.
                    if (cGSize.Width == 0 || cGSize.Height == 0)
                    {
                        break;
                    }

                    device.ScreenSize = cGSize;
                    // The object that AddDeviceForAndroid returns gets IsPlaying set to false.
                    MyBluetooth.AddDeviceForAndroid(device, true).IsPlaying = false;

                    {
                        _portAndroid = GetAvailablePort(_portAndroid);

                        // Builds the start string. Settings are added only when positive. For
                        // example, with bit rate 8000000 and the other settings 0, the string is
                        // "device=X&port=5900&bitRate=8000000".
                        string url = $"device={device.DeviceID}&port={_portAndroid}";
                        _portAndroid++;

                        if (SettingCache.AndroidBitRate > 0)
                        {
                            url += $"&bitRate={SettingCache.AndroidBitRate}";
                        }

                        if (SettingCache.AndroidFrameRate > 0)
                        {
                            url += $"&frameRate={SettingCache.AndroidFrameRate}";
                        }

                        if (SettingCache.AndroidResolution > 0)
                        {
                            url += $"&resolution={SettingCache.AndroidResolution}";
                        }

                        Common.Log(url, nameof(MyAirPlay), isWriteToFile: true);

                        nStartAndroidRes = DllHelper.start_android(url);

                        Common.Log($"{nameof(WaitForStartAndroid)} start_android:" + nStartAndroidRes.ToString(), nameof(MyAirPlay), isWriteToFile: true);

                        //0表示启动失败，1表示启动成功
                        if (nStartAndroidRes == 0 && !isChangingDims)
                        {
                            if (retryTimes < imaxRetryTimes)
                            {
                                retryTimes++;
                                // continue re-runs everything above, including the screen-size
                                // read and a new port one higher than before. The finally block
                                // logs this pass too.
                                continue;
                            }

                            UsbDeviceReading?.Invoke(device, new UsbDeviceArgs()
                            {
                                Device = device,
                                Result = false
                            });
                        }
                        else if (nStartAndroidRes == 1)
                        {
                            isChangingDims = false;
                        }
                    }
                    break;
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "C#端WaitForStartAndroid方法");
                    break;
                }
                finally
                {
                    Common.Log($"{nameof(WaitForStartAndroid)}结束Android 线程投屏与读取SDK、分辨率:" + nStartAndroidRes.ToString(), "Android投屏帮助类", isWriteToFile: true);
                }
            }
        }

        /// <summary>
        /// Stores the size with the smaller side as width and copies it to ScreenSizeFromImage. It
        /// then re-registers the device with MyBluetooth. Callers pass (width, height) into
        /// (height, width): a 2400x1080 frame gives (1080, 2400) with IsLandspace true.
        /// </summary>
        private static void AdjustDeviceResolution(AirPlayDevice dev, int height, int width)
        {
            if (height > width)
            {
                dev.ScreenSize = new CGSize(width, height);
            }
            else
            {
                dev.ScreenSize = new CGSize(height, width);
            }
            dev.ScreenSizeFromImage = dev.ScreenSize;

            dev.IsLandspace = height > width;

            MyBluetooth.AddDeviceForAndroid(dev, false);
        }


        /// <summary>
        /// 接收 Android 视频数据
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="deviceID"></param>
        /// <param name="imageData"></param>
        /// <param name="rowBytes"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="pts"></param>
        private static void Receive_Android_VideoData_callback(IntPtr obj, string deviceID, IntPtr imageData, int rowBytes, int width, int height, long pts)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceID) || imageData == IntPtr.Zero || width <= 0 || height <= 0 || rowBytes <= 0)
                {
                    return;
                }
                AirPlayDevice dev = FindAirPlayDevice(deviceID);
                lock (dev)
                {
                    dev.BytesRecv += 4 * width * height;
                    dev.AllFrames++;
                }

                if (dev.ScreenSizeFromImage.IsEmpty)
                {
                    AdjustDeviceResolution(dev, width, height);

                    // 获取设备详情
                    GetCurrentDeviceInfo(dev);
                }
                else if ((nfloat)(width * height) != dev.ScreenSizeFromImage.Width * dev.ScreenSizeFromImage.Height)
                {
                    AdjustDeviceResolution(dev, width, height);
                }

                using (var pool = new Foundation.NSAutoreleasePool())
                {
                    CGColorSpace imgColorSpace = CGColorSpace.CreateDeviceRGB();
                    CGBitmapContext ctx = new CGBitmapContext(imageData, width, height, 8, width * 4, imgColorSpace, CGBitmapFlags.ByteOrder32Little | CGBitmapFlags.NoneSkipFirst);
                    CGImage cGImage = ctx.ToImage();
                    ctx.Dispose();
                    imgColorSpace.Dispose();

                    NSImage image = cGImage != null ? new NSImage(cGImage, new CGSize(width, height)) : null;
                    dev.SetImage(image);
                }

                if (dev.CanRecvImage && !dev.IsRecvImage)
                {
                    dev.IsRecvImage = true;
                    ConnectChanged?.Invoke(null, dev);
                }

                RenderVideo?.Invoke(null, dev);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "C#端Receive_Android_VideoData_callback方法");
            }
        }

        /// <summary>
        /// Reads the native device info as an ANSI string and parses it as JSON. Empty or
        /// unparsable info leaves the device unchanged. Only Language and deviceName are stored.
        /// </summary>
        private static void GetCurrentDeviceInfo(AirPlayDevice dev)
        {
            string result = Marshal.PtrToStringAnsi(DllHelper.device_info(dev.DeviceID));
            Common.Log($"{nameof(GetCurrentDeviceInfo)}获取当前设备信息，设备型号：" + dev.DeviceID + "设备信息：" + result, nameof(MyAirPlay), isWriteToFile: true);

            if (string.IsNullOrEmpty(result))
            {
                return;
            }

            AndroidDeviceInfo di = MyJson.DeserializeFromJsonString<AndroidDeviceInfo>(result);

            if (di is null)
            {
                return;
            }

            // An odd rotation value swaps width and height on the parsed object.
            if (di.rotation % 2 != 0)
            {
                int temp = di.width;
                di.width = di.height;
                di.height = temp;
            }

            dev.DeviceLanguage = di.Language;
            dev.DeviceName = di.deviceName;
        }

        /// <summary>
        /// Only tells MyBluetooth to drop the device. The dictionary entry and its State are left
        /// unchanged.
        /// </summary>
        private static void Android_VideoCallback_Disconnect(IntPtr obj, string deviceID)
        {
            Common.Log($"{nameof(Android_VideoCallback_Disconnect)}断开安卓投屏" + deviceID, nameof(MyAirPlay), isWriteToFile: true);
            MyBluetooth.RemoveDeviceForAndroid(deviceID);
        }

        /// <summary>
        /// 解析Android SDK版本号对应字符串
        /// </summary>
        /// <param name="sdkVer">SDK版本</param>
        /// <returns>字符串</returns>
        public static string GetOSVerionForAndroid(int sdkVer)
        {
            string result = string.Empty;
            switch (sdkVer)
            {
                case 7:
                    result = @"2.0";
                    break;

                case 8:
                    result = @"2.2";
                    break;

                case 9:
                    result = @"2.3";
                    break;

                case 10:
                    result = @"2.3.3";
                    break;

                case 11:
                    result = @"3.0";
                    break;

                case 12:
                    result = @"3.1";
                    break;

                case 13:
                    result = @"3.2";
                    break;

                case 14:
                    result = @"4.0";
                    break;

                case 15:
                    result = @"4.0.3";
                    break;

                case 16:
                    result = @"4.1";
                    break;

                case 17:
                    result = @"4.2";
                    break;

                case 18:
                    result = @"4.3";
                    break;

                case 19:
                    result = @"4.4";
                    break;

                case 20:
                    result = @"4.4W";
                    break;

                case 21:
                    result = @"5.0";
                    break;

                case 22:
                    result = @"5.1";
                    break;

                case 23:
                    result = @"6.0";
                    break;

                case 24:
                    result = @"7.0";
                    break;

                case 25:
                    result = @"7.1.1";
                    break;

                case 26:
                    result = @"8.0";
                    break;

                case 27:
                    result = @"8.1";
                    break;

                case 28:
                    result = @"9";
                    break;

                case 29:
                    result = @"10";
                    break;

                case 30:
                    result = @"11";
                    break;

                // Levels below 7 map to the oldest entry and levels above 30 to the newest. No
                // other level reaches this branch, so the result is never empty.
                default:
                    if (sdkVer < 7)
                    {
                        result = @"2.0";
                    }
                    else if (sdkVer > 30)
                    {
                        result = @"11";
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// These callbacks use the cdecl calling convention. Their signatures, and the field order
        /// in struct_callbacks_t, must match what the native library expects, because the table
        /// reaches it only as a raw pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ConnectedCallback(string handle, string remoteDeviceId, string remoteArgs);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void DisconnectedCallback(string handle, string remoteDeviceId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ErrorCallback(string handle, string remoteDeviceId, int errcode, string errmsg);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AudioDataCallback(string handle, string remoteDeviceId, IntPtr audio_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void VideoDataCallback(string handle, string remoteDeviceId, IntPtr video_data, int width, int height);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void BackgroundCallback(string handle, string remoteDeviceId, int flag);

        /// <summary>
        /// Sequential layout keeps the fields in declared order when StructureToPtr copies them,
        /// and each delegate becomes one function pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct struct_callbacks_t
        {
            public ConnectedCallback connected;
            public DisconnectedCallback disconnected;
            public ErrorCallback error;
            public AudioDataCallback audio;
            public VideoDataCallback video;
            public BackgroundCallback background;
        }
    }
}
