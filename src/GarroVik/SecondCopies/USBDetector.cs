/*
 * Tracks USB devices attached to the Mac, reports them through one stored callback and tags each
 * as iDevice or Android by its product name. Start stores the callback and runs deviceMonitor.
 * deviceMonitor reads a device list through a function resolved at run time from a native library
 * and sets each Android entry's ConnectError from the bundled adb tool's device list. It then
 * registers devicesFind and devicesLost as native notification callbacks on the main thread. Those
 * callbacks add to or remove from the static allUSBDevices cache and raise the callback with
 * Connected true or false.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Foundation;
using AppKit;
using quameVik.Device;
using quameVik.CoreFoundation;
using System.Linq;
using ObjCRuntime;
using DeviceType = quameVik.CoreFoundation.DeviceType;
using System.Diagnostics;
using quameVik.Device.Apple;
using System.Text;

namespace GarroVik
{
    #region USBDetector

    /// <summary>
    /// Singleton reached only through Share, since the constructor is private; the NSObject base
    /// supplies BeginInvokeOnMainThread, which refreshIosList uses.
    /// </summary>
    public class USBDetector : NSObject
    {
        /// <summary>
        /// Static so that static helpers such as get_usb_devices_from_ios can raise it; Start
        /// assigns it once, and every raise uses the null-conditional call, so nothing fires before
        /// Start.
        /// </summary>
        static Action<USBDeviceConnectEventArgs> usbDeviceAttached;

        /// <summary>
        /// These delegates are kept in fields for the singleton's lifetime because native code
        /// holds function pointers to them after registration; a delegate created inline could be
        /// garbage collected while the native side still calls it.
        /// </summary>
        readonly MobileDeviceNotificationCallback findCallBack;
        readonly MobileDeviceNotificationCallback lostCallback;

        /// <summary>
        /// The single instance, created lazily by Share under lockobj.
        /// </summary>
        static USBDetector detector;
        static readonly object lockobj = new object();
        static readonly object AllUSBDevices_Lock = new object();
        /// <summary>
        /// Cached text of the adb ini file; ADBIniContent reloads it from disk on any read while
        /// IsEmpty reports it empty.
        /// </summary>
        private static string _adbIniContent = "";
        private static List<USBDevice> _AllUSBDevices = null;
        /// <summary>
        /// Created on first read, shared by all static helpers, changed by inserToDevice and
        /// removeUsbDevice, and replaced as a whole when deviceMonitor assigns _AllUSBDevices.
        /// </summary>
        static List<USBDevice> allUSBDevices
        {
            get
            {
                if (_AllUSBDevices == null) _AllUSBDevices = new List<USBDevice>();
                return _AllUSBDevices;
            }
        }
        private bool _HasStarted = false;

        /// <summary>
        /// A device whose product name compares equal to this under the Compare extension is typed
        /// iDevice; any other device with a serial number is treated as Android, and this name is
        /// never written to the ini file.
        /// </summary>
        private static string KAppleProductName => "iPhone";

        /// <summary>
        /// Each read runs a new native query and builds a new list; it does not return the cached
        /// list that AllUSBDevices exposes.
        /// </summary>
        public List<USBDevice> GetUSBDevices
        {
            get
            {
                return get_usb_devices(false, true, "GetUSBDevices");
            }
        }

        /// <summary>
        /// Returns the static list object itself, so callers see later inserts and removals made by
        /// the notification callbacks.
        /// </summary>
        public List<USBDevice> AllUSBDevices => USBDetector.allUSBDevices;
        public bool HasStarted => _HasStarted;

        /// <summary>
        /// Returns an NSString handle, which ADBIniContent and the ini writers convert with
        /// NSString.FromHandle to build the Application Support path.
        /// </summary>
        [DllImport("/System/Library/Frameworks/AppKit.framework/AppKit", EntryPoint = "NSHomeDirectory")]
        static extern IntPtr NSHomeDirectory();

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock on ordinary reads, and the
        /// inner test stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static USBDetector Share
        {
            get
            {
                if (detector == null)
                {
                    lock (lockobj)
                    {
                        if (detector == null)
                        {
                            detector = new USBDetector();
                        }
                    }
                }
                return detector;
            }
        }

        /// <summary>
        /// Wraps the value in single quotes for bash and turns each embedded quote into '\''
        /// (close, escaped quote, reopen); for example ab'c becomes 'ab'\''c', and null becomes ''.
        /// </summary>
        private static string quoteShellArg(string value)
        {
            return "'" + (value ?? "").Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Runs the bundled adb through bash -c and returns its raw output; GetAdbDevices does all
        /// filtering and parsing.
        /// </summary>
        private static string getDevicesFromUsbmux()
        {
            string adbFilePath = ResourcesHelper.GetFile("resources", "Other/Android/adb");
            string adbArg = "";
            // The adb path is placed on the command line in double quotes, so a path containing
            // spaces is not split by bash. GetDeviceInfo puts the same path in double quotes.
            adbArg = $"\"{adbFilePath}\" devices -l";
            return Common.DoTaskAndReturn("/bin/bash", "-c", adbArg);
        }

        /// <summary>
        /// Reads the device_name entry of the device's global settings; Trim drops the trailing
        /// newline so it does not become part of the name, and the serial is quoted so shell
        /// characters in it stay literal.
        /// </summary>
        private string queryDeviceName(string serialNumber)
        {
            string adbFilePath = ResourcesHelper.GetFile("resources", "Other/Android/adb");
            string adbArg = "";
            adbArg = $"\"{adbFilePath}\" -s {quoteShellArg(serialNumber)} shell settings get global device_name";
            return Common.DoTaskAndReturn("/bin/bash", "-c", adbArg).Trim();
        }

        /// <summary>
        /// Fills Brand, Model, Android_Version, Android_SDK, ProductType, Manufacturer and
        /// DeviceName from the device's getprop output. It makes one adb call, plus a second only
        /// when no name property is found. Any exception is logged, and the device keeps whatever
        /// fields were set before it.
        /// </summary>
        public void GetDeviceInfo(USBDevice device)
        {
            try
            {
                string adbFilePath = ResourcesHelper.GetFile("resources", "Other/Android/adb");
                string adbArg = "";
                string serialNumber = device.DeviceID;

                adbArg = $"\"{adbFilePath}\" -s {quoteShellArg(serialNumber)} shell getprop";
                string result = Common.DoTaskAndReturn("/bin/bash", "-c", adbArg);
                // Trailing newlines are removed first so the comma join below does not leave a
                // comma before the closing brace.
                result = result.TrimEnd('\n');
                result = result.Replace("\n", ",");
                result = result.Replace("[", "\"");
                // Each getprop line has the form [key]: [value]. Turning the brackets into quotes, joining
                // the lines with commas and wrapping the result in braces gives JSON-like text for
                // the parser, so a line such as [ro.product.model]: [Pixel] becomes the member
                // "ro.product.model":"Pixel".
                result = result.Replace("]", "\"").Replace(": ", ":").Replace("\": \"", "\":\"");
                result = "{" + result + "}";
                var jsonRet = JsonParser.ParseString(result);

                if (jsonRet != null)
                {
                    string ModelName = jsonRet.GetString("ro.product.model");
                    string BrandName = jsonRet.GetString("ro.product.brand");
                    // Brand and model joined by a space; for example brand X and model Y give "X
                    // Y", which also becomes the fallback DeviceName.
                    string DeviceProductType = $"{BrandName} {ModelName}";
                    string Android_Version = jsonRet.GetString("ro.build.version.release");
                    string Android_SDK = jsonRet.GetString("ro.build.version.sdk");

                    device.Brand = BrandName;
                    device.Model = ModelName;

                    device.Android_Version = Android_Version;
                    device.Android_SDK = Android_SDK;

                    if (DeviceProductType.IsNotEmpty())
                        device.ProductType = DeviceProductType;

                    // read manufacturer property
                    var manufacturer = jsonRet.GetString("ro.product.manufacturer");
                    // Manufacturer is overwritten only by a non-empty value, so a manufacturer
                    // that the vendor table set earlier in get_usb_devices survives when the
                    // property is missing.
                    if (manufacturer.IsNotEmpty()) 
                        device.Manufacturer = manufacturer;

                    // Device DeviceName
                    if (jsonRet.ContainsKey("persist.sys.device_name") && jsonRet.GetString("persist.sys.device_name", false).IsNotEmpty())
                    {
                        // Name sources are tried in order: persist.sys.device_name, then
                        // persist.sys.device_name.generic, then a separate settings query; a
                        // source is used only when every earlier one gave nothing non-empty.
                        device.DeviceName = jsonRet.GetString("persist.sys.device_name", false);
                    }
                    else if (jsonRet.ContainsKey("persist.sys.device_name.generic") && jsonRet.GetString("persist.sys.device_name.generic", false).IsNotEmpty())
                    {
                        device.DeviceName = jsonRet.GetString("persist.sys.device_name.generic", false);
                    }
                    else
                    {
                        // call to adb -s SERIAL shell settings get global device_name
                        var deviceName = queryDeviceName(serialNumber);
                        // A name that comes back empty leaves DeviceName unchanged, which may
                        // still hold the USB DeviceName that get_usb_devices assigned.
                        if (deviceName.IsNotEmpty())
                        {
                            device.DeviceName = deviceName;
                        }
                    }

                    // default device name
                    if (device.DeviceName.IsEmpty() && DeviceProductType.IsNotEmpty())
                    {
                        // Runs only when DeviceName is still empty after all earlier sources, so a
                        // name already set from USB data or properties is kept.
                        device.DeviceName = DeviceProductType;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "获取设备属性失败");
            }
        }

        /// <summary>
        /// Binds the two callback fields once, so refreshIosList always registers the same delegate
        /// objects.
        /// </summary>
        private USBDetector()
        {
            findCallBack = this.devicesFind;
            lostCallback = this.devicesLost;
        }

        #region adb devices
        /// <summary>
        /// 获取adb获取的Android设备列表
        /// </summary>
        /// <param name="fromModule"></param>
        /// <param name="action">返回True停止获取</param>
        private static void GetAdbDevicesFunAsync(GetAdbDevicesActionHandler action, Action<JsonObject> findAction, string fromModule)
        {
            // 异步以免阻塞界面
            Log.Write("启动adb devices获取设备信息 {0}", fromModule);
            // The query runs on a ThreadManager worker so the caller does not block. The loop body
            // runs once, with i = 0, after a 0.3 second wait. action is consulted only when adb
            // reported at least one device, and a true result breaks the loop. findAction always
            // runs in finally with the last result, which is null when GetAdbDevices failed.
            ThreadManager.Shares.Start("GetAdbDevicesFunAsync", () =>
            {
                JsonObject devices = null;
                try
                {
                    for (int i = 0; i < 1; i++)
                    {
                        Utility.WaitSeconds(0.3);
                        devices = GetAdbDevices(i, $"{fromModule}_GetAdbDevicesFunAsync");
                        if (devices?.Count > 0)
                        {
                            if (action?.Invoke(devices) ?? false)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "GetAdbDevicesFunAsync");
                }
                finally
                {
                    // Because this is in finally, findAction still gets a result after an
                    // exception; it must accept a null argument.
                    findAction?.Invoke(devices);
                }
            });
        }

        /// <summary>
        /// tryCount appears only in the debug log line of the private overload.
        /// </summary>
        public static JsonObject GetAdbDevices(int tryCount)
        {
            return GetAdbDevices(tryCount, "GetAdbDevices");
        }

        /// <summary>
        /// Returns null when the adb output lacks the "[ADBDeviceList]" marker or an exception
        /// occurs, and returns an empty object when the marker is present but nothing remains after
        /// stripping. Callers check ContainsKey on the serial and then look for "device" in its
        /// value.
        /// </summary>
        private static JsonObject GetAdbDevices(int tryCount, string fromModule)
        {
            JsonObject devices = null;
            try
            {
                var json = getDevicesFromUsbmux();
                Log.Debug("adb devices:{0} tryCount:{1} fromModule:{2}", json, tryCount, fromModule);
                // 有时候返回的是"* daemon not running. starting it now on port 5037 *\n* daemon started successfully *\nList of devices attached \n\nerror: device not found"
                if (json.ContainsEx("[ADBDeviceList]"))
                {
                    // Removes the daemon start-up banner lines and the marker, turns real newlines
                    // into commas and deletes literal backslash-n pairs, so the remaining
                    // per-device lines can be wrapped in braces and parsed as one object.
                    json = json.Replace("* daemon not running. starting it now on port 5037 *", "")
                           .Replace("* daemon started successfully *", "")
                               .Replace("[ADBDeviceList]", "")
                               .Replace("\n", ",")
                               .Replace("\\n", "");
                    if (json.IsNotEmpty())
                    {
                        json = "{" + json + "}";
                    }

                    // An empty string is never parsed; it yields an empty object, which separates
                    // "adb answered with no devices" from the null of a failed query.
                    devices = json.IsNotEmpty() ? JsonParser.ParseString(json) : new JsonObject();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetAdbDevicesFunAsync");
            }
            return devices;
        }

        /// <summary>
        /// True when every Android entry in the list has its DeviceID as a key in b. A list with no
        /// Android entries gives 0 &gt;= 0, which is true, and an exception is logged and gives
        /// false.
        /// </summary>
        private bool compareAdbDevicesResult(List<USBDevice> a, JsonObject b)
        {
            try
            {
                int adbCount = 0;
                int c = 0;
                foreach (var item in a)
                {
                    if (item.DeviceType == DeviceType.Android)
                    {
                        c++;
                        if (b.ContainsKey(item.DeviceID)) adbCount++;
                    }
                }
                return adbCount >= c;
            }
            catch (Exception e)
            {
                Log.Warning(e, "compareAdbDevicesResult");
            }
            return false;
        }

        /// <summary>
        /// 比较是否全部一致
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static bool compareAdbDevicesResult(NSDictionary[] a, JsonObject b)
        {
            // Same test applied to raw native dictionaries: an entry counts only when it has a
            // non-empty serial and its product name does not compare equal to KAppleProductName.
            try
            {
                int adbCount = 0;
                int c = 0;
                for (uint i = 0; i < a.Length; i++)
                {
                    var info = a[i];
                    var productName = info.ValueForKey(new NSString("ProductName")).ToString();
                    // SerialNumber is optional, so a missing key yields an empty udid and the
                    // entry is skipped; embedded newlines are removed so the serial can match
                    // adb's keys.
                    var udid = info.ContainsKey(new NSString("SerialNumber")) ? info.ValueForKey(new NSString("SerialNumber")).ToString().Replace("\n", "") : "";
                    bool isapple = productName.Compare(KAppleProductName);
                    if (udid.IsNotEmpty() && !isapple)
                    {
                        c++;
                        if (b.ContainsKey(udid)) adbCount++;
                    }
                }
                return adbCount >= c;
            }
            catch (Exception e)
            {
                Log.Warning(e, "compareAdbDevicesResult");
            }
            return false;
        }

        /// <summary>
        /// Opens the native library, resolves CFArrayCreate by name, calls it with no arguments and
        /// reads the returned handle as an array of NSDictionary before handing it to the static
        /// overload. A failure at any step leaves the empty list. The autorelease pool drains
        /// objects made during the call when the using block ends.
        /// </summary>
        private List<USBDevice> get_usb_devices(bool query_android, bool query_idevice, string fromModule)
        {
            var retList = new List<USBDevice>();
            try
            {
                using (var p = new NSAutoreleasePool())
                {
                    var handle = ObjCRuntime.Dlfcn.dlopen(quameVik.Constants.CoreFoundationLibrary, 0);
                    if (handle != IntPtr.Zero)
                    {
                        var CFArrayCreateSymbol = ObjCRuntime.Dlfcn.dlsym(handle, "CFArrayCreate");
                        if (CFArrayCreateSymbol != IntPtr.Zero)
                        {
                            var CFArrayCreate = Marshal.GetDelegateForFunctionPointer<CFArrayCreateFunctionPtr>(CFArrayCreateSymbol);
                            if (CFArrayCreate != null)
                            {
                                IntPtr usbdevicesPtr = CFArrayCreate();
                                if (usbdevicesPtr != IntPtr.Zero)
                                {
                                    var usbdevices = NSArray.ArrayFromHandle<NSDictionary>(usbdevicesPtr);
                                    if (usbdevices != null)
                                    {
                                        retList = get_usb_devices(usbdevices, query_android, query_idevice, fromModule + "_get_usb_devices");
                                    }
                                }
                            }
                        }
                        // The handle is closed whenever dlopen succeeded, even when symbol lookup
                        // or the call found nothing.
                        ObjCRuntime.Dlfcn.dlclose(handle);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "DeviceMonitor");
            }
            return retList;
        }

        /// <summary>
        /// Entries without a serial, or whose DeviceName contains "Hub", are dropped. iDevice
        /// entries are always kept. An Android entry is kept only when its product name contains a
        /// value from AirConfig.Shares.AndroidVendors, and the first match sets Manufacturer to
        /// that entry's key; for example, with map {"VendorA":"ProdA"}, product "ProdA Phone" gets
        /// Manufacturer "VendorA". Exceptions are logged and return whatever was collected so far.
        /// </summary>
        private static List<USBDevice> get_usb_devices(NSDictionary[] usbdevices, bool query_android, bool query_idevice, string fromModule)
        {
            var retList = new List<USBDevice>();
            try
            {
                Log.Debug("get_usb_devices:{0} fromModule:{1}", usbdevices, fromModule);
                if (usbdevices.Length > 0)
                {
                    JsonObject androidVendors = AirConfig.Shares.AndroidVendors;
                    for (uint i = 0; i < usbdevices.Length; i++)
                    {
                        var info = usbdevices[i];
                        var productName = info.ValueForKey(new NSString("ProductName")).ToString();
                        var vendorName = info.ValueForKey(new NSString("VendorName")).ToString();
                        var udid = info.ContainsKey(new NSString("SerialNumber")) ? info.ValueForKey(new NSString("SerialNumber")).ToString().Replace("\n", "") : "";
                        var deviceName = info.ValueForKey(new NSString("DeviceName")).ToString();
                        bool isapple = productName.Compare(KAppleProductName);
                        if (udid.IsNotEmpty() && !deviceName.ContainsEx("Hub"))
                        {
                            Log.Information("usb device id:{0} product:{1} vendor:{2}", udid, productName, vendorName);
                            var device = new USBDevice(udid)
                            {
                                DeviceName = deviceName,
                                DeviceType = (isapple ? DeviceType.iDevice : DeviceType.Android)
                            };
                            if (device.DeviceType == DeviceType.Android)
                            {
                                foreach (var vendor in androidVendors)
                                {
                                    if (productName.ContainsEx(vendor.Value.ToString()))
                                    {
                                        device.Manufacturer = vendor.Key;
                                        retList.Add(device);
                                        break;
                                    }
                                }
                                // continue skips the general Add below, so an Android entry is
                                // added once when a vendor matched and not at all otherwise.
                                continue;
                            }
                            retList.Add(device);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetUsbDevices");
            }
            return retList;
        }

        /// <summary>
        /// True when no entry has both a non-empty serial and a product name other than
        /// KAppleProductName; an empty array gives true.
        /// </summary>
        private Boolean isOnlyAppleConnected(NSDictionary[] usbdevices)
        {
            bool bOtherFound = false;
            for (uint i = 0; i < usbdevices.Length; i++)
            {
                var info = usbdevices[i];
                var productName = info.ValueForKey(new NSString("ProductName")).ToString();
                var udid = info.ContainsKey(new NSString("SerialNumber")) ? info.ValueForKey(new NSString("SerialNumber")).ToString().Replace("\n", "") : "";

                if (udid.IsNotEmpty() && !productName.Compare(KAppleProductName))
                {
                    bOtherFound = true;
                    break;
                }
            }
            return !bOtherFound;
        }

        /// <summary>
        /// Builds the current device list, sets each Android device's ConnectError from the adb map
        /// and compares each result with the cache by ID, ignoring case. A device that is new, or
        /// whose ConnectError changed, is reinserted and reported as connected; an unchanged one is
        /// only logged. A null map, as devicesFind passes, marks every Android device
        /// kAMDNotTrustError.
        /// </summary>
        private static void get_usb_devices_from_ios(NSDictionary[] usbdevices, JsonObject ConnecedDevices)
        {
            try
            {
                var oldUsbDevices = get_usb_devices(usbdevices, true, true, "devicesFind");
                foreach (var aitem in oldUsbDevices)
                {
                    if (aitem.DeviceType == DeviceType.Android)
                    {
                        if (ConnecedDevices?.ContainsKey(aitem.DeviceID) == true)
                        {
                            // The adb state text for the serial decides: a value containing
                            // "device" gives kAMDSuccess, and a value such as "unauthorized" gives
                            // kAMDNotTrustError.
                            aitem.ConnectError = ObjectExtension.ContainsEx(ObjectExtension.GetString(ConnecedDevices, aitem.DeviceID, false), "device") ? kAMDError.kAMDSuccess : kAMDError.kAMDNotTrustError;
                        }
                        else
                        {
                            aitem.ConnectError = kAMDError.kAMDNotTrustError;
                        }
                    }
                    // The null-conditional on aa skips null entries, so they never match; == true
                    // turns a null result into a non-match.
                    USBDevice oldUsbDevice = allUSBDevices.Find(aa => aa?.DeviceID.Compare(aitem.DeviceID, StringComparison.OrdinalIgnoreCase) == true);
                    if (oldUsbDevice == null || oldUsbDevice.ConnectError != aitem.ConnectError)
                    {
                        inserToDevice(aitem);
                        usbDeviceAttached?.Invoke(new USBDeviceConnectEventArgs { Connected = true, Device = aitem });
                    }
                    else
                    {
                        Log.Debug("adb found id:{0} attached id:{1}", oldUsbDevice?.ConnectError, aitem.ConnectError);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "GetUsbDevicesFromIOs");
            }            
        }

        /// <summary>
        /// Removes existing entries with the same ID before inserting, so this insert leaves a
        /// single entry for that ID. The new item ends up at index 0 on either branch, which puts
        /// the most recent device first.
        /// </summary>
        private static void inserToDevice(USBDevice item)
        {
            try
            {
                //添加前首先删除
                removeUsbDevice(item);
                //优先显示Android
                if (allUSBDevices.Count > 0)
                {
                    allUSBDevices.Insert(0, item);
                }
                else
                {
                    allUSBDevices.Add(item);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "inserToDevice");
            }
        }

        /// <summary>
        /// Removes every entry whose DeviceID matches ignoring case; an exception here is logged,
        /// not thrown.
        /// </summary>
        private static void removeUsbDevice(USBDevice item)
        {
            try
            {
                allUSBDevices.RemoveAll(aa => aa.DeviceID.Compare(item.DeviceID, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "removeUsbDevice");
            }
        }

        /// <summary>
        /// Native notification callback; info is read as an array of device dictionaries.
        /// Exceptions are caught and logged here so they do not propagate into the native caller.
        /// Android devices found this way get kAMDNotTrustError, because no adb map is passed.
        /// </summary>
        private void devicesFind(IntPtr info)
        {
            Log.Debug("devicesFind");
            if (info != IntPtr.Zero)
            {
                try
                {
                    var usbdevices = NSArray.ArrayFromHandle<NSDictionary>(info);
                    get_usb_devices_from_ios(usbdevices, null);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "devicesFind_error");
                }


            }
        }

        /// <summary>
        /// The info pointer is not read; instead the device list is queried again, and each cached
        /// device whose ID is absent from it (ignoring case) is removed and reported with Connected
        /// false.
        /// </summary>
        private void devicesLost(IntPtr info)
        {
            Log.Debug("devicesLost");
            try
            {
                string fromModule = "devicesLost";
                var currUsbDevices = get_usb_devices(false, true, fromModule);
                // FindAll and ToArray build a separate array first, so removeUsbDevice can change
                // allUSBDevices while the loop walks this array.
                USBDevice[] find_devices = allUSBDevices.FindAll(aa => aa != null && !currUsbDevices.Exists(bb => bb != null && bb.DeviceID.Compare(aa.DeviceID, StringComparison.OrdinalIgnoreCase)))?.ToArray();
                if (find_devices?.Length > 0)
                {
                    foreach (var item in find_devices)
                    {
                        //重新查询,移除设备
                        Log.Debug($"usb_remove_{item.DeviceID}");
                        removeUsbDevice(item);
                        usbDeviceAttached?.Invoke(new USBDeviceConnectEventArgs { Connected = false, Device = item });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "devicesLost");
            }
        }
        #endregion

        public void ReadAndroidProduct(string filePath)
        {
        }

        /// <summary>
        /// 开始监听USB设备
        /// </summary>
        /// <param name="action"></param>
        [MTAThread]
        public void Start(Action<USBDeviceConnectEventArgs> action)
        {
            // Later calls return at once, so the callback passed first stays in use and
            // deviceMonitor runs only once.
            if (_HasStarted) return;
            _HasStarted = true;
            usbDeviceAttached = action;
            deviceMonitor();
        }

        /// <summary>
        /// 获取adb devices，筛选出ios设备，Android设备
        /// </summary>
        private void deviceMonitor()
        {
            // Initial scan: replaces the cache with the current devices and sets Android
            // ConnectError from one adb query. Only Android devices are reported here; iDevices
            // enter the cache without an event. Notification registration is then queued on the
            // main thread.
            try
            {
                using (var p = new NSAutoreleasePool())
                {
                    var handle = ObjCRuntime.Dlfcn.dlopen(quameVik.Constants.CoreFoundationLibrary, 0);
                    if (handle != IntPtr.Zero)
                    {
                        var CFArrayCreateSymbol = ObjCRuntime.Dlfcn.dlsym(handle, "CFArrayCreate");
                        if (CFArrayCreateSymbol != IntPtr.Zero)
                        {
                            var CFArrayCreate = Marshal.GetDelegateForFunctionPointer<CFArrayCreateFunctionPtr>(CFArrayCreateSymbol);
                            if (CFArrayCreate != null)
                            {
                                IntPtr usbdevicesPtr = CFArrayCreate();
                                if (usbdevicesPtr != IntPtr.Zero)
                                {
                                    // Assigns the backing field directly, discarding any entries
                                    // cached before Start.
                                    _AllUSBDevices = get_usb_devices(NSArray.ArrayFromHandle<NSDictionary>(usbdevicesPtr), false, true, $"Device_Monitor");
                                    var j_devices = GetAdbDevices(0, "Device_Monitor_GetAdbDevices");
                                    foreach (var device in _AllUSBDevices)
                                    {
                                        if (device.DeviceType == DeviceType.Android)
                                        {
                                            if (j_devices?.ContainsKey(device.DeviceID) == true)
                                            {
                                                device.ConnectError = ObjectExtension.ContainsEx(ObjectExtension.GetString(j_devices, device.DeviceID, false), "device") ? kAMDError.kAMDSuccess : kAMDError.kAMDNotTrustError;
                                            }
                                            else
                                            {
                                                device.ConnectError = kAMDError.kAMDNotTrustError;
                                            }
                                            // Raised once per Android device, on the thread that
                                            // called Start.
                                            usbDeviceAttached?.Invoke(new USBDeviceConnectEventArgs { Connected = true, Device = device });
                                        }
                                    }
                                    //刷新列表
                                    refreshIosList(false);
                                }
                            }
                        }
                        // refreshIosList has only queued its work by now; the queued work opens
                        // its own handle, so closing this one does not affect it.
                        ObjCRuntime.Dlfcn.dlclose(handle);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "DeviceMonitor");
            }
            
        }

        /// <summary>
        /// 刷新ios设备列表
        /// </summary>
        private void refreshIosList(bool refreshDevices)
        {
            // BeginInvokeOnMainThread queues the local function and returns at once, so
            // registration happens later on the main thread.
            BeginInvokeOnMainThread(RefreshIosList);

            void RefreshIosList()
            {
                // Opens the library again, resolves the registration function by name and passes
                // the two delegate fields; only when refreshDevices is true is a refresh-only
                // event, with IsRefresh set and no Device, raised afterwards on a worker thread.
                IntPtr handle = ObjCRuntime.Dlfcn.dlopen(quameVik.Constants.CoreFoundationLibrary, 0);
                if (handle != IntPtr.Zero)
                {
                    var ioSymbol = ObjCRuntime.Dlfcn.dlsym(handle, "AMRestoreRegisterForDeviceNotifications");
                    if (ioSymbol != IntPtr.Zero)
                    {
                        var AMRestoreRegisterForDeviceNotifications = Marshal.GetDelegateForFunctionPointer<AMRestoreRegisterForDeviceNotificationsPtr>(ioSymbol);
                        if (AMRestoreRegisterForDeviceNotifications != null)
                        {
                            // The fields, not new delegates, are passed so the objects native code
                            // keeps pointers to stay referenced by the singleton.
                            AMRestoreRegisterForDeviceNotifications(findCallBack, lostCallback);
                        }
                    }
                    ObjCRuntime.Dlfcn.dlclose(handle);
                }
                if (refreshDevices)
                {
                    ThreadManager.Shares.Start("refreshIosList", () =>
                    {
                        usbDeviceAttached?.Invoke(new USBDeviceConnectEventArgs { IsRefresh = true });
                    });
                }
            }
        }

        /// <summary>
        /// Lazy loader: creates the Application Support folder, then reads the ini file if it
        /// exists; a missing file leaves the cache empty, so the next read tries again. The setter
        /// changes only the cache and never writes the file.
        /// </summary>
        public static string ADBIniContent
        {
            get
            {
                if (_adbIniContent.IsEmpty())
                {
                    string applicationSupportDir = Path.Combine(NSString.FromHandle(NSHomeDirectory()), quameVik.Constants.Path_ApplicationSupport);
                    string iniPath = Path.Combine(applicationSupportDir, quameVik.Constants.ADBIniFilename);
                    Folder.CreateFolder(applicationSupportDir);
                    if (File.Exists(iniPath))
                    {
                        _adbIniContent = File.ReadAllText(iniPath);
                    }
                }
                return _adbIniContent;
            }
            set => _adbIniContent = value;
        }

        public bool WriteVidToAdbIni(string vid)
        {
            return writeVidToAdbIni(vid);
        }

        /// <summary>
        /// Skips the line when it compares equal to KAppleProductName or already appears anywhere
        /// in the cached text; the check is a substring test, so "AB" is skipped when "ABC" is
        /// present. Otherwise the line plus a newline goes into the cache and is appended to the
        /// file. Returns true only after the write.
        /// </summary>
        private static bool writeVidToAdbIni(string addLine)
        {
            bool result = false;
            try
            {
                if (addLine.Compare(KAppleProductName) == false && ADBIniContent.ContainsEx(addLine) == false)
                {
                    string applicationSupportDir = Path.Combine(NSString.FromHandle(NSHomeDirectory()), quameVik.Constants.Path_ApplicationSupport);
                    string iniPath = Path.Combine(applicationSupportDir, quameVik.Constants.ADBIniFilename);
                    //FileMode.Create 加切换线程会对json文件清0
                    string writeLine = addLine + "\n";
                    ADBIniContent = ADBIniContent + writeLine;
                    // FileMode.Append creates the file if needed and writes at its end, so earlier
                    // lines are kept.
                    using (var fileStream = new FileStream(iniPath, FileMode.Append))
                    {
                        var t = Encoding.UTF8.GetBytes(writeLine);
                        fileStream.Write(t, 0, t.Length);
                        fileStream.Close();
                        result = true;
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "WriteVidToAdbIni");
            }
            return result;
        }

        /// <summary>
        /// 更新adb ini文件
        /// </summary>
        /// <param name="usbdevices"></param>
        private void updateUsbVersionVID(NSDictionary[] usbdevices)
        {
            // Appends each product name that does not compare equal to KAppleProductName and is
            // not yet in a local copy of the ini text. The copy grows on each write, so a name
            // repeated in one array is written once. Only when something was written are the cache
            // replaced and adb's server stopped with kill-server.
            try
            {
                if (usbdevices.Length > 0)
                {
                    string applicationSupportDir = Path.Combine(NSString.FromHandle(NSHomeDirectory()), quameVik.Constants.Path_ApplicationSupport);
                    string iniPath = Path.Combine(applicationSupportDir, quameVik.Constants.ADBIniFilename);
                    string newADBIniContent = ADBIniContent;
                    bool hasChanged = false;
                    //FileMode.Create 加切换线程会对json文件清0
                    using (var fileStream = new FileStream(iniPath, FileMode.Append))
                    {
                        for (uint i = 0; i < usbdevices.Length; i++)
                        {
                            var info = usbdevices[i];
                            var apid = info.ValueForKey(new NSString("ProductName")).ToString();
                            if (!apid.Compare(KAppleProductName) && newADBIniContent.ContainsEx(apid) != true)
                            {
                                string writeString = apid + "\n";
                                newADBIniContent = newADBIniContent + writeString;
                                var t = Encoding.UTF8.GetBytes(writeString);
                                fileStream.Write(t, 0, t.Length);
                                hasChanged = true;
                            }
                        }
                    }
                    if (hasChanged)
                    {
                        ADBIniContent = newADBIniContent;
                        //重启adb
                        string adbFilePath = ResourcesHelper.GetFile("resources", "Other/Android/adb");
                        // kill-server stops the running adb server; the next adb command starts a
                        // new one.
                        string adbArg = string.Format($"{adbFilePath} kill-server");
                        AirHelper.DoTask("/bin/bash", "-c", adbArg);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetUsbDevices");
            }
        }

        #region Invoke/IName

        /// <summary>
        /// Signature used for the resolved CFArrayCreate symbol: no arguments, returning a native
        /// array handle that get_usb_devices and deviceMonitor read as NSDictionary items.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr CFArrayCreateFunctionPtr();

        /// <summary>
        /// Callback type for device notifications; the single pointer is read by devicesFind as an
        /// array of device dictionaries.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void MobileDeviceNotificationCallback(IntPtr obj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void AMRestoreRegisterForDeviceNotificationsPtr(MobileDeviceNotificationCallback findCallBack, MobileDeviceNotificationCallback lostCallback);

        /// <summary>
        /// Used by GetAdbDevicesFunAsync; returning true stops further queries.
        /// </summary>
        delegate bool GetAdbDevicesActionHandler(JsonObject devices);
        #endregion

    }

    #endregion
}
