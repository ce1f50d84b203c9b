/*
 * Re-links a device over WAN, sends app notifications, loads and refreshes the Biz and RS device
 * lists, and logs the user out. LinkWan holds the device's link lock while it closes the old pipe,
 * gets an address unless the device is remote-support, builds the data URL, opens a new pipe and
 * authorizes with login. Every outcome is reported through OnCallBack, which stamps the device,
 * fires the CallBack event and posts to EventBus. Device lists come from QueryAllDevices (paged)
 * or GetNormalDevices and are stored in BizDevices or RSDevices before DeviceChanged is raised.
 * StartUpdateTimer repeats this load on a timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using GarroVik.com.GarroVik.BusHelper.Exceptions;
using Serilog;
using WebSocket4Net;

namespace GarroVik
{
    public partial class AirSocket : Foundation.NSObject
    {
        /// <summary>
        /// Callers must have a logged-in biz user and a live device; otherwise the method only logs
        /// and leaves both WAN counters alone. AddWANLockNum runs before waiting on the lock.
        /// AddTryLinkWANCount runs after it whether the attempt succeeds, fails or throws an
        /// ordinary exception. A thread abort skips it, because that exception is raised again when
        /// its empty catch block ends.
        /// </summary>
        public void LinkWan(AirDevice dev, string fromModule)
        {
            if (m_bizUser == null || dev == null || !(dev.IsAlive))
            {
                Log.Information("LinkWan {fromModule}.", fromModule);
                return;
            }
            Log.Information("LinkWan {fromModule}.", dev.Info, DateTime.Now, fromModule);
            try
            {
                dev.AddWANLockNum();
                // The per-device lock keeps two link attempts on one device from interleaving, and
                // no work is done unless CheckTryLinkWANCount returns true.
                lock (dev.LockLinkWAN)
                {
                    if (dev.CheckTryLinkWANCount())
                    {
                        // The old pipe is closed before either branch builds a new one.
                        dev.PipeWebSocket.Close("LinkWan", true);

                        // Remote-support devices skip the address lookup and go straight to Reset
                        // and CreateDevicePipe.
                        if (dev.IsRemoteSupport)
                        {
                            dev.PipeWebSocket.Reset();
                            dev.PipeWebSocket.CreateDevicePipe(fromModule + "&LinkWan", AirDeviceStatus.Wan);
                        }
                        else
                        {
                            JsonObject jrt = AirHelper.GetLBDataAddress(dev.DeviceID);
                            // A reply carrying a code key is treated as a failure. Its code is
                            // offset into LinkState and the raw reply is passed on in the
                            // notification.
                            if (jrt.ContainsKey(CommonKeys.code))
                            {
                                // Worked number: a reply code of 5 gives -1341000 + 5 = -1340995
                                // as the link state.
                                dev.LinkState = (LinkDeviceStateEnum)(-1341000 + jrt.GetInt(CommonKeys.code));
                                OnCallBack(AirMsgType.DeviceGetSocketAddressFaild, JsonParser.SaveString(jrt), dev);
                            }
                            else
                            {
                                AirLBSData lbsData = AirLBSData.Convert(jrt, false);
                                // A null from AirLBSData.Convert means the reply could not be
                                // read. The device is then marked ParseDataAddressFailed and no
                                // pipe is created.
                                if (lbsData == null)
                                {
                                    dev.LinkState = LinkDeviceStateEnum.ParseDataAddressFailed;
                                    OnCallBack(AirMsgType.DeviceCanNotAnalysisData, dev);
                                }
                                else
                                {
                                    dev.LBSData = lbsData;
                                    // The fragment begins with '&', and AppendBasicInfoToUrl then
                                    // adds the common parameters to it.
                                    dev.LBSData.RealDataUrl = string.Format("&push=1&lbs={0}&hwid={1}&channeltoken={2}&softversion={3}&devicetype={4}&accountid={5}", lbsData.WssUrl, dev.DeviceID, dev.ChannelToken, Common.GetSoftVersion(true), AirHelper.Biz_Device_Type, AirSocket.Shares.Biz_DeviceID);
                                    dev.LBSData.RealDataUrl = WebHelper.Shares.AppendBasicInfoToUrl(dev.LBSData.RealDataUrl, true, true);
                                    Log.Debug("dev.DeviceID = {DeviceID}, dev.LBSData.WssUrl = {WssUrl}", dev.DeviceID, dev.LBSData.WssUrl);
                                    // Reset must come before CreateDevicePipe, which is the same
                                    // order the remote-support branch uses.
                                    dev.PipeWebSocket.Reset();
                                    dev.PipeWebSocket.CreateDevicePipe(fromModule + "&LinkWan", AirDeviceStatus.Wan);
                                    // Listeners hear that the pipe is connecting before
                                    // authorization runs, so a later failure shows up only in
                                    // LinkState.
                                    OnCallBack(AirMsgType.DevicePipeConnecting, dev); // 设备 WAN 连接请求以发送
                                    // err stays 0 when LBSBitData already exists, so login runs
                                    // only when it is missing.
                                    int err = 0; // Authorize
                                    if (dev.LBSBitData == null)
                                        err = login(dev);
                                    // If login leaves LBSBitData null, err is offset into
                                    // LinkState. For example, err 3 gives -1342000 + 3 = -1341997,
                                    // and err 0 gives -1342000.
                                    if (dev.LBSBitData == null)
                                        dev.LinkState = (LinkDeviceStateEnum)(-1342000 + err);
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                dev.LinkState = LinkDeviceStateEnum.Exception;
                Log.Warning(e, "LinkWan Exception");
            }
            dev.AddTryLinkWANCount();
        }

        #region OnCallback for App

        /// <summary>
        /// Each short overload fills the missing message, device and error with null or an empty
        /// string and forwards to the full OnCallBack.
        /// </summary>
        public void OnCallBack(AirMsgType t)
        {
            OnCallBack(t, null, null, string.Empty, "");
        }

        public void OnCallBack(AirMsgType t, AirDevice dev)
        {
            OnCallBack(t, null, dev, string.Empty);
        }

        public void OnCallBack(AirMsgType t, object msg)
        {
            OnCallBack(t, msg, null, string.Empty);
        }

        public void OnCallBack(AirMsgType t, object msg, object value)
        {
            OnCallBack(t, msg, null, "", value);
        }

        public void OnCallBack(AirMsgType t, object msg, AirDevice dev)
        {
            OnCallBack(t, msg, dev, string.Empty);
        }

        /// <summary>
        /// SwitchAccount uses this overload: a four-argument call with a null device and null error
        /// puts the flag in Value.
        /// </summary>
        public void OnCallBack(AirMsgType t, AirDevice dev, string err, object value)
        {
            OnCallBack(t, null, dev, err, value);
        }
        /// <summary>
        /// 发送通知
        /// </summary>
        /// <param name="t"></param>
        /// <param name="msg"></param>
        /// <param name="dev"></param>
        /// <param name="err"></param>
        public void OnCallBack(AirMsgType t, object msg, AirDevice dev, string err, object value = null, string callFrom = "")
        {
            // The device's LastMsgType is set before dispatch, so handlers already see the new
            // type. CallBack subscribers run first and EventBus gets the same event object
            // afterwards. An exception thrown by a CallBack handler is logged here, and the
            // EventBus post for that event is then skipped.
            try
            {
                if (dev != null)
                {
                    dev.LastMsgType = t;
                }
                AirEventArgs e = new AirEventArgs(t, msg, dev, err);
                e.Value = value;
                e.CallFrom = callFrom;
                if (CallBack != null)
                {
                    CallBack(this, e);
                }
                EventBus.Shares.Post(e);
            }
            catch (Exception x)
            {
                Log.Warning(x, "EventDispatcher Callback Error");
            }
        }
        #endregion

        #region Common

        /// <summary>
        /// ShowAlert and ShowNextAlert send the same payload under different message types,
        /// NewAlert and ShowAlert.
        /// </summary>
        public void ShowAlert(object alert)
        {
            OnCallBack(AirMsgType.NewAlert, alert);
        }

        public void ShowNextAlert(object alert)
        {
            OnCallBack(AirMsgType.ShowAlert, alert);
        }

        /// <summary>
        /// Depends only on SocketState, so setting IsKnockout makes this false.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return SocketState == GarroVikStateEnum.Connected;
            }
        }
        /// <summary>
        /// 非账户登入
        /// </summary>
        public bool IsNotAccountLogin
        {
            get
            {
                // Returns false while BizUser is null.
                return BizUser != null && BizUser.AccountType == AirAccountType.NotAccountLogin;
            }
        }

        /// <summary>
        /// 销毁通知
        /// </summary>
        public void OnCallbackForJTokenKnockout()
        {
            // The notification is dropped while the socket is not connected.
            if (!(IsConnected))
            {
                return;
            }
            OnCallBack(AirMsgType.KnockoutByJToken, dev: null, err: null, value: string.Empty);
        }

        /// <summary>
        /// 企业远控账户已删除默认通知
        /// </summary>
        public void OnCallbackForRSAccountNotExist()
        {
            if (!(IsConnected))
            {
                return;
            }
            OnCallBack(AirMsgType.KnockoutRSAccountNotExist, dev: null, err: null, value: string.Empty);
        }

        public bool IsKnockout
        {
            get
            {
                return SocketState == GarroVikStateEnum.Knockout;
            }
            // Assigning false has no effect. Assigning true also marks push as not connected, and
            // the connected-only notifications below then stop firing.
            set
            {
                if (value)
                {
                    m_pushConnectState = AirPushConnectState.NotConnected;
                    SocketState = GarroVikStateEnum.Knockout;
                }
            }
        }

        /// <summary>
        /// 换账户登录
        /// </summary>
        /// <param name="showAlert">是否弹出换账户登录窗口</param>
        public void OnCallbackForSwitchAccount(bool showAlert = true)
        {
            // This call resolves to the (type, device, error, value) overload, so showAlert
            // reaches handlers as a boxed bool in Value, with no message or device.
            OnCallBack(AirMsgType.SwitchAccount, null, null, showAlert);
        }
        /// <summary>
        /// 修改语言，触发切换为自动登录帐号
        /// </summary>
        public void OnCallbackForChangedLanguageAndAutoLogin()
        {
            OnCallBack(AirMsgType.ChangedLanguageAndAutoLogin, dev: null, err: null, value: string.Empty);
        }
        /// <summary>
        /// 修改语言触发切换为未登录账户
        /// </summary>
        public void OnCallbackForChangedLanguageNoLogin()
        {
            OnCallBack(AirMsgType.ChangedLanguageNoLogin, dev: null, err: null, value: string.Empty);
        }
        /// <summary>
        /// 销毁通知
        /// </summary>
        /// <param name="json"></param>
        public void OnCallbackForKnockout(object json)
        {
            // Both checks must pass, so no knockout is sent while disconnected or after IsKnockout
            // has been set.
            if (!IsConnected)
            {
                return;
            }
            if (SocketState == GarroVikStateEnum.Knockout)
            {
                return;
            }
            OnCallBack(AirMsgType.Knockout, json, null, string.Empty);
        }

        /// <summary>
        /// 修改密码默认通知
        /// </summary>
        public void OnCallbackForPwdChanged()
        {
            // Like the other account notifications, this is sent only while connected.
            if (!IsConnected)
            {
                return;
            }
            OnCallBack(AirMsgType.PwdChange);
        }

        /// <summary>
        /// 解绑通知
        /// </summary>
        public void OnCallbackForUnbind()
        {
            if (!(IsConnected))
            {
                return;
            }
            OnCallBack(AirMsgType.Unbind);
        }
        #endregion
        #region 设备列表相关
        /// <summary>
        /// 请求Business设备不分页
        /// </summary>
        /// <param name="fromModule"></param>
        /// <param name="isBiz"></param>
        /// <param name="currentDevices"></param>
        /// <returns></returns>
        private ExecuteResult GetNormalDevices(String fromModule, Boolean isBiz, List<AirDevice> currentDevices)
        {
            // Returns ExecuteResult.Empty on an empty account ID, a transport failure, a reply
            // code other than 1, or an exception. Only a reply code of 1 sets Code to 1.
            ExecuteResult jrt = ExecuteResult.Empty;
            try
            {
                String accountid = AccountID;
                if (accountid.IsEmpty())
                {
                    return jrt;
                }
                // Biz requests use device type "1" and RS requests use "4". The Biz or RS flag
                // also picks the URL template and mode.
                String str_mType = isBiz ? "1" : "4";
                String url = isBiz ? AirSetting.UrlBusinessGetDevices : AirRSUrls.UrlRSGetDevices;
                String mode = isBiz ? AirHelper.Biz_Mode_Type : AirHelper.RS_Mode_Type;
                JObject json = new Newtonsoft.Json.Linq.JObject();
                json.Add(CommonKeys.accountid, accountid);
                json.Add(CommonKeys.devicetype, str_mType);
                // The compact JSON of account ID and device type is encrypted with the business
                // key, upper-cased, and placed into the URL template.
                String mKey = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);

                String messageforusergetdevicesurl = String.Format(url, mKey.ToUpper());
                ExecuteResult poRt = WebHelper.Shares.GetString(messageforusergetdevicesurl, m_sessionToken, LAN_DATA_TIMEOUT, mode);
                Log.Debug("GetNormalDevices {fromModule},rt:{Code}", fromModule, poRt.Code);
                if (poRt.NoError)
                {
                    List<AirDevice> poDeps = new List<AirDevice>();
                    // The parsed JsonObject is used when present; otherwise the raw reply text is
                    // parsed.
                    JsonObject jrtJson = poRt.JsonObject ?? JsonParser.ParseString(poRt.ToString());
                    // If the transport succeeds but the reply code is not 1, the result stays
                    // empty and the caller keeps its current list.
                    if (jrtJson != null && jrtJson.GetInt(CommonKeys.code) == 1)
                    {
                        JsonArray arr = jrtJson.GetArray(CommonKeys.data);
                        // When the data array is missing, Code is still 1 with an empty list, so
                        // callers replace their stored list with an empty one.
                        if (arr != null)
                        {
                            // A null currentDevices falls back to a snapshot of the stored list,
                            // which goes to AirUser.Convert along with the new array.
                            List<AirDevice> tmpDevices = currentDevices ?? (isBiz ? BizDevices.ToList() : RSDevices.ToList());
                            poDeps = AirUser.Convert(accountid, tmpDevices, arr, isBiz);
                        }
                        jrt.Value = poDeps;
                        jrt.Code = 1;
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, "GetNormalDevices Error");
            }
            return jrt;
        }

        /// <summary>
        /// 分页支持的设备请求，防止设备列表过多，返回报文太大的问题。
        /// </summary>
        /// <returns>The devices pagig.</returns>
        /// <param name="fromModule">From module.</param>
        /// <param name="isBiz">Is biz.</param>
        private ExecuteResult QueryAllDevices(String fromModule, Boolean isBiz, List<AirDevice> currentDevices)
        {
            ExecuteResult result = ExecuteResult.Empty;
            try
            {
                // A null AccountID is passed to AirUser.Convert as an empty string.
                String accountid = AccountID ?? "";
                String mode = isBiz ? AirHelper.Biz_Mode_Type : AirHelper.RS_Mode_Type;
                var tempDevices = currentDevices ?? (isBiz ? BizDevices.ToList() : RSDevices.ToList());
                List<AirDevice> newDevices = new List<AirDevice>();
                String url = "";
                // i is the offset of the next page request and starts at 0.
                int i = 0;
                bool pageRead = false;
                // The loop stops on any transport or parse failure, or when the offset reaches
                // total_count. Pages already read are still returned with Code 1; if no page was
                // read, the empty result is returned.
                while (i != -1)
                {
                    // Each request asks for up to 2000 devices starting at offset i.
                    url = string.Format(AirSetting.UrlGetDevices, i, 2000);
                    ExecuteResult poRt = WebHelper.Shares.GetString(url, m_sessionToken, LAN_DATA_TIMEOUT, mode);
                    if (!poRt.NoError)
                    {
                        break;
                    }
                    JsonObject jrtJson = poRt.JsonObject ?? JsonParser.ParseString(poRt.ToString());
                    if (jrtJson == null)
                    {
                        break;
                    }
                    JsonObject dataJson = jrtJson.GetObject(CommonKeys.data);
                    if (dataJson == null)
                    {
                        break;
                    }
                    // A page counts as read once its data object exists, even if it has no devices
                    // array.
                    pageRead = true;
                    JsonArray devicesJson = dataJson.GetArray("devices");
                    if (devicesJson != null)
                    {
                        // Every page is converted against the same tempDevices snapshot, and the
                        // results are appended in page order.
                        var users = AirUser.Convert(accountid, tempDevices, devicesJson, isBiz);
                        newDevices.AddRange(users.ToArray());

                    }
                    JsonObject paginationJson = dataJson.GetObject("pagination");
                    // A reply without pagination ends the loop after its devices are kept.
                    if (paginationJson == null)
                    {
                        break;
                    }
                    int offset = paginationJson.GetInt("offset");
                    int totalCount = paginationJson.GetInt("total_count");
                    Log.Debug("total_count = {offset}/{totalCount}, {fromModule}", offset, totalCount, fromModule);
                    if (offset >= totalCount)
                    {
                        break;
                    }
                    // The reply's offset is the next request's start. For example, with
                    // total_count 4500 and replies giving offsets 2000, 4000 and 4500, requests
                    // start at 0, 2000 and 4000, and the third reply stops the loop.
                    i = offset;
                }
                // Returns the empty result only when the first request failed or had no data
                // object.
                if (!pageRead)
                {
                    return result;
                }
                result.Value = newDevices;
                result.Code = 1;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, "GetNormalDevices Error");
            }
            return result;
        }

        /// <summary>
        /// Called by the update timer as well as directly. It loads a list, flags newly deployed
        /// devices, reconnects the state channel if required, stores the list and groups, and
        /// raises DeviceAdded and DeviceChanged. On failure nothing is stored and nothing is
        /// raised.
        /// </summary>
        private void getDevicesFromType(String fromModule, JsonArray deployDevices = null, bool autoUpdate = true, Boolean isBiz = true)
        {
            Log.Debug("Call getDevicesFromType {fromModule}", fromModule);
            try
            {
                var mCurrentDevices = isBiz ? BizDevices.ToList() : RSDevices.ToList();
                ExecuteResult jrt = ExecuteResult.Empty;
                // Paging is used only for Biz lists; RS lists always go through GetNormalDevices.
                if (AirConfig.Shares.LoadDevicesUsePaging)
                {
                    jrt = isBiz ? QueryAllDevices(fromModule, isBiz, mCurrentDevices) : GetNormalDevices(fromModule, isBiz, mCurrentDevices);
                }
                else
                {
                    jrt = GetNormalDevices(fromModule, isBiz, mCurrentDevices);
                }

                // requst all devices
                if (jrt.NoError&&jrt.Value != null)
                {
                    // Relies on both loaders putting a List<AirDevice> in Value.
                    List<AirDevice> devices = jrt.Value as List<AirDevice>;
                    // apd new devices
                    try
                    {
                        // Marks each device whose DeviceID matches a deviceid in deployDevices as
                        // new. An error here is logged, and the list is still stored.
                        if (deployDevices != null && deployDevices.Count > 0)
                        {
                            var deployArray = deployDevices.ToArray();
                            AirDevice[] dps = devices.ToArray();
                            foreach (var info in dps.Where
                            (
                                dp => deployArray.Any(deployItem =>
                                    dp != null && deployItem.GetJsonString(CommonKeys.deviceid) == dp.DeviceID
                                )
                            ))
                            {
                                info.IsNewDevice = true;
                            }
                            // Only the array copies are cleared; the devices list and its objects
                            // are untouched.
                            System.Array.Clear(dps, 0, dps.Length);
                            System.Array.Clear(deployArray, 0, deployArray.Length);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e, "getDevicesFromType exception");
                    }

                    if (isBiz)
                    {
                        // The state channel is reconnected only after a first device load, and
                        // only when autoUpdate is true. It receives the new list before BizDevices
                        // is replaced.
                        if (m_bizUser.HasLoadDevices == true && autoUpdate)
                        {
                            connectWSSDeviceStateResultChannel(devices, isBiz);
                        }
                        m_bizUser.DeviceGroups = GetUserDeviceGroups(isBiz);

                        BizDevices = devices;
                    }
                    else
                    {
                        if (m_rsUser.HasLoadDevices == true && autoUpdate)
                        {
                            connectWSSDeviceStateResultChannel(devices, isBiz);
                        }
                        m_rsUser.DeviceGroups = GetUserDeviceGroups(isBiz);
                        RSDevices = devices;
                    }

                    // DeviceAdded is raised for any non-null deployDevices, including an empty
                    // one. DeviceChanged follows with "Biz" or "RS" as Value and fromModule as
                    // CallFrom.
                    if (deployDevices != null)
                    {
                        OnCallBack(AirMsgType.DeviceAdded, deployDevices, null, "", isBiz == true ? "Biz" : "RS");
                    }
                    OnCallBack(AirMsgType.DeviceChanged, devices, null, "", isBiz == true ? "Biz" : "RS", fromModule);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, "getDevicesFromType Exception Error=" + fromModule);
            }
        }

        /// <summary>
        /// Replaces the stored list and groups and starts the update timer if none exists. It does
        /// not flag new devices or reconnect the state channel itself.
        /// </summary>
        private void GetBriefDevices(Action<string, Boolean> aCallback, String fromModule = "", bool isBiz = true)
        {
            try
            {
                Log.Information("GetBriefDevices", fromModule, isBiz);
                ExecuteResult jrt = ExecuteResult.Empty;
                if (AirConfig.Shares.LoadDevicesUsePaging)
                {
                    // A null current list makes the loader take its own snapshot of BizDevices or
                    // RSDevices.
                    jrt = isBiz ? QueryAllDevices(fromModule, isBiz, null) : GetNormalDevices(fromModule, isBiz, null);
                }
                else
                {
                    jrt = GetNormalDevices(fromModule, isBiz, null);
                }

                List<AirDevice> devices = new List<AirDevice>();
                List<BusinessItem> newGs = new List<BusinessItem>();
                if (jrt.NoError && jrt.Value != null)
                {
                    devices = jrt.Value as List<AirDevice>;
                    newGs = GetUserDeviceGroups(isBiz);
                    if (isBiz)
                    {
                        BizDeviceGroups = newGs;
                        BizDevices = devices;
                        if (m_bizUser != null && m_bizUser.UpdateDevicesTimer == null)
                        {
                            // The first refresh then runs 10 seconds later and repeats every 10
                            // minutes.
                            StartUpdateTimer(isBiz, 10, fromModule + "&GetBriefDevices");
                        }
                    }
                    else
                    {
                        RSDeviceGroups = newGs;
                        RSDevices = devices;
                        if (m_rsUser != null && m_rsUser.UpdateDevicesTimer == null)
                        {
                            StartUpdateTimer(isBiz, 10, fromModule + "&GetBriefDevices");
                        }
                    }
                    OnCallBack(AirMsgType.DeviceChanged, devices, null, "", isBiz == true ? "Biz" : "RS", "GetBriefDevices");
                }
                else
                {
                    // On failure the stored lists are kept and no DeviceChanged is raised.
                    Log.Debug("QueryAllDevices by {fromModule}. No error.", fromModule);
                }
                return;
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception e)
            {
                Log.Warning(e, "GetBriefDevices Error");
                return;
            }
            finally
            {
                // The finally block runs aCallback on every path, including failure, an exception
                // or an abort, so callers always get fromModule and isBiz back.
                if (aCallback != null)
                {
                    aCallback(fromModule, isBiz);
                }
            }
        }

        /// <summary>
        /// The null check and the timer assignment both run inside the main-thread callback. The
        /// timer fires first after timer seconds and then every timer minutes. With the default of
        /// 10, that is 10 seconds and then every 10 minutes. Each tick runs getDevicesFromType with
        /// autoUpdate true and passes the state string as fromModule.
        /// </summary>
        public void StartUpdateTimer(Boolean isBiz, int timer = 10, string fromModule = "")
        {
            InvokeOnMainThread(() =>
            {
                if (isBiz)
                {
                    if (m_bizUser != null && m_bizUser.UpdateDevicesTimer == null)
                    {
                        m_bizUser.UpdateDevicesTimer = new Timer(state => getDevicesFromType(state as string, null, true, isBiz), fromModule + "&StartUpdateTimer", TimeSpan.FromSeconds(timer), TimeSpan.FromMinutes(timer));

                        // Right after the timer is created, the state channel is connected with
                        // the current list. Ordinary errors are logged, so the timer stays in
                        // place.
                        try
                        {
                            var mCurrentDevices = isBiz ? BizDevices.ToList() : RSDevices.ToList();
                            connectWSSDeviceStateResultChannel(mCurrentDevices, isBiz);
                        }
                        catch (ThreadAbortException e)
                        {
                            throw e;
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e, "[Biz]Start Timer Error When Socket connect!");
                        }
                    }
                }
                else
                {
                    if (m_rsUser != null && m_rsUser.UpdateDevicesTimer == null)
                    {
                        // Same as the Biz branch, but it uses m_rsUser and the RS device list.
                        m_rsUser.UpdateDevicesTimer = new Timer(state => getDevicesFromType(state as string, null, true, isBiz), fromModule + "&StartUpdateTimer", TimeSpan.FromSeconds(timer), TimeSpan.FromMinutes(timer));
                        try
                        {
                            var mCurrentDevices = isBiz ? BizDevices.ToList() : RSDevices.ToList();
                            connectWSSDeviceStateResultChannel(mCurrentDevices, isBiz);
                        }
                        catch (ThreadAbortException e)
                        {
                            throw e;
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e, "[RS]Start Timer Error When Socket connect!");
                        }
                    }
                }
            });
        }

        #endregion
        #region get device list
        public void SetAirMirrorDeactivated()
        {
            // Biz
            if (m_bizUser != null)
            {
                // Only Biz devices are checked. A device with no MainMirrorObject counts as not
                // activated and is left alone.
                List<AirDevice> objs = BizDevices.Where((aa) =>
                {
                    return (aa.MainMirrorObject?.IsActivated ?? false);
                }).ToList();
                if (objs != null && objs.Count > 0)
                {
                    objs.ForEach((AirDevice obj) =>
                    {
                        obj.SetAirMirrorDeActivated();
                    });
                }
            }
        }


        #region Set  Get Device && DeviceGroups
        /// <summary>
        /// biz设备数量
        /// </summary>
        public int BizDevicesCount
        {
            get
            {
                // Returns 0 when the user or the user's device list is null.
                int count = 0;
                if (m_bizUser != null && m_bizUser.Devices != null)
                {
                    count = m_bizUser.Devices.Count;
                }
                return count;
            }
        }
        /// <summary>
        /// RS设备数量
        /// </summary>
        public int RSDevicesCount
        {
            get
            {
                int count = 0;
                if (m_rsUser != null && m_rsUser.Devices != null)
                {
                    count = m_rsUser.Devices.Count;
                }
                return count;
            }
        }
        /// <summary>
        /// B端小组组设备列表
        /// </summary>
        public List<BusinessItem> BizDeviceGroups
        {
            get
            {
                // Returns null when either the user or its group list is missing. Setting the
                // property while no user exists does nothing.
                if (m_bizUser != null && m_bizUser.DeviceGroups != null)
                {
                    return m_bizUser.DeviceGroups;
                }
                return null;
            }
            set
            {
                if (m_bizUser != null)
                {
                    m_bizUser.DeviceGroups = value;
                }
            }
        }
        /// <summary>
        /// 远控小组设备列表
        /// </summary>
        public List<BusinessItem> RSDeviceGroups
        {
            get
            {
                if (m_rsUser != null && m_rsUser.DeviceGroups != null)
                {
                    return m_rsUser.DeviceGroups;
                }
                return null;
            }
            set
            {
                if (m_rsUser != null)
                {
                    m_rsUser.DeviceGroups = value;
                }
            }
        }

        #endregion
        #endregion
        #region Configuration Buckets
        /// <summary>
        /// 退出登录
        /// </summary>
        public void Logout()
        {
            // The Logout notification goes out before anything is torn down. The account, session
            // and token are read while m_bizUser is still set; when it is null, empty strings are
            // reported.
            try
            {
                string accountid = "";
                string hwid = "";
                string session = "";
                string token = m_deviceName;

                m_pushConnectState = AirPushConnectState.NotConnected;
                OnCallBack(AirMsgType.Logout);
                if (m_bizUser != null)
                {
                    accountid = AccountID;
                    session = m_bizUser.SessionToken;
                    hwid = AirConfig.Shares.MainToken.Token;
                }

                // 统计
                ReportLogout(accountid, token, session, hwid, CurrentConnectedCount);

                // Close runs before the services and collections are cleared.
                Close();

                if (VjDBV9LMcoA != null)
                {
                    VjDBV9LMcoA.Clear();
                    VjDBV9LMcoA = null;
                }
                // An exception here skips the remaining steps in this block, but the config reset
                // and the clearing of the users below still run.
                try
                {
                    AirFileServer.Shares.Stop();
                    TransferManager.Shares.Dispose();
                    ThreadManager.Shares.AbortAll();
                    AirLocalHttpServer.Stop();
                    TaskCommit.Shares.Stop();
                    if (admBVBqdnIO != null)
                    {
                        admBVBqdnIO.Clear();
                        admBVBqdnIO = null;
                    }
                    if (tI0BVVgg2BM != null)
                    {
                        tI0BVVgg2BM.Clear();
                        tI0BVVgg2BM = null;
                    }
                    // Groups are cleared through the properties while the users still exist,
                    // because both setters ignore the value once the user is null.
                    if (BizDeviceGroups != null)
                    {
                        BizDeviceGroups.Clear();
                        BizDeviceGroups = null;
                    }
                    if (RSDeviceGroups != null)
                    {
                        RSDeviceGroups.Clear();
                        RSDeviceGroups = null;
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, "Call Logout Exception Error");
                }
                // Config is reset and both users are cleared last, after every step that reads
                // them.
                AirConfig.Shares.Reset();
                BizUser = null;
                RSUser = null;
                PasteboardWatcher.ShareWatcher.Stop();
                Log.Debug("Logout Complete at timer = {timer}", DateTime.Now);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Call Logout Exception Error");
            }
        }
        #endregion
        #region Login
        /// <summary>
        /// Stops _swLogin when it is set. It raises LoginCallBack and EventBus with a
        /// login-specific event rather than CallBack. Exceptions from handlers are not caught here,
        /// and they reach the caller.
        /// </summary>
        private void SendAuthroityError(AirMsgType t, object msg)
        {
            if (_swLogin != null)
            {
                _swLogin.Stop();
            }
            AirLoginEventArgs e = new AirLoginEventArgs(t, msg, null, string.Empty);
            if (LoginCallBack != null)
            {
                LoginCallBack(this, e);
            }
            EventBus.Shares.Post(e);
        }

        /// <summary>
        /// The same as the overload above, but with a null message.
        /// </summary>
        private void SendAuthroityError(AirMsgType t)
        {
            if (_swLogin != null)
            {
                _swLogin.Stop();
            }
            AirLoginEventArgs e = new AirLoginEventArgs(t, null, null, string.Empty);
            if (LoginCallBack != null)
            {
                LoginCallBack(this, e);
            }
            EventBus.Shares.Post(e);
        }

        #endregion
    }
}
