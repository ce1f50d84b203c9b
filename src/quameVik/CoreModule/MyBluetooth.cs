/*
 * Tracks Bluetooth devices in two shared dictionaries fed by three sources: native status
 * callbacks registered during type initialization, polling of the native client list, and explicit
 * add and remove calls for Android devices. _DictConnected holds connected devices, and
 * _DictSearched keeps disconnected ones so a reconnect reuses the same object. Each transition
 * raises ConnectChanged, with the device as both sender and argument. StartService publishes the
 * native service when its checks pass and then syncs the client list, and a background check runs
 * an external listener whose output file IsSupportBLE parses before StartService is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using quameVik.CoreFoundation;

namespace quameVik.CoreModule
{
    public class MyBluetooth
    {
        /// <summary>
        /// Backing delegate for ConnectChanged. Add and remove update it with a compare-and-swap
        /// loop instead of a lock: each pass combines or removes the handler on a snapshot and
        /// retries if another thread replaced the field in the meantime, so concurrent
        /// subscriptions are not lost.
        /// </summary>
        private static EventHandler<BluetoothDevice> _ConnectChanged;
        public static event EventHandler<BluetoothDevice> ConnectChanged
        {
            add
            {
                EventHandler<BluetoothDevice> _Changed = _ConnectChanged;
                EventHandler<BluetoothDevice> tmp;
                do
                {
                    tmp = _Changed;
                    EventHandler<BluetoothDevice> notice = (EventHandler<BluetoothDevice>)Delegate.Combine(tmp, value);
                    _Changed = Interlocked.CompareExchange(ref _ConnectChanged, notice, tmp);
                } while (_Changed != tmp);
            }
            remove
            {
                EventHandler<BluetoothDevice> _Changed = _ConnectChanged;
                EventHandler<BluetoothDevice> tmp;
                do
                {
                    tmp = _Changed;
                    EventHandler<BluetoothDevice> notice = (EventHandler<BluetoothDevice>)Delegate.Remove(tmp, value);
                    _Changed = Interlocked.CompareExchange(ref _ConnectChanged, notice, tmp);
                } while (_Changed != tmp);
            }
        }

        /// <summary>
        /// _Inited means native initialization returned without throwing. _Inited1, stored in
        /// _Initialized, becomes true once OnPrintLog has received at least one native log line.
        /// StartService checks both.
        /// </summary>
        private static bool _Inited = false;
        private static bool _Initialized;
        private static bool _Inited1 { get => _Initialized; set => _Initialized = value; }
        private static bool _ServiceInited = false;
        /// <summary>
        /// Held in static fields so the delegates handed to the native callback registrations stay
        /// referenced.
        /// </summary>
        private static DIH_PrintCallback_Delegate print_delegate = null;              //打印
        private static DIH_ConnectChangedCallback_Delegate changed_delegate = null;  //状态变化
        private static Thread ThreadCheckSupport = null;
        private static object locker = new object();

        /// <summary>
        /// Keyed by the raw device ID string, either from native code or from
        /// AirPlayDevice.DeviceID.
        /// </summary>
        private static Dictionary<string, BluetoothDevice> _DictConnected;
        public static Dictionary<string, BluetoothDevice> DictDevice { get { return _DictConnected; } }
        private static Dictionary<string, BluetoothDevice> _DictSearched;
        private static string _PathBluetoothSupport = string.Empty;
        public static string PathBluetoothSupport { get { return _PathBluetoothSupport; } }

        /// <summary>
        /// IOSLocationInitialize comes last because the callbacks it registers use the dictionaries
        /// created above.
        /// </summary>
        static MyBluetooth()
        {
            _DictConnected = new Dictionary<string, BluetoothDevice>();
            _DictSearched = new Dictionary<string, BluetoothDevice>();
            _PathBluetoothSupport = Path.Combine(Folder.TempFolder, "IsSupportBL3.txt");

            // This flag depends only on whether a marker file exists in the app folder, checked
            // once here.
            _IsUsePlusCoordinatesOnIOS16 = File.Exists(Path.Combine(Folder.AppFolder, "quameVik.TestiOSLocation_Inner.txt"));

            IOSLocationInitialize();
        }

        [MTAThread]
        private static void IOSLocationInitialize()
        {
            // Any failure is logged and swallowed, leaving _Inited false. StopService then does
            // nothing, and the publish branch of StartService depends on _Inited1 alone.
            try
            {
                Common.Log(string.Format("MyBluetooth - IOSLocationInitialize - Task OSStatus:{0}, ReleaseID:{1}", OSHelper.OSType.ToString(), OSHelper.Win10ReleaseID), "Debug", true);

                print_delegate = OnPrintLog;
                changed_delegate = OnStatusChanged;
                DllHelper.DIH_Initialize();
                DllHelper.DIH_PrintCallback(print_delegate, IntPtr.Zero);
                DllHelper.DIH_StatusChangedCallback(changed_delegate, IntPtr.Zero);
                _Inited = true;
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "IOSLocationInitialize Exception");
                Common.Log(e.ToString(), "Debug", true);
            }
        }

        /// <summary>
        /// Reconciles the native client list with _DictConnected. With A and B connected and a list
        /// of B and C, A is marked disconnected and removed, C is marked connected and added, each
        /// with a ConnectChanged event, and B is left untouched. Removed devices are not moved into
        /// _DictSearched here.
        /// </summary>
        public static void GetBluetoothClients()
        {
            nint pIDs = DllHelper.DIH_ListBluetoothClients();
            if (pIDs == IntPtr.Zero)
                return;
            IList<object> IDs = Device.CoreFoundation.ManagedTypeFromCFType(pIDs) as IList<object>;
            Dictionary<string, BluetoothDevice> dictNew = new Dictionary<string, BluetoothDevice>();
            // IDs that split into fewer than two parts on this separator are ignored. The first
            // part becomes the name, the second the MAC, and the whole string is the key.
            string splitChar = ((char)0xC2).ToString() + ((char)0x87).ToString();
            foreach(string deviceID in IDs)
            {
                string[] items = deviceID.Split(new string[] { splitChar }, StringSplitOptions.None);
                if(items.Length >= 2)
                {
                    BluetoothDevice device = new BluetoothDevice();
                    device.DeviceID = deviceID;
                    device.DeviceName = items[0];
                    device.MacAddress = items[1];
                    dictNew[deviceID] = device;
                }
            }

            // Changes are collected first and applied afterwards, because _DictConnected cannot be
            // modified while it is being enumerated.
            List<BluetoothDevice> toAdd = new List<BluetoothDevice>();
            List<BluetoothDevice> toRemove = new List<BluetoothDevice>();
            foreach(var exist in _DictConnected.Values)
            {
                if(dictNew.ContainsKey(exist.DeviceID) == false)
                {
                    toRemove.Add(exist);
                }
            }
            foreach (var nnew in dictNew.Values)
            {
                if (_DictConnected.ContainsKey(nnew.DeviceID) == false)
                {
                    toAdd.Add(nnew);
                }
            }

            foreach (var r in toRemove)
            {
                r.IsConnected = false;
                r.IsPlaying = false;
                _DictConnected.Remove(r.DeviceID);
                RaiseConnectChanged(r, r);
            }
            foreach(var a in toAdd)
            {
                a.IsConnected = true;
                a.IsPlaying = false;
                _DictConnected[a.DeviceID] = a;
                RaiseConnectChanged(a, a);
            }
        }

        /// <summary>
        /// Looks in _DictConnected first, then _DictSearched, and otherwise creates a device. A
        /// newly created device goes straight into _DictConnected, so callers that check that
        /// dictionary next will find it there.
        /// </summary>
        private static BluetoothDevice InitializeDeviceForAndroid(string deviceID)
        {
            BluetoothDevice device = null;
            lock (locker)
            {
                if (_DictConnected.ContainsKey(deviceID))
                {
                    device = _DictConnected[deviceID];
                }
                else if (_DictSearched.ContainsKey(deviceID))
                {
                    device = _DictSearched[deviceID];
                }
                else
                {
                    device = new BluetoothDevice();
                    device.DeviceID = deviceID;
                    _DictConnected[deviceID] = device;
                }
            }
            return device;
        }

        /// <summary>
        /// Copies the AirPlay details onto the tracked device and makes sure it ends up in
        /// _DictConnected, moving it out of _DictSearched if it was there. MacAddress is set to the
        /// device ID. Pass raiseEvent false to update without notifying subscribers.
        /// </summary>
        public static BluetoothDevice AddDeviceForAndroid(AirPlayDevice airplayDevice, bool raiseEvent = true)
        {
            string deviceID = airplayDevice.DeviceID;
            BluetoothDevice device = InitializeDeviceForAndroid(deviceID);
            device.IsAndroid = true;
            device.IsConnected = true;
            device.IsOver1340 = true;
            device.IsUseCursorMode = false;
            device.MacAddress = airplayDevice.DeviceID;
            device.DeviceName = airplayDevice.DeviceName;
            device.DeviceScreenSize = airplayDevice.ScreenSize;
            device.DeviceType = airplayDevice.DeviceType;

            if (_DictSearched.ContainsKey(deviceID))
            {
                _DictSearched.Remove(deviceID);
                _DictConnected[deviceID] = device;
            }

            if (raiseEvent)
            {
                RaiseConnectChanged(device, device);
            }
            return device;
        }

        /// <summary>
        /// An unknown ID is first inserted into _DictConnected by InitializeDeviceForAndroid, so it
        /// is then moved to _DictSearched and reported as disconnected. An ID already in
        /// _DictSearched stays there and raises no event.
        /// </summary>
        public static void RemoveDeviceForAndroid(string deviceID)
        {
            BluetoothDevice device = InitializeDeviceForAndroid(deviceID);

            if (_DictConnected.ContainsKey(deviceID))
            {
                device.IsConnected = false;
                device.ResetCache();
                _DictConnected.Remove(deviceID);
                _DictSearched[deviceID] = device;
                RaiseConnectChanged(device, device);
            }
        }

        private static void OnPrintLog(string log, int level, nint context)
        {
            Console.WriteLine("MyBluetooth - OnPrintLog: " + log.ToString());
            Common.Log("MyBluetooth - OnPrintLog: " + log.ToString());
            // StartService reads this flag as a sign that the native side is producing output.
            _Inited1 = true;
        }

        /// <summary>
        /// State 1 is a connect and any other value a disconnect. The ID is split on the same
        /// separator as in GetBluetoothClients: two parts give name and MAC; four or more give
        /// name, second name, MAC and MAC type; three update only the name.
        /// </summary>
        private static void OnStatusChanged(uint state, string id, int type, nint context)
        {
            int SplitItemCount = 2;  //android_name + separator[2 bytes] + mac_address
            Common.Log(string.Format("MyBluetooth - OnStatusChanged:{0}, id:{1}", (state == 1) ? "Connect" : "Disconnect", id), "Info", true);
            string SplitChar = ((char)0xC2).ToString() + ((char)0x87).ToString();
            string[] items = id.Split(new string[] { SplitChar }, StringSplitOptions.None);
            if (items.Length < SplitItemCount)
                return;  //必须是android_name|mac_address格式
            BluetoothDevice device = InitializeDeviceForAndroid(id);

            if (state == 1)
            {
                device.IsConnected = true;
                device.DeviceName = items[0];
                if (items.Length == 2)
                {
                    device.MacAddress = items[1];
                }
                else if (items.Length >= 4)
                {
                    device.DeviceName2 = items[1];
                    device.MacAddress = items[2];
                    device.MacAddressType = items[3];
                }
                _DictConnected[device.DeviceID] = device;
                if(_DictSearched.ContainsKey(device.DeviceID))
                {
                    _DictSearched.Remove(device.DeviceID);
                }
                RaiseConnectChanged(device, device);
            }
            else
            {
                // A disconnect for a device found only in _DictSearched changes nothing. An
                // unknown ID is created in _DictConnected just above, so it too is reset, moved to
                // _DictSearched and reported.
                if (_DictConnected.ContainsKey(id))
                {
                    device.IsConnected = false;
                    device.DeviceName = items[0];
                    device.ResetCache();
                    if (items.Length == 2)
                    {
                        device.MacAddress = items[1];
                    }
                    else if (items.Length >= 4)
                    {
                        device.DeviceName2 = items[1];
                        device.MacAddress = items[2];
                        device.MacAddressType = items[3];
                    }
                    _DictConnected.Remove(id);
                    _DictSearched[id] = device;
                    RaiseConnectChanged(device, device);
                }
            }
        }

        /// <summary>
        /// Handlers run synchronously on the thread that made the change, so a throwing handler
        /// propagates to that caller.
        /// </summary>
        private static void RaiseConnectChanged(object sender, BluetoothDevice even)
        {
            if (_ConnectChanged != null)
            {
                _ConnectChanged(sender, even);
            }
        }

        public static bool StartService()
        {
            string errMsg = string.Empty;
            return StartService(ref errMsg);
        }
        /// <summary>
        /// Attempts to publish when no native log line has arrived yet, or when initialization
        /// succeeded but the service is not yet published. errMsg starts as the generic message and
        /// is replaced by a more specific one when Bluetooth is off or the peripheral role check
        /// fails; publishing is tried only when both checks pass. The client list is synced on
        /// every call, and the return value says whether the service is published.
        /// </summary>
        public static bool StartService(ref string errMsg)
        {
            if(_Inited1 == false || (_Inited && _ServiceInited == false))
            {
                LanguageInterface strings = LanguageInterface.Instance();
                errMsg = strings.GetString("Exception_718");
                if (DllHelper.DIH_IsOpenBluetooth() == false)
                {
                    errMsg = strings.GetString("_Phone_Disconnecter");
                }
                else if (DllHelper.DIH_CheckPeripheralRoleSupport() == false)
                {
                    errMsg = strings.GetString("_BluetoothResourceCheckFailed");
                }
                else
                {
                    _ServiceInited = DllHelper.DIH_PublishService();
                }
            }
            // Through the parameterless overload errMsg starts empty, so a call that skips the
            // branch above and is not published logs nothing.
            if(_ServiceInited == false && string.IsNullOrEmpty(errMsg) == false)
            {
                Common.LogException(errMsg, "StartService failed!");
            }
            GetBluetoothClients();
            return _ServiceInited;
        }
        /// <summary>
        /// Unpublishes only when initialization and publishing both succeeded, then clears the flag
        /// so StartService can publish again.
        /// </summary>
        public static void StopService()
        {
            if (_ServiceInited == false || _Inited == false)
                return;
            DllHelper.DIH_UnpublishService();
            _ServiceInited = false;
        }

        /// <summary>
        /// The lookup device carries only a name and MAC, and mainFormCount 1 allows the name-based
        /// fallbacks.
        /// </summary>
        public static BluetoothDevice GetBluetoothDevice(string deviceName, string bluetoothMacAddress)
        {
            AirPlayDevice ap = new AirPlayDevice() { DeviceName = deviceName, MacAddress = bluetoothMacAddress };
            return GetBluetoothDevice(ap, 1);
        }
        /// <summary>
        /// Matches dev against connected devices in up to three passes and returns null when none
        /// fits. The first pass takes a device with the same ID, a name equal to DeviceName or
        /// DeviceName2, or a MAC equal to dev's once colons are removed, ignoring case, so
        /// "AA:BB:CC" matches "aabbcc". A first-pass hit caches dev's MAC under the device's MAC in
        /// the config file. The second pass compares against those cached values.
        /// </summary>
        public static BluetoothDevice GetBluetoothDevice(AirPlayDevice dev, int mainFormCount = 1)
        {
            BluetoothDevice bluetooth = null;
            try
            {
                foreach (BluetoothDevice x in DictDevice.Values)
                {
                    if (dev.DeviceID == x.DeviceID || dev.DeviceName == x.DeviceName || dev.DeviceName == x.DeviceName2
                        || string.Compare(x.MacAddress.Replace(":", ""), dev.MacAddress, true) == 0)
                    {
                        bluetooth = x;
                        SaveDeviceStringForUserCache(x.MacAddress, dev.MacAddress);
                        break;
                    }
                }
                if (bluetooth == null && string.IsNullOrEmpty(dev.MacAddress) == false)
                {
                    foreach (BluetoothDevice x in DictDevice.Values)
                    {
                        string y2 = MyBluetooth.ReadFromDeviceCache(x.MacAddress);
                        if (string.IsNullOrEmpty(y2) == false && string.Compare(y2, dev.MacAddress, true) == 0)
                        {
                            bluetooth = x;
                            break;
                        }
                    }
                }
                // Requires a single main form. A device whose second name differs from its first
                // and contains an underscore, and whose first name appears in dev.DeviceType, is
                // taken if it is the only such device. Otherwise, devices whose ID contains dev's
                // name are appended to the same list, and a match is taken only if both scans
                // together found exactly one.
                if (bluetooth == null && mainFormCount == 1)
                {
                    List<BluetoothDevice> result = new List<BluetoothDevice>();
                    foreach (BluetoothDevice x in DictDevice.Values)
                    {
                        if (x.DeviceName != x.DeviceName2 && x.DeviceName2.Contains("_") && dev.DeviceType.Contains(x.DeviceName))
                        {
                            result.Add(x);
                        }
                    }
                    if (result.Count == 1)
                    {
                        bluetooth = result[0];
                    }
                    else
                    {
                        foreach (BluetoothDevice x in DictDevice.Values)
                        {
                            if (x.DeviceID.Contains(dev.DeviceName))
                            {
                                result.Add(x);
                            }
                        }
                        if (result.Count == 1)
                        {
                            bluetooth = result[0];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and the device found so far, or null, is returned.
                Common.LogException(ex.ToString(), "GetBluetoothDevice Exception");
            }
            return bluetooth;
        }
        /// <summary>
        /// Uses the Setting section of the main config file, keyed by a connected device's MAC and
        /// holding the external MAC last matched to it.
        /// </summary>
        private static string ReadFromDeviceCache(string deviceMAC)
        {
            return IniHelper.GetValue<string>(SessionKey.Setting.ToString(), deviceMAC, "", Folder.ConfigIniFile);
        }
        private static void SaveDeviceStringForUserCache(string deviceKey, string deviceString)
        {
            // Empty keys or values are skipped, so no blank entry is written.
            if (string.IsNullOrEmpty(deviceKey) || string.IsNullOrEmpty(deviceString))
                return;
            IniHelper.SetValue(SessionKey.Setting.ToString(), deviceKey, deviceString, Folder.ConfigIniFile);
        }

        /// <summary>
        /// When the release ID is below 1803, or a previous check thread is still alive, the
        /// callback runs at once on the caller's thread. Otherwise the check runs on a background
        /// thread that invokes the callback when it finishes.
        /// </summary>
        public static void CheckBluetoothSupport(EventHandler callback = null)
        {
            if (OSHelper.Win10ReleaseID < 1803)
            {
                if (callback != null)
                {
                    callback(null, EventArgs.Empty);
                }
                return;
            }
            if (Utility.CheckThreadIsAlive(ThreadCheckSupport))
            {
                if (callback != null)
                {
                    callback(null, EventArgs.Empty);
                }
                return;
            }
            ThreadCheckSupport = new Thread(CheckSupport);
            ThreadCheckSupport.IsBackground = true;
            ThreadCheckSupport.Start(callback);
        }
        private static void CheckSupport(object state)
        {
            EventHandler callback = state as EventHandler;
            try
            {
                int retryCount = 0;
                while (retryCount < 30)
                {
                    retryCount++;
                    string exeName = string.Empty;
                    if (MyAirPlay.IsGarroVikCast())
                    {
                        // Returning here still runs the finally block, so the callback fires even
                        // though no check was made.
                        return;
                    }
                    // The listener executable is chosen by OS bitness and run to completion with
                    // /x and the support file path, which IsSupportBLE reads next.
                    if (Common.IsOS_Of_64Bit())
                    {
                        exeName = Path.Combine(Folder.AppFolder, "BluetoothListener_x64.exe");
                    }
                    else
                    {
                        exeName = Path.Combine(Folder.AppFolder, "BluetoothListener.exe");
                    }
                    Common.ProcessStartUntilFinish(exeName, false, new string[] { "/x", PathBluetoothSupport });
                    if (MyBluetooth.IsSupportBLE() == false)
                    {
                        break;
                    }
                    // Reached only when the listener reported support.
                    MyBluetooth.StartService();
                    break;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "MyBluetooth.CheckSupport");
            }
            finally
            {
                // The callback runs on this background thread after a one-second pause, even after
                // an exception or the early return.
                if (callback != null)
                {
                    Thread.Sleep(1000);
                    callback(null, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// The file must split into exactly two parts on an ASCII or full-width colon. The first
        /// part is converted with Common.GetValue, with false as the fallback. A missing or empty
        /// file, text such as "a:b:c", or a read error gives false.
        /// </summary>
        public static bool IsSupportBLE()
        {
            if (MyAirPlay.IsGarroVikCast())
            {
                return true;
            }
            bool isSupport = false;
            try
            {
                if (File.Exists(PathBluetoothSupport) == false)
                    return isSupport;
                string v = File.ReadAllText(PathBluetoothSupport);
                if (string.IsNullOrEmpty(v))
                    return isSupport;
                string[] items = v.Split(new string[] { ":", "：" }, StringSplitOptions.RemoveEmptyEntries);
                if (items.Length != 2)
                    return isSupport;
                isSupport = Common.GetValue(items[0], false);
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "IsSupportBLE");
            }
            return isSupport;
        }

        /// <summary>
        /// The false initializer runs before the static constructor body, so the marker-file check
        /// there decides the value.
        /// </summary>
        private static bool _IsUsePlusCoordinatesOnIOS16 = false;
        public static bool IsUsePlusCoordinatesOnIOS16 { get => _IsUsePlusCoordinatesOnIOS16; }
    }
}
