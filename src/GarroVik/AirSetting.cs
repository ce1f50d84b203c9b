/*
 * Resolves and caches the server endpoints this client talks to, all in static state shared by
 * every caller. LoadDomain fills the Domains map in one of two ways: from a locally deployed
 * server's encrypted config, which can also install business and personal encryption keys, or from
 * a location-based lookup chosen by locale, time zone and reachability. HadLoadDomain records how
 * that lookup went. Push and post endpoints are fetched lazily from load-balancer URLs into static
 * fields, and ClearPushAndPostUrl forces them to be fetched again on the next request. The many
 * Url properties forward to AirUrl.Shares, and the streaming properties read AirConfig and write
 * to the config ini file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Every field and member is static, so any instance made through the public constructor has no
    /// state of its own.
    /// </summary>
    public class AirSetting
	{
        public AirSetting()
        {
        }

        /// <summary>
        /// The transport choice is held as text and parsed by UseTCP; an empty value means it has
        /// not been resolved yet.
        /// </summary>
        static string useTcp = string.Empty;
        /// <summary>
        /// This is the fallback push endpoint. ParsePushUrl and GetPushUrl copy _pushUrl into it
        /// whenever it is empty and the primary is not.
        /// </summary>
        static string _pushUrlBack = string.Empty;
        /// <summary>
        /// This is the primary push endpoint, filled by ParsePushUrl or the UrlPush setter and
        /// returned by GetPushUrl.
        /// </summary>
        static string _pushUrl = string.Empty;
        /// <summary>
        /// ClearPushAndPostUrl sets this flag to force a new load-balancer query even when URLs are
        /// cached. GetPushUrl clears it once it holds a non-empty push URL, and GetPostUrl clears
        /// it once a reply contains the publish key.
        /// </summary>
        static bool _isClearPushAndPostUrl = false;
        /// <summary>
        /// Holds _postUrl followed by the device-stat path. It is recomputed only by the
        /// UrlPostBase setter and by GetPostUrl, and UrlPost returns it.
        /// </summary>
        static string _postUrlDetail = string.Empty;
        static string _postUrl = string.Empty;
        static long _ServerTimeStamp;
        /// <summary>
        /// The token holder is read once from TokenManager.Biz when the type initializes, and
        /// TokenInfo exposes that same reference.
        /// </summary>
        static readonly TokenInfo tokenInfo = TokenManager.Biz;

        /// <summary>
        /// Reads the server address for a local deployment from a file in the app bundle's resource
        /// folder. The file text is decrypted with the base64-decoded local DES key, and
        /// Common.LocalDeployUrl is used when the file is missing or empty or decrypts to nothing.
        /// </summary>
        static string GetLocalDeployUrl()
        {
            string url = "";
            string configFile = Path.Combine(Foundation.NSBundle.MainBundle.ResourcePath, "");
            if (File.Exists(configFile))
            {
                string content = File.ReadAllText(configFile);
                if (content.IsNotEmpty())
                {
                    // Convert.FromBase64String throws FormatException on a malformed key. Nothing
                    // here catches it, so the exception reaches LoadDomain's caller.
                    url = AirHelper.GetDecryptString(content, Convert.FromBase64String(Common.Local_Des_Key));
                }
            }

            if (url.IsEmpty())
            {
                url = Common.LocalDeployUrl;
            }

            // Trailing slashes are removed, for example "host/api//" becomes "host/api", so the
            // result can be placed into a URL template.
            url = ObjectExtension.TrimStart(ObjectExtension.TrimStart(url, ""), "").TrimEnd('/');
            return url;
        }

        /// <summary>
        /// LoadDomain first sets this from the culture name, and QueryLbsDomain may then overwrite
        /// it from the server's reply.
        /// </summary>
        static bool inChina = false;
        public static bool InChina
        {
            get { return inChina; }
            set { inChina = value; }
        }

        static Dictionary<string, string> domains = new Dictionary<string, string>();
        /// <summary>
        /// The map is recreated if it is ever null. Entries from server replies overwrite entries
        /// with the same key and are never removed here, so the map accumulates across loads.
        /// </summary>
        public static Dictionary<string, string> Domains
        {
            get
            {
                if (domains == null)
                {
                    domains = new Dictionary<string, string>();
                }
                return domains;
            }
        }

        /// <summary>
        /// In the non-local path, null means not yet tried or a failed lookup that may be retried,
        /// false means a lookup is in progress, and true means it finished. In the local-deploy
        /// path it is true exactly when Domains holds at least one entry.
        /// </summary>
        static bool? hadLoadDomain = null;
        public static bool? HadLoadDomain
        {
            get { return hadLoadDomain; }
            set { hadLoadDomain = value; }
        }

        /// <summary>
        /// Runs LoadDomain on a ThreadManager thread named "ThreadDomain". If a thread with that
        /// name is still alive it starts none, so repeated calls never run two lookups at once.
        /// </summary>
        public static void LoadDomainThread()
        {
            if (ThreadManager.Shares.IsAlive("ThreadDomain"))
            {
                return;
            }

            ThreadManager.Shares.Add("ThreadDomain", LoadDomain, null);
        }

        public static void LoadDomain()
        {
            // This is a first guess: any culture name containing "zh", such as "zh-TW", counts as
            // true.
            InChina = CultureInfo.CurrentCulture.Name.Contains("zh");

            Log.Information("LoadDomain--IsLocalDeploy:{0}", Common.IsLocalDeploy);
            if(Common.IsLocalDeploy)
            {
                string local =  GetLocalDeployUrl();

                string url = String.Format(AirUrl.Shares.UrlLocalDeployGetConfig, local);
                // Requests the config from the local server; a result Code of 0 is the only case
                // whose body is processed.
                ExecuteResult _resultx = WebHelper.Shares.GetString(url, 5, true, "", 1, true, "", true, false, "");
                if (_resultx.Code == 0)
                {
                    JsonObject _json = _resultx.JsonObject;
                    if (_json != null)
                    {
                        // The Data field is itself encrypted JSON, decrypted with the same local
                        // key as the deploy file.
                        JsonObject _info = JsonParser.ParseString(AirHelper.GetDecryptString(_json.GetString(CommonKeys.Data), Convert.FromBase64String(Common.Local_Des_Key)));
                        if (_info != null)
                        {
                            // Every entry under the domain object is copied into Domains,
                            // replacing any entry with the same key.
                            foreach (var _domain in _info.GetObject(CommonKeys.Domain))
                            {
                                Domains[_domain.Key] = _domain.Value.ToString();
                            }

                            // get encrypt key
                            string business_key = _info.GetString(CommonKeys.BizDesKey);
                            // A business key is installed only when the config carries one, and it
                            // is base64-decoded first; otherwise the current key stays in place.
                            if (business_key.IsNotEmpty())
                            {
                                Common.Set_Business_Key(Convert.FromBase64String(business_key));
                            }

                            // The personal key follows the same rule: it is replaced only when
                            // present and is base64-decoded.
                            string personal_key = _info.GetString(CommonKeys.PersonDesKey);
                            if (personal_key.IsNotEmpty())
                            {
                                Common.Set_Personal_Key(Convert.FromBase64String(personal_key));
                            }
                        }
                    }
                }

                // This runs even when the request failed. Domains is never cleared, so entries
                // from an earlier load can still make this true.
                HadLoadDomain = Domains.Count > 0;
            }
            else
            {
                // Once any value is set, the non-local lookup does not run again. Only a failed
                // LBS query, which resets the value to null, allows a retry.
                if (HadLoadDomain != null)
                {
                    return;
                }
                string localeIdentifier = Foundation.NSLocale.CurrentLocale.LocaleIdentifier;
                int utcOffsetHours = System.TimeZoneInfo.Local.BaseUtcOffset.Hours;

                // The region counts as Chinese if the UI language or locale matches, or if the
                // base UTC offset is 8 hours. For example, "en_US" at UTC+8 qualifies.
                // BaseUtcOffset ignores daylight saving, and Hours drops the minutes part.
                bool isChineseRegion = (AirConfig.Shares.CurrentUILanguage.ContainsEx("zh-CN") || localeIdentifier.ContainsEx("zh-Hans") || localeIdentifier.ContainsEx("zh-CN") || utcOffsetHours == 8);
                bool CheckDomainResult = false;
                // With no network nothing changes and HadLoadDomain stays null, so a later call
                // tries again.
                if (SCNetworkReachability.Shares.NetworkIsConnected)
                {
                    // Marks the lookup as in progress so that concurrent callers returning early
                    // at the null check see it as started.
                    HadLoadDomain = false;
                    int reachability = 0;
                    if (isChineseRegion)
                    {
                        CheckDomainResult = true;
                    }
                    else
                    {
                        // Only non-Chinese regions probe the check URL. A reachable host gives 1
                        // and an unreachable one gives -1, and the value is passed on to the LBS
                        // query.
                        reachability = (CheckDomainReachable() ? 1 : -1);
                    }

                    Log.Information("LoadDomain--{0}--{1}--{2}--{3}", localeIdentifier, utcOffsetHours, CheckDomainResult, reachability);
                    // The LBS query runs for a Chinese region or when the check failed. A
                    // non-Chinese region with a reachable check domain skips it and ends with
                    // HadLoadDomain true and Domains unchanged.
                    if (CheckDomainResult || -1 == reachability)
                    {
                        int bizResult = QueryLbsDomain(String.Format(UrlGarrovikLbs, localeIdentifier, utcOffsetHours, reachability, AirHelper.Biz_Device_Type));
                        // A result of -1001 from the first query triggers one more query, using a
                        // template whose host name has been rewritten.
                        if (bizResult == -1001)
                        {
                            bizResult = QueryLbsDomain(String.Format(UrlGarrovikLbs.Replace("garrovikbiz.com", "garrovik.com"), localeIdentifier, utcOffsetHours, reachability, AirHelper.Biz_Device_Type));
                        }
                        // Any result other than 1 resets the state to null, so the non-local
                        // lookup can run again on a later call.
                        if (bizResult != 1)
                        {
                            HadLoadDomain = null;
                        }
                    }
                    if (HadLoadDomain != null)
                    {
                        HadLoadDomain = true;
                    }
                }
            }
        }

        /// <summary>
        /// Queries the LBS URL. When the result Code is 1, the reply's domain entries are merged
        /// into Domains and InChina is taken from the reply. A non-zero Code is returned as it is,
        /// and for Code 0 the ReturnCode is returned instead; LoadDomain treats a return of 1 as
        /// success.
        /// </summary>
        static int QueryLbsDomain(string url)
        {
            ExecuteResult _result = WebHelper.Shares.GetString(url, 5, true, "", 1, false, "", true, false, "");
            Log.Information("LoadDomain--{0},{1} {2}",_result.Code,_result.Message,"");
            if (_result.Code == 1)
            {
                JsonObject dict = _result.JsonObject;
                foreach (var _domain in dict.GetObject("domain"))
                {
                    Domains[_domain.Key] = _domain.Value.ToString();
                }
                // The "ared" value is lowercased before comparison, so "ZH" also sets InChina.
                // This overrides the culture-based guess made in LoadDomain.
                InChina = dict.GetString("ared").ToLower() == "zh";
            }

            if (_result.Code != 0)
            {
                return _result.Code;
            }
            return _result.ReturnCode;
        }

        /// <summary>
        /// Returns true only when the request reports no error; the response body is ignored.
        /// </summary>
        static bool CheckDomainReachable()
        {
            ExecuteResult _result = WebHelper.Shares.GetString(UrlCheckDomain, 5, false, "", 1, true, "", true, false, "");
            Log.Information("LoadDomain--{0}", _result.ErrorCode);
            if (!_result.NoError)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each forwarding property reads AirUrl.Shares every time it is used, so changes made
        /// there are seen at once.
        /// </summary>
        public static string UrlCheckDomain => AirUrl.Shares.UrlCheckDomain;

        public static string UrlGarrovikLbs => AirUrl.Shares.UrlGarrovikLbs;

        public static string UrlHeartbeat => AirUrl.Shares.UrlHeartbeat;

        public static string UrlWorkbenchOperationLog => AirUrl.Shares.UrlWorkbenchOperationLog;

        public static string UrlGetPhoneInfo => AirUrl.Shares.UrlGetPhoneInfo;

        public static string UrlGetBizInfo => AirUrl.Shares.UrlGetBizInfo;

        public static string UrlGetDevices => AirUrl.Shares.UrlGetDevices;

        public static string UrlBindRS => AirUrl.Shares.UrlBindRS;

        public static string UrlStreamingLog => AirUrl.Shares.UrlStreamingLog;

        public static string UrlGarroVikDeviceWall => AirUrl.Shares.UrlGarroVikDeviceWall;

        /// <summary>
        /// Only sets the flag. The cached push and post URLs stay in use until the next GetPushUrl,
        /// UrlPost or UrlPostNoPrivate call refreshes them.
        /// </summary>
        public static void ClearPushAndPostUrl()
        {
            _isClearPushAndPostUrl = true;
        }

        public static string UrlDevice6xAuthorizeHelp => AirUrl.Shares.UrlDevice6xAuthorizeHelp;

        /// <summary>
        /// This address is fixed here rather than taken from AirUrl.Shares.
        /// </summary>
        public static string UrlMoreMirrorHelp => "https://www.garrovik.com/forbusiness/history-release-note/";

        public static string UrlGarroVikHelp => AirUrl.Shares.UrlGarroVikHelp;

        public static string UrlReset2FA => AirUrl.Shares.UrlReset2FA;

        public static string UrlTurnServer => AirUrl.Shares.UrlTurnServer;

        public static string UrlCheckFeaturesStatus => AirUrl.Shares.UrlCheckFeaturesStatus;

        public static string UrlRemoteResponse => AirUrl.Shares.UrlRemoteResponse;

        public static string UrlGetBizDevicesInfo => AirUrl.Shares.UrlGetBizDevicesInfo;

        public static string UrlReset2FABackupCode => AirUrl.Shares.UrlReset2FABackupCode;

        public static string UrlQuickGuide => AirUrl.Shares.UrlQuickGuide;

        public static string UrlBizTask => AirUrl.Shares.UrlBizTask;

        public static string UrlBizTaskDelete => AirUrl.Shares.UrlBizTaskDelete;

        public static string UrlBizDelTaskList => AirUrl.Shares.UrlBizDelTaskList;

        public static string UrlBizDelTaskRetry => AirUrl.Shares.UrlBizDelTaskRetry;

        public static string UrlBizTaskFileList => AirUrl.Shares.UrlBizTaskFileList;

        public static string UrlBizDelTaskCreate => AirUrl.Shares.UrlBizDelTaskCreate;

        public static string UrlBizDelTaskDelete => AirUrl.Shares.UrlBizDelTaskDelete;

        public static string UrlBizDelTaskDetail => AirUrl.Shares.UrlBizDelTaskDetail;

        public static string UrlGetBusinessGroup => AirUrl.Shares.UrlGetBusinessGroup;

        public static string UrlBizTaskDetail => AirUrl.Shares.UrlBizTaskDetail;

        public static string UrlBizRetry => AirUrl.Shares.UrlBizRetry;

        public static string UrlSaveTeamMsg => AirUrl.Shares.UrlSaveTeamMsg;

        public static string UrlGetAvatar => AirUrl.Shares.UrlGetAvatar;

        public static string UrlChangeNickname => AirUrl.Shares.UrlChangeNickname;

        public static string UrlS3PartAuth => AirUrl.Shares.UrlS3PartAuth;

        public static string UrlBizAuth => AirUrl.Shares.UrlBizAuth;

        public static string UrlBizCompleteTask => AirUrl.Shares.UrlBizCompleteTask;

        public static string UrlS3PartComplete => AirUrl.Shares.UrlS3PartComplete;

        public static string UrlS3PartBizComplete => AirUrl.Shares.UrlS3PartBizComplete;

        public static string UrlS3PartUpload => AirUrl.Shares.UrlS3PartUpload;

        public static string UrlSystemNotifyResp => AirUrl.Shares.UrlSystemNotifyResp;

        public static string UrlSystemNotify => AirUrl.Shares.UrlSystemNotify;

        public static string UrlGetBetaRelation => AirUrl.Shares.UrlGetBetaRelation;

        public static string UrlLog => AirUrl.Shares.UrlLog;

        public static string UrlSignout => AirUrl.Shares.UrlSignout;

        public static string UrlPushCollect => AirUrl.Shares.UrlPushCollect;

        public static string UrlFriend => AirUrl.Shares.UrlFriend;

        public static string UrlAppMsgStat => AirUrl.Shares.UrlAppMsgStat;

        public static string UrlPostActionData => AirUrl.Shares.UrlPostActionData;

        public static string UrlThirdPartyLogin => AirUrl.Shares.UrlThirdPartyLogin;

        public static string UrlThirdPartyRegUser => AirUrl.Shares.UrlThirdPartyRegUser;

        public static string UrlUpgradeLog => AirUrl.Shares.UrlUpgradeLog;

        public static string UrlAirMirrorUseLog => AirUrl.Shares.UrlAirMirrorUseLog;

        public static string UrlBusinessSetting => AirUrl.Shares.UrlBusinessSetting;

        public static string UrlUpdateDeviceInfo => AirUrl.Shares.UrlUpdateDeviceInfo;

        public static string UrlGetUserAuthinfo => AirUrl.Shares.UrlGetUserAuthinfo;

        public static string UrlUndeploy => AirUrl.Shares.UrlUndeploy;   

        public static string UrlGetUserPackapk => AirUrl.Shares.UrlGetUserPackapk;

        public static string UrlBizFileOperation => AirUrl.Shares.UrlBizFileOperation;

        public static string UrlLinkDeviceStat => AirUrl.Shares.UrlLinkDeviceStat;

        public static string UrlFeedback => AirUrl.Shares.UrlFeedback;

        public static string UrlBusinessFeedback => AirUrl.Shares.UrlBusinessFeedback;

        public static string UrlDataLB => AirUrl.Shares.UrlDataLB;

        public static string UrlBitDataLB => AirUrl.Shares.UrlBitDataLB;

        public static string UrlPushStat => AirUrl.Shares.UrlPushStat;

        public static string UrlBizNodeUse => AirUrl.Shares.UrlBizNodeUse;

        public static string UrlBizForwardClient => AirUrl.Shares.UrlBizForwardClient;

        public static string UrlVNCForward => AirUrl.Shares.UrlVNCForward;

        public static string UrlErrorCollection => AirUrl.Shares.UrlErrorCollection;

        public static string UrlGetToken => AirUrl.Shares.UrlGetToken;

        public static string UrlOffLineMsg => AirUrl.Shares.UrlOffLineMsg;

        public static string UrlPCStat => AirUrl.Shares.UrlPCStat;

        public static string UrlUnbindPC => AirUrl.Shares.UrlUnbindPC;

        public static string UrlPushToDevice => AirUrl.Shares.UrlPushToDevice;

        public static string UrlUpdatePC => AirUrl.Shares.UrlUpdatePC;

        public static string UrlBusinessGetDevices => AirUrl.Shares.UrlBusinessGetDevices;

        public static string UrlGetUploadAuth => AirUrl.Shares.UrlGetUploadAuth;

        public static string UrlCloudResponse => AirUrl.Shares.UrlCloudResponse;

        public static string UrlGetRegUser => AirUrl.Shares.UrlGetRegUser;

        public static string UrlForgetPassword => AirUrl.Shares.UrlForgetPassword;

        public static string UrlPushLB => AirUrl.Shares.UrlPushLB;

        public static string UrlPostLB => AirUrl.Shares.UrlPostLB;

        /// <summary>
        /// UrlLogin maps to AirUrl's business login address, and UrlAutoLogin does the same for
        /// business auto-login.
        /// </summary>
        public static string UrlLogin => AirUrl.Shares.UrlBusinessLogin;

        public static string UrlNewBusinessLogin => AirUrl.Shares.UrlNewBusinessLogin;

        public static string UrlChangePassword => AirUrl.Shares.UrlChangePassword;

        public static string UrlGetDataflow => AirUrl.Shares.UrlGetDataflow;

        public static string UrlLoginRecord => AirUrl.Shares.UrlLoginRecord;

        public static string UrlAppIcon => AirUrl.Shares.UrlAppIcon;

        public static string UrlUploadStat => AirUrl.Shares.UrlUploadStat;

        public static string UrlDownloadStat => AirUrl.Shares.UrlDownloadStat;

        public static string UrlCheckBusinessUpgrade => AirUrl.Shares.UrlCheckBusinessUpgrade;

        public static string UrlEula => AirUrl.Shares.UrlEula;

        public static string UrlSignup => AirUrl.Shares.UrlSignup;

        public static string UrlPrivacyPolicy => AirUrl.Shares.UrlPrivacyPolicy;

        public static string UrlUpgradeWebPackage => AirUrl.Shares.UrlUpgradeWebPackage;

        /// <summary>
        /// Returns the base post URL, without the device-stat path. GetPostUrl refreshes it when it
        /// is empty or flagged, and the result and error text from that call are discarded. The
        /// return is empty if no lookup has ever succeeded.
        /// </summary>
        public static string UrlPostNoPrivate(string acctID)
        {
            string strRet = string.Empty;
            string strErr = string.Empty;
            if (string.IsNullOrEmpty(_postUrl) || _isClearPushAndPostUrl)
            {
                GetPostUrl(acctID, out strRet, out strErr);
            }
            return _postUrl;
        }

        public static string UrlBusinessHome => AirUrl.Shares.UrlBusinessHome;

        public static string UrlBusinessTwoStepValid => AirUrl.Shares.UrlBusinessTwoStepValid;

        public static string UrlNonRootHelper => AirUrl.Shares.UrlNonRootHelper;

        public static string UrlUsbInstall => AirUrl.Shares.UrlUsbInstall;

        public static string UrlGetProvisioning => AirUrl.Shares.UrlGetProvisioning;

        public static string UrlGetProvisioninglist => AirUrl.Shares.UrlGetProvisioninglist;

        public static string UrlGetBusinessUserPackage => AirUrl.Shares.UrlGetBusinessUserPackage;

        public static string UrlAutoLogin => AirUrl.Shares.UrlBusinessAutoLogin;

        public static string UrlBizPremium => AirUrl.Shares.UrlBizPremium;

        public static string UrlRSPremium => AirUrl.Shares.UrlRSPremium;

        public static string UrlGarroVikBrowser => AirUrl.Shares.UrlGarroVikBrowser;

        public static string UrlPolicyConfigPage => AirUrl.Shares.UrlPolicyConfigPage;

        public static string UrlGarroVik => AirUrl.Shares.UrlGarroVik;

        public static string UrlGarroVikDownload => AirUrl.Shares.UrlGarroVikDownload;

        public static string UrlGarroVikBusinessTrial => AirUrl.Shares.UrlGarroVikBusinessTrial;

        public static string UrlGarroVikBusinessAboutUS => AirUrl.Shares.UrlGarroVikBusinessAboutUS;

        public static string UrlGarroVikBusinessDownload => AirUrl.Shares.UrlGarroVikBusinessDownload;

        public static string UrlGarroVikBeta => AirUrl.Shares.UrlGarroVikBeta;

        public static string UrlQiniu => AirUrl.Shares.UrlQiniu;

        public static string UrlOfRefreshToken => AirUrl.Shares.UrlOfRefreshToken;

        public static string UrlOfRefreshUToken => AirUrl.Shares.UrlOfRefreshUToken;

        /// <summary>
        /// Fills useTcp with "true" on first use and parses it. bool.Parse accepts "true" or
        /// "false" in any letter case and throws on anything else.
        /// </summary>
        public static bool UseTCP
        {
            get
            {
                if (string.IsNullOrEmpty(useTcp))
                {
                    useTcp = "true";
                    if (string.IsNullOrEmpty(useTcp))
                    {
                        useTcp = "true";
                    }
                }
                return bool.Parse(useTcp);
            }
        }

        /// <summary>
        /// Extracts push and post endpoints from a load-balancer reply; a null reply changes
        /// nothing.
        /// </summary>
        public static void ParsePushUrl(JsonObject dict)
        {
            if (dict == null)
            {
                return;
            }

            if (UseTCP)
            {
                // In TCP mode each of the three keys is taken only when present and non-empty, so
                // a missing key keeps the cached value.
                if (dict.ContainsKey(AirUserKeys.PushTcpSubUrl) && !dict.GetString(AirUserKeys.PushTcpSubUrl).IsEmpty())
                {
                    _pushUrl = dict.GetString(AirUserKeys.PushTcpSubUrl);
                }
                if (dict.ContainsKey(AirUserKeys.PushPubUrl) && !dict.GetString(AirUserKeys.PushPubUrl).IsEmpty())
                {
                    // This assigns _postUrl directly, so _postUrlDetail keeps its previous value
                    // until GetPostUrl or the UrlPostBase setter recomputes it.
                    _postUrl = dict.GetString(AirUserKeys.PushPubUrl);
                }
                if (dict.ContainsKey(AirUserKeys.PushTcpSubUrlBack) && !dict.GetString(AirUserKeys.PushTcpSubUrlBack).IsEmpty())
                {
                    _pushUrlBack = dict.GetString(AirUserKeys.PushTcpSubUrlBack);
                }
            }
            else
            {
                // In WebSocket mode a key that is present replaces the cached URL even when its
                // value is empty, and the post URL is left unchanged.
                if (dict.ContainsKey(AirUserKeys.PushWssSubUrl))
                {
                    _pushUrl = dict.GetString(AirUserKeys.PushWssSubUrl);
                }
                if (dict.ContainsKey(AirUserKeys.PushWssSubUrlBack))
                {
                    _pushUrlBack = dict.GetString(AirUserKeys.PushWssSubUrlBack);
                }
            }

            // Guarantees a fallback endpoint whenever a primary exists.
            if (_pushUrlBack.IsEmpty() && _pushUrl.IsNotEmpty())
            {
                _pushUrlBack = _pushUrl;
            }
        }

        /// <summary>
        /// Returns the push endpoint, querying the push load balancer when none is cached or the
        /// clear flag is set. A failed query leaves the cached URLs as they were and puts the
        /// message in strErr.
        /// </summary>
        public static string GetPushUrl(string acctID, int reConnectCount, bool useBackUrl, out string strRet, out string strErr)
        {
            strErr = string.Empty;
            strRet = string.Empty;
            if (_pushUrl.IsEmpty() || _isClearPushAndPostUrl)
            {
                // The query URL is built from the account ID and that account's push key from
                // AirHelper.GetPCPushKey.
                string urlPushLB = String.Format(UrlPushLB, acctID, AirHelper.GetPCPushKey(acctID));
                ExecuteResult _result = WebHelper.Shares.GetString(urlPushLB);
                if (_result.NoError)
                {
                    // If the result carries no parsed JSON object, the raw response text is parsed
                    // instead.
                    JsonObject _json = _result.JsonObject ?? JsonParser.ParseJson(_result.ToString()) as JsonObject;
                    if (_json != null)
                    {
                        ParsePushUrl(_json);
                    }
                }
                else
                {
                    strErr = _result.Message;
                    Log.Information("", _result.ReturnCode, _result.Message, reConnectCount);
                }
            }

            if (_pushUrlBack.IsEmpty() && _pushUrl.IsNotEmpty())
            {
                _pushUrlBack = _pushUrl;
            }

            // The fallback is returned once the reconnect count passes the configured maximum, or
            // when the caller asks for it. For example, with a maximum of 3, a count of 4 gets the
            // fallback. This path leaves the clear flag set.
            if (reConnectCount > AirConfig.Shares.ReconnectMaxCount || useBackUrl)
            {
                return _pushUrlBack;
            }

            // The flag is cleared only when a primary endpoint exists, so a failed refresh is
            // tried again on the next call.
            if (!_pushUrl.IsEmpty() && _isClearPushAndPostUrl)
            {
                _isClearPushAndPostUrl = false;
            }
            return _pushUrl;
        }

        /// <summary>
        /// When a push port is configured, keeps the text before the first ':' and appends that
        /// port. With no port configured, the input is returned unchanged.
        /// </summary>
        public static string GetUrlPush(string pushUrl)
        {
            string url = pushUrl;
            string port = AirConfig.Shares.PushPort;
            if (!port.IsEmpty())
            {
                url = pushUrl.Split(':')[0] + "" + port;
            }
            return url;
        }

        public static string UrlPush
        {
            get { return _pushUrl; }
            set { _pushUrl = value; }
        }

        /// <summary>
        /// The setter keeps _postUrlDetail consistent with the new base URL.
        /// </summary>
        public static string UrlPostBase
        {
            get
            {
                return _postUrl;
            }
            set
            {
                _postUrl = value;
                _postUrlDetail = String.Format("{0}/api/device/collect/devicestat", _postUrl);
            }
        }

        /// <summary>
        /// Returns the device-stat post URL, running GetPostUrl when it is empty or flagged. strRet
        /// and strErr hold that lookup's raw reply and error, and stay empty when no lookup ran.
        /// </summary>
        public static string UrlPost(string acctID, out string strRet, out string strErr)
        {
            strRet = string.Empty;
            strErr = string.Empty;
            if (string.IsNullOrEmpty(_postUrlDetail) || _isClearPushAndPostUrl)
            {
                GetPostUrl(acctID, out strRet, out strErr);
            }
            return _postUrlDetail;
        }

        /// <summary>
        /// Queries the post load balancer and caches the publish URL along with its device-stat
        /// variant. strRet receives the raw response text, and strErr the error message if the
        /// request failed.
        /// </summary>
        static void GetPostUrl(string acctID, out string strRet, out string strErr)
        {
            // With maxTries at 1, the loop sends at most one request. It ends early after a reply
            // that contains the publish key.
            int maxTries = 1;
            int tries = 0;
            strRet = "";
            strErr = "";
            while (true)
            {
                if (tries >= maxTries)
                {
                    break;
                }
                string urlPostLB = String.Format(UrlPostLB, acctID, AirHelper.GetPCPushKey(acctID));
                ExecuteResult _result = WebHelper.Shares.GetString(urlPostLB);
                string result = _result.ToString();
                strRet = result;
                if (!_result.NoError)
                {
                    strErr = _result.Message;
                }
                Log.Debug("GetPostUrl--{0} {1}", result, strErr);
                // An empty response counts as a used try and is followed by no parsing.
                if (String.IsNullOrEmpty(result))
                {
                    tries++;
                    continue;
                }

                var _json = JsonParser.ParseJson(result) as JsonObject;
                // A reply that has the key with an empty value still clears the flag and ends the
                // loop, but it keeps the cached URLs.
                if (_json != null && _json.ContainsKey(AirUserKeys.PushPubUrl))
                {
                    if (_json.GetString(AirUserKeys.PushPubUrl).IsNotEmpty())
                    {
                        // The stored value is read as a JsonString to take its raw text.
                        _postUrl = ((_json[AirUserKeys.PushPubUrl]) as JsonString).Value;
                        _postUrlDetail = String.Format("{0}/api/device/collect/devicestat", _postUrl);
                    }
                    _isClearPushAndPostUrl = false;
                    break;
                }
                tries++;
            }
        }

        /// <summary>
        /// Plain storage; nothing in this class writes it except the setter.
        /// </summary>
        public static long ServerTimeStamp
        {
            get
            {
                return _ServerTimeStamp;
            }
            set
            {
                _ServerTimeStamp = value;
            }
        }

        public static string UrlS3FeedbackAuthPart => AirUrl.Shares.UrlS3FeedbackAuthPart;

        public static string UrlS3FeedbackComplete => AirUrl.Shares.UrlS3FeedbackComplete;

        public static string UrlFeedbackAuth => AirUrl.Shares.UrlFeedbackAuth;

        public static string UrlFeedbackBind => AirUrl.Shares.UrlFeedbackBind;

        public static string UrlPCFeedback => AirUrl.Shares.UrlPCFeedback;

        public static string UrlFileManagerOfUpload => AirUrl.Shares.UrlFileManagerOfUpload;

        public static string UrlFileManagerOfDownload => AirUrl.Shares.UrlFileManagerOfDownload;

        public static string UrlNewLoginStat => AirUrl.Shares.UrlNewLoginStat;

        public static string UrlScreenCaptureUseLog => AirUrl.Shares.UrlScreenCaptureUseLog;

        public static string UrlCameraUseLog => AirUrl.Shares.UrlCameraUseLog;

        /// <summary>
        /// These two properties reuse the screen-capture and camera log URLs under other names.
        /// </summary>
        public static string UrlAirMirrorScreenshotStat => UrlScreenCaptureUseLog;
        public static string UrlAirMirrorCamera => UrlCameraUseLog;
        public static string UrlStreamingRSLog => AirUrl.Shares.UrlStreamingRSLog;
        public static string UrlAirCloudStat => AirUrl.Shares.UrlAirCloudStat;
        public static string UrlAirIMEStat => AirUrl.Shares.UrlAirIMEStat;
        public static string UrlHowToAddDevices => AirUrl.Shares.UrlHowToAddDevices;

        public static string UrlGetBusinessCommonConfig => AirUrl.Shares.UrlGetBusinessCommonConfig;

        public static TokenInfo TokenInfo => tokenInfo;

        
        /// <summary>
        /// The getter reads AirConfig.Shares.StreamRate. The setter writes the value as text to the
        /// "smfps_v2" key of the General section in the config ini file and does not touch
        /// AirConfig.
        /// </summary>
        public static int StreamingFPS
        {
            get
            {
                return AirConfig.Shares.StreamRate;
            }
            set
            {
                quameVik.CoreFoundation.IniClass.SetIniSectionKey("General", "smfps_v2", value.ToString(), Folder.ConfigIniFile);
            }
        }

        /// <summary>
        /// The getter maps each pair of quality levels to one stream setting: HD and D_HD give
        /// BestQuality, SD and D_SD give AutoSelect, and LD and D_LD give BestSpeed. Any other
        /// level stays Default. The result is returned as an int.
        /// </summary>
        public static int StreamingQuality
        {
            get
            {
                StreamQualityEnum result = StreamQualityEnum.Default;
                switch (AirConfig.Shares.DynamicImageQuality)
                {
                    case AirMirrorQualityEnum.HD:
                    case AirMirrorQualityEnum.D_HD:
                        {
                            result = StreamQualityEnum.BestQuality;
                            break;
                        }
                    case AirMirrorQualityEnum.SD:
                    case AirMirrorQualityEnum.D_SD:
                        {
                            result = StreamQualityEnum.AutoSelect;
                            break;
                        }
                    case AirMirrorQualityEnum.LD:
                    case AirMirrorQualityEnum.D_LD:
                        {
                            result = StreamQualityEnum.BestSpeed;
                            break;
                        }
                }
                return (int)result;
            }
            set
            {
                // The setter writes the raw int to the "sm_v2" ini key without mapping it back to
                // a quality level.
                quameVik.CoreFoundation.IniClass.SetIniSectionKey("General", "sm_v2", value.ToString(), Folder.ConfigIniFile);
            }
        }
    }
}
