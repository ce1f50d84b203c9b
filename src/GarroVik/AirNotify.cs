/*
 * Models one notification and builds it from a parsed JSON dictionary. Convert is the entry point.
 * It reads the shared keys, then branches on the alert type: "ann" reads typed JSON values and a
 * link_handler object, while "alert" reads mostly string values and reshapes the language,
 * channel, version and device fields. It then fills app info, content, icon and action buttons,
 * and drops the result if both title and content are empty. ExtraLinkUrl later turns LinkUrl into
 * a final URL, adding query parameters drawn from ExtraParas and the current user on
 * AirSocket.ShareInstance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using AppKit;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Fields are public and mutable. Convert fills them, and the getters of ChatId, Actions,
    /// ExtraLinkUrl and AppName add fallbacks for empty or missing values.
    /// </summary>
    public class AirNotify : IAirMsg
    {
        public String ApkID = String.Empty;
        public String Title = String.Empty;
        public String Content = String.Empty;
        public String Progress = String.Empty;
        public String MsgID = String.Empty;
        /// <summary>
        /// Defaults to 0 and is set here only through the five-argument constructor.
        /// </summary>
        public int DataState = 0;
        private String mSbnKey = String.Empty;
        private String _chatId = "";
        public String LinkUrl = String.Empty;
        public int TipCount;

        /// <summary>
        /// Audience filters set by Convert. For "ann" they hold the serialized JSON text of the
        /// source value. For "alert" they hold either JSON-array text built from a comma list or
        /// the raw string.
        /// </summary>
        public String AlertLanguage = String.Empty;
        public int AlertLoginLevel = 0;
        public String AlertDeviceType = String.Empty;
        public String AlertChannel = String.Empty;
        /// <summary>
        /// Copied from link_handler.link_extra_keys. Each entry is read as an object with key,
        /// formType and includeKeys, and is consumed by ExtraLinkUrl when the URL is built.
        /// </summary>
        public JsonArray ExtraParas;

        /// <summary>
        /// For "alert" these come from dotted version strings with the dots removed, so "2.1.5"
        /// becomes 215. An unparsable value gives 0.
        /// </summary>
        public int AlertAppVerStart = 0;
        public int AlertAppVerEnd = 0;

        /// <summary>
        /// In Convert only the value 2 has an effect: it appends an encrypted q parameter to
        /// LinkUrl.
        /// </summary>
        public int AlertOpenType = 0;

        /// <summary>
        /// Set from app_ver_beta, and only for "ann" payloads.
        /// </summary>
        public bool AlertOnlyBete = false;

        /// <summary>
        /// Parameters of the link_handler action. In Convert they feed the upgrade URL and the
        /// open_dyn_params placeholder list.
        /// </summary>
        private  JsonObject mActionParams;
        public bool? ShowDeviceInfo;
        //操作方法名称
        private String mActionKey = String.Empty;
        //操作方法
        private String mActionMethod = String.Empty;

        public bool CanbeOverwritten = true;
        /// <summary>
        /// Starts at construction time. Convert replaces it with the time key, given as Unix
        /// milliseconds and converted to local time.
        /// </summary>
        public DateTime Date = DateTime.Now;
        /// <summary>
        /// Unix milliseconds stamped by Convert when the object is built.
        /// </summary>
        public long CreatedTime = 0;
        public long LastDisplayTime = 0;
        public NSImage Icon;

        public bool IsSaving;
        public bool HasDisplay;
        public bool State;

        private long mNID = 0;
        private String mIdentifier = "";
        /// <summary>
        /// PID, PIDSrc, From and PType start at "-1". Convert replaces PID with a new
        /// AirCommon.CreatePid value and copies it into Identifier.
        /// </summary>
        private String mPID = "-1";
        private String mPIDSrc = "-1";
        private String mFrom = "-1";
        private AirDevice mDevice;
        public Action Action;
        private String mPType = "-1";
        public Boolean AllowResizeWindow { get; set; }
        public String SbnKey
        {
            get
            {
                return mSbnKey; 
            }
            set
            {
                mSbnKey = value;
            }
        }
        /// <summary>
        /// Never returns null: a null assigned through the setter reads back as an empty string.
        /// </summary>
        public string ChatId { 
            get {
                if (_chatId == null)
                {
                    return "";
                }
                return _chatId;
            }
            set { _chatId = value; } 
        }

        /// <summary>
        /// Computed anew on every read, so the time stamp and user values are current each time. It
        /// returns "" when LinkUrl is empty. Otherwise it substitutes the [language] token, merges
        /// values described by ExtraParas into the query string, and finally passes the URL through
        /// WebHelper.AppendBasicInfoToUrl.
        /// </summary>
        public String ExtraLinkUrl
        {
            get
            {
                // An empty LinkUrl returns before any configuration or user lookup.
                if (LinkUrl.IsEmpty())
                {
                    return "";
                }
                String ret = this.LinkUrl;
                // With a configured language name of "EN", "lang=[language]" becomes "lang=en".
                // Only the lowercased name is inserted.
                ret = ret.Replace("[language]", AirConfig.ShareInstance.CLanguageName.ToLower());
                if (this.ExtraParas != null)
                {
                    // The existing query is parsed into a name/value collection, so extra
                    // parameters are added beside the ones already there. The collection's
                    // ToString re-encodes the whole query when it is written back.
                    var uriBuilder = new UriBuilder(ret);
                    var col = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);
                    foreach (IJsonType k in this.ExtraParas)
                    {
                        // An entry missing key, formType or includeKeys is skipped by the check
                        // below.
                        var item = k as JsonObject;
                        string orilKey = item.GetString("key");
                        string formType = item.GetString("formType");
                        var keys = item.GetArray("includeKeys");
                        if (!orilKey.IsEmpty() && !formType.IsEmpty() && keys != null)
                        {
                            // In "encrypt" mode all listed fields go into one JSON object. That
                            // object is serialized, encrypted with AirHelper.GetEncryptString and
                            // added as a single parameter named by key.
                            if (formType == "encrypt")
                            {
                                var encryptJson = new JsonObject();
                                foreach (JsonString v in keys)
                                {
                                    string key = v.Value;
                                    switch (key)
                                    {
                                        case "account_id":
                                            // With no logged-in user, continue skips this name and
                                            // moves to the next entry in includeKeys. Names not
                                            // matched by the switch are ignored.
                                            if(AirSocket.ShareInstance.User == null)
                                            {
                                                continue;
                                            }
                                            // account_id is stored as a JSON number, so AccountId
                                            // must parse as a long.
                                            encryptJson.Add(key, long.Parse(AirSocket.ShareInstance.User?.AccountId));
                                            break;
                                        case "device_id":
                                            if (AirSocket.ShareInstance.User == null)
                                            {
                                                continue;
                                            }
                                            encryptJson.Add(key, AirSocket.ShareInstance.User?.DeviceID);
                                           
                                            break;
                                        case "t":
                                            // t is the current Unix time in milliseconds, taken at
                                            // each read of ExtraLinkUrl.
                                            encryptJson.Add(key, DateTimeHelper.CurrentUnixMilliseconds);
                                            break;
                                        case "mail":
                                            if (AirSocket.ShareInstance.User == null)
                                            {
                                                continue;
                                            }
                                            encryptJson.Add(key, AirSocket.ShareInstance.User?.Account);
                                            break;
                                        case "nickname":
                                            if (AirSocket.ShareInstance.User == null)
                                            {
                                                continue;
                                            }
                                            encryptJson.Add(key, AirSocket.ShareInstance.User?.NickName);
                                            break;
                                        case "id":
                                            // id is this notification's MsgID, which needs no
                                            // logged-in user.
                                            encryptJson.Add(key, MsgID);
                                            break;
                                    }
                                }
                                // The encrypted parameter is added even if no listed name matched,
                                // in which case the encrypted object is empty.
                                col.Add(orilKey, AirHelper.GetEncryptString(JsonParser.SaveString(encryptJson)));
                            }
                            else
                            {
                                // Any other form type sends one plain value. Each matched name
                                // overwrites value, so with includeKeys ["id","t"] only the time
                                // stamp is sent.
                                object value = null;
                                foreach (JsonString key in keys)
                                {
                                    switch (key.Value)
                                    {
                                        case "account_id":
                                            if (AirSocket.ShareInstance.User == null)
                                            {
                                                continue;
                                            }
                                            value = AirSocket.ShareInstance.User?.AccountId;
                                            break;
                                        case "device_id":
                                            if (AirSocket.ShareInstance.User == null)
                                            {
                                                continue;
                                            }
                                            value = AirSocket.ShareInstance.User?.DeviceID;
                                            break;
                                        case "t":
                                            value = DateTimeHelper.CurrentUnixMilliseconds;
                                            break;
                                        case "mail":
                                            if (AirSocket.ShareInstance.User == null)
                                            {
                                                continue;
                                            }
                                            value = AirSocket.ShareInstance.User?.Account;
                                            break;
                                        case "nickname":
                                            if (AirSocket.ShareInstance.User == null)
                                            {
                                                continue;
                                            }
                                            value = AirSocket.ShareInstance.User?.NickName;
                                            break;
                                        case "id":
                                            value = MsgID;
                                            break;
                                    }
                                }
                                // If no name matched, or every matched name needed a missing user,
                                // the parameter is left out.
                                if (value != null)
                                {
                                    col.Add(orilKey, value.ToString());
                                }

                            }

                        }
                    }
                    // Writing the query back and rebuilding the URL keeps the scheme, host and
                    // path parsed from LinkUrl.
                    uriBuilder.Query = col.ToString();
                   
                    ret = uriBuilder.ToString();


                }
                // Both the plain URL and the one with extra parameters end here, with both flags
                // true and empty strings for the last two arguments.
                return WebHelper.ShareInstance.AppendBasicInfoToUrl(ret, true, true, "", "");
            }
        }
        public String ActionKey        
        {
            get
            {
                return mActionKey; 
            }
            set
            {
                mActionKey = value;
            }
        }

        public String ActionMethod
        {
            get
            {
                return mActionMethod;
            }
            set
            {
                mActionMethod = value;
            }
        }

        public JsonObject ActionParams
        {
            get
            {
                return mActionParams;
            }
            set
            {
                mActionParams = value;
            }
        }
        public AirNotifyType NotifyType
        {
            get;
            set;
        }
        /// <summary>
        /// Groups the Alert, FriendAdd and FriendResult types as system notices. Every other
        /// AirNotifyType value counts as non-system.
        /// </summary>
        public Boolean IsSystemNotication
        {
            get
            {
                return NotifyType == AirNotifyType.Alert || NotifyType == AirNotifyType.FriendAdd || NotifyType == AirNotifyType.FriendResult;
            }
        }

        /// <summary>
        /// Convert sets this when the source says is_auto_close is false ("ann") or "0" ("alert").
        /// Otherwise it stays false.
        /// </summary>
        public Boolean IgnoreAutoClose
        {
            get;
            set;
        }
        public AppInfo AppInfo
        {
            get;
            set;
        }
        public Int64 NID
        {
            get
            {
                return mNID; 
            }
            set
            {
                mNID = value;
            }
        }

        public String Identifier
        {
            get
            {
                return mIdentifier;
            }
            set
            {
                mIdentifier = value;
            }
        }

        public String PID
        {
            get
            {
                return mPID;
            }
            set
            {
                mPID = value;
            }
        }

        public String PIDSrc
        {
            get
            {
                return mPIDSrc;
            }
            set
            {
                mPIDSrc = value;
            }
        }

        public String From
        {
            get
            {
                return mFrom;
            }
            set
            {
                mFrom = value;
            }
        }

        public AirDevice Device
        {
            get
            {
                return mDevice;
            }
            set
            {
                mDevice = value;
            }
        }

        public String PType
        {
            get
            {
                return mPType;
            }
            set
            {
                mPType = value;
            }
        }

        public Boolean IsReply
        {
            get;
            set;
        }

        public Boolean IsUnread
        {
            get;
            set;
        }

        private List<ActionObject> mAction;
        /// <summary>
        /// Created lazily, so Convert and callers can Add without a null check. Assigning null
        /// makes the next read return a new empty list.
        /// </summary>
        public List<ActionObject> Actions
        {
            get
            {
                if (mAction == null)
                {
                    mAction = new List<ActionObject>();
                }
                return mAction;
            }
            set
            {
                mAction = value;
            }
        }

        private Boolean mIsCollect = false;
        /// <summary>
        /// Convert only ORs in the presence of a collect key for "alert" payloads. The key's value
        /// is never read.
        /// </summary>
        public Boolean IsCollect
        {
            get
            {
                return mIsCollect;
            }
            set
            {
                mIsCollect = value;
            }
        }

        //是否需要将数据插入到数据库暂存 (用于过滤通知消息重复入库)
        private Boolean mNeedInsertToDb = true;
        /// <summary>
        /// Defaults to true. Convert only ANDs source flags into it, so once it is false it stays
        /// false during conversion.
        /// </summary>
        public Boolean NeedInsertToDb
        {
            get
            {
                return mNeedInsertToDb;
            }
            set
            {
                mNeedInsertToDb = value;
            }
        }
        
        //点击X关闭，不再提醒
        public Boolean NotShowAgain
        {
            get;
            set;
        }
        /// <summary>
        /// AppInfo starts null. Convert replaces it with a default AppInfo when no appinfo key
        /// supplied one.
        /// </summary>
        public AirNotify()
        {
            this.AppInfo = null;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so AppInfo is reset to null before these
        /// assignments run.
        /// </summary>
        public AirNotify(String apkId, String title, AppInfo appInfo, Boolean state):this()
        {
            this.ApkID = apkId;
            this.Title = title;
            this.State = state;
            this.AppInfo = appInfo;
        }

        /// <summary>
        /// Adds DataState on top of the four-argument constructor.
        /// </summary>
        public AirNotify(String apkId, String title, AppInfo appInfo, Boolean state, int dataState):this(apkId, title, appInfo, state)
        {
            this.DataState = dataState;
        }

        /// <summary>
        /// Parses a JSON string of app metadata whose keys mirror AppInfo.ToString. A missing key
        /// keeps the AppInfo constructor default. A null or empty string leaves the current AppInfo
        /// untouched.
        /// </summary>
        public void ConvertAppInfo(String appInfo)
        {
            var appInfoS = appInfo;
            if (!String.IsNullOrEmpty(appInfoS))
            {
                AppInfo tmpAppInfo = new AppInfo();
                // The string is expected to parse to a JSON object, since the keys are looked up
                // on the result.
                JsonObject ret = JsonParser.ParseJson(appInfoS) as JsonObject;
                if (ret.ContainsKey("name"))
                {
                    tmpAppInfo.Name = ret.GetString("name");
                }
                if (ret.ContainsKey("date"))
                {
                    // date is Unix milliseconds converted to local time, matching the way ToString
                    // writes it.
                    tmpAppInfo.Date = DateTimeHelper.ToLocaltimeFromMilliseconds(((JsonNumber)ret["date"]).Value);
                }
                if (ret.ContainsKey("size"))
                {
                    tmpAppInfo.Size = ret.GetString("size");
                }
                if (ret.ContainsKey("ver"))
                {
                    tmpAppInfo.Ver = ret.GetString("ver");
                }
                if (ret.ContainsKey("iconmd5"))
                {
                    tmpAppInfo.IconMd5 = ret.GetString("iconmd5");
                }
                // Replaces AppInfo as a whole, so values set earlier on the previous instance are
                // dropped.
                this.AppInfo = tmpAppInfo;
            }
        }

        /// <summary>
        /// Builds an AirNotify from a push dictionary, with alertType choosing the "ann" or "alert"
        /// branch; otherwise only the shared keys are read. Returns null for a null dictionary or
        /// when both title and content end up empty. Any exception is logged and the object built
        /// up to that point is returned.
        /// </summary>
        public static AirNotify Convert(AirSocket airSocket, JsonObject dict, String alertType = "")
        {
            AirNotify ret = null;
            try
            {
                if (dict == null)
                {
                    return null;
                }
                ret = new AirNotify();
                // Each conversion calls CreatePid, and the value is copied into Identifier at the
                // end.
                ret.PID = AirCommon.CreatePid();
                ret.CreatedTime = DateTimeHelper.CurrentUnixMilliseconds;
                if (dict.ContainsKey("nid"))
                {
                    ret.NID = dict.GetLong("nid");
                }
                if (dict.ContainsKey("apkid"))
                {
                    ret.ApkID = dict.GetString("apkid");
                }
                if (dict.ContainsKey("id"))
                {
                    ret.MsgID = dict.GetString("id");
                }
                if (dict.ContainsKey("title"))
                {
                    ret.Title = dict.GetString("title");
                }

                if (dict.ContainsKey("quick_reply"))
                {
                    //从notify数据（dict）读取quick_reply字段
                    ret.IsReply = dict.GetBool("quick_reply");
                }
                if (dict.ContainsKey("chatid"))
                {
                    ret.ChatId = dict.GetString("chatid");
                }
                if (dict.ContainsKey("sbn_key"))
                {
                    ret.SbnKey = dict.GetString("sbn_key");
                }
                if (dict.ContainsKey("link_url"))
                {
                    // Cast directly to JsonString, so link_url must be a JSON string. It is read
                    // before link_handler so that upgrade and open_dyn_params below can replace or
                    // rewrite it.
                    ret.LinkUrl = ((JsonString)dict["link_url"]).Value;
                }

                if (dict.ContainsKey("login_level"))
                {
                    ret.AlertLoginLevel = dict.GetInt("login_level");
                }

                // Content is still empty on a fresh object, so summary is taken whenever present.
                // A content key read later overwrites it.
                if (dict.ContainsKey("summary"))
                {
                    if (String.IsNullOrEmpty(ret.Content))
                    {
                        ret.Content = ((JsonString)dict["summary"]).Value;
                    }
                }
                // The "ann" branch reads booleans and integers as typed JSON values. It stores
                // app_channel, app_type and language as serialized JSON text.
                if (alertType.Compare( "ann"))
                {
                    if (dict.ContainsKey("is_auto_close"))
                    {
                        // Inverted: is_auto_close false means the notice should not close by
                        // itself.
                        ret.IgnoreAutoClose = dict.GetBool("is_auto_close") == false;
                    }
                    if (dict.ContainsKey("is_save"))
                    {
                        ret.NeedInsertToDb = ret.NeedInsertToDb && dict.GetBool("is_save");
                    }
                    if (dict.ContainsKey("app_channel"))
                    {
                        ret.AlertChannel = JsonParser.SaveString(dict["app_channel"]);
                    }
                    if (dict.ContainsKey("app_type"))
                    {
                        ret.AlertDeviceType = JsonParser.SaveString(dict["app_type"]);
                    }
                    if (dict.ContainsKey("language"))
                    {

                        ret.AlertLanguage = JsonParser.SaveString(dict["language"]);
                    }
                    if (dict.ContainsKey("app_ver_start"))
                    {
                        ret.AlertAppVerStart = dict.GetInt("app_ver_start");
                    }
                    if (dict.ContainsKey("app_ver_end"))
                    {
                        ret.AlertAppVerEnd = dict.GetInt("app_ver_end");
                    }
                    if (dict.ContainsKey("link_handler"))
                    {
                        // link_handler describes the click action: an action name, a method,
                        // params and link_extra_keys.
                        JsonObject hand = dict.GetObject("link_handler");
                        if (hand.ContainsKey("action"))
                        {
                            ret.ActionKey = hand.GetString("action");
                        }
                        if (hand.ContainsKey("method"))
                        {
                            ret.ActionMethod = hand.GetString("method");
                        }
                        if (hand.ContainsKey("params"))
                        {
                            ret.ActionParams = hand.GetObject("params");
                        }
                        if (hand.ContainsKey("link_extra_keys"))
                        {
                            // Kept for ExtraLinkUrl, which turns these entries into query
                            // parameters when the URL is read.
                            ret.ExtraParas = hand.GetArray("link_extra_keys");
                           
                        }
                        // Both an action name and params are needed before either action below
                        // runs.
                        if (!ret.ActionKey.IsEmpty() && ret.ActionParams != null)
                        {
                            var p = ret.ActionParams;
                            switch (ret.ActionKey)
                            {
                                case "upgrade":
                                    {
                                        // upgrade replaces LinkUrl with params.url, discarding any
                                        // link_url read earlier.
                                        ret.LinkUrl = p.GetString("url");
                                    }
                                    break;
                                case "open_dyn_params":
                                    {
                                        // open_dyn_params fills placeholders such as
                                        // "nickname={?}" in LinkUrl with user data. It runs only
                                        // when airSocket is not invalid and LinkUrl is non-empty.
                                        // A name whose placeholder is absent leaves the URL
                                        // unchanged.
                                        if (p.ContainsKey("dyn_params") && airSocket.Invalid() == false)
                                        {
                                            var keys = p.GetArray("dyn_params");
                                            var url = ret.LinkUrl;
                                            if (url.IsEmpty() == false)
                                            {
                                                foreach (JsonString v in keys)
                                                {
                                                    string key = v.Value;
                                                    if (!key.IsEmpty())
                                                    {

                                                        switch (key)
                                                        {
                                                            case "id":
                                                                {
                                                                    // id inserts AccountId without URL encoding, while
                                                                    // nickname and mail are encoded. A null user leaves
                                                                    // "id=" with an empty value.
                                                                    url = url.Replace("id={?}",
                                                                            String.Format("id={0}", airSocket.User?.AccountId));
                                                                }
                                                                break;
                                                            case "nickname":
                                                                {
                                                                    url = url.Replace("nickname={?}",
                                                                              String.Format("nickname={0}", WebHelper.ShareInstance.UrlEncode(airSocket.User?.NickName)));
                                                                }
                                                                break;
                                                            case "mail":
                                                                {
                                                                    url = url.Replace("mail={?}",
                                                                              String.Format("mail={0}", WebHelper.ShareInstance.UrlEncode(airSocket.User?.Account)));
                                                                }
                                                                break;
                                                            case "token":
                                                                {
                                                                    // The token is the MD5 of the salt followed by the
                                                                    // MD5 of AccountId concatenated with Account.
                                                                    var md5 = (AirConfig.ShareInstance.Ann_Token_Salt + (airSocket.User?.AccountId + airSocket.User?.Account).ToMD5()).ToMD5();
                                                                    url = url.Replace("token={?}", String.Format("token={0}", md5));
                                                                }
                                                                break;

                                                        }
                                                    }

                                                }
                                                ret.LinkUrl = url;
                                            }
                                        }

                                    }
                                    break;
                            }
                        }

                    }
                    // Read outside link_handler, so it applies to every "ann" payload.
                    if (dict.ContainsKey("app_ver_beta"))
                    {
                        ret.AlertOnlyBete = dict.GetBool("app_ver_beta");
                    }
                }
                else if (alertType.Compare("alert"))
                {
                    // The "alert" branch receives flags and versions as strings, and "0" means
                    // false for both is_auto_close and is_save.
                    if (dict.ContainsKey("is_auto_close"))
                    {
                        ret.IgnoreAutoClose = dict.GetString("is_auto_close") == "0";
                    }
                    if (dict.ContainsKey("is_save"))
                    {
                        ret.NeedInsertToDb = ret.NeedInsertToDb && dict.GetString("is_save") != "0";
                    }
                    if (dict.ContainsKey("akey"))
                    {
                        ret.ActionKey = dict.GetString("akey");
                    }
                    if (dict.ContainsKey("language"))
                    {
                        // A comma list becomes JSON-array text, so "en,fr" turns into ["en","fr"].
                        // An empty value or "all" is stored unchanged.
                        var lan = dict.GetString("language");
                        if(lan.IndexOf(",")!=-1)
                        {
                            lan = lan.Replace(",", "\",\"");
                        }
                        if (!lan.IsEmpty() && lan.Compare("all") == false)
                        {
                            ret.AlertLanguage = "[\""+lan+"\"]";
                        }
                        else
                        {
                            ret.AlertLanguage = lan;
                        }
                    }
                    if (dict.ContainsKey("channel"))
                    {
                        // channel uses the same list-to-array conversion as language.
                        var lan = dict.GetString("channel");
                        if (lan.IndexOf(",") != -1)
                        {
                            lan = lan.Replace(",", "\",\"");
                        }
                        if (!lan.IsEmpty() && lan.Compare("all") == false)
                        {
                            ret.AlertChannel = "[\""+lan+"\"]";
                        }
                        else
                        {
                            ret.AlertChannel = lan;
                        }
                    }
                    if (dict.ContainsKey("app_ver_start"))
                    {
                        // Dots are removed before parsing, so "3.2.1" becomes 321. A failed parse
                        // gives 0, and an empty string leaves the default 0.
                        var ver = dict.GetString("app_ver_start").Replace(".", "");
                        if (ver.IsEmpty() == false)
                        {
                            if (int.TryParse(ver, out ret.AlertAppVerStart) == false)
                            {
                                ret.AlertAppVerStart = 0;
                            }
                        }
                    }
                    if (dict.ContainsKey("app_ver_end"))
                    {
                        var ver = dict.GetString("app_ver_end").Replace(".", "");
                        if (ver.IsEmpty() == false)
                        {
                            if (int.TryParse(ver, out ret.AlertAppVerEnd) == false)
                            {
                                ret.AlertAppVerEnd = 0;
                            }
                            
                        }
                    }
                    if (dict.ContainsKey("device_type"))
                    {
                        // Wrapping the list in commas makes the match work on whole items: "5,24"
                        // becomes ",5,24," and matches ",24,", while "124" does not. A match
                        // stores ["mac"]; otherwise the comma-wrapped string is kept.
                        var devType = "," + dict.GetString("device_type") + ",";
                        if(devType.ContainsEx(",24,"))
                        {
                            ret.AlertDeviceType = "[\"mac\"]";
                        }
                        else
                        {
                            ret.AlertDeviceType = devType;
                        }
                        
                    }
                    if (dict.ContainsKey("open_type"))
                    {
                        ret.AlertOpenType = dict.GetInt("open_type");
                    }
                    ret.IsCollect |= dict.ContainsKey("collect");
                    // Open type 2 appends q, the encrypted compact JSON of account_id and
                    // notice_id (MsgID). It joins with & when LinkUrl already has a query and with
                    // ? otherwise, so "/p" becomes "/p?q=…".
                    if(ret.AlertOpenType == 2)
                    {
                        var url = ret.LinkUrl;
                        JObject tt = new JObject();
                        // The account comes from the shared AirSocket instance here, not from the
                        // airSocket argument.
                        tt.Add("account_id", AirSocket.ShareInstance.User?.AccountId);
                        tt.Add("notice_id", ret.MsgID);
                        var encStr = AirHelper.GetEncryptString(tt.ToString(Newtonsoft.Json.Formatting.None));
                        String qFormat = "{0}?q={1}";
                        if(url.Contains("?"))
                        {
                            qFormat = "{0}&q={1}";
                        }
                        ret.LinkUrl =
                            String.Format(qFormat, url, encStr);
                    }

                }

                // appinfo is a JSON string parsed by ConvertAppInfo. After the next check AppInfo
                // is always non-null, so icon_md5 can be set on it.
                if (dict.ContainsKey("appinfo"))
                {
                    ret.ConvertAppInfo(((JsonString)dict["appinfo"]).Value);
                }
                if (ret.AppInfo == null)
                {
                    ret.AppInfo = new AppInfo();
                }
                if (dict.ContainsKey("icon_md5"))
                {
                    ret.AppInfo.IconMd5 = dict.GetString("icon_md5");
                }
                if (dict.ContainsKey("content"))
                {
                    // content overrides any summary stored earlier in Content.
                    ret.Content = ((JsonString)dict["content"]).Value;
                }
                if (dict.ContainsKey("progress"))
                {
                    ret.Progress = ((JsonString)dict["progress"]).Value;
                }
                if (dict.ContainsKey("time"))
                {
                    // time is Unix milliseconds, cast to Int64 before conversion to local time.
                    ret.Date = DateTimeHelper.ToLocaltimeFromMilliseconds((Int64)((JsonNumber)dict["time"]).Value);
                }
                if (dict.ContainsKey("icon"))
                {
                    // icon is a base64-encoded image decoded into an NSImage.
                    ret.Icon = ImageHelper.Base64ConvertToNSImage(((JsonString)dict["icon"]).Value);
                }
                // Each string in actionTitles becomes an ActionObject, with the title passed as
                // both of its first two arguments. Non-string items, or a value that is not an
                // array, add nothing.
                if (dict.ContainsKey("actionTitles"))
                {
                    var actionTitle = dict["actionTitles"];
                    if (actionTitle.JsonTypeCode == JsonTypeCode.Array)
                    {
                        foreach (var action in (JsonArray)actionTitle)
                        {
                            if (action.JsonTypeCode == JsonTypeCode.String)
                            {
                                var actionStr = (JsonString)action;
                                ret.Actions.Add(new ActionObject(actionStr.Value, actionStr.Value, true));
                            }
                        }
                    }
                }
                // Identifier mirrors the PID created at the start of this conversion.
                ret.Identifier = ret.PID;
                // A notification with neither title nor content is discarded, so null is returned.
                if (String.IsNullOrEmpty(ret.Title) && String.IsNullOrEmpty(ret.Content))
                {
                    ret = null;
                }

            }
            catch (Exception ex) { Log.Warning(ex, "AirNotify.Convert"); }
            return ret;
        }
        
        /// <summary>
        /// Uses AppInfo.Name, falling back to Title when AppInfo is null or its name is empty.
        /// </summary>
        public String AppName
        {
            get
            {
                String ret = "";
                if (this.AppInfo != null)
                {
                    ret = this.AppInfo.Name;
                }
                if(ret.IsEmpty())
                {
                    ret = Title;
                }
                return ret;
            }
        }

        /// <summary>
        /// Casts value when its runtime type is AirNotify or a subclass. For null or any other type
        /// it returns null instead of throwing.
        /// </summary>
        public static AirNotify TryParse(object value)
        {
            AirNotify ret = null;
            if (value != null && value.GetType().IsEqualOrSubclassOf<AirNotify>())
            {
               ret = (AirNotify)value;
            }
            return ret;
        }
    }

    /// <summary>
    /// App metadata attached to a notification. ToString writes the same keys that ConvertAppInfo
    /// reads, so its output can be parsed back into an AppInfo.
    /// </summary>
    public class AppInfo
    {
        public String Name
        {
            get;
            set;
        }

        public DateTime Date
        {
            get;
            set;
        }

        public String Size
        {
            get;
            set;
        }

        public String Ver
        {
            get;
            set;
        }

        public String IconMd5
        {
            get;
            set;
        }

        /// <summary>
        /// Every property starts non-null: Date at 1900/01/01, Size at "0" and the strings empty.
        /// </summary>
        public AppInfo()
        {
            this.Name = "";
            this.Date = DateTime.Parse("1900/01/01");
            this.Size = "0";
            this.Ver = "";
            this.IconMd5 = "";
        }

        /// <summary>
        /// Returns indented JSON, with Date written as Unix milliseconds through DateTimeHelper.
        /// </summary>
        public override string ToString()
        {
            JObject json = new JObject();
			json.Add("name", JToken.FromObject(this.Name));
			json.Add("date", JToken.FromObject(DateTimeHelper.ToUnixMilliseconds(this.Date)));
			json.Add("size", JToken.FromObject(this.Size));
			json.Add("ver", JToken.FromObject(this.Ver));
			json.Add("iconmd5", JToken.FromObject(this.IconMd5));

            return json.ToString(Newtonsoft.Json.Formatting.Indented);
        }
    }
}
