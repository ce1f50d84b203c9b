/*
 * Keeps one statistics record per WebRTC session in a static dictionary guarded by a lock, and
 * uploads a report for each session to a statistics server. Records are keyed by share code and
 * role, or by device ID and feature type. ResetStatistics is the usual entry point: it picks
 * product and feature type, refreshes the device's mirror state and key, then fetches or creates
 * the record through Instance and clears it. While a session runs, StartTimer counts frame-rate
 * events from the client into buckets and ticks a timer that counts elapsed intervals.
 * ReportFpsCollection then picks a status and error code and hands the upload of timestamps,
 * endpoint identities, video, transport and frame-rate figures to ThreadMgr. GetConfigForWebRtcPfs
 * fills the static frame-rate and signaling settings from server config.
 */
using System;
using System.Collections.Generic;
using System.Text;
using quameVik.CoreFoundation;
using Common = quameVik.CoreFoundation.Common;
using Folder = quameVik.CoreFoundation.Folder;
using System.Timers;
using System.Threading;
using GarroVik;

namespace quameVik.Android
{

    /// <summary>
    /// Holds the counters and timestamps for one session; the static members manage the shared
    /// registry of these records.
    /// </summary>
    public class RTCStatistics
    {
        /// <summary>
        /// Guards every read and write of _dictRtcStatistics, because records are created and
        /// removed from different callers.
        /// </summary>
        static object lockListRtcStatistics = new object();
        static Dictionary<string, RTCStatistics> _dictRtcStatistics = new Dictionary<string, RTCStatistics>();

        /// <summary>
        /// Defaults for new records. The constructor copies them, so a change made by
        /// GetConfigForWebRtcPfs only affects records created afterwards.
        /// </summary>
        public static int FpsDuration { get; set; } = 60;
        public static int FpsInterval { get; set; } = 1;
        public static RTCSignalType PreferSignalType { get; set; } = RTCSignalType.mqtt;
        public static RTCSignalType SignalType { get; set; } = RTCSignalType.wss;

        /// <summary>
        /// Looks up a record by a ready-made key, creating one on a miss. Records created here have
        /// no device and an empty LogKey, unlike those created by Instance.
        /// </summary>
        public static RTCStatistics Get(string strKey)
        {
            RTCStatistics rtc = null;
            lock (lockListRtcStatistics)
            {
                if (!_dictRtcStatistics.ContainsKey(strKey))
                    _dictRtcStatistics[strKey] = new RTCStatistics(null);
                rtc = _dictRtcStatistics[strKey];
            }
            return rtc;
        }

        /// <summary>
        /// Builds the registry key for a device and role. Example: source with share code "abc"
        /// gives "abc_source". An attendee with share code "abc" gives "abc_attendee". An attendee
        /// with no share code whose device has DeviceIDAndMirrorTypeOrigin "D1_RemoteControl" uses
        /// that string as its key. When a random GUID is generated, the key matches no existing
        /// entry, so callers that reach that branch get a fresh record each time.
        /// </summary>
        public static string GetKey(AirDevice dev, string strShareCode = "", bool isSource = false)
        {
            string strKey = string.Empty;

            // A source with no share code gets a random GUID, so no two such calls share a key.
            if (isSource)
            {
                if (string.IsNullOrEmpty(strShareCode))
                    strShareCode = Guid.NewGuid().ToString("N");
                strKey = $"{strShareCode}_source";
            }
            else
            {
                // In cast mode the device's unique_id overrides any share code passed in.
                // Otherwise the device's own ShareCode fills in only when none was given.
                if (Folder.IsGarroVikCast && dev != null)
                    strShareCode = dev.unique_id;
                else if (string.IsNullOrEmpty(strShareCode) && dev != null && !string.IsNullOrEmpty(dev.ShareCode))
                    strShareCode = dev.ShareCode;

                // A null device always lands in this branch: with no share code it gets a random
                // GUID key.
                if (dev == null || !string.IsNullOrEmpty(strShareCode))
                {
                    if (string.IsNullOrEmpty(strShareCode))
                        strShareCode = Guid.NewGuid().ToString("N");
                    strKey = $"{strShareCode}_attendee";
                }
                else if (!string.IsNullOrEmpty(dev.DeviceIDAndMirrorTypeOrigin))
                    strKey = dev.DeviceIDAndMirrorTypeOrigin;
                else if (!string.IsNullOrEmpty(dev.DeviceIDAndMirrorType))
                    strKey = dev.DeviceIDAndMirrorType;
                else
                    strKey = Guid.NewGuid().ToString("N");
            }

            return strKey;
        }


        /// <summary>
        /// Starts a new measured session and returns its cleared record. The device is updated
        /// before Instance is called on purpose: GetKey may read DeviceIDAndMirrorTypeOrigin, so
        /// the key must already reflect the current feature type.
        /// </summary>
        public static RTCStatistics ResetStatistics(AirDevice dev, string shareCode = "", bool isWebRTC = true, MqttFeatureType featureType = MqttFeatureType.None, bool isSource = false)
        {
            bool isSos = dev != null ? dev.IsSOS : false;
            RTCProduct product = RTCProduct.None;

            // Cast mode forces both product and feature type to Cast, ignoring the featureType
            // argument. Otherwise the product depends on the business flag and on whether the
            // device is in SOS mode.
            if (Folder.IsGarroVikCast)
            {
                product = RTCProduct.Cast;
                featureType = MqttFeatureType.Cast;
            }
            else
            {
                if (Folder.IsGarroVikBusiness)
                    product = isSos ? RTCProduct.BizRS : RTCProduct.Biz;
                else
                    product = isSos ? RTCProduct.PersonalRS : RTCProduct.Personal;
            }

            if (dev != null)
            {
                if (dev.AirMirror != null)
                {
                    dev.AirMirror.HasImage = false;
                    dev.AirMirror.IsWebRTC = isWebRTC;
                    // A new session ID is generated unless this is a cast attendee, which keeps
                    // the session it already has.
                    if (!Folder.IsGarroVikCast || isSource)
                        dev.AirMirror.Session = Guid.NewGuid().ToString("N");
                }
                dev.ErrCode = 0;
                // Example: DeviceID "D1" with MqttFeatureType.RemoteControl gives
                // "D1_RemoteControl".
                dev.DeviceIDAndMirrorTypeOrigin = string.Format("{0}_{1}", dev.DeviceID, featureType.ToString());
            }

            RTCStatistics rtc = Instance(dev, shareCode, isSource);
            // Reset runs first because it replaces Timestamps and clears the buckets; the session
            // fields and the start time are set after it so they are not wiped.
            rtc.Reset();
            rtc.Product = product;
            rtc.FeatureType = featureType;
            rtc.IsWebRTC = isWebRTC;
            rtc.IsSource = isSource;
            rtc.Timestamps.Start = DateTime.UtcNow;

            return rtc;
        }


        /// <summary>
        /// Gets or creates the record for a device and role under the registry lock. An existing
        /// record is rebound to the given device when it differs, so later reports use the current
        /// device object.
        /// </summary>
        public static RTCStatistics Instance(AirDevice dev, string strShareCode = "", bool isSource = false)
        {
            RTCStatistics rtc = null;
            lock (lockListRtcStatistics)
            {
                string strKey = GetKey(dev, strShareCode, isSource);
                if (!_dictRtcStatistics.ContainsKey(strKey))
                    _dictRtcStatistics[strKey] = new RTCStatistics(dev) { LogKey = strKey };
                rtc = _dictRtcStatistics[strKey];
                if (dev != null && rtc.Device != dev)
                    rtc.Device = dev;
            }
            return rtc;
        }

        /// <summary>
        /// Rebuilds the attendee key from the device alone, so it only removes a record stored
        /// under that same derived key. A source record or a record keyed by an explicit share code
        /// is not matched.
        /// </summary>
        public static void Remove(AirDevice dev)
        {
            string strKey = GetKey(dev, "", false);
            lock (lockListRtcStatistics)
            {
                if (_dictRtcStatistics.ContainsKey(strKey))
                    _dictRtcStatistics.Remove(strKey);
            }
        }

        /// <summary>
        /// Builds one entry of the batch config request: the config key, the current region name
        /// and the PC device type.
        /// </summary>
        public static Dictionary<object, object> CreateKey(string strKey)
        {
            Dictionary<object, object> dictKey = new Dictionary<object, object>();
            dictKey.Add("key", strKey);
            dictKey.Add("region", System.Globalization.RegionInfo.CurrentRegion.Name);
            dictKey.Add("device", Common.GetInteger(AirSetting.PC_DEVICE_TYPE));
            return dictKey;
        }

        public static List<object> GetConfig(params string[] arrConfigKey)
        {
            return GetConfigByUrl(string.Empty, arrConfigKey);
        }

        /// <summary>
        /// Requests several config entries in one call and returns the server's list, or an empty
        /// list when the call yields no data. An empty url falls back to ConfigBatchUrl.
        /// </summary>
        public static List<object> GetConfigByUrl(string url, params string[] arrConfigKey)
        {
            List<object> result = new List<object>();
            List<object> listConfigKey = new List<object>();

            foreach (string strConfigKey in arrConfigKey)
                listConfigKey.Add(CreateKey(strConfigKey));

            if (string.IsNullOrEmpty(url))
                url = ConfigBatchUrl;

            ServerArgs<List<object>> retData = ServerTool.GetDataFromServer<List<object>>(url, listConfigKey, 15, PKey, DesVersion.v5);
            if (retData != null && retData.Data != null)
                result = retData.Data;

            return result;
        }


        /// <summary>
        /// Loads frame-rate and signaling settings into the static properties. It returns true on
        /// every path, including when the request fails or an exception is swallowed. The reply is
        /// read by position: element 0 as the flow_fps entry and element 1 as webrtc_pc_config.
        /// </summary>
        public static bool GetConfigForWebRtcPfs(object state = null)
        {
            bool bResult = true;

            try
            {
                var lstConfig = GetConfig("flow_fps", "webrtc_pc_config");
                if (lstConfig.Count == 0)
                    return bResult;
                if (lstConfig.Count >= 1)
                {
                    // If the first element does not deserialize, the method returns before the
                    // signaling settings are read.
                    RTCFpsCollection fps = MyJson.DeserializeFromObject<RTCFpsCollection>(lstConfig[0]);
                    if (fps == null)
                        return bResult;
                    FpsDuration = fps.duration;
                    FpsInterval = fps.interval;
                }

                if (lstConfig.Count >= 2)
                {
                    RTCPrefersForPC prefers = MyJson.DeserializeFromObject<RTCPrefersForPC>(lstConfig[1]);
                    if (prefers == null)
                        return bResult;

                    string preferStr = string.Empty;
                    string signalStr = string.Empty;

                    // Cast and non-cast builds read different fields of the same config object.
                    if (Folder.IsGarroVikCast)
                    {
                        preferStr = prefers.cast_prefer_signaling_type;
                        signalStr = prefers.cast_signaling_type;
                    }
                    else
                    {
                        preferStr = prefers.rs_prefer_signaling_type;
                        signalStr = prefers.rs_signaling_type;
                    }


                    // Enum.TryParse leaves the property unchanged when the string is missing or
                    // names no RTCSignalType member; the shared out variable is only used after a
                    // successful parse.
                    RTCSignalType preferSignalType = RTCSignalType.mqtt;
                    if (Enum.TryParse(preferStr, out preferSignalType))
                        PreferSignalType = preferSignalType;

                    if (Enum.TryParse(signalStr, out preferSignalType))
                        SignalType = preferSignalType;
                }

            }
            catch { }

            return bResult;
        }

        #region public
        public string LogKey { get; set; } = string.Empty;
        /// <summary>
        /// Start of the interval that LogAddByKey reports as elapsed seconds; both log methods move
        /// it forward.
        /// </summary>
        DateTimeOffset lastTick = DateTimeOffset.UtcNow;
        /// <summary>
        /// Resets lastTick before the key check, so the next LogAddByKey measures from this call
        /// whichever way the check goes.
        /// </summary>
        public void LogClearByKey()
        {
            lastTick = DateTimeOffset.UtcNow; ;

            if (!string.IsNullOrEmpty(LogKey))
                return;

            MyLog.LogClearByKey(LogKey);
        }

        /// <summary>
        /// Passes the seconds since the previous log call to MyLog with the message, then restarts
        /// the interval.
        /// </summary>
        public void LogAddByKey(string msg)
        {
            if (!string.IsNullOrEmpty(LogKey))
                return;

            MyLog.LogAddByKey(LogKey, msg, DateTimeOffset.UtcNow.Subtract(lastTick).TotalSeconds);
            lastTick = DateTimeOffset.UtcNow; ;
        }



        /// <summary>
        /// Clears the per-session state so the record can be reused. HasReport goes back to false,
        /// which lets ReportFpsCollection send one more final report. The client is created on
        /// first use and then reset.
        /// </summary>
        public void Reset()
        {
            ErrCode = 0;
            Timestamps = new RTCTimestamps();
            ResetFpsCollection();
            HasReport = false;

            if (Client == null)
                Client = new MqttRTCClient();
            Client.ResetRTC();

            LogClearByKey();
        }
        #endregion


        /// <summary>
        /// Error code set by callers. ReportFpsCollection falls back to it only when neither the
        /// explicit code, the client nor the device supplies one.
        /// </summary>
        public long ErrCode;
        public bool IsWebRTC;
        public bool IsSource;

        #region private
        RTCTimestamps _timestamps = new RTCTimestamps();
        RTCProduct _product;
        /// <summary>
        /// Starts as RemoteControl until ResetStatistics assigns the real feature type.
        /// </summary>
        MqttFeatureType _featureType = MqttFeatureType.RemoteControl;
        /// <summary>
        /// Per-record copies of FpsDuration and FpsInterval, in seconds, taken at construction.
        /// </summary>
        int _duration = 0;
        int _interval = 0;

        MqttRTCClient _client;
        AirDevice _device;
        #endregion

        #region property
        public RTCTimestamps Timestamps { get { return _timestamps; } set { _timestamps = value; } }
        public RTCProduct Product { get { return _product; } set { _product = value; } }
        public MqttFeatureType FeatureType { get { return _featureType; } set { _featureType = value; } }
        public int Duration { get { return _duration; } set { _duration = value; } }
        public int Interval { get { return _interval; } set { _interval = value; } }
        public MqttRTCClient Client { get { return _client; } set { _client = value; } }
        public AirDevice Device { get { return _device; } set { _device = value; } }
        #endregion

        #region constructor
        public RTCStatistics(AirDevice dev) : this(RTCProduct.None, dev)
        {

        }

        /// <summary>
        /// Snapshots the static FpsDuration and FpsInterval so later config changes do not alter a
        /// running record's timer.
        /// </summary>
        public RTCStatistics(RTCProduct product, AirDevice dev)
        {
            Product = product;
            Device = dev;

            Duration = FpsDuration;
            Interval = FpsInterval;
        }
        #endregion

        /// <summary>
        /// Frame-rate histogram: the key is a bucket's lower bound and the value is the number of
        /// OnFps events counted in it.
        /// </summary>
        Dictionary<int, int> FpsCollection = new Dictionary<int, int>();
        /// <summary>
        /// Creates 14 buckets: 0, then 1, 6, 11 and so on up to 56, each covering five values, then
        /// 61 for anything above 60. Clear keeps the buckets in insertion order for the loop in
        /// Client_DebugLog.
        /// </summary>
        void ResetFpsCollection()
        {
            FpsCollection.Clear();
            FpsCollection[0] = 0;
            for (int i = 1; i < 60; i += 5)
            {
                FpsCollection[i] = 0;
            }
            FpsCollection[61] = 0;
        }

        int _timestampsBase = 0;
        /// <summary>
        /// Counts one tick per Interval seconds and stops the timer after Duration / Interval
        /// ticks. With the defaults 60 / 1 that is 60 ticks. Interval must be non-zero for this
        /// division. Each tick also asks the client to print its state.
        /// </summary>
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timestampsBase++;
            if (_timestampsBase >= Duration / Interval)
            {
                timer.Stop();
            }
            if (Client != null)
                Client.PrintRtcState();
        }

        /// <summary>
        /// Stops sampling and detaches the OnFps handler that StartTimer attached.
        /// </summary>
        public void StopTimer()
        {
            if (timer != null)
                timer.Stop();
            if (Client != null)
                Client.OnFps -= Client_DebugLog;
        }

        /// <summary>
        /// Binds the record to a client and starts sampling. The timer and its Elapsed handler are
        /// created only once and reused. Each start clears the buckets and the tick count and sets
        /// the period to Interval seconds, e.g. 1 becomes 1000 ms. Timer.Interval must be positive.
        /// </summary>
        public void StartTimer(MqttRTCClient client)
        {
            if (client == null)
                return;
            Client = client;
            Client.OnFps += Client_DebugLog;
            if (timer == null)
            {
                timer = new System.Timers.Timer();
                timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            }
            timer.Stop();
            ResetFpsCollection();
            _timestampsBase = 0;

            timer.Interval = Interval * 1000;
            timer.Start();
        }

        /// <summary>
        /// Sorts one reported frame rate into the histogram. 0 and values above 60 go straight to
        /// their own buckets. Otherwise the first bucket whose key plus 4 covers the value wins: 23
        /// lands in 21 (23 &lt;= 25), and 60 lands in 56 (60 &lt;= 60). Bucket 0 is skipped in the
        /// loop.
        /// </summary>
        void Client_DebugLog(object sender, RTCEventArgs e)
        {
            if (e.Fps == 0)
            {
                FpsCollection[0] += 1;
                return;
            }
            if (e.Fps > 60)
            {
                FpsCollection[61] += 1;
                return;
            }

            foreach (KeyValuePair<int, int> dic in FpsCollection)
            {
                if (dic.Key > 0 && e.Fps <= dic.Key + 4)
                {
                    FpsCollection[dic.Key] += 1;
                    return;
                }
            }
        }

        /// <summary>
        /// Joins candidates as "ip|port|candidateType|protocol" separated by "#"; an empty
        /// dictionary gives an empty string.
        /// </summary>
        string IpsToString(Dictionary<string, RTCCandidate> dic)
        {
            StringBuilder sb = new StringBuilder();
            foreach (RTCCandidate candidate in dic.Values)
            {
                if (sb.Length > 0)
                    sb.Append("#");
                sb.Append(string.Format("{0}|{1}|{2}|{3}", candidate.ip, candidate.port, candidate.candidateType, candidate.protocol));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Set once a final report is queued, so repeated calls after a session ends send nothing
        /// until Reset.
        /// </summary>
        bool _hasReport = false;
        public bool HasReport { get { return _hasReport; } set { _hasReport = value; } }
        /// <summary>
        /// Chooses the outcome of the session and queues a report, using the client's target device
        /// when there is one. The order of precedence is: explicit code, then client status once an
        /// image was shown, then device error, then this record's ErrCode, then a default code.
        /// Nothing is reported for non-WebRTC sessions or when no device is known.
        /// </summary>
        public RTCError ReportFpsCollection(long code = 0)
        {
            RTCError error = new RTCError();
            AirDevice dev = this.Device;
            if (Client != null && Client.TargetDevice != null)
            {
                dev = Client.TargetDevice;
            }
            if (dev != null)
            {
                if (IsWebRTC || (dev.AirMirror != null && dev.AirMirror.IsWebRTC))
                {
                    if (code != 0)
                        error.ErrCode = code.ToString();
                    else if (Client != null && Client.HasImage)
                    {
                        // A session that showed an image with no client error is treated as a user
                        // close, and so is a specific device error code.
                        if (Client.ErrorStatus == RTCStatus.None || (dev != null && dev.ErrCode == -1731007))
                            error.Status = RTCStatus.UserClose;
                        else
                        {
                            error.Status = Client.ErrorStatus;
                            error.ErrCode = dev.ErrCode.ToString();
                        }
                    }
                    else if (dev != null && dev.ErrCode != 0)
                    {
                        // This device error returns the error without queuing any report.
                        if (dev.ErrCode == -1740000)
                            return error;

                        error.ErrCode = dev.ErrCode.ToString();
                    }
                    else if (ErrCode != 0)
                    {
                        error.ErrCode = ErrCode.ToString();
                    }
                    else
                        error.ErrCode = (-1731009).ToString();

                    // A source session is reported only if an image was shown; attendee sessions
                    // are always reported.
                    if (!IsSource || (Client != null && Client.HasImage))
                        ReportFpsCollection(error);
                }
            }



            return error;
        }

        /// <summary>
        /// Queues the upload at most once per final outcome, under a per-record lock. A
        /// FirstConnected report leaves HasReport false, so the closing report can still follow it.
        /// Builds where Folder.IsGarroVik is false and privatized deployments skip reporting
        /// entirely.
        /// </summary>
        public void ReportFpsCollection(RTCError error)
        {
            if (!Folder.IsGarroVik)
                return;

            if (AirSetting.IsPrivatizationDeployment)
                return;

            lock (lockReport)
            {
                if (HasReport)
                    return;

                if (error == null || error.Status != RTCStatus.FirstConnected)
                    HasReport = true;
                ThreadMgr.StartWithPara(AProcReportFpsCollection, error, "", true);
            }
        }

        /// <summary>
        /// Builds the upload form and posts it; any exception is logged rather than thrown. For a
        /// FirstConnected report, the end time is not stamped, the timer keeps running,
        /// session_duration is "0" and the frame-rate buckets are left out. Any other status closes
        /// the session.
        /// </summary>
        void AProcReportFpsCollection(object ageContextNoUserHere)
        {
            try
            {
                RTCError error = (RTCError)ageContextNoUserHere;
                RTCTimestamps timestamps = Timestamps;

                if (error.Status != RTCStatus.FirstConnected)
                    timestamps.End = DateTime.UtcNow;
                Dictionary<object, object> dictValues = new Dictionary<object, object>();

                if (error.Status != RTCStatus.FirstConnected)
                    StopTimer();

                // Source sessions add 100 to the status, so a status with value 3 is sent as
                // "103".
                dictValues.Add("status", ((int)error.Status + (Client.IsSource ? 100 : 0)).ToString());
                dictValues.Add("err_code", error.ErrCode);
                AirDevice dev = this.Device;
                dictValues.Add("session_id", string.IsNullOrEmpty(dev.SessionID) ? Client.StreamingKey : dev.SessionID);
                dictValues.Add("timestamp", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                dictValues.Add("product", ((int)Product).ToString());
                dictValues.Add("feature_type", ((int)FeatureType).ToString());
                // The my_* and device_* fields swap roles by side. On the source this machine
                // fills my_* and the remote device fills device_*; on an attendee the reverse.
                if (Client.IsSource)
                {
                    dictValues.Add("my_device_type", AirSetting.PC_DEVICE_TYPE);
                    dictValues.Add("my_device_id", Common.Unique_ID);
                    dictValues.Add("my_account_id", AirSocket.Shares.User != null ? AirSocket.Shares.User.AccountId : "0");
                    dictValues.Add("my_location_name", AirSocket.Shares.User != null ? AirSocket.Shares.User.Country : "0");
                    dictValues.Add("my_association_status", "0");
                    dictValues.Add("my_os_mode", Common.GetOsMode());
                    dictValues.Add("my_os_name", $"macos {Common.GetMacOSName()}");
                    dictValues.Add("my_os_version", Common.GetOsVersion());
                    dictValues.Add("my_app_version", Common.GetSoftVersion());
                    dictValues.Add("device_type", ((int)dev.DeviceType).ToString());
                    dictValues.Add("device_id", string.IsNullOrEmpty(dev.unique_id) ? dev.DeviceID : dev.unique_id);
                    dictValues.Add("account_id", dev.AccountID ?? "0");
                    dictValues.Add("device_location_name", "");
                    dictValues.Add("device_association_status", dev.Manufacturer);
                    dictValues.Add("device_os_mode", dev.Model);
                    dictValues.Add("device_os_name", ConvertDeviceOsName((MqttDeviceType)dev.DeviceType));
                    dictValues.Add("device_os_version", dev.OSVersion);
                    dictValues.Add("device_app_version", dev.AppVersion);
                }
                else
                {
                    dictValues.Add("device_type", AirSetting.PC_DEVICE_TYPE);
                    dictValues.Add("device_id", Common.Unique_ID);
                    dictValues.Add("account_id", AirSocket.Shares.User != null ? AirSocket.Shares.User.AccountId : "0");
                    dictValues.Add("device_location_name", AirSocket.Shares.User != null ? AirSocket.Shares.User.Country : "0");
                    dictValues.Add("device_association_status", "0");
                    dictValues.Add("device_os_mode", Common.GetOsMode());
                    dictValues.Add("device_os_name", $"macos {Common.GetMacOSName()}");
                    dictValues.Add("device_os_version", Common.GetOsVersion());
                    dictValues.Add("device_app_version", Common.GetSoftVersion());

                    dictValues.Add("my_device_type", ((int)dev.DeviceType).ToString());
                    dictValues.Add("my_device_id", string.IsNullOrEmpty(dev.unique_id) ? dev.DeviceID : dev.unique_id);
                    dictValues.Add("my_account_id", dev.AccountID ?? "0");
                    dictValues.Add("my_location_name", "");
                    dictValues.Add("my_association_status", dev.Manufacturer);
                    dictValues.Add("my_os_mode", dev.Model);
                    dictValues.Add("my_os_name", ConvertDeviceOsName((MqttDeviceType)dev.DeviceType));
                    dictValues.Add("my_os_version", dev.OSVersion);
                    dictValues.Add("my_app_version", dev.AppVersion);
                }

                dictValues.Add("ice_server_url", Client.Turn.ListUrls.Count > 0 ? Client.Turn.ListUrls[0] : string.Empty);
                dictValues.Add("rtc_connection_type", Client.IsRemote ? "1" : "0");
                dictValues.Add("my_ip_type", Client.LocalCandidateType);
                dictValues.Add("device_ip_type", Client.RemoteCandidateType);



                #region timestamps

                // Each phase time is milliseconds since 1970-01-01, or "0" when that phase was
                // never reached.
                dictValues.Add("start_time", ConvertTimeStamp(timestamps.Start));
                dictValues.Add("share_code_got", ConvertTimeStamp(timestamps.ShareCode));
                dictValues.Add("webrtc_properties_got", ConvertTimeStamp(timestamps.FeatureStatus));
                dictValues.Add("check_login", ConvertTimeStamp(timestamps.CheckLogin));
                dictValues.Add("got_server_credentials", ConvertTimeStamp(timestamps.TurnServer2));
                dictValues.Add("start_webrtc", ConvertTimeStamp(timestamps.StartWebRTC));
                dictValues.Add("stream_id_got", ConvertTimeStamp(timestamps.MqttMatch));
                dictValues.Add("interface_loaded", ConvertTimeStamp(timestamps.WebrtcStart));
                dictValues.Add("connection_established", ConvertTimeStamp(timestamps.IceConnected));
                dictValues.Add("first_image", ConvertTimeStamp(timestamps.FirstImage));
                dictValues.Add("rtc_end_time", ConvertTimeStamp(timestamps.End));
                // Elapsed seconds are approximated from timer ticks: an Interval of 2 with 30
                // ticks gives "60".
                dictValues.Add("session_duration", error.Status == RTCStatus.FirstConnected ? "0" : (Interval * _timestampsBase).ToString());
                dictValues.Add("fps_interval", Interval.ToString());
                #endregion

                // Candidate IP and port details are added only when AirSetting.InChina is set.
                if (AirSetting.InChina)
                {
                    RTCCandidate localCandidate = Client.GetLocalCandidate();
                    RTCCandidate remoteCandidate = Client.GetRemoteCandidate();

                    dictValues.Add("my_ip", localCandidate.ip);
                    dictValues.Add("my_port", localCandidate.port);
                    dictValues.Add("device_ip", remoteCandidate.ip);
                    dictValues.Add("device_port", remoteCandidate.port);
                    dictValues.Add("all_my_ips", IpsToString(Client.LocalCandidateDict));
                    dictValues.Add("all_device_ips", IpsToString(Client.RemoteCandidateDict));
                }

                #region video

                if (Client.RtpVideo != null && Client.Transport != null)
                {
                    RTCTransport transport = Client.Transport;
                    RTCRtpVideo video = Client.RtpVideo;
                    // Example: a difference of 30,000,000 between the video timestamp and
                    // FirstRtpVideoTime gives spaceTime 30. With 3,750,000 bytes received,
                    // bandwidth is 3,750,000 * 8 / 30 = 1,000,000. A spaceTime of 0 reports 0
                    // rather than dividing.
                    Int64 spaceTime = (video.timestamp - Client.FirstRtpVideoTime) / 1000000;

                    if (Client.IsSource)
                    {
                        dictValues.Add("quality_limitation_durations", video.qualityLimitationDurations);
                        dictValues.Add("quality_limitation_reason", video.qualityLimitationReason);
                        dictValues.Add("quality_limitation_resolution_changes", video.qualityLimitationResolutionChanges.ToString());
                    }

                    dictValues.Add("firsttime", "1");
                    dictValues.Add("packets_lost", video.packetsLost.ToString());
                    dictValues.Add("packets_received", video.packetsReceived.ToString());
                    dictValues.Add("frame_dropped", video.framesDropped.ToString());
                    dictValues.Add("frame_received", video.framesReceived.ToString());
                    dictValues.Add("decoder_implementation", video.decoderImplementation);

                    dictValues.Add("bandwidth", (spaceTime > 0 ? (Client.IsSource ? transport.bytesSent : transport.bytesReceived) * 8 / spaceTime : 0).ToString());
                    // Average decode time per frame: a totalDecodeTime of 2.5 over 500 frames
                    // gives 2500 / 500 = 5.
                    dictValues.Add("decode_time", (video.framesDecoded > 0 ? (long)(video.totalDecodeTime * 1000) / video.framesDecoded : 0).ToString());



                    if (Client.IsSource)
                    {

                        // When the stats carry no screen size, it is read from the captured screen
                        // and stored back on the video stats.
                        if (video.ScreenWidth == 0 || video.ScreenHeight == 0)
                        {
                            var rect = RTCClient.GetScreenRectByIndex(Client.ScreenIndex);
                            video.ScreenWidth = (long)rect.Width;
                            video.ScreenHeight = (long)rect.Height;
                        }

                        dictValues.Add("ffmpeg_size", string.Format("{0}x{1}", video.frameWidth, video.frameHeight));
                        dictValues.Add("screen_size", string.Format("{0}x{1}", video.ScreenWidth, video.ScreenHeight));
                        dictValues.Add("encoded_stream_bit_rate", (video.targetBitrate / 1000).ToString());
                    }
                    else
                    {
                        dictValues.Add("video_stream_size", string.Format("{0}x{1}", video.frameWidth, video.frameHeight));
                        dictValues.Add("decoded_stream_size", string.Format("{0}x{1}", video.frameWidth, video.frameHeight));
                    }


                    // The one-minute figures use the first-minute snapshots when present, and
                    // otherwise fall back to the current ones, so both sets of fields are always
                    // filled.
                    transport = Client.FirstMinuteTransport ?? Client.Transport;
                    video = Client.FirstMinuteRtpVideo ?? Client.RtpVideo;
                    spaceTime = (video.timestamp - Client.FirstRtpVideoTime) / 1000000;
                    dictValues.Add("bandwidth_oneminute", (spaceTime > 0 ? (Client.IsSource ? transport.bytesSent : transport.bytesReceived) * 8 / spaceTime : 0).ToString());



                    dictValues.Add("decode_time_oneminute", (video.framesDecoded > 0 ? (long)(video.totalDecodeTime * 1000) / video.framesDecoded : 0).ToString());
                    if (Client.IsSource)
                    {
                        if (video.ScreenWidth == 0 || video.ScreenHeight == 0)
                        {
                            var rect = RTCClient.GetScreenRectByIndex(Client.ScreenIndex);
                            video.ScreenWidth = (long)rect.Width;
                            video.ScreenHeight = (long)rect.Height;
                        }
                        dictValues.Add("ffmpeg_size_oneminute", string.Format("{0}x{1}", video.frameWidth, video.frameHeight));
                        dictValues.Add("screen_size_oneminute", string.Format("{0}x{1}", video.ScreenWidth, video.ScreenHeight));
                    }
                    else
                    {

                        dictValues.Add("video_stream_size_oneminute", string.Format("{0}x{1}", video.frameWidth, video.frameHeight));
                        dictValues.Add("decoded_stream_size_oneminute", string.Format("{0}x{1}", video.frameWidth, video.frameHeight));
                    }


                }

                if (Client.CandidatePair != null)
                {
                    RTCCandidatePair candidatePair = Client.CandidatePair;
                    // Round-trip time is scaled by 1000, so 0.045 becomes "45".
                    dictValues.Add("rtt", ((long)(candidatePair.currentRoundTripTime * 1000)).ToString());
                    candidatePair = Client.FirstMinuteCandidatePair ?? Client.CandidatePair;
                    dictValues.Add("rtt_oneminute", ((long)(candidatePair.currentRoundTripTime * 1000)).ToString());
                    if (Client.IsSource)
                    {
                        dictValues.Add("availableOutgoingBitrate", (candidatePair.availableOutgoingBitrate / 1000).ToString());
                    }

                }

                if (Client.IsSource)
                {
                    dictValues.Add("capture_device_frame_rate", "not_support");

                }
                else
                {
                    dictValues.Add("render_device_frame_rate", "not_support");
                }
                dictValues.Add("codec", Client.CodecVideo);
                dictValues.Add("signaling_type", Client.SignalType.ToString());
                // Frame-rate buckets are sent only in the closing report and only if ICE ever
                // connected. Keys come out as fps0, fps1, ..., fps56, plus fps61_more for the top
                // bucket.
                if (error.Status != RTCStatus.FirstConnected && Client.HasICEConnected)
                {
                    foreach (KeyValuePair<int, int> dic in FpsCollection)
                    {
                        string strKey = string.Format("fps{0}", dic.Key);
                        if (dic.Key > 60)
                            strKey += "_more";
                        dictValues.Add(strKey, dic.Value.ToString());
                    }

                }
                #endregion

                MyLog.Log(this.Timestamps.ToString());
                ServerTool.GetDataFromServer<string>(WebRtcUploadDataUrl, dictValues, 15, PKey, DesVersion.v3);
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "Send_WebrtcUploadDatatoServer");
            }
        }

        #region private
        /// <summary>
        /// Created on the first StartTimer and reused for later sessions of this record.
        /// </summary>
        System.Timers.Timer timer;
        /// <summary>
        /// Per-record lock, so the HasReport check and set in ReportFpsCollection happen together.
        /// </summary>
        object lockReport = new object();
        #endregion


        static byte[] PKey
        {
            get
            {
                return AirSocket.PKey;
            }
        }

        static string ConfigBatchUrl
        {
            get
            {
                return AirSetting.UrlConfigGetBatch;
            }
        }

        /// <summary>
        /// Source sessions post to a different upload endpoint path than attendees.
        /// </summary>
        string WebRtcUploadDataUrl
        {
            get
            {
                string url = string.Empty;
                url = AirSetting.UrlWebRtcUploadData;
                if (Client != null && Client.IsSource)
                {
                    url = url.Replace("Statistics/skyrtcuploaddata.api", "Statistics/skyrtc_upload_data.api");
                }

                url = url.CheckDomain();
                return url;
            }
        }

        /// <summary>
        /// Converts a time to whole milliseconds since 1970-01-01, e.g. 1970-01-01 00:00:01 gives
        /// "1000". DateTime.MinValue marks an unset phase and gives "0".
        /// </summary>
        string ConvertTimeStamp(DateTime time)
        {
            string strResult = "0";

            if (time != DateTime.MinValue)
            {
                strResult = Convert.ToInt64(time.Subtract(DateTime.Parse("1970-01-01 00:00:00")).TotalMilliseconds).ToString();
            }

            return strResult;
        }

        /// <summary>
        /// Maps a device type to an OS name by substring match on its lowercased enum name, checked
        /// in order mac, windows, android, ios, linux; the first match wins. A name with none of
        /// these gives an empty string.
        /// </summary>
        string ConvertDeviceOsName(MqttDeviceType type)
        {
            string name = string.Empty;
            string typeName = type.ToString().ToLower();
            if (typeName.Contains("mac"))
            {
                name = "macos";
            }
            else if (typeName.Contains("windows"))
            {
                name = "windows";
            }
            else if (typeName.Contains("android"))
            {
                name = "android";
            }
            else if (typeName.Contains("ios"))
            {
                name = "ios";
            }
            else if (typeName.Contains("linux"))
            {
                name = "linux";
            }
            return name;
        }
    }
}
