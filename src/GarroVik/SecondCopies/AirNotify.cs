/*
 * Holds one notification record and builds it from a JSON dictionary received over the socket. The
 * static Convert method reads the common keys first. It then branches on alertType: the alert-v2
 * path reads targeting fields and an "action" object that can rewrite LinkUrl, and the "update"
 * path turns language, channel and device filters into bracketed strings and can append an
 * encrypted aid parameter. ExtraLinkUrl later takes the stored LinkUrl, fills #lang#, appends
 * query values described by ExtraParas from the shared socket user, and hands the result to
 * WebHelper. AppName, the constructors and TryParse are small helpers over the same fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AppKit;
using System.Web;
using Serilog;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public class AirNotify : IAirMsg
    {
        public string ApkID;
        public string Title;
        public string Content;
        public string Progress;
        /// <summary>
        /// Filled from the JKey_Type entry in Convert, and sent back as the "msgid" value in
        /// ExtraLinkUrl and in the encrypted open_mode 2 payload.
        /// </summary>
        public string MsgID;
        /// <summary>
        /// Set only through the five-argument constructor in this class.
        /// </summary>
        public int DataState;
        public int TipCount;

        bool _closeSameWindow = false;
        public bool CloseSameWindow
        {
            get { return _closeSameWindow; }
            set { _closeSameWindow = value; }
        }

        bool _allowsResizeWindow = false;
        public bool AllowsResizeWindow
        {
            get { return _allowsResizeWindow; }
            set { _allowsResizeWindow = value; }
        }

        string _sbnKey = string.Empty;
        public string SbnKey
        {
            get { return _sbnKey; }
            set { _sbnKey = value; }
        }

        /// <summary>
        /// Kept null-able so the setter can store null, but the getter turns null into an empty
        /// string, so readers of ChatId never see null.
        /// </summary>
        string _chatId = null;
        public string ChatId
        {
            get
            {
                if (_chatId == null)
                {
                    return "";
                }
                return _chatId; ;
            }
            set { _chatId = value; }
        }

        /// <summary>
        /// Read from JKey_LoginLevel in Convert for every alert type, not just one branch.
        /// </summary>
        public int AlertLoginLevel;

        /// <summary>
        /// Can be replaced during Convert: "openurl" actions overwrite it, "openwindow" actions
        /// fill its #key# placeholders, and open_mode 2 appends an aid parameter.
        /// </summary>
        public string LinkUrl;

        /// <summary>
        /// Builds the link that is actually opened, computed afresh on each read from LinkUrl,
        /// ExtraParas, MsgID and the shared socket user; returns an empty string when LinkUrl is
        /// empty.
        /// </summary>
        public string ExtraLinkUrl
        {
            get
            {
                if (LinkUrl.IsEmpty())
                {
                    return "";
                }

                var link = LinkUrl;
                // The #lang# placeholder becomes the configured language name in lower case, so a
                // query part l=#lang# with language name EN becomes l=en.
                link = link.Replace("#lang#", AirConfig.Shares.CLanguageName.ToLower());

                // Without ExtraParas the query string is left as it is, but the link still goes
                // through AppendBasicInfoToUrl at the end.
                if (ExtraParas != null)
                {
                    var uBuilder = new UriBuilder(link);
                    // Existing query parameters are parsed first so the added ones are merged with
                    // them rather than replacing the whole query.
                    var qs = HttpUtility.ParseQueryString(uBuilder.Query);

                    // Each entry is expected to be an object with a "key" string, a "value" string
                    // and a "type" array; entries missing any of the three are skipped.
                    foreach (var ele in ExtraParas)
                    {
                        var ele_obj = ele as JsonObject;
                        var ele_key = ele_obj.GetString("key");
                        var ele_value = ele_obj.GetString("value");
                        var ele_type = ele_obj.GetArray("type");

                        if (!ele_key.IsEmpty() && !ele_value.IsEmpty() && ele_type != null)
                        {
                            // A value of "json" means every listed type goes into one JSON object
                            // that is encrypted and added under the key; any other non-empty value
                            // selects the single-value branch, and its text is not itself used.
                            if (ele_value == "json")
                            {
                                var json = new JsonObject();

                                foreach (var type in ele_type)
                                {
                                    var content = (type as JsonString).Value;

                                    switch (content)
                                    {
                                        case "aid":
                                            {
                                                // In this branch aid and did need BizUser.IsValid(),
                                                // while account and nick only need BizUser not to be
                                                // empty; types that fail their check are left out of
                                                // the JSON object.
                                                if (AirSocket.Shares.BizUser.IsValid())
                                                    json.Add(content, long.Parse(AirSocket.Shares.BizUser?.AccountId ?? ""));
                                            }
                                            break;
                                        case "did":
                                            {
                                                if (AirSocket.Shares.BizUser.IsValid())
                                                    json.Add(content, AirSocket.Shares.BizUser?.DeviceID);
                                            }
                                            break;
                                        case "time":
                                            {
                                                json.Add(content, DateTimeHelper.CurrentUnixMilliseconds);
                                            }
                                            break;
                                        case "account":
                                            {
                                                if (AirSocket.Shares.BizUser.IsEmpty) break;
                                                json.Add(content, AirSocket.Shares.BizUser?.Account);
                                            }
                                            break;
                                        case "nick":
                                            {
                                                if (AirSocket.Shares.BizUser.IsEmpty) break;
                                                json.Add(content, AirSocket.Shares.BizUser?.NickName);
                                            }
                                            break;
                                        case "msgid":
                                            {
                                                json.Add(content, MsgID);
                                            }
                                            break;
                                    }
                                }
                                // The JSON object is serialized and passed through
                                // AirHelper.GetEncryptString before being added, so the query
                                // carries the encrypted text, not the raw JSON.
                                qs.Add(ele_key, AirHelper.GetEncryptString(json.SaveString()));
                            }
                            else
                            {
                                // Only one value is added per entry: each matching type overwrites
                                // ret, so a type array ["aid","time"] ends with the current time;
                                // if a later type fails its user check, the earlier value stays.
                                object ret = null;
                                foreach (var type in ele_type)
                                {
                                    var content = (type as JsonString).Value;

                                    switch (content)
                                    {
                                        case "aid":
                                            {
                                                // Here the checks are the other way round from the
                                                // JSON branch: aid and did need BizUser not empty,
                                                // while account and nick need BizUser.IsValid().
                                                if (AirSocket.Shares.BizUser.IsEmpty) break;
                                                ret = AirSocket.Shares.BizUser?.AccountId;
                                            }
                                            break;
                                        case "did":
                                            {
                                                if (AirSocket.Shares.BizUser.IsEmpty) break;
                                                ret = AirSocket.Shares.BizUser?.DeviceID;
                                            }
                                            break;
                                        case "time":
                                            {
                                                ret = DateTimeHelper.CurrentUnixMilliseconds;
                                            }
                                            break;
                                        case "account":
                                            {
                                                if (AirSocket.Shares.BizUser.IsValid())
                                                    ret = AirSocket.Shares.BizUser?.Account;
                                            }
                                            break;
                                        case "nick":
                                            {
                                                if (AirSocket.Shares.BizUser.IsValid())
                                                    ret = AirSocket.Shares.BizUser?.NickName;
                                            }
                                            break;
                                        case "msgid":
                                            {
                                                ret = MsgID;
                                            }
                                            break;
                                    }
                                }

                                // If no listed type produced a value, the key is not added at all.
                                if (ret != null)
                                {
                                    qs.Add(ele_key, ret.ToString());
                                }
                            }
                        }
                    }
                    // The merged parameters are written back through UriBuilder, so the rebuilt
                    // link keeps its scheme, host and path.
                    uBuilder.Query = qs.ToString();
                    link = uBuilder.ToString();
                }


                return WebHelper.Shares.AppendBasicInfoToUrl(link);
            }
        }

        string _actionKey = string.Empty;
        public string ActionKey
        {
            get { return _actionKey; }
            set { _actionKey = value; }
        }

        string _actionMethod = string.Empty;
        public string ActionMethod
        {
            get { return _actionMethod; }
            set { _actionMethod = value; }
        }

        /// <summary>
        /// Set from action.params in the alert-v2 path; "openurl" reads "url" from it and
        /// "openwindow" reads its "value" array.
        /// </summary>
        JsonObject _actionParams;
        public JsonObject ActionParams
        {
            get { return _actionParams; }
            set { _actionParams = value; }
        }

        /// <summary>
        /// Stays true unless changed elsewhere.
        /// </summary>
        public bool CanbeOverwritten = true;

        /// <summary>
        /// Defaults to the creation time; Convert replaces it when the dictionary carries
        /// JKey_StampDate.
        /// </summary>
        public DateTime Date = DateTime.Now;

        AirNotifyType _notifyType;
        public AirNotifyType NotifyType
        {
            get { return _notifyType; }
            set { _notifyType = value; }
        }

        /// <summary>
        /// True only for the Alert, FriendAdd and FriendResult types; every other AirNotifyType
        /// counts as non-system.
        /// </summary>
        public bool IsSystemNotication
        {
            get
            {
                return (NotifyType == AirNotifyType.Alert || NotifyType == AirNotifyType.FriendAdd || NotifyType == AirNotifyType.FriendResult);
            }
        }

        /// <summary>
        /// Set from "closeall" in Convert, with opposite senses in the two branches: alert-v2
        /// stores the negated flag, and the update path stores true when the string is "1".
        /// </summary>
        bool _ignoreAutoClose;
        public bool IgnoreAutoClose
        {
            get { return _ignoreAutoClose; }
            set { _ignoreAutoClose = value; }
        }

        /// <summary>
        /// Convert sets this to the current Unix time in milliseconds when it builds the object.
        /// </summary>
        public long CreatedTime;

        public long LastDisplayTime;

        public bool? ShowDeviceInfo;

        public NSImage Icon;

        AppInfo _appInfo;
        public AppInfo AppInfo
        {
            get { return _appInfo; }
            set { _appInfo = value; }
        }

        /// <summary>
        /// True while a save of this notification is in progress.
        /// </summary>
        public bool IsSaving = false; //是否正在保存中
        /// <summary>
        /// True once this notification has been shown.
        /// </summary>
        public bool HasDisplay = false; //是否显示过
        /// <summary>
        /// Success or failure; success means, for example, a finished download or upload or a
        /// successful app install.
        /// </summary>
        public bool State; //成功 或 失败. 成功则为下载完成/上传完成/应用安装成功等等

        long _NID;
        public long NID
        {
            get { return _NID; }
            set { _NID = value; }
        }

        /// <summary>
        /// A value that is unique on this machine; Convert copies PID into it, so both hold the
        /// same value after Convert.
        /// </summary>
        string _Identifier = "";//标识本地唯一性的值 
        public string Identifier
        {
            get { return _Identifier; }
            set { _Identifier = value; }
        }

        /// <summary>
        /// Unique on this machine; used for lookup when there is no NID. Convert fills it from
        /// AirCommon.CreatePid().
        /// </summary>
        string _PID = "none";
        public string PID
        {
            get { return _PID; }
            set { _PID = value; }
        }//本地唯一的值，如果没有NID，则用此值索引
        string _PIDSrc = "none";
        public string PIDSrc
        {
            get { return _PIDSrc; }
            set { _PIDSrc = value; }
        }

        string _from = "";
        public string From
        {
            get { return _from; }
            set { _from = value; }
        }

        AirDevice _device;
        public AirDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }

        string _ptype = "none";
        public string PType
        {
            get { return _ptype; }
            set { _ptype = value; }
        }

        /// <summary>
        /// True means one-tap reply; Convert sets it from the "is_reply" flag.
        /// </summary>
        bool _isReply = false;
        public bool IsReply
        {
            get { return _isReply; }
            set { _isReply = value; }
        }
        //true：一键回复

        bool _isUnread;
        public bool IsUnread
        {
            get { return _isUnread; }
            set { _isUnread = value; }
        }
        //true:未读；false:已读

        List<ActionObject> _actions;
        /// <summary>
        /// Created empty on first read, so callers can add to Actions without a null check.
        /// </summary>
        public List<ActionObject> Actions
        {
            get
            {
                if (_actions == null) _actions = new List<ActionObject>();
                return _actions;
            }
            set { _actions = value; }
        }

        bool _isCollect = false;
        public bool IsCollect
        {
            get { return _isCollect; }
            set { _isCollect = value; }
        }

        /// <summary>
        /// Starts true. The alert-v2 path can only switch it off, by ANDing with "save_db". The
        /// update path sets it to false only when "save_db" is the string "1", and to true
        /// otherwise.
        /// </summary>
        bool _needInsertToDb = true;
        public bool NeedInsertToDb
        {
            get { return _needInsertToDb; }
            set { _needInsertToDb = value; }
        }

        /// <summary>
        /// Array of objects with "key", "value" and "type" that ExtraLinkUrl turns into query
        /// parameters; Convert fills it from action.extra_parm.
        /// </summary>
        public JsonArray ExtraParas;

        /// <summary>
        /// Targeting filters filled by Convert in two formats: the alert-v2 path stores the JSON
        /// text of each value, and the update path stores bracketed, underscore-separated strings
        /// or parsed version numbers; 0 and empty mean not set.
        /// </summary>
        public int AlertAppVerStart = 0;
        public int AlertAppVerEnd = 0;
        public string AlertLanguage = string.Empty;
        public string AlertDeviceType = string.Empty;
        public int AlertOpenType;
        public bool AlertOnlyBete = false;
        public string AlertChannel = string.Empty;

        bool _notShowAgain = false;
        public bool NotShowAgain
        {
            get { return _notShowAgain; }
            set { _notShowAgain = value; }
        }

        /// <summary>
        /// Replaces AppInfo with a new object holding only the keys present in the JSON text; a
        /// null or empty string leaves AppInfo untouched.
        /// </summary>
        public void ConvertAppInfo(string appInfo)
        {
            string info = appInfo;
            if (!string.IsNullOrEmpty(info))
            {
                AppInfo appInfoTmp = new AppInfo();
                JsonObject jsonDic = JsonParser.ParseJson(info) as JsonObject;

                if (jsonDic.ContainsKey(Config.KEY_NAME))
                {
                    appInfoTmp.Name = jsonDic.GetString(Config.KEY_NAME);
                }

                if (jsonDic.ContainsKey(Config.KEY_DATE))
                {
                    // The date is stored in JSON as milliseconds and turned into local time here.
                    appInfoTmp.Date = DateTimeHelper.ToLocaltimeFromMilliseconds((jsonDic[Config.KEY_DATE] as JsonNumber).Value);
                }
                if (jsonDic.ContainsKey(Config.KEY_SIZE))
                {
                    appInfoTmp.Size = jsonDic.GetString(Config.KEY_SIZE);
                }
                if (jsonDic.ContainsKey(Config.KEY_VER))
                {
                    appInfoTmp.Ver = jsonDic.GetString(Config.KEY_VER);
                }
                if (jsonDic.ContainsKey(Config.KEY_ICON_MD5))
                {
                    appInfoTmp.IconMd5 = jsonDic.GetString(Config.KEY_ICON_MD5);
                }

                this.AppInfo = appInfoTmp;
            }
        }
        /// <summary>
        /// Returns null when dict is null or when both title and content end up empty. If anything
        /// throws, the exception is logged and whatever object has been built so far is returned.
        /// airSocket is used only to fill openwindow placeholders; the other user lookups read
        /// AirSocket.Shares.
        /// </summary>
        public static AirNotify Convert(AirSocket airSocket, JsonObject dict, string alertType = "")
        {
            AirNotify airNotify = null;
            try
            {
                if (dict == null) return null;
                airNotify = new AirNotify();
                // Each converted notification gets a new PID, which is also copied into Identifier
                // at the end.
                airNotify.PID = AirCommon.CreatePid();
                airNotify.CreatedTime = DateTimeHelper.CurrentUnixMilliseconds;

                if (dict.ContainsKey(Config.JKey_ID))
                {
                    airNotify.NID = dict.GetLong(Config.JKey_ID);
                }
                if (dict.ContainsKey(Config.JKey_Apk))
                {
                    airNotify.ApkID = dict.GetString(Config.JKey_Apk);
                }
                if (dict.ContainsKey(Config.JKey_Type))
                {
                    airNotify.MsgID = dict.GetString(Config.JKey_Type);
                }
                if (dict.ContainsKey(Config.JKey_Title))
                {
                    airNotify.Title = dict.GetString(Config.JKey_Title);
                }
                if (dict.ContainsKey("is_reply"))
                {
                    airNotify.IsReply = dict.GetBool("is_reply");
                }
                if (dict.ContainsKey(Config.JKey_ChatId))
                {
                    airNotify.ChatId = dict.GetString(Config.JKey_ChatId);
                }
                if (dict.ContainsKey(Config.JKey_SbnKey))
                {
                    airNotify.SbnKey = dict.GetString(Config.JKey_SbnKey);
                }
                if (dict.ContainsKey(Config.JKey_LinkUrl))
                {
                    airNotify.LinkUrl = (dict[Config.JKey_LinkUrl] as JsonString).Value;
                }
                if (dict.ContainsKey(Config.JKey_LoginLevel))
                {
                    airNotify.AlertLoginLevel = dict.GetInt(Config.JKey_LoginLevel);
                }
                // Content is still empty here after the constructor, so this reads JKey_Content;
                // JKey_Msg, read later, overwrites it and therefore wins when both keys are
                // present.
                if (dict.ContainsKey(Config.JKey_Content) && string.IsNullOrEmpty(airNotify.Content))
                {
                    airNotify.Content = (dict[Config.JKey_Content] as JsonString).Value;
                }

                // The alert-v2 format carries its targeting as typed JSON values and an "action"
                // object; the "update" format below carries strings that need normalizing.
                if (alertType.Compare(Config.Key_Alert_V2))
                {
                    if (dict.ContainsKey("closeall"))
                    {
                        airNotify.IgnoreAutoClose = !dict.GetBool("closeall");
                    }
                    if (dict.ContainsKey("save_db"))
                    {
                        // ANDing with the current value, which is true from the constructor, means
                        // "save_db" false turns insertion off and true keeps it on.
                        airNotify.NeedInsertToDb = airNotify.NeedInsertToDb && dict.GetBool("save_db");
                    }
                    if (dict.ContainsKey("alert_channel"))
                    {
                        // SaveString keeps the JSON text of the value as it is, so an array or
                        // quoted string is stored in its serialized form rather than parsed.
                        airNotify.AlertChannel = dict["alert_channel"].SaveString();
                    }
                    if (dict.ContainsKey("device_type"))
                    {
                        airNotify.AlertDeviceType = dict["device_type"].SaveString();
                    }
                    if (dict.ContainsKey("language"))
                    {
                        airNotify.AlertLanguage = dict["language"].SaveString();
                    }
                    if (dict.ContainsKey(Config.Key_MinVer))
                    {
                        airNotify.AlertAppVerStart = dict.GetInt(Config.Key_MinVer);
                    }
                    if (dict.ContainsKey(Config.Key_MaxVer))
                    {
                        airNotify.AlertAppVerEnd = dict.GetInt(Config.Key_MaxVer);
                    }
                    if (dict.ContainsKey("action"))
                    {
                        var action = dict.GetObject("action");

                        if (action.ContainsKey("type"))
                        {
                            airNotify.ActionKey = action.GetString("type");
                        }
                        if (action.ContainsKey("method"))
                        {
                            airNotify.ActionMethod = action.GetString("method");
                        }
                        if (action.ContainsKey("params"))
                        {
                            airNotify.ActionParams = action.GetObject("params");
                        }
                        // Stored for ExtraLinkUrl, which builds the extra query parameters from it
                        // each time the link is read.
                        if (action.ContainsKey("extra_parm"))
                        {
                            airNotify.ExtraParas = action.GetArray("extra_parm");
                        }

                        // Links are rewritten only when both an action type and a params object
                        // are present.
                        if (!airNotify.ActionKey.IsEmpty() && airNotify.ActionParams != null)
                        {
                            var actionParams = airNotify.ActionParams;
                            var actionKey = airNotify.ActionKey;
                            switch (actionKey)
                            {
                                case "openurl":
                                    {
                                        // Replaces any link read earlier from JKey_LinkUrl.
                                        airNotify.LinkUrl = actionParams.GetString("url");
                                    }
                                    break;
                                case "openwindow":
                                    {
                                        // Placeholders are filled only if params has a "value"
                                        // list of key names, airSocket is not invalid and a link
                                        // already exists; unknown keys leave their placeholders in
                                        // the link.
                                        if (actionParams.ContainsKey("value") && !airSocket.Invalid())
                                        {
                                            var parmss = actionParams.GetArray("value");
                                            var link = airNotify.LinkUrl;

                                            if (!link.IsEmpty())
                                            {
                                                foreach (var parm in parmss)
                                                {
                                                    var key = (parm as JsonString).Value;
                                                    if (!key.IsEmpty())
                                                    {
                                                        switch (key)
                                                        {
                                                            case "aid":
                                                                {
                                                                    // Each listed key replaces every #key# occurrence,
                                                                    // so a "value" of ["aid"] with account id 42 turns
                                                                    // u=#aid# into u=42; the id is inserted without URL
                                                                    // encoding, while nick and account below are
                                                                    // URL-encoded.
                                                                    link = link.Replace(string.Format("#{0}#", key), string.Format("{0}", airSocket.BizUser?.AccountId ?? ""));
                                                                }
                                                                break;
                                                            case "nick":
                                                                {
                                                                    link = link.Replace(string.Format("#{0}#", key), string.Format("{0}", WebHelper.Shares.UrlEncode(airSocket.BizUser?.NickName ?? "")));
                                                                }
                                                                break;
                                                            case "account":
                                                                {
                                                                    link = link.Replace(string.Format("#{0}#", key), string.Format("{0}", WebHelper.Shares.UrlEncode(airSocket.BizUser?.Account ?? "")));
                                                                }
                                                                break;
                                                            case "aillid":
                                                                {
                                                                    // The token is the MD5 of the salt joined with the
                                                                    // MD5 of the account id, or of the account when the
                                                                    // id is null, so the user value is hashed twice and
                                                                    // the salt once.
                                                                    var token = AirConfig.Shares.Ann_Token_Salt + (airSocket.BizUser?.AccountId ?? (airSocket.BizUser?.Account ?? "")).ToMD5();
                                                                    token = token.ToMD5();
                                                                    link = link.Replace(string.Format("#{0}#", key), string.Format("{0}", token));
                                                                }
                                                                break;
                                                        }
                                                    }
                                                }
                                                airNotify.LinkUrl = link;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    // The only-beta flag is read only in the alert-v2 branch.
                    if (dict.ContainsKey(Config.JKey_OnlyBete))
                    {
                        airNotify.AlertOnlyBete = dict.GetBool(Config.JKey_OnlyBete);
                    }
                }
                else if (alertType.Compare("update"))
                {
                    if (dict.ContainsKey("closeall"))
                    {
                        // Here "closeall" is a string, and only "1" sets IgnoreAutoClose.
                        airNotify.IgnoreAutoClose = dict.GetString("closeall") == "1";
                    }
                    if (dict.ContainsKey("save_db"))
                    {
                        airNotify.NeedInsertToDb = dict.GetString("save_db") != "1";
                    }
                    if (dict.ContainsKey(Config.Key_Type))
                    {
                        airNotify.ActionKey = dict.GetString(Config.Key_Type);
                    }
                    if (dict.ContainsKey("language"))
                    {
                        // Dots become underscores, then any value other than empty or "default" is
                        // wrapped in brackets, so "en.us" becomes "[en_us]" and "default" stays as
                        // it is.
                        var tmpLang = dict.GetString("language");

                        if (tmpLang.IndexOf(".") != -1)
                        {
                            tmpLang = tmpLang.Replace(".", "_");
                        }

                        if (!tmpLang.IsEmpty() && !tmpLang.Compare("default"))
                        {
                            airNotify.AlertLanguage = "[" + tmpLang + "]";
                        }
                        else
                        {
                            airNotify.AlertLanguage = tmpLang;
                        }
                    }
                    if (dict.ContainsKey(Config.OP_Channel))
                    {
                        // The channel is handled the same way as the language above: dots become
                        // underscores, then values other than empty or "default" get brackets.
                        var tmpChannel = dict.GetString(Config.OP_Channel);

                        if (tmpChannel.IndexOf(".") != -1)
                        {
                            tmpChannel = tmpChannel.Replace(".", "_");
                        }

                        if (!tmpChannel.IsEmpty() && !tmpChannel.Compare("default"))
                        {
                            airNotify.AlertChannel = "[" + tmpChannel + "]";
                        }
                        else
                        {
                            airNotify.AlertChannel = tmpChannel;
                        }
                    }
                    if (dict.ContainsKey(Config.Key_MinVer))
                    {
                        // Every "v" is stripped before parsing, so "v105" gives 105; text that
                        // still does not parse gives 0, and an empty string leaves the field at
                        // its default.
                        var tmpDisVer = dict.GetString(Config.Key_MinVer).Replace("v", "");

                        if (!tmpDisVer.IsEmpty())
                        {
                            if (!int.TryParse(tmpDisVer, out airNotify.AlertAppVerStart))
                            {
                                airNotify.AlertAppVerStart = 0;
                            }
                        }
                    }
                    if (dict.ContainsKey(Config.Key_MaxVer))
                    {
                        var tmpDisVer = dict.GetString(Config.Key_MaxVer).Replace("v", "");

                        if (!tmpDisVer.IsEmpty())
                        {
                            if (!int.TryParse(tmpDisVer, out airNotify.AlertAppVerEnd))
                            {
                                airNotify.AlertAppVerEnd = 0;
                            }
                        }
                    }
                    if (dict.ContainsKey(CommonKeys.devicetype))
                    {
                        // The raw device type text is wrapped in brackets; if it holds a quoted
                        // asterisk, such as "*", the whole value is replaced by "[-1]".
                        var tmp = "[" + dict.GetString(CommonKeys.devicetype) + "]";
                        if (tmp.ContainsEx("\"*\""))
                        {
                            airNotify.AlertDeviceType = "[-1]";
                        }
                        else
                        {
                            airNotify.AlertDeviceType = tmp;
                        }
                    }
                    if (dict.ContainsKey("open_mode"))
                    {
                        airNotify.AlertOpenType = dict.GetInt("open_mode");
                    }

                    // The mere presence of "is_collect" sets the flag, whatever its value, and an
                    // earlier true is never cleared.
                    airNotify.IsCollect |= dict.ContainsKey("is_collect");


                    // Open mode 2 adds an encrypted JSON payload of account id and MsgID to the
                    // link under the name aid.
                    if (airNotify.AlertOpenType == 2)
                    {
                        string url = airNotify.LinkUrl;
                        JObject p = new JObject();

                        p.Add("aid", AirSocket.Shares.BizUser?.AccountId ?? "");
                        p.Add("msgid", airNotify.MsgID);

                        string j = AirHelper.GetEncryptString(p.ToString(Newtonsoft.Json.Formatting.None));


                        // A link with no "?" or "#" gets "/?aid=" appended; one that has either
                        // gets "&aid=" so it is joined to the existing query or fragment.
                        string urlFormat = "{0}/?aid={1}";
                        if (url.Contains("#") || url.Contains("?"))
                        {
                            urlFormat = "{0}&aid={1}";
                        }
                        airNotify.LinkUrl = String.Format(urlFormat, url, j);
                    }

                }
                // Parsed after the type-specific branches, and an empty AppInfo is created when
                // none came in, so AppInfo is never null for the md5 assignment that follows.
                if (dict.ContainsKey(Config.JKey_AppInfo))
                {
                    airNotify.ConvertAppInfo((dict[Config.JKey_AppInfo] as JsonString).Value);
                }
                if (airNotify.AppInfo == null)
                {
                    airNotify.AppInfo = new AppInfo();
                }
                // The top-level md5 is applied after ConvertAppInfo, so it overrides any icon md5
                // from the app info JSON.
                if (dict.ContainsKey(Config.JKey_MD5))
                {
                    airNotify.AppInfo.IconMd5 = dict.GetString(Config.JKey_MD5);
                }
                if (dict.ContainsKey(Config.JKey_Msg))
                {
                    airNotify.Content = (dict[Config.JKey_Msg] as JsonString).Value;
                }
                if (dict.ContainsKey(Config.JKey_Prog))
                {
                    airNotify.Progress = (dict[Config.JKey_Prog] as JsonString).Value;
                }
                if (dict.ContainsKey(Config.JKey_StampDate))
                {
                    airNotify.Date = DateTimeHelper.ToLocaltimeFromMilliseconds((long)((dict[Config.JKey_StampDate] as JsonNumber).Value));
                }
                if (dict.ContainsKey(Config.JKey_Icon))
                {
                    airNotify.Icon = ImageHelper.Base64ConvertToNSImage((dict[Config.JKey_Icon] as JsonString).Value);
                }
                // Only string entries of an "actions" array are used, each becoming an
                // ActionObject with the same text for its first two arguments; other entry types
                // and non-array values are ignored.
                if (dict.ContainsKey("actions"))
                {
                    var actions = dict["actions"];
                    if (actions.JsonTypeCode == JsonType.JsonTypeCode.Array)
                    {
                        foreach (var item in actions as JsonType.JsonArray)
                        {
                            if (item.JsonTypeCode == JsonType.JsonTypeCode.String)
                            {
                                var content = item as JsonType.JsonString;
                                airNotify.Actions.Add(new ActionObject(content.Value, content.Value, true));
                            }
                        }
                    }
                }
                airNotify.Identifier = airNotify.PID;

                // A notification with neither title nor content is dropped by returning null.
                if (string.IsNullOrEmpty(airNotify.Title) && string.IsNullOrEmpty(airNotify.Content))
                {
                    airNotify = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirNotify Convert Error ! dict = {dict}");
            }
            return airNotify;
        }

        public Action Action;

        /// <summary>
        /// Resets every field to the same defaults as the field initializers, leaving AppInfo null;
        /// the other constructors chain to this one first.
        /// </summary>
        public AirNotify()
        {
            ApkID = string.Empty;
            Title = string.Empty;
            Content = string.Empty;
            Progress = string.Empty;
            MsgID = string.Empty;
            _sbnKey = string.Empty;
            _chatId = "";
            LinkUrl = string.Empty;
            AlertLanguage = string.Empty;
            AlertDeviceType = string.Empty;
            AlertChannel = string.Empty;
            _actionKey = string.Empty;
            _actionMethod = string.Empty;
            CanbeOverwritten = true;
            Date = DateTime.Now;
            _Identifier = "";
            _PID = "none";
            _PIDSrc = "none";
            _from = "";
            _ptype = "none";
            _needInsertToDb = true;
            _appInfo = null;
        }

        public AirNotify(string apkId, string title, AppInfo appInfo, bool state)
            : this()
        {
            this.ApkID = apkId;
            this.Title = title;
            this.State = state;
            this.AppInfo = appInfo;
        }

        /// <summary>
        /// Adds DataState on top of the four-argument constructor, which already applied the
        /// defaults.
        /// </summary>
        public AirNotify(string apkId, string title, AppInfo appInfo, bool state, int dataState) : this(apkId, title, appInfo, state)
        {
            this.DataState = dataState;
        }

        /// <summary>
        /// Uses the app name when AppInfo has a non-empty one; otherwise, including when AppInfo is
        /// null, falls back to Title.
        /// </summary>
        public string AppName
        {
            get
            {
                var ret = "";
                if (this.AppInfo != null)
                {
                    ret = this.AppInfo.Name;
                }
                if (ret.IsEmpty())
                {
                    ret = this.Title;
                }

                return ret;
            }
        }

        /// <summary>
        /// Despite the name, nothing is parsed: the value is returned as an AirNotify when its type
        /// passes the IsEqualOrSubclassOf check, and null is returned for null or any other object.
        /// </summary>
        public static AirNotify TryParse(object value)
        {
            AirNotify ret = null;

            if (value != null && value.GetType().IsEqualOrSubclassOf<AirNotify>())
            {
                ret = value as AirNotify;
            }

            return ret;
        }
    }

}
