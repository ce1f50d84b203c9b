/*
 * Keeps the connection, capacity, backup and app-list state of one attached iOS device, and in
 * this part handles application bookkeeping. GetInstalledApps starts a device service, sends one
 * request whose attribute list depends on its flags, and gathers the reply batches into a
 * dictionary keyed by bundle identifier. OnAppInstalled and OnAppUninstalled keep the
 * installedApps cache in step after an install or uninstall, clear matching HouseArrest
 * connections and raise the completion events. CheckAppExist and CheckTuiAppExist search the
 * installedAppsRecord text first and fall back to the cache, so both must be filled for the checks
 * to be complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using quameVik.Device.HouseArrest;
using quameVik.Device.Services;
using quameVik.Device.Connections;
using quameVik.Device.Strings;
using quameVik.CoreFoundation;
using Newtonsoft.Json.Linq;
using Serilog;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
    {
        private object syncRoot;

        private object installLock;

        private DateTime lastConnectTime;

        /// <summary>
        /// Bundle identifiers of apps still in progress; OnAppUninstalled drops an identifier from
        /// here even when the installedApps cache has not been loaded.
        /// </summary>
        private Dictionary<string, string> pendingApps;

        /// <summary>
        /// Backing delegate for the InstallAppCallBack event; it changes only through the
        /// compare-and-swap loops in the event accessors.
        /// </summary>
        private EventHandler<InstallApplicationEventArgs> installAppCallBack;

        private Dictionary<nint, DataTransferEventArgs> transferProgress;

        private Dictionary<string, Dictionary<string, object>> appInfoCache;

        private DateTime lastTransferTime;

        public const string Unback_Dir = "_unback_";

        private int backupSocket;

        private BackupRestoreHandler backupRestoreHandler;

        private Dictionary<string, long> backupFileSizes;

        public static string mIndetify;

        public static string mWeixinDomain;

        public static string mWeixinDocument;

        private static Thread backupThread;

        private BackupRestoreEventArgs backupRestoreArgs;

        private DateTime backupStartTime;

        private long backupTotalSize;

        private double backupProgress;

        private List<string> backupFileList;

        private static Dictionary<string, string> productNameMap;

        private int buildNumber;

        private Version productVersion;

        private string productVersionText;

        private object deviceInfoLock;

        private bool isConnected;

        private bool isPaired;

        private bool isSessionStarted;

        private bool isValidated;

        private nint deviceHandle;

        private bool isJailbroken;

        private bool isActivated;

        private bool isPasswordProtected;

        private bool isDisposed;

        private int batteryLevel;

        private Dictionary<DeviceCapacityType, long> capacitySizes;

        private Dictionary<DeviceCapacityType, int> capacityCounts;

        private int capacityRetryCount;

        private iPhoneFile deviceFile;

        private PHBDeviceColorVariation colorVariation;

        private int afcSocket;

        private int afc2Socket;

        private int installProxySocket;

        private int notificationSocket;

        internal int syncSocket;

        internal int atHostSocket;

        internal int mobileBackupSocket;

        private nint afcConnection;

        private nint afc2Connection;

        private nint notificationProxy;

        private ConnectMode connectMode;

        private string connectAddress;

        private Thread atHostThread;

        private ATHostMessage atHostMessage;

        private Dictionary<int, ServiceConnection> serviceConnections;

        private Dictionary<int, nint> serviceHandles;

        /// <summary>
        /// Cache of installed apps keyed by bundle identifier. Null means the list has not been
        /// loaded, and the install, uninstall and lookup helpers treat that as "nothing known"
        /// rather than as an empty list.
        /// </summary>
        private Dictionary<string, FileSharingPackageInfo> installedApps;

        /// <summary>
        /// HouseArrest services per type; ReleaseHouseArrestConnection scans only this map, not
        /// houseArrestServicesByApp.
        /// </summary>
        private Dictionary<HouseArrestType, HouseArrestService> houseArrestServices;

        private Dictionary<string, HouseArrestService> houseArrestServicesByApp;

        private object houseArrestLock;

        private bool isLoadingApps;

        private bool isAppsLoaded;

        private bool isWeixinChecked;

        private bool isInstallRunning;

        /// <summary>
        /// Text searched by CheckAppExist and CheckTuiAppExist before the cache; it must be
        /// non-null when they run, because string.Contains is called on it directly.
        /// </summary>
        private string installedAppsRecord;

        private string deviceName;

        private string serialNumber;

        private string uniqueChipId;

        private string buildVersion;

        private string cpuArchitecture;

        private string deviceColor;

        private string deviceEnclosureColor;

        private string hardwareModel;

        private string modelNumber;

        private string regionInfo;

        private string phoneNumber;

        private string wifiAddress;

        private string bluetoothAddress;

        private string imei;

        private string deviceClass;

        private int usbPort;

        private int locationId;

        private string activationState;

        private string timeZone;

        private string firmwareVersion;

        private string basebandVersion;

        private string mobileEquipmentId;

        private static object staticLock;

        private string tempFolder;

        private string cacheFolder;

        private DateTime lastRefreshTime;

        private long transferredBytes;

        private byte[] iconData;

        private string wallpaperPath;

        private long totalBytes;

        private Thread loadAppsThread;

        private Thread capacityThread;

        private object threadLock;

        private DeviceServiceManager serviceManager;

        private iPhonePath devicePath;

        private bool isCapacityLoading;

        private bool isCapacityLoaded;

        private kAMDError lastError;

        private EventHandler connectionChanged;

        private EventHandler<InstallApplicationCompletedEventArgs> installApplicationCompleted;

        private EventHandler<UninstallApplicationCompletedEventArgs> uninstallApplicationCompleted;

        private EventHandler<DeviceCapacityArgs> capacityLoaded;

        private EventHandler disconnected;

        private string syslogFilter;

        private string syslogPath;

        private string syslogKeyword;

        private object syslogLock;

        private int screenshotSocket;

        private int diagnosticsSocket;

        private int springBoardSocket;

        private nint syslogHandle;

        public int mSocketSyslogRelay;

        private int heartbeatSocket;

        private int lockdownSocket;

        private bool isSyslogRunning;

        private object socketLock;

        private bool isReconnecting;

        private object installCallbackLock;

        /// <summary>
        /// Same library name as the DllImport attributes below, which repeat the literal rather
        /// than referring to this constant.
        /// </summary>
        public const string PathLibMobile = "libMobileDevice.dll";

        /// <summary>
        /// A delegate handed to native code has to stay reachable for as long as the native side
        /// may call it; a field like this can hold that reference.
        /// </summary>
        private DeviceInstallApplicationCallBackEx installCallback;

        public event EventHandler<InstallApplicationEventArgs> InstallAppCallBack
        {
            // Lock-free add: read the current delegate, build the combined one, and publish it
            // only if the field still holds what was read. If another thread changed it meanwhile,
            // CompareExchange returns the newer value and the loop retries with it, so no
            // concurrent subscription is lost.
            add
            {
                EventHandler<InstallApplicationEventArgs> eventHandler = this.installAppCallBack;
                EventHandler<InstallApplicationEventArgs> eventHandler2;

                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<InstallApplicationEventArgs> value2 = (EventHandler<InstallApplicationEventArgs>)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.installAppCallBack, value2, eventHandler2);
                }while (eventHandler != eventHandler2);
            }
            // Same compare-and-swap retry as add, using Delegate.Remove; removing a handler that
            // is not subscribed leaves the list unchanged.
            remove
            {
                EventHandler<InstallApplicationEventArgs> eventHandler = this.installAppCallBack;
                EventHandler<InstallApplicationEventArgs> eventHandler2;

                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<InstallApplicationEventArgs> value2 = (EventHandler<InstallApplicationEventArgs>)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.installAppCallBack, value2, eventHandler2);
                }while (eventHandler != eventHandler2);
            }
        }
        /// <summary>
        /// Cdecl import; both strings are marshalled as ANSI (LPStr), the third argument is passed
        /// by reference so native code can write a handle back, and the last two are a progress
        /// callback and a pointer-sized value.
        /// </summary>
        [DllImport("libMobileDevice.dll", EntryPoint = "do_InstallApp", CallingConvention = CallingConvention.Cdecl)]
        private static extern int InstallApp([MarshalAs(UnmanagedType.LPStr)] string p0, [MarshalAs(UnmanagedType.LPStr)] string p1, ref nint p2, DeviceInstallApplicationCallBackEx p3, nint p4);

        [DllImport("libMobileDevice.dll", EntryPoint = "IMDCopyProductVersion", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CopyProductVersion([MarshalAs(UnmanagedType.LPStr)] string p0, ref nint p1);

        /// <summary>
        /// Returns false and raises nothing when the cache is not loaded, so installs made before
        /// the first app-list load are not recorded.
        /// </summary>
        private bool OnAppInstalled(string packagePath)
        {
            if (installedApps == null)
            {
                return false;
            }
            // Package details come from the local package file at packagePath, not from the
            // device.
            FileSharingPackageInfo packageInfo = PackageInfoReader.GetPackageInfo(packagePath);
            // The stored entry reports the package's Version as its CFBundleVersion as well.
            packageInfo.CFBundleVersion = packageInfo.Version;
            packageInfo.CrackedInfo = Utility.CheckIPAFileIsCracked(packageInfo, true);
            Console.Write(packageInfo.UIFileSharingEnabled);
            // The container path is looked up on the device only when VersionNumber is at least
            // 800; below that ContainerPath keeps whatever the reader set.
            if (VersionNumber >= 800)
            {
                packageInfo.ContainerPath = GetAppContainerPath(packageInfo.Identifier);
            }
            // Indexer assignment, so reinstalling the same identifier replaces the earlier entry
            // instead of throwing.
            installedApps[packageInfo.Identifier] = packageInfo;
            if (installApplicationCompleted != null)
            {
                // The event carries this device's Identifier, with the package info as payload.
                installApplicationCompleted(this, new InstallApplicationCompletedEventArgs(true, Identifier, packageInfo));
            }
            return true;
        }

        private bool OnAppUninstalled(string bundleId)
        {
            // Done before the cache null check, so the pending entry is cleared even when the
            // method then returns false.
            if (pendingApps.ContainsKey(bundleId))
            {
                pendingApps.Remove(bundleId);
            }
            if (installedApps == null)
            {
                return false;
            }
            if (installedApps.ContainsKey(bundleId))
            {
                installedApps.Remove(bundleId);
            }
            // Runs only when the cache is loaded, as the null check above returns first.
            ReleaseHouseArrestConnection(bundleId);
            if (uninstallApplicationCompleted != null)
            {
                uninstallApplicationCompleted(this, new UninstallApplicationCompletedEventArgs(bundleId));
            }
            return true;
        }

        /// <summary>
        /// Zeroes the Connection of each HouseArrest service bound to bundleId so a stale handle is
        /// not reused for an app that is gone. Any exception, including a null map, is swallowed,
        /// so the uninstall path never fails here.
        /// </summary>
        private void ReleaseHouseArrestConnection(string bundleId)
        {
            try
            {
                foreach (HouseArrestService value in houseArrestServices.Values)
                {
                    if (value != null && value.BundleIdentifier == bundleId)
                    {
                        value.Connection = IntPtr.Zero;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 检查应用是否已安装
        /// </summary>
        /// <param name="bundleId">应用包名</param>
        /// <returns>True：已安装；False：未安装</returns>
        public bool CheckAppExist(string bundleId)
        {
            bool result = false;
            // The record is searched for a formatted entry built from bundleId; only on a miss is
            // the cache consulted, and with no cache the result stays false.
            if (this.installedAppsRecord.Contains(string.Format(StringTable.Get(136600), bundleId)))
            {
                result = true;
            }
            else if (this.installedApps != null)
            {
                if (this.installedApps.ContainsKey(bundleId))
                {
                    result = true;
                }
            }
            return result;
        }

        public bool CheckTuiAppExist()
        {
            bool result = false;
            // The SKU comes from ProductType and serves both as the value formatted into the
            // record search and as a key prefix for the cache scan.
            string stringSKU = Common.GetTuiAppSKU(ProductType);
            if (this.installedAppsRecord.Contains(string.Format(StringTable.Get(136614), stringSKU)))
            {
                result = true;
            }
            else if (this.HasAppStartingWith(stringSKU))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Stops at the first key that starts with prefix; a null or empty cache yields false.
        /// StartsWith(string) here compares culture-sensitively.
        /// </summary>
        private bool HasAppStartingWith(string prefix)
        {
            bool result = false;
            if (this.installedApps != null)
            {
                foreach (string key in this.installedApps.Keys)
                {
                    if (key.StartsWith(prefix))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Convenience overloads: each omitted flag is passed as false.
        /// </summary>
        public Dictionary<object, object> GetInstalledApps(bool loadDetail, bool loadCount)
        {
            return this.GetInstalledApps(loadDetail, loadCount, loadContainerPath: false);
        }

        public Dictionary<object, object> GetInstalledApps(bool loadDetail, bool loadCount, bool loadContainerPath)
        {
            return this.GetInstalledApps(loadDetail, loadCount, loadContainerPath, loadiTunesMetadata: false);
        }

        /// <summary>
        /// 获取手机上的App列表
        /// </summary>
        /// <param name="loadDetail">是否加载明细</param>
        /// <param name="loadCount">是否加载总数</param>
        /// <param name="loadContainerPath">是否加载文档容器路径</param>
        /// <param name="loadiTunesMetadata">是否加载iTunesMetadata.plist文件内容</param>
        /// <returns></returns>
        public Dictionary<object, object> GetInstalledApps(bool loadDetail, bool loadCount, bool loadContainerPath, bool loadiTunesMetadata)
        {
            // Start time, used only for the elapsed-time print when loadCount is set.
            DateTime now = DateTime.Now;
            int num = 0;
            // Null return means the service could not be started, which callers can tell apart
            // from an empty dictionary meaning no apps came back.
            if (!StartService(StringTable.Get(136626), ref num, false))
            {
                return null;
            }
            // dictionary is the result keyed by identifier, dictionary2 the outgoing request, and
            // dictionary3 the options nested inside it.
            Dictionary<object, object> dictionary = new Dictionary<object, object>();
            Dictionary<object, object> dictionary2 = new Dictionary<object, object>();
            Dictionary<object, object> dictionary3 = new Dictionary<object, object>();
            ArrayList arrayList = new ArrayList();
            // This attribute is always requested first because its value becomes each result key
            // below; an entry lacking it is dropped.
            arrayList.Add(StringTable.Get(136700));
            // Flags are checked in priority order and only one branch runs: loadContainerPath,
            // then loadCount, then loadiTunesMetadata, then loadDetail. For example, loadDetail
            // true with loadCount true takes only the count branch, so none of the detail
            // attributes are requested.
            if (loadContainerPath)
            {
                dictionary3.Add(StringTable.Get(136740), StringTable.Get(136774));
                arrayList.Add(StringTable.Get(136786));
            }
            else if (loadCount)
            {
                dictionary3.Add(StringTable.Get(136740), StringTable.Get(136774));
            }
            else if (loadiTunesMetadata)
            {
                arrayList.Add(StringTable.Get(136808));
            }
            else if (loadDetail)
            {
                arrayList.Add(StringTable.Get(136840));
                arrayList.Add(StringTable.Get(136876));
                arrayList.Add(StringTable.Get(136808));
            }
            else
            {
                arrayList.Add(StringTable.Get(136910));
                arrayList.Add(StringTable.Get(136938));
                arrayList.Add(StringTable.Get(136980));
                arrayList.Add(StringTable.Get(137014));
                arrayList.Add(StringTable.Get(137070));
                arrayList.Add(StringTable.Get(137082));
                arrayList.Add(StringTable.Get(137114));
                arrayList.Add(StringTable.Get(137170));
                arrayList.Add(StringTable.Get(137202));
                arrayList.Add(StringTable.Get(136740));
                arrayList.Add(StringTable.Get(137246));
                arrayList.Add(StringTable.Get(137282));
                arrayList.Add(StringTable.Get(137316));
                arrayList.Add(StringTable.Get(137348));
                arrayList.Add(StringTable.Get(137390));
                arrayList.Add(StringTable.Get(137442));
                arrayList.Add(StringTable.Get(137498));
                arrayList.Add(StringTable.Get(137548));
                arrayList.Add(StringTable.Get(136786));
                arrayList.Add(StringTable.Get(137586));
            }
            // The attribute list goes into the options, and the options go into the request beside
            // the command entry.
            dictionary3.Add(StringTable.Get(137622), arrayList);
            dictionary2.Add(StringTable.Get(137658), dictionary3);
            dictionary2.Add(StringTable.Get(136434), StringTable.Get(137688));
            // If sending fails, the loop is skipped and an empty dictionary is returned after the
            // service is stopped.
            if (this.send_message_managed(num, dictionary2))
            {
                // Replies arrive in batches. The loop stops on an empty or null message, on the
                // status matching the end value, or on any message that is not a batch with an
                // array; only a well-formed batch continues it.
                while (true)
                {
                    Dictionary<object, object> dictionary4 = (Dictionary<object, object>)this.receive_message(num);
                    if (dictionary4 == null || dictionary4.Count == 0)
                    {
                        break;
                    }
                    if (dictionary4.ContainsKey(StringTable.Get(79312)))
                    {
                        string text = dictionary4[StringTable.Get(79312)].ToString();
                        // Status values are compared case-insensitively.
                        if (string.Compare(text, StringTable.Get(137704), true) == 0)
                        {
                            break;
                        }
                        if (string.Compare(text, StringTable.Get(137724), true) == 0 && dictionary4.ContainsKey(StringTable.Get(137768)) && dictionary4 != null && dictionary4[StringTable.Get(137768)] is Array)
                        {
                            Array array = (Array)dictionary4[StringTable.Get(137768)];
                            if (array != null)
                            {
                                foreach (object item in array)
                                {
                                    // Each array item is cast straight to a dictionary; a null
                                    // item passes the check below and is skipped.
                                    Dictionary<object, object> dictionary5 = (Dictionary<object, object>)item;
                                    if (dictionary5 != null && dictionary5.ContainsKey(StringTable.Get(136700)))
                                    {
                                        string key = dictionary5[StringTable.Get(136700)].ToString();
                                        // Indexer assignment, so an identifier seen in more than
                                        // one batch keeps the last entry received.
                                        dictionary[key] = dictionary5;
                                    }
                                }
                            }
                            // Clearing the batch array and message drops their references once the
                            // entries are copied out; the copied item dictionaries stay in the
                            // result.
                            Array.Clear(array, 0, array.Length);
                            dictionary4.Clear();
                            // Pumps pending Windows messages between batches so a UI thread
                            // running this call keeps responding during long listings.
                            System.Windows.Forms.Application.DoEvents();
                            continue;
                        }
                    }
                    break;
                }
            }
            // Reached after every successful start, whether or not sending worked or the loop
            // ended early.
            StopService(ref num);
            if (loadCount)
            {
                // Debug.Print is compiled only in DEBUG builds, so release builds do not emit this
                // timing.
                Debug.Print(StringTable.Get(137794) + DateTime.Now.Subtract(now).TotalMilliseconds);
            }
            return dictionary;
        }
    }
}
