/*
 * Hosts a web page that walks the user through connecting an Android device for mirroring without
 * root. A timer polls adb and the system profiler for device serials, keeps a list of the devices
 * already shown, and pushes add, remove and state messages to the page through
 * `webViewCallWebScript`. Page actions and `Run` start a background worker that checks
 * authorization and app presence, then starts the mirror services. The worker reports progress
 * through `updateWebScript`, and `updateWebScript` also aborts both worker threads on Initital,
 * Failure and Success. `_updateState` and `_noRootParam` are shared between the UI thread, the
 * timer thread and these workers. Polling only begins once the page has finished loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;
using System.IO;
using Serilog;
using WebKit;
using Newtonsoft.Json;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Timers;
using System.Text;

namespace GarroVik
{
    [Register("BusinessUnRootController")]
    public class BusinessUnRootController : NSViewController, IBusinessItemView
    {
        /// <summary>
        /// Last state sent to the page. `refreshDevices` only runs while this is None, Initital or
        /// NotOpenUSBDebug, so the device list stays frozen during a connection attempt and after
        /// its outcome.
        /// </summary>
        NonRootStatusEnum _updateState = NonRootStatusEnum.None;
        /// <summary>
        /// Set first thing in `Dispose` so a timer tick that races disposal returns without
        /// touching the device list.
        /// </summary>
        bool _isDisposed = false;
        /// <summary>
        /// Created in `initControls` but not started there; the first start comes from
        /// `flDelegate_OnFinishedLoad` or `Active`.
        /// </summary>
        System.Timers.Timer _tmrRefresh = null;
        /// <summary>
        /// Device handed in by `Run`. `nonRootActiveHandler` uses it once, when its DeviceID equals
        /// the pending serial, then clears it.
        /// </summary>
        AirDevice _currDevice = null;
        /// <summary>
        /// Backing store for `unRootDevices`, created lazily; `Dispose` sets it to null.
        /// </summary>
        List<string> _lstUnRootDevices = null;
        /// <summary>
        /// Serializes `refreshDevices` between the timer thread and the thread started by `Run`, so
        /// the list is not edited from two threads at once.
        /// </summary>
        readonly object _refreshLock = new object();

        /// <summary>
        /// ThreadManager key for the thread that waits for the mirror to open; `updateWebScript`
        /// aborts it on terminal states.
        /// </summary>
        const string _isFinishRootKey = "StartAirMirror";
        /// <summary>
        /// ThreadManager key for the connection worker; `startAirMirrorWithoutRootThread` refuses
        /// to start a second one while it is alive.
        /// </summary>
        const string _startRootKey = "startAirMirrorWithoutRootThread";

        private bool _activated = true;
        /// <summary>
        /// The device a connection is pending for. It counts as empty when SerialNumber is empty,
        /// and `updateWebScript` clears it on Initital or Success.
        /// </summary>
        NoRootMember _noRootParam = new NoRootMember();

        /// <summary>
        /// The integer value of each member is sent to the page as "state"; the negative members
        /// are the error outcomes.
        /// </summary>
        enum NonRootStatusEnum
        {
            NotOpenUSBDebug = -1,
            Failure = -2,
            NotInstallApp = -4,

            None = 0,
            Initital = 1,
            ConnectDevice = 2,
            Success = 3
        }

		class NoRootMember
		{
            public string SerialNumber { get; set; } = "";
            public string DeviceName { get; set; } = "";
            public int LocalPort { get; set; }
            public int GlobalPort { get; set; }
            public bool UseStream { get; set; } = true;
            public bool FromAirMirror { get; set; }

            /// <summary>
            /// Only the serial decides emptiness; name, ports and flags are ignored.
            /// </summary>
            public bool IsEmpty()
			{
				return SerialNumber.IsEmpty();
			}

            public void SetValue(string sn, string name, bool useStream, int localPort, int globalPort, bool fromAirMirror)
			{
				SerialNumber = sn;
				DeviceName = name;
				UseStream = useStream;

				LocalPort = localPort;
				GlobalPort = globalPort;
				FromAirMirror = fromAirMirror;
			}

            /// <summary>
            /// Restores the same defaults as the property initializers, so a cleared instance
            /// matches a new one.
            /// </summary>
            public void SetEmpty()
			{
				SerialNumber = "";
				DeviceName = "";
                LocalPort = 0;
                GlobalPort = 0;
                UseStream = true;
                FromAirMirror = false;
			}

            public bool IsEqual(string sn)
			{
				return SerialNumber.Compare(sn);
			}
        }

        #region 初始化相关
        public BusinessUnRootController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public BusinessUnRootController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the "BusinessUnRoot" nib from the main bundle; all three constructors end in the
        /// empty `Initialize`.
        /// </summary>
        public BusinessUnRootController() : base("BusinessUnRoot", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {

        }

        public new BusinessUnRoot View
        {
            get { return (BusinessUnRoot)base.View; }
        }
        #endregion

        #region override
        /// <summary>
        /// Detaches the Elapsed handler so later ticks run no code from this controller. It also
        /// drops the device list, which `unRootDevices` would lazily recreate if touched again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _isDisposed = true;

            if(_tmrRefresh != null)
            {
                _tmrRefresh.Elapsed -= timer_Elapsed;
            }

            if(_lstUnRootDevices != null)
            {
                _lstUnRootDevices.Clear();
            }
            _lstUnRootDevices = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Order matters: `initControls` installs the frame-load delegate and creates the timer,
        /// and `initWebView` wires the page callbacks, both before `loadUrl` triggers any load
        /// events.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            using (var pool = new NSAutoreleasePool())
            {
                initControls();
                initControlActions();
                initWebView();
                loadUrl();
            }
        }
        #endregion

        #region other
        /// <summary>
        /// Runs the bundled script with the adb path and the "device" filter and strips newlines
        /// into one string. Callers wrap the result in '|' and search for "|serial|".
        /// </summary>
        string getAuthorizedSerialNumbers()
		{
			string adbPath = ResourcesHelper.GetFile("Script", "adb");
			string scriptPath = ResourcesHelper.GetFile("Script", "getSerials.sh");
			return AirHelper.DoTaskAndReturn("/bin/bash", scriptPath, adbPath, "device").Replace("\n", "");
		}

        /// <summary>
        /// Same script with the "unauthorized" filter; its result is only passed back through an
        /// out parameter.
        /// </summary>
        string getNonAuthorizedSerialNumbers()
        {
            string adbPath = ResourcesHelper.GetFile("Script", "adb");
            string scriptPath = ResourcesHelper.GetFile("Script", "getSerials.sh");
            return AirHelper.DoTaskAndReturn("/bin/bash", scriptPath, adbPath, "unauthorized").Replace("\n", "");
        }

        /// <summary>
        /// Centers the label in its superview using the text's measured width, then places the
        /// retry button 15 points to its right. For example, a superview 400 wide and text 120 wide
        /// give x = 140, so the button sits at 140 + label width + 15.
        /// </summary>
        void setlblPromptStringValue(string value)
        {
            CGRect r = lblPrompt.Superview.Frame;
            CGSize s = CGSize.Empty;

            lblPrompt.StringValue = value;
            s = lblPrompt.AttributedStringValue.Size;
            lblPrompt.SizeToFit();

            lblPrompt.SetFrameOrigin(new CGPoint((r.Width - s.Width) / 2, lblPrompt.Frame.Top).ToInt());
            btnRetry.SetFrameOrigin(new CGPoint(lblPrompt.Frame.Left + lblPrompt.Frame.Width + 15, btnRetry.Frame.Top));
        }

        /// <summary>
        /// Sizes the button to its title and positions it from the label's current frame, so it
        /// must run after `setlblPromptStringValue` has laid out the label.
        /// </summary>
        void setbtnRetryTitle(string value)
        {
            CGSize s = CGSize.Empty;

            btnRetry.Title = value;
            s = btnRetry.AttributedTitle.Size;
            btnRetry.SetFrameSize(new CGSize(s.Width, s.Height));
            btnRetry.SetFrameOrigin(new CGPoint(lblPrompt.Frame.Left + lblPrompt.Frame.Width + 15, btnRetry.Frame.Top));
        }


        void initControlActions()
        {
            btnRetry.Activated += btnRetry_Action;
        }

        void btnRetry_Action(object sender, EventArgs e)
        {
            loadUrl();
        }

        /// <summary>
        /// Starts in the "prompt visible, web view hidden" layout until the page finishes loading.
        /// Exceptions are logged, which can leave `_tmrRefresh` null; `Active` checks for that
        /// case.
        /// </summary>
        void initControls()
        {
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    var del = new tbWebFrameLoadDelegateForFeedback(false);
                    tbWebFrameLoadDelegateForFeedback delX = del;
                    webViewSOS.FrameLoadDelegate = del;
                    delX.OnProvisionalLoad += flDelegate_OnProvisionalLoad;
                    delX.OnFinishedLoad += flDelegate_OnFinishedLoad;
                    delX.OnFailedProvisionalLoad += flDelegate_OnFailedProvisionalLoad;

                    ((tbFlatButton)this.btnRetry).SetStyle(ThemeColor.Blue, ThemeColor.Blue, false, true, true);
                }
                btnRetry.Hidden = true;
                viewPrompt.Hidden = false;
                webViewSOS.Hidden = true;

                lblPrompt.TextColor = ThemeColor.GrayTextColor;
                USBDetector.ShareInstance.Begin();


                // 5 ms interval. The handler stops the timer on entry and restarts it afterwards,
                // so polling runs nearly back to back, with each pass spawning two script runs and
                // profiler calls.
                _tmrRefresh = new System.Timers.Timer(5);
                _tmrRefresh.Elapsed += timer_Elapsed;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "initControls");
            }  
        }

        /// <summary>
        /// Builds `[{id, name}]` from the serials the system profiler reports. Both adb lists are
        /// wrapped in '|' so a lookup matches whole serials: "A1|B2" becomes "|A1|B2|", which
        /// contains "|B2|" but not "|B|". Exceptions are logged and whatever was built so far is
        /// returned; the out values stay "" if the adb calls throw.
        /// </summary>
        JsonArray getNonRootDevices(out string outAuthSerials, out string outNonAuthSerials, bool addAllDevices = true)
		{
			JsonArray newitems = new JsonArray();
			outAuthSerials = "";
			outNonAuthSerials = "";

			try
			{
                string authorizedDevices = string.Format("|{0}|", getAuthorizedSerialNumbers());
                string nonAuthorizedDevices = string.Format("|{0}|", getNonAuthorizedSerialNumbers());

                string uniqueno;
                string devices = AirHelper.GetOSSystem_Profiler(out uniqueno);

                // The two arrays are parallel by index; the `i < uniquenoArr.Length` checks below
                // guard against a shorter name list.
                string[] serialArr = devices.Split('|');
                string[] uniquenoArr = uniqueno.Split('|');

                outAuthSerials = authorizedDevices;
                outNonAuthSerials = nonAuthorizedDevices;

                // Splitting an empty string yields one empty element, so without this check an
                // entry with an empty id would be added.
                if (devices.IsNotEmpty())
                {
                    //有系统反馈的设备
                    for (int i = 0; i < serialArr.Length; i++)
                    {
                        string _deviceID = serialArr[i];
                        string formatSerialNumber = string.Format("|{0}|", _deviceID);

                        JsonObject item = new JsonObject();
                        string _name = "";
                        // Authorized devices get their adb name, falling back to the profiler name
                        // at the same index when it is empty.
                        if (authorizedDevices.ContainsEx(formatSerialNumber))
                        {
                            //驱动匹配上
                            _name = AirHelper.GetAndDroidName(_deviceID);

                            if (addAllDevices)
                            {
                                if (_name.IsEmpty() && i < uniquenoArr.Length)
                                    _name = uniquenoArr[i];

                                item.Add("id", _deviceID);
                                item.Add("name", _name);
                                newitems.Add(item);

                                Console.WriteLine("getNonRootDevices->newitems.Add={0},Name={1}", _deviceID, _name);
                            }
                            else
                            {
                                // With `addAllDevices` false, authorized devices that already have
                                // the mirror service open are left out of the result.
                                if (AirHelper.HasOpenAirMirrorService(_deviceID))
                                {
                                    Console.WriteLine("getNonRootDevices->newitems.HasOpenAirMirror={0},Name={1}", _deviceID, _name);
                                }
                                else
                                {
                                    if (_name.IsEmpty() && i < uniquenoArr.Length)
                                        _name = uniquenoArr[i];

                                    item.Add("id", _deviceID);
                                    item.Add("name", _name);
                                    newitems.Add(item);

                                    Console.WriteLine("getNonRootDevices->newitems.Add={0},Name={1}", _deviceID, _name);
                                }
                            }

                        }
                        else
                        {
                            // `_name` is still empty on this path, so unauthorized or adb-unknown
                            // devices always take the profiler name.
                            if (_name.IsEmpty() && i < uniquenoArr.Length)
                                _name = uniquenoArr[i];

                            item.Add("id", _deviceID);
                            item.Add("name", _name);
                            newitems.Add(item);

                            Console.WriteLine("getNonRootDevices->newitems.Add={0},Name={1}", _deviceID, _name);
                        }
                    }
                }
            }
			catch (Exception ex)
			{
                Log.Warning(ex, "getNonRootDevices");
            }

            return newitems;
        }

        /// <summary>
        /// Stopping first keeps a slow refresh from being re-entered by this timer. The finally
        /// restarts polling only while active, so `Deactivate` during a pass ends the loop.
        /// </summary>
        void timer_Elapsed(object sender, EventArgs e)
		{
            _tmrRefresh.Stop();

            if (!_activated || _isDisposed)
                return;
			try
			{
                lock (_refreshLock) refreshDevices(true);
			}
            catch (Exception ex)
            {
                Log.Warning(ex, "timer_Elapsed");
            }
            finally
            {
                if (_activated)
                {
                    _tmrRefresh.Start();
                }
            }
        }

        /// <summary>
        /// Syncs the page's device list with what is attached. It adds newly seen devices, removes
        /// vanished ones except the pending device, resets the page to Initital when nothing is
        /// listed, and retries the pending device once it has become authorized. Callers hold
        /// `_refreshLock`.
        /// </summary>
        void refreshDevices(bool addAllDevices = false)
		{
            if (!_activated)
                return;

            if (_updateState != NonRootStatusEnum.NotOpenUSBDebug && _updateState != NonRootStatusEnum.None && _updateState != NonRootStatusEnum.Initital)
                return;

            Console.WriteLine("refreshDevices");
            string s = "";
            string authSerials;
            string nonAuthSerials;
            JsonArray nonRootArr = getNonRootDevices(out authSerials, out nonAuthSerials, addAllDevices);
            JsonArray newDevices = new JsonArray();
            foreach (var item in nonRootArr)
            {
                // The profiler is queried again for each item to confirm the device is still
                // attached; the out value `s` is discarded.
                string devices = string.Format("|{0}|", AirHelper.GetOSSystem_Profiler(out s));
                string deviceId = item.ToObject<JsonObject>().GetString("id", false);
                string deviceInfo = string.Format("|{0}|", deviceId);

                // Example: list ["A"], fresh items A and B, profiler "A|B". B is added to both the
                // list and `newDevices`; A is skipped as already known.
                if (!unRootDevices.Exists(aa => { return aa.Compare(deviceId); }) && devices.ContainsEx(deviceInfo))
				{
                    unRootDevices.Add(deviceId);
                    newDevices.Add(item);
                }
            }

            //设备删除判断
            List<string> lstRemoves = new List<string>();
            // Removals are collected first and applied after the loop because the list cannot be
            // changed while it is being enumerated.
            foreach (var arr in unRootDevices)
            {
                bool isExists = false;
                foreach (var item in nonRootArr)
                {
                    if (arr.Compare(item.ToObject<JsonObject>().GetString("id", false)))
                    {
                        isExists = true;
                        break;
                    }
                }

                // Passing false makes `removeDevices` notify the page only; the list itself is
                // pruned below from `lstRemoves`.
                if(!isExists && !arr.Compare(_noRootParam.SerialNumber) && _updateState != NonRootStatusEnum.Success)
				{
                    removeDevices(arr, false);

                    lstRemoves.Add(arr);
				}
			}
            if(lstRemoves.Count > 0)
			{
                unRootDevices.Removes(aa =>
                {
                    return lstRemoves.Exists(bb => { return bb.Compare(aa); });
                });

                // Resets the page to Initital if the pending device is among the removed ones,
                // unless it is connecting or has succeeded.
                if (!_noRootParam.IsEmpty() && lstRemoves.Exists(aa => { return aa.Compare(_noRootParam.SerialNumber); }) && _updateState != NonRootStatusEnum.Success && _updateState != NonRootStatusEnum.ConnectDevice)
                {
                    updateWebScript(NonRootStatusEnum.Initital, "refreshDevices.1");
                }
            }
            // Only one of these branches runs: send additions, or reset the page when the list is
            // empty while a device is pending, or when it is empty and no attempt is underway or
            // done.
            if(newDevices.Count > 0)
			{
                adddDevices(newDevices);
			}
            else if (!_noRootParam.IsEmpty() && unRootDevices.Count == 0)
			{
                updateWebScript(NonRootStatusEnum.Initital, "refreshDevices.2");
			}
            else if (unRootDevices.Count == 0 && _updateState != NonRootStatusEnum.Success && _updateState != NonRootStatusEnum.ConnectDevice)
            {
                updateWebScript(NonRootStatusEnum.Initital, "refreshDevices.3");
            }

            // A pending device reported as NotOpenUSBDebug is retried automatically as soon as its
            // serial shows up in the authorized list.
            if (!_noRootParam.IsEmpty() && _updateState == NonRootStatusEnum.NotOpenUSBDebug && authSerials.IsNotEmpty())
            {
                string devices = string.Format("|{0}|", _noRootParam.SerialNumber);
                if(authSerials.ContainsEx(devices))
				{
                    startAirMirrorWithoutRootThread(_noRootParam.SerialNumber, _noRootParam.DeviceName, true, _noRootParam.FromAirMirror, _noRootParam.LocalPort, _noRootParam.GlobalPort, _noRootParam.UseStream);
                }
            }
        }

        /// <summary>
        /// Queues a thread that checks for the mirror every ten one-second sleeps until it is open,
        /// waits about ten seconds more, then reports Success if `sn` is still the pending serial.
        /// </summary>
        void doFinish(bool useStream, string sn, string moduleName, string deviceName)
        {
            ThreadManager.ShareInstance.Add(_isFinishRootKey, () =>
            {
                bool isExists = false;

                do
                {
                    for (int fa = 0; fa < 10; fa++)
                    {
                        NSThread.SleepFor(1);
                    }

                    isExists = false;
                    if (useStream)
                    {
                        isExists = AirHelper.HasOpenStreamMirror(sn);
                    }
                    else
                    {
                        isExists = AirHelper.HasOpenAirMirror(sn, string.Empty);
                    }
                } while (!isExists);

                for (int fa = 0; fa < 10; fa++)
                {
                    NSThread.SleepFor(1);
                }
                // A device replaced meanwhile leaves `_noRootParam` pointing elsewhere, so a stale
                // thread reports nothing.
                if (_noRootParam.SerialNumber.Compare(sn))
				{
                    updateWebScript(NonRootStatusEnum.Success, moduleName, sn, deviceName);
                }
            });
        }

        /// <summary>
        /// Only one worker may run; a second call while it is alive returns without recording
        /// anything. The parameters are stored before queuing so `refreshDevices` and the page
        /// handlers see the pending device. Unauthorized leads to NotOpenUSBDebug. Authorized leads
        /// to ConnectDevice, then an app check (NotInstallApp if missing), then starting the mirror
        /// services and reporting Success or Failure after a fixed wait.
        /// </summary>
        void startAirMirrorWithoutRootThread(string sn, string name, bool isAuth, bool fromMirror = false, int localPort = 0, int globalPort = 0, bool useStream = false)
        {
            string moduleName = _startRootKey;
            string deviceName = name;

            if (ThreadManager.ShareInstance.IsAlive(_startRootKey))
            {
                Log.Information("startAirMirrorWithoutRootThread is alive");
                return;
            }

            _noRootParam.SetValue(sn, name, useStream, localPort, globalPort, fromMirror);

            ThreadManager.ShareInstance.Add(_startRootKey, () =>
            {
                // `deviceName` is initialized from `name`, so this only changes it if it was empty
                // and `name` differs, e.g. when `name` is null.
                if (deviceName.IsEmpty())
                    deviceName = name;

                if (isAuth)
                {
                    if(_noRootParam.SerialNumber.Compare(sn))
						updateWebScript(NonRootStatusEnum.ConnectDevice, moduleName, sn, deviceName);

                    // The predicate never becomes true, so this is a fixed one-second pause.
                    SpinWait.SpinUntil(() => { return false; }, 1000);
                    if (AirHelper.AndroidDeviceExistsApp(AirHelper.GarroVikSku, sn))
                    {
                        // State or pending device may have changed during the pause, for example
                        // through a page action; in that case nothing is started.
                        if (_updateState == NonRootStatusEnum.ConnectDevice && _noRootParam.IsEqual(sn))
                        {
                            // Watcher thread identical in behaviour to `doFinish`. It may report
                            // Success independently of the timed check below; a repeated Success
                            // is dropped by `updateWebScript`'s same-state check.
                            ThreadManager.ShareInstance.Add(_isFinishRootKey, () =>
                            {
                                bool isExists = false;

                                do
                                {
                                    for (int fa = 0; fa < 10; fa++)
                                    {
                                        NSThread.SleepFor(1);
                                    }

                                    isExists = false;
                                    if (useStream)
                                    {
                                        isExists = AirHelper.HasOpenStreamMirror(sn);
                                    }
                                    else
                                    {
                                        isExists = AirHelper.HasOpenAirMirror(sn, string.Empty);
                                    }
                                } while (!isExists);

                                for (int fa = 0; fa < 10; fa++)
                                {
                                    NSThread.SleepFor(1);
                                }
                                if (_noRootParam.IsEqual(sn))
								{
                                    updateWebScript(NonRootStatusEnum.Success, moduleName, sn, deviceName);
                                }
                            });

                            string apkVersion=AirHelper.GetGarroVikVersion(sn);
                            bool streamMirrorStarted = false;
                            bool airMirrorStarted = false;

                            // App versions accepted by `IsEqualOrGreaterV1092` also get the stream
                            // mirror started; older ones only the air mirror.
                            if(AirDeviceExtensions.IsEqualOrGreaterV1092(apkVersion))
							{
                                streamMirrorStarted = AirHelper.StartStreamMirrorWithoutRoot(sn);
                                airMirrorStarted = AirHelper.StartAirMirrorWithoutRoot(sn);
                            }
							else
							{
                                airMirrorStarted = AirHelper.StartAirMirrorWithoutRoot(sn);
                            }

                            // Fixed ten-second wait before judging the result from the two start
                            // flags.
                            SpinWait.SpinUntil(() => { return false; }, 10000);
							if (_noRootParam.IsEqual(sn))
							{
								if (streamMirrorStarted || airMirrorStarted)
                                {
                                    updateWebScript(NonRootStatusEnum.Success, moduleName, sn, deviceName);
                                }
                                else
                                {
                                    updateWebScript(NonRootStatusEnum.Failure, moduleName, sn, deviceName);
                                }
							}
						}
                    }
                    else
                    {
                        if(_noRootParam.IsEqual(sn))
                            updateWebScript(NonRootStatusEnum.NotInstallApp, moduleName, sn, deviceName);
                    }
                }
                else
                {
                    if (_noRootParam.IsEqual(sn))
                    {
                        updateWebScript(NonRootStatusEnum.NotOpenUSBDebug, moduleName, sn, deviceName);
                    }
                }
            }, () =>
             {
                 // Receives the captured `deviceName`, which the worker may have replaced with
                 // `name`.
                 afterstartAirMirrorWithoutRoot(deviceName);
             });
        }

        void afterstartAirMirrorWithoutRoot(string deviceName)
        {
            Log.Information("afterRoot->{0}", deviceName);
        }

        /// <summary>
        /// Uses the bundled page when it exists and the online URL is not forced. Otherwise it
        /// serializes account and environment fields compactly, encrypts them with the business
        /// key, and inserts them into the URL template with the lowercased language. A missing user
        /// puts null values in the JSON through `?.`.
        /// </summary>
        void loadUrl()
        {
            string fileName = ResourcesHelper.GetBusinessHtmlResource("nonroot.html");
            if(File.Exists(fileName) && !AirConfig.ShareInstance.UseOnlineNonRootUrl)
			{
                // Formatting with "{0}" leaves the path unchanged.
                fileName = string.Format("{0}", fileName);
                ((TBWebView)this.webViewSOS).LoadRequest(fileName);
            }
            else
			{
                JObject postValues = new JObject();
                postValues.Add("account_id", AirSocket.ShareInstance.User?.AccountId);
                postValues.Add("device_id", AirSocket.ShareInstance.DeviceID);

                postValues.Add("mac", AirCommon.GetMacAddress());
                postValues.Add("language", AirConfig.ShareInstance.CLanguageName);
                postValues.Add("app_ver", Common.GetSoftVersion(true));
                postValues.Add("os_ver", Common.GetOSVersion());
                postValues.Add("device_type", AirHelper.Biz_Device_Type);
                postValues.Add("country", AirSocket.ShareInstance.User?.Country);
                postValues.Add("email", AirSocket.ShareInstance.User?.Account);
                postValues.Add("timestamp", DateTimeHelper.CurrentUnixMilliseconds);

                var message = postValues.ToString(Formatting.None);
                message = AirHelper.GetEncryptString(message, AirCommon.Get_Business_Key);
                string requestUrl = string.Format(AirSetting.UrlNonRootHelper, AirConfig.ShareInstance.CLanguageName.ToLower(), message);
                requestUrl = WebHelper.ShareInstance.AppendBasicInfoToUrl(requestUrl);
                NSUrlRequest request = new NSUrlRequest(new NSUrl(requestUrl));
                webViewSOS.MainFrame.LoadRequest(request);
            }
        }

        /// <summary>
        /// Shows the warning prompt with a retry button. The timer is not started on this path, so
        /// no devices are polled until a load succeeds.
        /// </summary>
        void flDelegate_OnFailedProvisionalLoad(object sender, EventArgs e)
        {
            try
            {
                webViewSOS.Hidden = true;
                viewPrompt.Hidden = false;

                btnRetry.Hidden = false;
                imgIcon.Image = ResourcesHelper.GetImage("warn.png");

                setlblPromptStringValue(ResourcesHelper.GetString("Feedback_LoadFail"));
                setbtnRetryTitle(ResourcesHelper.GetString("Common_Retry"));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FeedbackController.flDelegate_OnFailedProvisionalLoad");
            }
        }

        /// <summary>
        /// Removing each handler before adding it keeps a repeated call from subscribing twice.
        /// </summary>
        void initWebView()
        {
            try
            {
                TBWebView w = webViewSOS as TBWebView;
                w.TriggerPageLoadedEventHandler -= triggerPageLoaded;
                w.TriggerPageLoadedEventHandler += triggerPageLoaded;

                w.NonRootActiveHandler -= nonRootActiveHandler;
                w.NonRootActiveHandler += nonRootActiveHandler;

                w.TriggerActiveHandler -= triggerActiveHandler;
                w.TriggerActiveHandler += triggerActiveHandler;

                w.TriggerNavigatingEventHandler -= triggerNavigatingEventHandler;
                w.TriggerNavigatingEventHandler += triggerNavigatingEventHandler;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Feedback.initWebView");
            }
        }

        /// <summary>
        /// Initializes the page environment on the first load of the "NonRoot" module, always with
        /// a device count of 0; devices arrive later through the add messages.
        /// </summary>
        void triggerPageLoaded(PageLoadedEventArgs args)
        {
            if (args.Module.Compare("NonRoot") && args.IsInit)
            {
                JObject obj = new JObject();
                obj.Add("isBiz", "1");
                obj.Add("lang", AirConfig.ShareInstance.CLanguageName);
                obj.Add("deviceCount", 0);
                string json = obj.ToString();

                webViewCallWebScript("Common_initEnv", json);
            }
        }

        /// <summary>
        /// Re-invokes itself on the main thread when called from a worker or the timer thread, so
        /// the call runs asynchronously there. Calls the page's "PC_API" function with the method
        /// name and JSON, and skips the call if either is empty.
        /// </summary>
        void webViewCallWebScript(string method, string json)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() => { webViewCallWebScript(method, json); });
                return;
            }
            Console.WriteLine("----->webViewCallWebScript:{0},{1}", method, json);

            if (!string.IsNullOrEmpty(method)
                && !string.IsNullOrEmpty(json))
            {
                ((TBWebView)webViewSOS).CallWebScriptMethod(
                "PC_API", new NSObject[] {
                    (NSString)method,
                    (NSString)json
                });
            }
        }

        /// <summary>
        /// Only operation "17" is handled; it opens the feedback window.
        /// </summary>
        void triggerActiveHandler(string operation, JToken args)
        {
            if (operation.Compare("17"))
            {
                AppDelegate.ShareDelegate.ShowFeedback();
            }
        }
        List<string> unRootDevices
        {
            get
            {
                if (_lstUnRootDevices == null)
                    _lstUnRootDevices = new List<string>();

                return _lstUnRootDevices;
            }
        }

        /// <summary>
        /// Page actions: "1" drops the pending device and resets the page; "2" kills adb first and
        /// then shares the "4" path; "5" resets the page. Other operations are ignored.
        /// </summary>
        void nonRootActiveHandler(string operation, JToken args)
        {
            if (operation.Compare("1"))
            {
                removeDevices(_noRootParam.SerialNumber);
                updateWebScript(NonRootStatusEnum.Initital, "nonRootActiveHandler");

            }
            else if (operation.Compare("4") || operation.Compare("2"))
            {
                if (operation.Compare("2"))
                {
                    AirHelper.KillAdb();
                }

                string sn = args.ToObject<JObject>().GetValue("deviceId").ToString();
                string deviceName = args.ToObject<JObject>().GetValue("deviceName").ToString();

                // Authorization is checked again here, so the worker gets current adb state rather
                // than what the last poll saw.
                string authorizedDevices = string.Format("|{0}|", getAuthorizedSerialNumbers());
                string devices = string.Format("|{0}|", sn);

                bool useStream = AirConfig.ShareInstance.AllowUseStream;
                // When `Run` supplied this device, its own stream capability overrides the config
                // setting. The serial chosen on the page is then written back to the device and
                // the reference is released.
                if(_currDevice != null && _currDevice.DeviceID.Compare(_noRootParam.SerialNumber))
				{
                    useStream = _currDevice.CanUseStream();
                    _currDevice.AirMirror.SerialNumber = sn;
                    _currDevice = null;
                }

                // Pending values from `Run` (ports, FromAirMirror) are kept; only an empty pending
                // slot is seeded, with zero ports and FromAirMirror false.
                if (_noRootParam.IsEmpty())
				{
                    _noRootParam.SetValue(sn, deviceName, useStream, 0, 0, false);
                }

                startAirMirrorWithoutRootThread(sn, deviceName, authorizedDevices.ContainsEx(devices), _noRootParam.FromAirMirror, _noRootParam.LocalPort, _noRootParam.GlobalPort, _noRootParam.UseStream);
            }
            else if (operation.Compare("5"))
            {
                updateWebScript(NonRootStatusEnum.Initital, "nonRootActiveHandler");
            }
        }

        /// <summary>
        /// Opens the decoded URL, with the basic info appended, in the default browser; empty
        /// arguments are ignored.
        /// </summary>
        void triggerNavigatingEventHandler(string args)
        {
            Console.WriteLine("triggerNavigatingEventHandler");

            if (!args.IsEmpty())
            {
                string url = WebHelper.ShareInstance.UrlDecode(args);
                url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url);
                NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(url));
            }
        }

        /// <summary>
        /// The first successful load reveals the page and starts device polling.
        /// </summary>
        void flDelegate_OnFinishedLoad(object sender, EventArgs e)
        {
            webViewSOS.Hidden = false;
            viewPrompt.Hidden = true;
            _tmrRefresh.Start();
        }

        /// <summary>
        /// Shows the loading prompt and hides the retry button while a load is in progress.
        /// </summary>
        void flDelegate_OnProvisionalLoad(object sender, EventArgs e)
        {
            try
            {
                viewPrompt.Hidden = false;
                webViewSOS.Hidden = true;
                btnRetry.Hidden = true;
                imgIcon.Image = ResourcesHelper.GetImage(AirHelper.GarroVikIconFileName);
                setlblPromptStringValue(ResourcesHelper.GetString("Feedback_Loading"));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FeedbackController.flDelegate_OnProvisionalLoad");
            }
        }

        /// <summary>
        /// Sends `{"deviceId","deviceName","state"}` to the page; for example Success yields
        /// `"state":3`. Repeats of the current state are dropped except Initital, which always goes
        /// through. Initital and Success also clear the pending device. Initital, Failure and
        /// Success abort both worker threads, including when called from inside one of them.
        /// </summary>
        void updateWebScript(NonRootStatusEnum state, string fromModule = "", string deviceId = "", string deviceName = "")
        {
            Console.WriteLine("updateWebScript--->deviceId={0},deviceName={1},state={2},fromModule={3}", deviceId, deviceName, state, fromModule);
            if (_updateState == state && state != NonRootStatusEnum.Initital)
            {
                return;
            }

            if (state == NonRootStatusEnum.Initital || state == NonRootStatusEnum.Success)
                _noRootParam.SetEmpty();

            JObject obj = new JObject();
            obj.Add("deviceId", deviceId);
            obj.Add("deviceName", deviceName);
            obj.Add("state", (int)state);
            string json = obj.ToString(Formatting.None);

            // Recorded before the script call, which may be deferred to the main thread, so other
            // threads see the new state immediately.
            _updateState = state;
            webViewCallWebScript("NonRoot_updateState", json);

            if (state == NonRootStatusEnum.Initital
                || state == NonRootStatusEnum.Failure
                || state == NonRootStatusEnum.Success)
            {
                ThreadManager.ShareInstance.Abort(_startRootKey);
                ThreadManager.ShareInstance.Abort(_isFinishRootKey);
            }

            Console.WriteLine("updateWebScript--->{0}", state);
        }

        /// <summary>
        /// Wraps the array as `{"devices":[...]}` for the page.
        /// </summary>
        void adddDevices(JsonArray devices)
        {
            JsonObject obj = new JsonObject();
            obj.Add("devices", devices);

            string json = obj.SaveString();
            webViewCallWebScript("NonRoot_addDevices", json);
        }

        void removeDevices(JArray devices)
        {
            JObject obj = new JObject();
            obj.Add("ids", devices);

            string json = obj.ToString(Formatting.None);
            webViewCallWebScript("NonRoot_removeDevices", json);
        }

        /// <summary>
        /// When `remove` is true, drops entries equal to the pending serial from the tracked list.
        /// The page is told to remove `deviceId` in either case.
        /// </summary>
        void removeDevices(string deviceId, bool remove = true)
        {
            if (remove)
            {
                unRootDevices.Removes(aa =>
                {
                    return aa.Compare(_noRootParam.SerialNumber);
                });
            }

            JArray arr = new JArray();
            arr.Add(deviceId);
            JObject obj = new JObject();
            obj.Add("ids", arr);

            string json = obj.ToString(Formatting.None);
            webViewCallWebScript("NonRoot_removeDevices", json);
        }
        #endregion

        #region IBusinessItemView
        /// <summary>
        /// Resumes polling; the timer stays null if `initControls` failed before creating it.
        /// </summary>
        public void Active(ICWindowEventArgs e)
        {
            _activated = true;
            if (_tmrRefresh != null)
            {
                _tmrRefresh.Start();
            }
        }

        /// <summary>
        /// A tick already running sees `_activated` false in its finally block and does not restart
        /// the timer.
        /// </summary>
        public void Deactivate(ICWindowEventArgs e)
        {
            _activated = false;
            if (_tmrRefresh != null)
            {
                _tmrRefresh.Stop();
            }
        }

        /// <summary>
        /// Entry point for a device chosen elsewhere. The Initital reset clears `_noRootParam`, so
        /// the pending values must be set after it, with FromAirMirror true. A background thread
        /// then refreshes the list and starts a connection only if the serial is listed and the
        /// state is still Initital or None.
        /// </summary>
        public void Run(AirDevice device, string deviceName, int localPort, int globalPort, bool useStream)
        {
            string sn = device.AirMirror.SerialNumber;
            string idm = device.DeviceID;
            _currDevice = device;

            updateWebScript(NonRootStatusEnum.Initital, "Run");

            _noRootParam.SetValue(sn, deviceName, useStream, localPort, globalPort, true);

            ThreadManager.ShareInstance.Start("Run", () =>
            {
                bool listed;
                // Membership is read inside the lock so the list cannot change between the refresh
                // and the check.
                lock (_refreshLock) { refreshDevices(true); listed = unRootDevices.Contains(sn); }
                if (listed)
                {
                    if (_updateState == NonRootStatusEnum.Initital || _updateState == NonRootStatusEnum.None)
                    {
                        string authorizedDevices = string.Format("|{0}|", getAuthorizedSerialNumbers());
                        string devices = string.Format("|{0}|", sn);

                        startAirMirrorWithoutRootThread(sn, deviceName, authorizedDevices.ContainsEx(devices), true, localPort, globalPort, useStream);
                    }
                }

            });
        }

        public void SendAction(string actionName, params object[] args)
        {

        }
        #endregion

        #region Outlets
        [Outlet]
        NSButton btnRetry { get; set; }

        [Outlet]
        NSImageView imgIcon { get; set; }

        [Outlet]
        NSTextField lblPrompt { get; set; }

        [Outlet]
        NSView viewPrompt { get; set; }

        [Outlet]
        WebView webViewSOS { get; set; }

        /// <summary>
        /// Disposes each outlet and nulls it so a second call skips what is already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnRetry != null)
            {
                btnRetry.Dispose();
                btnRetry = null;
            }

            if (imgIcon != null)
            {
                imgIcon.Dispose();
                imgIcon = null;
            }

            if (lblPrompt != null)
            {
                lblPrompt.Dispose();
                lblPrompt = null;
            }

            if (viewPrompt != null)
            {
                viewPrompt.Dispose();
                viewPrompt = null;
            }

            if (webViewSOS != null)
            {
                webViewSOS.Dispose();
                webViewSOS = null;
            }
        }
        #endregion
    }
}
