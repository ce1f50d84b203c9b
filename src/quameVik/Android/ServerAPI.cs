/*
 * Wraps the client's calls to the remote service and the hybrid encryption used for their
 * payloads. ServerAPI keeps the signed-in user in static properties that its static constructor
 * fills with defaults. AirLogin starts AirLoginThread on a worker thread. A successful login
 * stores the user, starts push, and for the GarroVik run type notifies the user's devices and
 * loads friends. The other ServerAPI calls build argument dictionaries, call ServerTool and report
 * success as a bool, a device or the raw response. AirEncryption is a lazily created singleton
 * that encrypts content with a random AES key, wraps that key with RSA, and reverses the process
 * using a stored RSA key pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using quameVik.CoreFoundation;
using System.Net.Sockets;
namespace quameVik.Android
{
    /// <summary>
    /// Static gateway to the server; all state is process-wide, so every caller shares one
    /// signed-in user.
    /// </summary>
    public class ServerAPI
    {
        /// <summary>
        /// Raised from AirLoginThread's finally block after every login attempt, successful or not,
        /// with User as the sender.
        /// </summary>
        public static EventHandler LoginCallback;
        public static EventHandler LogoutCallback;

        public static RunType RunType { get; set; }
        public static string Account { get; set; }
        public static string Pwd { get; set; }
        public static string UToken { get; set; }
        public static string UID { get; set; }
        public static string NickName { get; set; }
        public static string Session { get; set; }
        public static string DeviceID { get; set; }
        public static AirAccountType AccountType { get; set; }
        public static skLoginInfo User { get; set; }
        /// <summary>
        /// Copy of MyApp.Current retyped as CastWin; stays null if the static constructor's try
        /// block throws before it is assigned.
        /// </summary>
        public static skDevice LocalDevice { get; private set; }

        /// <summary>
        /// Fills every string with String.Empty rather than null, so the IsNullOrEmpty checks in
        /// AirLogin and AirLoginThread work before any login. Exceptions from MyApp.Init or the
        /// clone are only logged, so the type still loads.
        /// </summary>
        static ServerAPI()
        {
            RunType = RunType.GarroVikCast;
            Account = String.Empty;
            Pwd = String.Empty;
            UToken = String.Empty;
            UID = String.Empty;
            NickName = String.Empty;
            Session = String.Empty;
            DeviceID = String.Empty;
            AccountType = AirAccountType.None;
            User = new skLoginInfo();
            try
            {
                MyApp.Init(AES.PKey);
                LocalDevice = quameVik.CoreFoundation.MyJson.Clone<skDevice>(MyApp.Current);
                LocalDevice.device_type = skDeviceType.CastWin;
                quameVik.Android.ServerAPI.RunType = RunType.GarroVikCast;
                // Forces test mode on; the check only skips the assignment when it is already
                // true.
                if (!MyLog.IsTestMode)
                {
                    MyLog.IsTestMode = true;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "ServerAPI static");
            }
        }
        /// <summary>
        /// Overwrites the cached identity fields but not UToken or Pwd; accountType falls back to
        /// None when omitted.
        /// </summary>
        public static void SetUser(string account, string uid, string session, string deviceID, string nickName, AirAccountType accountType = AirAccountType.None)
        {
            quameVik.Android.ServerAPI.Account = account;
            quameVik.Android.ServerAPI.UID = uid;
            quameVik.Android.ServerAPI.DeviceID = deviceID;
            quameVik.Android.ServerAPI.Session = session;
            quameVik.Android.ServerAPI.NickName = nickName;
            quameVik.Android.ServerAPI.AccountType = accountType;
        }
        public static void AirLogout()
        {
            MySocket.StopPush();
        }
        /// <summary>
        /// Returns without starting anything while a login thread is still running or a token is
        /// already held. The thread is registered under this method's own name, so a second call
        /// finds the first one.
        /// </summary>
        public static void AirLogin(string account, string pwd)
        {
            string mn = MethodInfo.GetCurrentMethod().Name;
            if (ThreadMgr.CheckThreadIsAlive(mn) || !String.IsNullOrEmpty(UToken))
            {
                return;
            }
            Account = account;
            Pwd = pwd;
            // Account and Pwd are set before the thread starts because AirLoginThread reads them
            // from the static properties, not from a parameter.
            ThreadMgr.StartWithPara(AirLoginThread, null, mn);
        }
        /// <summary>
        /// Runs on the worker thread started by AirLogin. It sends credentials, or the stored
        /// UID/UToken pair when both are set, and accepts the response only when it carries a user
        /// id above zero. Every exception is logged, and LoginCallback still fires.
        /// </summary>
        public static void AirLoginThread(Object state)
        {
            try
            {
                // 7 × 24 × 60 × 60 = 604800, the number of seconds in seven days.
                long days7 = 7 * 24 * 60 * 60;
                Dictionary<object, object> dicAppArgs = MyApp.GetAppDetailData();
                // Refresh mode needs both UID and UToken; with either one empty, mail and password
                // are sent instead.
                bool bRefeshToken = !String.IsNullOrEmpty(UID) && !String.IsNullOrEmpty(UToken);
                if (!bRefeshToken)
                {
                    // Dictionary.Add throws if GetAppDetailData already holds this key; the catch
                    // below would then log it and end the login.
                    dicAppArgs.Add(MyLog.sUSER_MAIL, Account);
                    dicAppArgs.Add(MyLog.sPWD, Pwd);
                }
                Dictionary<object, object> dicDataArgs = new Dictionary<object, object>();
                // The client's RSA public key and its hash always go in the data arguments,
                // whichever mode is used.
                dicDataArgs.Add(MyLog.sCLIENT_PUBLIC_VERSION, RSA.PublicKey);
                dicDataArgs.Add(MyLog.sCLIENT_PUBLIC_MD5, RSA.PublicKeyMd5);
                if (quameVik.Android.ServerAPI.RunType == RunType.GarroVik)
                {
                    dicAppArgs.Add(MyLog.sCLIENT_LANG, "en");
                    dicAppArgs.Add(MyLog.sCLIENT_PLATFORM, MyLog.sAPP_PLATFORM);
                    dicAppArgs.Add(MyLog.sCLIENT_VERSION, days7);
                    dicAppArgs.Remove(MyLog.sSOFTID);

                    dicDataArgs.Add(MyLog.sCLIENT_VERSION_INT, Common.GetSoftVersionInt());
                }

                if (bRefeshToken)
                {
                    dicDataArgs.Add(MyLog.sUTOKEN, UToken);
                    dicDataArgs.Add(MyLog.sUID, UID);
                }

                Dictionary<object, object> dicCookies = new Dictionary<object, object>();
                ServerArgs<skLoginInfo> jo = ServerTool.GetDataFromServer<skLoginInfo>(AirSetting.UrlLogin, dicAppArgs, 30, AES.PKey, DesVersion.v4, dicDataArgs, dicCookies);

                // An id of 0 or below counts as a failed login even when the server returns data.
                if (jo != null && jo.Data != null && jo.Data.id > 0)
                {
                    skLoginInfo info = jo.Data;
                    // The token is handed to MyApp here; ServerAPI.SetUser on the next lines does
                    // not set UToken.
                    MyApp.SetUser(info.utoken, info.id.ToString(), info.device_id, info.country.en_key);
                    User = jo.Data;
                    SetUser(info.mail, info.id.ToString(), info.session, info.device_id, info.nickname);
                    // Push starts only after the user fields are set, and LocalDevice is the
                    // device registered for push.
                    MySocket.StartPush(LocalDevice, skDeviceType.CastWin);

                    if (quameVik.Android.ServerAPI.RunType == RunType.GarroVik)
                    {
                        skDevice devWin = info.device.FirstOrDefault<skDevice>();
                        if (devWin != null)
                        {
                            ServerPush.SendText(devWin, MyLog.sLOGIN_SUCCESS + DateTime.Now.ToString(MyLog.sTIME_FULLTIME));
                        }
                        // Sends a login-success text with the current time to every device in the
                        // login response.
                        foreach (skDevice dev in info.device)
                        {
                            ServerPush.SendText(dev, MyLog.sLOGIN_SUCCESS + DateTime.Now.ToString(MyLog.sTIME_FULLTIME));
                        }
                        bool b = quameVik.Android.ServerAPI.GetFriends(info);
                        if (b)
                        {
                            // Picks the first friend whose status is 1 and who is not a
                            // GarroVikTeam account.
                            skDevice dev = info.friends.FirstOrDefault<skDevice>(t => t.status == 1 && t.faccount_type != AirAccountType.GarroVikTeam);
                            if (dev != null)
                            {
                                ServerPush.SendText(dev, MyLog.sFRIENDS_SUCCESS + DateTime.Now.ToString(MyLog.sTIME_FULLTIME));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "AirLogin");
            }
            finally
            {
                // Fires on success, failure and exception alike. Handlers can compare User.id to
                // tell the cases apart, since on failure User keeps its previous or default value.
                LoginCallback?.Invoke(User, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Asks for the account's friend list and stores it in info.friends. The method returns
        /// true whenever the response has any data. A missing "users" key still counts as success
        /// and leaves friends unchanged.
        /// </summary>
        public static bool GetFriends(skLoginInfo info)
        {
            bool bResult = false;
            try
            {
                Dictionary<object, object> dicDataArgs = new Dictionary<object, object>();
                dicDataArgs[MyLog.sACCOUNT_ID] = info.id.ToString();
                // The language comes from the login response, so a null country throws here; the
                // exception is caught and the method returns false.
                dicDataArgs[MyLog.sLANG] = info.country.en_key;
                Dictionary<object, object> dicAppArgs = MyApp.GetAppUserData(RunType);
                Dictionary<object, object> dicCookies = new Dictionary<object, object>();
                // The response body is a JSON string and is parsed again below as a dictionary.
                ServerArgs<string> jo = ServerTool.GetDataFromServer<string>(AirSetting.UrlFriend + "/info/friends_ex", dicDataArgs, 30, AES.PKey, DesVersion.v31, dicAppArgs, dicCookies);
                if (jo != null && jo.Data != null)
                {
                    bResult = true;
                    Dictionary<object, object> dicResult = MyJson.ConvertFromJsonStringAsDictionary(jo.Data);
                    if (dicResult.ContainsKey("users"))
                    {
                        List<skDevice> users = MyJson.DeserializeFromObject<List<skDevice>>(dicResult["users"]);
                        info.friends = users;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "GetFriends");
            }
            return bResult;
        }
        /// <summary>
        /// Saves a team chat message for the current UID. It has no try/catch, so exceptions from
        /// ServerTool reach the caller. Only a Success code returns true; a response that has data
        /// but a different code returns false.
        /// </summary>
        public static bool AirTeamSaveMsg(string pid, string fid, string strMsg, string strFileKey, skMsgType msgType, bool blnIsSend = true)
        {
            bool bRet = false;
            Dictionary<object, object> dicDataArgs = new Dictionary<object, object>();
            dicDataArgs.Add(MyLog.sPACKET_ID, pid);
            dicDataArgs.Add(MyLog.sC_UID, UID);
            dicDataArgs.Add("faccount_id", fid);
            dicDataArgs.Add(MyLog.sMESSAGE, strMsg);
            dicDataArgs.Add("file_key", strFileKey);
            dicDataArgs.Add(MyLog.sC_DTYPE, MyApp.PC_DEVICE_TYPE);
            dicDataArgs.Add("mtype", msgType);
            // The bool is sent as the integer 1 for a message this client sent and 0 otherwise.
            dicDataArgs.Add("is_mine", blnIsSend ? 1 : 0);
            dicDataArgs.Add("fetal_error", 2);
            dicDataArgs.Add(MyLog.sUID, UID);
            dicDataArgs.Add("faccount_nickname", NickName);
            Dictionary<object, object> dicAppArgs = MyApp.GetAppUserData(RunType);
            Dictionary<object, object> dicCookies = new Dictionary<object, object>();
            ServerArgs<string> jo = ServerTool.GetDataFromServer<string>(AirSetting.UrlSaveGarroVikTeamMsg, dicDataArgs, 30, AES.PKey, DesVersion.v5, dicAppArgs, dicCookies);
            if (jo != null && jo.Code == CodeType.Success)
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Requests a new share code for the cast run type, no matter what RunType currently holds.
        /// The device is built only when the response is Success with non-empty data; otherwise, or
        /// on exception, the result is null.
        /// </summary>
        public static skDevice ShareCodeNew()
        {
            skDevice dev = null;
            try
            {
                Dictionary<object, object> dicDataArgs = MyApp.GetAppUserData(RunType.GarroVikCast);
                // Sends a false reset flag and an empty class code with the request.
                dicDataArgs.Add(MyLog.sFORCE_RESET, false);
                dicDataArgs.Add(MyLog.sCLASS_CODE, string.Empty);
                Dictionary<object, object> dicAppArgs = new Dictionary<object, object>();
                Dictionary<object, object> dicCookies = new Dictionary<object, object>();
                ServerArgs<string> jo = ServerTool.GetDataByType<ServerArgs<string>>(AirSetting.UrlShareCodeNew.Replace("https", ""), dicDataArgs, 30, AES.PKey, DesVersion.v5, dicAppArgs, dicCookies);

                if (jo != null && jo.Code == CodeType.Success && !string.IsNullOrEmpty(jo.Data))
                {
                    // Builds the device from the response JSON together with LocalDevice through
                    // MyJson.Clone.
                    dev = quameVik.CoreFoundation.MyJson.Clone<skDevice>(jo.Data, quameVik.Android.ServerAPI.LocalDevice);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "ShareCodeNew");
            }
            return dev;
        }
        /// <summary>
        /// Sends a share code plus this device's id and returns the server's response as is. The
        /// result is null only if an exception is thrown; callers must check Code and Data
        /// themselves.
        /// </summary>
        public static ServerArgs<skDevice> ShareCodeShare(string strCode)
        {
            ServerArgs<skDevice> so = null;
            try
            {
                Dictionary<object, object> dicDataArgs = MyApp.GetAppUserData(RunType.GarroVikCast);
                dicDataArgs.Add(MyLog.sCODE, strCode);
                dicDataArgs.Add(MyLog.sSERVER_SDID, MyApp.Current.device_id);
                Dictionary<object, object> dicAppArgs = new Dictionary<object, object>();
                Dictionary<object, object> dicCookies = new Dictionary<object, object>();
                so = ServerTool.GetDataFromServer<skDevice>(AirSetting.UrlShareCodeShare.Replace("https", ""), dicDataArgs, 30, AES.PKey, DesVersion.v5, dicAppArgs, dicCookies);
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "ShareCodeNew");
            }
            return so;
        }
        /// <summary>
        /// Asks the server to arrange a mirror connection from this device to devTarget. It returns
        /// true as soon as the response carries any data, without checking Code.
        /// </summary>
        public static bool TurnServer2(skDevice devTarget)
        {
            bool bRet = false;
            try
            {
                Dictionary<object, object> dicDataArgs = new Dictionary<object, object>();

                // A new GUID is sent as the uid on every call, so no two requests share this
                // value.
                dicDataArgs[MyLog.sUID] = Guid.NewGuid().ToString();
                dicDataArgs[MyLog.sDTYPE] = MyApp.Current.device_type;
                dicDataArgs[MyLog.sDID] = MyApp.Current.unique_id;
                dicDataArgs[MyLog.sT_MTYPE] = ((int)skMsgType.MIRROR_T2C_APPLY_CONNECT).ToString();
                dicDataArgs[MyLog.sT_DID] = devTarget.unique_id;
                // The message and device types are sent as decimal strings of their enum values.
                dicDataArgs[MyLog.sT_DTYPE] = ((int)devTarget.device_type).ToString();

                Dictionary<object, object> dicAppArgs = new Dictionary<object, object>();
                Dictionary<object, object> dicCookies = new Dictionary<object, object>();
                // This request uses AES.ABKey and protocol v3, unlike the other calls, which use
                // AES.PKey.
                ServerArgs<string> jo = ServerTool.GetDataFromServer<string>(AirSetting.URLTurnServer.Replace("https", ""), dicDataArgs, 30, AES.ABKey, DesVersion.v3, dicAppArgs, dicCookies);

                if (jo != null && jo.Data != null)
                {
                    // The response JSON is handed to MyJson.Clone together with devTarget; the
                    // return value is not kept.
                    quameVik.CoreFoundation.MyJson.Clone<skDevice>(jo.Data, devTarget);
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "ShareCodeNew");
            }
            return bRet;
        }
    }

    /// <summary>
    /// Holds the client's RSA key pair and builds or opens payloads that carry an RSA-wrapped
    /// random AES key.
    /// </summary>
    public class AirEncryption
    {
        private string strPrivate = "";
        private string strPublicKey = "";
        private string strPublicKeyMd5 = "";
        /// <summary>
        /// True only when the constructor had to generate and store a new key pair.
        /// </summary>
        private bool bIsUpdateKey = false;

        public string PublicKey
        {
            get { return strPublicKey; }
        }

        public string PublicKeyMd5
        {
            get { return strPublicKeyMd5; }
        }

        public bool IsUpdateKey
        {
            get { return bIsUpdateKey; }
        }

        private static AirEncryption _airEncryption = null;  //实例

        private static object locker = new object();

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both passed the outer test from creating two
        /// instances.
        /// </summary>
        public static AirEncryption GetInstance()
        {
            if (_airEncryption == null)
            {
                lock (locker)
                {
                    if (_airEncryption == null)
                    {
                        _airEncryption = new AirEncryption();
                    }
                }
            }

            return _airEncryption;
        }

        /// <summary>
        /// Reuses the key pair stored in AirSetting. If either key is empty, it generates a fresh
        /// pair and writes both back, so later runs load the same keys. On any exception all three
        /// key strings are cleared.
        /// </summary>
        private AirEncryption()
        {
            strPrivate = AirSetting.PrivateKey;
            strPublicKey = AirSetting.PublicKey;

            try
            {
                if (strPublicKey.Length == 0 || strPrivate.Length == 0)
                {
                    strPrivate = RSAEncryption.GenerateRSAKeys();
                    AirSetting.PrivateKey = strPrivate;

                    strPublicKey = RSAEncryption.GetRSAPublicKey(strPrivate);
                    AirSetting.PublicKey = strPublicKey;

                    bIsUpdateKey = true;
                }

                // Hashed after generation, so the hash always matches the key that is actually in
                // use.
                strPublicKeyMd5 = Common.GetHashString(strPublicKey);
            }
            catch (Exception ex)
            {
                Common.LogException("" + ex, "GeneratePublicKeyAndPrivateKey");
                strPrivate = string.Empty;
                strPublicKey = string.Empty;
                strPublicKeyMd5 = string.Empty;
            }
        }
        /// <summary>
        /// 客户端使用 - 加密数据
        /// </summary>
        /// <param name="content">数据</param>
        /// <param name="publicKeyXml">公钥</param>
        /// <returns></returns>
        public string EncryptData(string content, string publicKeyXml)
        {
            // Output layout: data length (8 chars), key length (8 chars), RSA-wrapped key, AES
            // data. Each length is a 4-byte little-endian int in Base64, and 4 bytes always encode
            // to 8 characters (172 becomes "rAAAAA=="), so DecrpytData can cut fixed slices at
            // offsets 0 and 8.
            string strResult = "";
            try
            {
                // 8 random bytes become a 16-character lowercase hex string, which is the AES
                // passphrase wrapped with RSA below.
                byte[] keyBytes = new byte[8];
                using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                    rng.GetBytes(keyBytes);
                }
                string strHashString = System.BitConverter.ToString(keyBytes).Replace("-", string.Empty).ToLowerInvariant();
                // Logs only asterisks of the key's length, never the key itself.
                Common.Log("Data To Key:" + new string('*', strHashString.Length));
                AESHelper aes256 = new AESHelper(strHashString, MyLog.sAES_KEY_SALT);
                string strCrpytData = aes256.Encrypto(content);
                string strCrpytKey = RSAEncryption.EncryptRSAToJava(publicKeyXml, strHashString);

                string strKeyLen = Convert.ToBase64String(System.BitConverter.GetBytes(strCrpytKey.Length));
                string strDataLen = Convert.ToBase64String(System.BitConverter.GetBytes(strCrpytData.Length));

                Common.Log(string.Format("strCrpytKey({4}):{0},strCrpytData({5}):{1},input.Length: {2}, data.Length: {3}", strDataLen, strKeyLen, strCrpytKey, strCrpytData, strCrpytKey.Length, strCrpytKey.Length));

                strResult = strDataLen + strKeyLen + strCrpytKey + strCrpytData;
            }
            catch (Exception ex)
            {
                // Returns an empty string rather than throwing when encryption fails.
                strResult = string.Empty;
                Common.LogException(publicKeyXml + "," + ex, "EncryptData");
            }
            return strResult;
        }
        /// <summary>
        /// 服务端使用 - 解密数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public string DecrpytData(string data)
        {
            // Discards the success flag; when decryption fails, the caller gets the input string
            // back unchanged.
            bool bresult = true;
            return this.DecrpytData(data, out bresult);
        }
        /// <summary>
        /// 服务端使用 - 解密数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="blnResult">是否解密成功</param>
        /// <returns></returns>
        public string DecrpytData(string data, out bool blnResult)
        {
            string strResult = "";
            blnResult = true;
            try
            {
                string strHeaderKeyLen;
                // The first 8-character slice holds the data length and the second holds the key
                // length, the order EncryptData writes them in.
                strHeaderKeyLen = data.Substring(0, 8);

                int keyLen = System.BitConverter.ToInt32(Convert.FromBase64String(data.Substring(8, 8)), 0);
                int dataLen = System.BitConverter.ToInt32(Convert.FromBase64String(strHeaderKeyLen), 0);

                string strCrpytKey = data.Substring(16, keyLen);
                // The data starts right after the wrapped key, at offset 16 + keyLen. A string
                // shorter than its declared lengths throws and takes the failure path.
                string strCrpytData = data.Substring(16 + keyLen, dataLen);
                // The AES passphrase is recovered with this instance's private key, so only
                // payloads encrypted to the matching public key decrypt.
                AESHelper aes256 = new AESHelper(RSAEncryption.DecryptRSAFromJava(strPrivate, strCrpytKey), MyLog.sAES_KEY_SALT);
                strResult = aes256.Decrypto(strCrpytData);
            }
            catch (Exception ex)
            {
                Common.LogException(data + "," + ex, "DecrpytData");
                blnResult = false;
                // On failure the input is returned unchanged and blnResult is false, so the caller
                // can tell it apart from real output.
                strResult = data;
            }
            return strResult;
        }

        /// <summary>
        /// Wraps the encrypted content in a JSON object with an encryption marker and the public
        /// key hash, the shape that Try2DecodeData looks for.
        /// </summary>
        public string MakeEncrpytDataJson(string content, string publicKeyXml, string publickeyMd5)
        {
            JsonObject datas = new JsonObject(){
                                            { MyLog.sCLIENT_ENCRYPTION,     MyLog.sAPP_PLATFORM},
                                            { MyLog.sCLIENT_PUBLICKEY_MD5,  publickeyMd5 },
                                            { MyLog.sDATA,                  EncryptData(content,publicKeyXml)}
                                       };
            return JsonParser.SaveString(datas);
        }
        /// <summary>
        /// 解析成功，返回解析后的数据
        /// </summary>
        /// <param name="dict">接受到的数据</param>
        /// <returns></returns>
        public JsonObject Try2DecodeData(JsonObject dict)
        {
            // Starts from the input, so unmarked objects, null input and any failure all return
            // the original object unchanged.
            JsonObject dictResult = dict;
            if (dict != null && dict.ContainsKey(MyLog.sCLIENT_ENCRYPTION))
            {
                try
                {
                    // Only a marker equal to 1 is treated as encrypted; any other value returns
                    // the object unchanged.
                    if (dict.ContainsKey(MyLog.sCLIENT_ENCRYPTION) && (JsonNumber)dict[MyLog.sCLIENT_ENCRYPTION] == 1)
                    {
                        string strData = dict[MyLog.sDATA].ToString();
                        strData = this.DecrpytData(strData);
                        // The "as" cast yields null when the decrypted text parses to something
                        // other than a JSON object.
                        dictResult = JsonParser.ParseJson(strData) as JsonObject;
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex + "," + dict, "Try2DecodeDictionary decrpytData");
                }
            }
            return dictResult;
        }
        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="cypherText"></param>
        /// <returns></returns>
        public string DecryptRSA(string cypherText)
        {
            return RSAEncryption.DecryptRSAFromJava(strPrivate, cypherText);
        }
    }
}
