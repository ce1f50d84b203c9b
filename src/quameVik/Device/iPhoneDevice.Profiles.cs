/*
 * Sends list- and dictionary-shaped requests over device service sockets and reads their replies
 * through send_message_managed and receive_message. The private helpers each build a flat list of
 * keys and values for one service name and either return the first reply, pull one value out of
 * it, loop until a completion pair arrives, or send without reading at all. Each public region
 * owns one socket field. Its Start method reuses the socket when the field is above zero, and its
 * Close or End method stops the socket and resets the field to zero. The profile calls accept only
 * one expected status, and on any other reply they log it and close their service, so the next
 * call opens a new one. Exceptions are caught and logged, so callers get null, false, an empty
 * list or an empty string instead of a throw.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using quameVik.CoreFoundation;
using iBackup.CoreFoundation;
using System.Runtime.InteropServices;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
    {
        #region Private
        /// <summary>
        /// Builds a six-element list: name key, service, expiring-date key, a timestamp five
        /// minutes past local now with a zone offset appended, the integer 106, and the return key.
        /// It then returns the reply, or null if the send failed.
        /// </summary>
        internal object SendRequestWithExpiry(int client, string service)
        {
            object reply_error_code = null;
            List<object> dicRequest = new List<object>();
            // Uses local time, so the appended offset must be the local zone from
            // iPhoneHelper.TimeZone for the timestamp to be consistent.
            DateTime ExpiryDate = System.DateTime.Now.AddMinutes(5);
            // The offset is hours then minutes, each padded to two digits; a zone of 8 hours 0
            // minutes gives "0800" after the prefix, and one 5 hours 30 minutes west of UTC
            // gives "-0530".
            string timezoneoff = IPHONE_SERVICE_VALUE_TIMEZONEOFFSET_HH +
                (iPhoneHelper.TimeZone < TimeSpan.Zero ? "-" : "") +
                Math.Abs(iPhoneHelper.TimeZone.Hours).ToString().PadLeft(2,'0') +
                Math.Abs(iPhoneHelper.TimeZone.Minutes).ToString().PadLeft(2,'0');

            dicRequest.Add(IPHONE_SERVICE_KEY_NAME);
            dicRequest.Add(service);
            dicRequest.Add(IPHONE_SERVICE_KEY_EXPIRINGDATE);
            // The timestamp text and the offset are joined into one string element. Zones east of
            // UTC get no sign character, and only zones west of UTC get a minus.
            dicRequest.Add(ExpiryDate.ToString(IPHONE_SERVICE_VALUE_TIMESTAMP_FORMAT) + timezoneoff);
            // Goes into the list as a boxed int, not a string, right between the date value and
            // the return key.
            dicRequest.Add(106);
            dicRequest.Add(IPHONE_SERVICE_KEY_RET);

            // The reply is read only after a successful send, so a null result can mean the send
            // failed or the reply was null.
            if (send_message_managed(client, dicRequest))
            {
                reply_error_code = receive_message(client);
            }

            return reply_error_code;
        }


        /// <summary>
        /// Sends a two-element list, the name key followed by the service, and returns whatever
        /// single reply comes back, or null if the send fails.
        /// </summary>
        internal object SendRequest(int client, string service)
        {
            object reply_error_code = null;
            List<object> dicRequest = new List<object>();
            dicRequest.Add(IPHONE_SERVICE_KEY_NAME);
            dicRequest.Add(service);

            if (send_message_managed(client, dicRequest))
            {
                reply_error_code = receive_message(client);
            }

            return reply_error_code;
        }

        /// <summary>
        /// Builds the same two-element message as SendRequest and returns the reply the same way.
        /// </summary>
        internal object SendQueryRequest(int client, string service)
        {
            object reply_error_code = null;
            List<object> dicRequest = new List<object>();
            dicRequest.Add(IPHONE_SERVICE_KEY_NAME);
            dicRequest.Add(service);
            if (send_message_managed(client, dicRequest))
            {
                reply_error_code = receive_message(client);
            }
            return reply_error_code;
        }

        /// <summary>
        /// Sends the two-element message and ignores both the send result and any reply. The result
        /// is always null, so callers cannot tell whether the send worked.
        /// </summary>
        internal object PostRequest(int client, string service)
        {
            List<object> dicRequest = new List<object>();
            dicRequest.Add(IPHONE_SERVICE_KEY_NAME);
            dicRequest.Add(service);
            send_message_managed(client, dicRequest);
            return null;
        }

        /// <summary>
        /// Same as SendRequest but with the return key as a third element, then a single reply is
        /// read.
        /// </summary>
        internal object SendRequestWithReturn(int client, string service)
        {
            object reply_error_code = null;
            List<object> dicRequest = new List<object>();
            dicRequest.Add(IPHONE_SERVICE_KEY_NAME);
            dicRequest.Add(service);
            dicRequest.Add(IPHONE_SERVICE_KEY_RET);

            if (send_message_managed(client, dicRequest))
            {
                reply_error_code = receive_message(client);
            }

            return reply_error_code;
        }

        /// <summary>
        /// Expects the reply to be an array and returns the element at index 2. A non-array reply
        /// or a failed send gives null, and an array shorter than three elements makes GetValue
        /// throw, which this method does not catch.
        /// </summary>
        internal object ReceiveRecordValue(int client, string service)
        {
            object reply_error_code = null;
            List<object> dicRequest = new List<object>();
            dicRequest.Add(IPHONE_SERVICE_KEY_NAME);
            dicRequest.Add(service);
            if (send_message_managed(client, dicRequest))
            {
                System.Array arrayReply = receive_message(client) as System.Array;
                if (arrayReply != null)
                {
                    reply_error_code = arrayReply.GetValue(2);
                }
            }
            return reply_error_code;
        }

        /// <summary>
        /// Sends the same request again and again, collecting index 2 of each reply, until a
        /// completion pair for this service arrives. It also stops when a reply is not an array or
        /// when a send fails, and returns whatever has been collected so far.
        /// </summary>
        internal System.Collections.Generic.List<object> ReceiveAllRecordValues(int client, string service)
        {
            List<object> reply_error_code = new List<object>();
            List<object> dicRequest = new List<object>();
            dicRequest.Add(IPHONE_SERVICE_KEY_NAME);
            dicRequest.Add(service);

            while (send_message_managed(client, dicRequest))
            {
                System.Array arrayReply = receive_message(client) as System.Array;
                if (arrayReply != null)
                {
                    // The stop pair is exactly two elements: the completion value, then this same
                    // service name. For example, replies whose third elements are "A", null and
                    // "B", followed by that pair, give the list ["A", "B"].
                    if (arrayReply.Length == 2
                        && arrayReply.GetValue(0).ToString() == IPHONE_SERVICE_VALUE_COMPLETE
                        && arrayReply.GetValue(1).ToString() == service)
                    {
                        break;
                    }
                    else
                    {
                        // Null values are skipped rather than stored. A two-element reply that is
                        // not the completion pair reaches GetValue(2) and throws out of the
                        // method.
                        if (arrayReply.GetValue(2) != null)
                        {
                            reply_error_code.Add(arrayReply.GetValue(2));
                        }
                    }
                }
                else
                {
                    // A reply that is not an array ends the loop quietly, so an empty list can
                    // mean either no records or no usable reply.
                    break;
                }
            }
            return reply_error_code;
        }

        /// <summary>
        /// Wraps the data list under the binary-data key, together with the avoid-pair-prompt flag
        /// set to true, in an options dictionary. The message is then message-name key, service, an
        /// empty dictionary, true, and the options, in that order, and the single reply is returned
        /// unchanged.
        /// </summary>
        internal object SendBinaryDataRequest(int client, string service, System.Collections.Generic.List<object> data)
        {
            object reply_error_code = null;
            Dictionary<object, object> dicOptions = new Dictionary<object, object>();
            dicOptions.Add(IPHONE_SERVICE_KEY_BINARY_DATA_ID, data);
            dicOptions.Add(IPHONE_SERVICE_KEY_AVOID_PAIR_PROMPT, true);
            List<object> dicRequest = new List<object>();
            dicRequest.Add(IPHONE_SERVICE_KEY_MESSAGE_NAME);
            dicRequest.Add(service);
            dicRequest.Add(new Dictionary<object, object>());
            dicRequest.Add(true);
            dicRequest.Add(dicOptions);

            if (send_message_managed(client, dicRequest))
            {
                reply_error_code = receive_message(client);
            }

            return reply_error_code;
        }

        /// <summary>
        /// Sends message-name key plus service and returns true whether or not send_message_managed
        /// reported success.
        /// </summary>
        internal bool PostServiceMessage(int client, string service)
        {
            List<object> dicRequest = new List<object>();
            dicRequest.Add(IPHONE_SERVICE_KEY_MESSAGE_NAME);
            dicRequest.Add(service);

            send_message_managed(client, dicRequest);

            return true;
        }

        /// <summary>
        /// Never assigns reply_error_code and never reads a reply, so the result is always null.
        /// </summary>
        internal object PostNotification(int client, string service)
        {
            object reply_error_code = null;
            List<object> dicRequest = new List<object>();
            dicRequest.Add(IPHONE_SERVICE_KEY_NAME);
            dicRequest.Add(service);
            send_message_managed(client, dicRequest);
            return reply_error_code;
        }
        #endregion

        #region MCInstall

        /// <summary>
        /// A positive mcInstallSocket counts as an open service and is reused. Otherwise
        /// StartService writes the new socket into the field through the ref parameter.
        /// </summary>
        public bool StartMCInstall()
        {
            if (mcInstallSocket > 0)
            {
                return true;
            }

            return this.StartService(IPHONE_SERVICE_NAME_MCINSTALL, ref mcInstallSocket, false);
        }

        /// <summary>
        /// Resets the field to zero even when nothing was open, and always returns true, so
        /// repeated calls just leave the field at zero.
        /// </summary>
        public bool CloseMCInstall()
        {
            if (mcInstallSocket > 0)
            {
                this.StopService(ref mcInstallSocket);
            }
            mcInstallSocket = 0;

            return true;
        }

        /// <summary>
        /// 获取安装的描述文件
        /// </summary>
        /// <returns></returns>
        public object GetConfigurationProfileList()
        {
            // Returns the whole reply dictionary only when its status equals the acknowledged
            // value. Otherwise it returns null, including when the service could not be started or
            // the send failed.
            object ret = null;
            try
            {
                if (this.StartMCInstall())
                {
                    Dictionary<object, object> dicOptions = new Dictionary<object, object>();
                    // Unlike the list-based helpers above, this service takes a single dictionary
                    // carrying the request kind.
                    dicOptions[IPHONE_SERVICE_KEY_REQUEST] = IPHONE_SERVICE_VALUE_GETPROLIST;
                    if (this.send_message_managed(this.mcInstallSocket, dicOptions))
                    {
                        Dictionary<object, object> dicResult = this.receive_message(this.mcInstallSocket) as Dictionary<object, object>;
                        if (dicResult != null && dicResult.ContainsKey(IPHONE_SERVICE_KEY_STATUS)
                            && dicResult[IPHONE_SERVICE_KEY_STATUS].ToString() == IPHONE_SERVICE_VALUE_ACKNOWLEDGED)
                        {
                            ret = dicResult;
                        }
                        else
                        {
                            // The rejected reply, which may be null, is logged as plist text. The
                            // service is then closed so that the next profile call starts it
                            // afresh through StartMCInstall.
                            quameVik.CoreFoundation.Common.LogException(CoreFoundation.CreatePlistString(dicResult), "GetConfigurationProfileList");
                            this.CloseMCInstall();
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                // An exception leaves ret null and does not close the service.
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "GetConfigurationProfileList");
            }

            return ret;
        }

        /// <summary>
        /// 安装描述文件
        /// </summary>
        /// <param name="strConfigurationProfile"></param>
        /// <returns></returns>
        public bool InstallConfigurationProfile(string strConfigurationProfile)
        {
            // A missing path returns false before any service is started. An existing file is read
            // whole into memory and passed to the byte-array overload.
            if (!File.Exists(strConfigurationProfile))
            {
                return false;
            }

            byte[] arrData = File.ReadAllBytes(strConfigurationProfile);
            return this.InstallConfigurationProfile(arrData);
        }

        public bool InstallConfigurationProfile(byte[] arrData)
        {
            bool bRet = false;
            try
            {
                // StartMCInstall runs before the null check, so a null array still opens the
                // service and then returns false.
                if (this.StartMCInstall() && arrData != null)
                {
                    Dictionary<object, object> dicOptions = new Dictionary<object, object>();
                    dicOptions[IPHONE_SERVICE_KEY_REQUEST] = IPHONE_SERVICE_VALUE_INSTALL;
                    // The profile bytes go into the request unchanged as the payload.
                    dicOptions[IPHONE_SERVICE_KEY_PAYLOAD] = arrData;//NSData
                    if (this.send_message_managed(this.mcInstallSocket, dicOptions))
                    {
                        Dictionary<object, object> dicResult = receive_message(this.mcInstallSocket) as Dictionary<object, object>;
                        if (dicResult != null && dicResult.ContainsKey(IPHONE_SERVICE_KEY_STATUS)
                            && dicResult[IPHONE_SERVICE_KEY_STATUS].ToString() == IPHONE_SERVICE_VALUE_ACKNOWLEDGED)
                        {
                            bRet = true;
                        }
                        else
                        {
                            quameVik.CoreFoundation.Common.LogException(CoreFoundation.CreatePlistString(dicResult), "InstallConfigurationProfile");
                            this.CloseMCInstall();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "InstallConfigurationProfile");
            }

            return bRet;
        }

        /// <summary>
        /// 删除描述文件
        /// </summary>
        /// <param name="strConfigurationProfile"></param>
        /// <returns></returns>
        public bool RemoveConfigurationProfile(string strConfigurationProfile)
        {
            // Mirrors the install overload: false for a missing path, otherwise the full file
            // contents are forwarded.
            if (!File.Exists(strConfigurationProfile))
            {
                return false;
            }

            byte[] arrData = File.ReadAllBytes(strConfigurationProfile);
            return this.RemoveConfigurationProfile(arrData);
        }

        /// <summary>
        /// Identifies the profile to remove by sending its complete bytes as the payload, not by an
        /// identifier. Success needs the same acknowledged status as install.
        /// </summary>
        public bool RemoveConfigurationProfile(byte[] arrConfigurationProfile)
        {
            bool bRet = false;
            try
            {
                if (this.StartMCInstall() && arrConfigurationProfile != null)
                {
                    Dictionary<object, object> dicOptions = new Dictionary<object, object>();
                    dicOptions[IPHONE_SERVICE_KEY_REQUEST] = IPHONE_SERVICE_VALUE_REMOVE;
                    dicOptions[IPHONE_SERVICE_KEY_PAYLOAD] = arrConfigurationProfile;
                    if (this.send_message_managed(this.mcInstallSocket, dicOptions))
                    {
                        Dictionary<object, object> dicResult = this.receive_message(this.mcInstallSocket) as Dictionary<object, object>;
                        if (dicResult != null && dicResult.ContainsKey(IPHONE_SERVICE_KEY_STATUS)
                            && dicResult[IPHONE_SERVICE_KEY_STATUS].ToString() == IPHONE_SERVICE_VALUE_ACKNOWLEDGED)
                        {
                            bRet = true;
                        }
                        else
                        {
                            quameVik.CoreFoundation.Common.LogException(CoreFoundation.CreatePlistString(dicResult), "RemoveConfigurationProfile");
                            this.CloseMCInstall();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "RemoveConfigurationProfile");
            }

            return bRet;
        }

        #endregion

        #region MisAgent

        /// <summary>
        /// Same reuse rule as StartMCInstall, applied to misAgentSocket.
        /// </summary>
        public bool StartMisAgent()
        {
            if (misAgentSocket > 0)
            {
                return true;
            }

            return this.StartService(IPHONE_SERVICE_NAME_MISAGENT, ref misAgentSocket, false);
        }

        /// <summary>
        /// Always clears misAgentSocket and returns true.
        /// </summary>
        public bool CloseMisAgent()
        {
            if (misAgentSocket > 0)
            {
                this.StopService(ref misAgentSocket);
            }
            misAgentSocket = 0;

            return true;
        }

        /// <summary>
        /// Makes sure a connection and a session exist, copies the provisioning profiles through
        /// Unmanaged.CopyProvisioningProfiles, wraps each one, and then undoes only the connection
        /// and session this call opened itself.
        /// </summary>
        private List<MISProvisionProfile> GetProvisioningProfileList_Private()
        {
            List<MISProvisionProfile> ret = new List<MISProvisionProfile>();
            bool bSetupConnnectDevice = false;
            bool bSetupStartSession = false;
            try
            {
                bool bConnected = false;
                bool bStartSession = false;
                kAMDError error = kAMDError.kAMDSuccess;
                // The loop runs at most twice. A session failure on the first pass disconnects and
                // tries once more, and a second failure returns the empty list.
                while (true)
                {
                    // 如果已经执行了QueryType，就认为当前设备已经建立链接了。否则，需要建立链接
                    if (this.isDeviceConnected == false)
                    {
                        // A failed Connect returns the empty list at once, with no session
                        // attempted.
                        error = this.Connect();
                        if (error == kAMDError.kAMDSuccess)
                        {
                            bConnected = true;
                        }
                        else
                        {
                            Console.WriteLine("Lockdown桥接链接成功。");
                            return ret;
                        }
                    }
                    // A session already running is used as is. bStartSession stays false, so this
                    // call will not stop it afterwards.
                    if (this.isSessionStarted == true)
                    {
                        break;
                    }

                    error = this.StartSession(bSetupStartSession);
                    if (error == kAMDError.kAMDSuccess)
                    {
                        bStartSession = true;
                        break;
                    }
                    else
                    {
                        // The second failure disconnects only if this call made the connection,
                        // then gives up.
                        if (bSetupConnnectDevice == true)
                        {
                            Console.WriteLine("设备启动Session失败:" + error);
                            if (bConnected == true)
                            {
                                this.Disconnect();
                            }
                            return ret;
                        }
                        else
                        {
                            // 如果一次失败后，将会再次重启链接
                            this.Disconnect();
                            Console.WriteLine("第一次链接设备失败,尝试断开链接，并继续重新创建链接。本次尝试错误:" + error);
                            bSetupConnnectDevice = true;
                        }
                    }
                }

                // A zero pointer means no array came back, and the method returns the empty list.
                IntPtr zArray = Unmanaged.CopyProvisioningProfiles(this.deviceHandle);
                if (zArray != IntPtr.Zero)
                {
                    int ptrLen = CoreFoundation.CFArrayGetCount(zArray);
                    for (int i = 0; i <= ptrLen - 1; i++)
                    {
                        IntPtr zItem = CoreFoundation.CFArrayGetValueAtIndex(zArray, i);
                        if (zItem != IntPtr.Zero)
                        {
                            // Each element is taken with CFArrayGetValueAtIndex, which does not
                            // hand over ownership. The wrapper is built while the array is still
                            // alive, before the release below.
                            ret.Add(new MISProvisionProfile(zItem));
                        }
                    }

                    // Balances the copy call under the CoreFoundation create/copy ownership rule.
                    CoreFoundation.CFRelease(zArray);
                }

                // Only a session started by this call is stopped, and only a connection made by
                // this call is closed.
                if (bStartSession == true)
                {
                    this.StopSession();
                }

                if (bConnected == true)
                {
                    this.Disconnect();
                }
            }
            catch (System.Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "GetProvisioningProfileList");
            }

            return ret;
        }

        /// <summary>
        /// 获取设备的预置文件
        /// </summary>
        /// <returns></returns>
        public List<MISProvisionProfile> GetProvisioningProfileList()
        {
            // Asks misagent for profiles of the provisioning type. On a success status, each
            // payload entry is treated as raw profile bytes, and entries that
            // CreateProvisioningProfile rejects with null are dropped.
            List<MISProvisionProfile> ret = new List<MISProvisionProfile>();
            try
            {
                if (this.StartMisAgent())
                {
                    Dictionary<object, object> dicOptions = new Dictionary<object, object>();
                    dicOptions[IPHONE_SERVICE_KEY_MESSAGETYPE] = IPHONE_SERVICE_VALUE_GETPROFILES;
                    dicOptions[IPHONE_SERVICE_KEY_PROFILETYPE] = IPHONE_SERVICE_VALUE_PROVISIONING;

                    if (this.send_message_managed(this.misAgentSocket, dicOptions))
                    {
                        Dictionary<object, object> dicResult = this.receive_message(this.misAgentSocket) as Dictionary<object, object>;
                        // Misagent replies are checked against the success value, while the
                        // MCInstall methods above check for the acknowledged value.
                        if (dicResult != null && dicResult.ContainsKey(IPHONE_SERVICE_KEY_STATUS)
                            && dicResult[IPHONE_SERVICE_KEY_STATUS].ToString() == IPHONE_SERVICE_VALUE_SUCCESS)
                        {

                            // A missing payload key or a payload that is not a list throws, and so
                            // does an entry that is not a byte array. The catch then returns
                            // whatever profiles were added before the throw.
                            foreach (var item in dicResult[IPHONE_SERVICE_KEY_PAYLOAD] as IList<object>)
                            {
                                MISProvisionProfile pp = MISProvisionProfile.CreateProvisioningProfile((byte[])item);
                                if (pp != null)
                                {
                                    ret.Add(pp);
                                }
                            }
                        }
                        else
                        {
                            // Same recovery as the MCInstall methods: the rejected reply is logged
                            // and misagent is closed, so the next call reopens it.
                            quameVik.CoreFoundation.Common.LogException(CoreFoundation.CreatePlistString(dicResult), "GetProvisioningProfileList");
                            this.CloseMisAgent();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "GetProvisioningProfileList");
            }

            return ret;
        }

        /// <summary>
        /// 安装预置文件
        /// </summary>
        /// <param name="strProvisioningProfile"></param>
        /// <returns></returns>
        public bool InstallProvisioningProfile(string strProvisioningProfile)
        {
            // A missing file gives false without touching misagent. Otherwise the whole file is
            // sent through the byte-array overload.
            if (!File.Exists(strProvisioningProfile))
            {
                return false;
            }

            byte[] arrData = File.ReadAllBytes(strProvisioningProfile);
            return this.InstallProvisioningProfile(arrData);
        }

        /// <summary>
        /// Sends the install message type, the profile bytes under the profile key, and the
        /// provisioning profile type. The result is true only for a success status.
        /// </summary>
        public bool InstallProvisioningProfile(byte[] arrProvisioningProfile)
        {
            bool bRet = false;
            try
            {
                if (this.StartMisAgent() && arrProvisioningProfile != null)
                {
                    Dictionary<object, object> dicOptions = new Dictionary<object, object>();
                    dicOptions[IPHONE_SERVICE_KEY_MESSAGETYPE] = IPHONE_SERVICE_VALUE_INSTALL;
                    dicOptions[IPHONE_SERVICE_KEY_PROFILE] = arrProvisioningProfile;//NSData
                    dicOptions[IPHONE_SERVICE_KEY_PROFILETYPE] = IPHONE_SERVICE_VALUE_PROVISIONING;
                    if (this.send_message_managed(this.misAgentSocket, dicOptions))
                    {
                        Dictionary<object, object> dicResult = this.receive_message(this.misAgentSocket) as Dictionary<object, object>;
                        if (dicResult != null && dicResult.ContainsKey(IPHONE_SERVICE_KEY_STATUS)
                            && dicResult[IPHONE_SERVICE_KEY_STATUS].ToString() == IPHONE_SERVICE_VALUE_SUCCESS)
                        {
                            bRet = true;
                        }
                        else
                        {
                            quameVik.CoreFoundation.Common.LogException(CoreFoundation.CreatePlistString(dicResult), "InstallProvisioningProfile");
                            this.CloseMisAgent();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "InstallProvisioningProfile");
            }

            return bRet;
        }

        /// <summary>
        /// 删除预置文件
        /// </summary>
        /// <param name="profileUUID"></param>
        /// <returns></returns>
        public bool RemoveProvisioningProfile(string profileUUID)
        {
            bool bRet = false;
            try
            {
                // A null or empty identifier returns false, but only after misagent has been
                // started, because StartMisAgent is evaluated first.
                if (this.StartMisAgent() && !String.IsNullOrEmpty(profileUUID))
                {
                    Dictionary<object, object> dicOptions = new Dictionary<object, object>();
                    dicOptions[IPHONE_SERVICE_KEY_MESSAGETYPE] = IPHONE_SERVICE_VALUE_REMOVE;
                    // Removal goes by the profile identifier string, unlike the MCInstall removal,
                    // which sends the full profile bytes.
                    dicOptions[IPHONE_SERVICE_KEY_PROFILEID] = profileUUID;
                    dicOptions[IPHONE_SERVICE_KEY_PROFILETYPE] = IPHONE_SERVICE_VALUE_PROVISIONING;
                    if (this.send_message_managed(this.misAgentSocket, dicOptions))
                    {
                        Dictionary<object, object> dicResult = this.receive_message(this.misAgentSocket) as Dictionary<object, object>;
                        if (dicResult != null && dicResult.ContainsKey(IPHONE_SERVICE_KEY_STATUS)
                            && dicResult[IPHONE_SERVICE_KEY_STATUS].ToString() == IPHONE_SERVICE_VALUE_SUCCESS)
                        {
                            bRet = true;
                        }
                        else
                        {
                            quameVik.CoreFoundation.Common.LogException(CoreFoundation.CreatePlistString(dicResult), "RemoveProvisioningProfile");
                            this.CloseMisAgent();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "RemoveProvisioningProfile");
            }

            return bRet;
        }

        #endregion

        #region CrashReportCopyMoible

        /// <summary>
        /// Reading this property can start the crash report service as a side effect. If that start
        /// fails, the handle is returned as zero.
        /// </summary>
        public IntPtr HandleCrashReportCopyMobile
        {
            get
            {
                if (this.crashReportAfcHandle == System.IntPtr.Zero)
                {
                    StartCrashReportCopyMobile();
                }
                return this.crashReportAfcHandle;
            }
        }

        /// <summary>
        /// Always returns true, even when StartService fails, so callers must check the handle
        /// instead of the result. An already positive socket returns early without reopening the
        /// AFC handle.
        /// </summary>
        public bool StartCrashReportCopyMobile()
        {
            if (crashReportSocket > 0)
            {
                return true;
            }

            if (this.StartService(IPHONE_SERVICE_NAME_CRASHREPORTCOPYMOBILE, ref crashReportSocket, false))
            {
                // The AFC handle is opened only when the service socket was obtained, so a failed
                // start leaves the handle as it was.
                this.crashReportAfcHandle = this.OpenAFCConnection(this.crashReportSocket, true);
            }

            return true;
        }

        /// <summary>
        /// Closes the AFC connection before stopping the service, the reverse of the order they
        /// were opened in. Then it clears the socket field.
        /// </summary>
        public bool CloseCrashReportCopyMoible()
        {
            if (crashReportSocket > 0)
            {
                this.CloseAFCConnection(ref this.crashReportAfcHandle, true);
                this.StopService(ref crashReportSocket);
            }
            crashReportSocket = 0;

            return true;
        }

        #endregion

        #region Sys log


        /// <summary>
        /// 启动设备的syslog
        /// </summary>
        /// <returns></returns>
        public bool StartSyslogRelay()
        {
            // Same reuse rule as the other Start methods, applied to mSocketSyslogRelay.
            if (mSocketSyslogRelay > 0)
            {
                return true;
            }

            return this.StartService(IPHONE_SERVICE_NAME_SYSLOGRELAY, ref mSocketSyslogRelay, false);
        }

        /// <summary>
        /// Always clears mSocketSyslogRelay and returns true, whether or not a socket was open.
        /// </summary>
        public bool CloseSyslogRelay()
        {
            if (this.mSocketSyslogRelay > 0)
            {
                this.StopService(ref mSocketSyslogRelay);
            }
            this.mSocketSyslogRelay = 0;

            return true;
        }

        /// <summary>
        /// 读取设备返回的syslog
        /// </summary>
        /// <returns></returns>
        public string ReadSyslogRelay()
        {
            // Performs one receive of at most 5120 bytes (5 * 1024) and returns it as UTF-8 text.
            // Nothing received, a failed start, or any exception gives an empty string.
            string strRet = String.Empty;

            try
            {
                if (this.StartSyslogRelay())
                {
                    byte[] arrBytes = new byte[5*1024];
                    // The native receive calls fill unmanaged memory, so a CoTaskMem block the
                    // same size as the managed array is used. It is freed after the copy.
                    IntPtr ptrBuffer = Marshal.AllocCoTaskMem(arrBytes.Length);
                    nlsocket nlTemp = this.GetNLSocket(this.mSocketSyslogRelay);
                    int nLength = 0;
                    // In USB mode, with no tunnel wrapper or an untunneled one, the read goes
                    // straight to the socket. Every other case reads through usbmuxd on the
                    // wrapper's port.
                    if (this.connectMode == ConnectMode.USB && (nlTemp == null || !nlTemp.IsTunnled()))
                    {
                        nLength = Unmanaged.recv(this.mSocketSyslogRelay, ptrBuffer, arrBytes.Length, 0);
                    }
                    else
                    {
                        // If the mode is not USB and GetNLSocket returned null, reading
                        // mPortNumForUSB throws, and the catch returns an empty string.
                        nLength = Unmanaged.usbmuxd_recv(nlTemp.mPortNumForUSB, ptrBuffer, arrBytes.Length);
                    }

                    // A zero or negative length leaves the result empty. A UTF-8 sequence cut off
                    // at the end of one read decodes to replacement characters, and its remaining
                    // bytes arrive at the start of the next read.
                    if (nLength > 0)
                    {
                        Marshal.Copy(ptrBuffer, arrBytes, 0, nLength);
                        // Only the received length of the buffer is decoded.
                        strRet = Encoding.UTF8.GetString(arrBytes, 0, nLength);
                    }
                    Marshal.FreeCoTaskMem(ptrBuffer);
                }
            }
            catch (System.Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "ReadSyslogRelay");
            }

            return strRet;
        }
        #endregion


        #region diagnostics_relay

        /// <summary>
        /// 启动移动设备信息浏览服务
        /// </summary>
        /// <returns></returns>
        private bool StartMobileDiagnostics()
        {
            // Same reuse rule as the other Start methods, applied to diagnosticsSocket.
            if (diagnosticsSocket > 0)
            {
                return true;
            }
            return this.StartService(IPHONE_SERVICE_NAME_DIAGNOSTICSRELAY, ref diagnosticsSocket, false);
        }


        /// <summary>
        /// Stops the diagnostics socket if open, then clears the field and returns true.
        /// </summary>
        private bool EndMobileDiagnostics()
        {
            if (diagnosticsSocket > 0)
            {
                this.StopService(ref diagnosticsSocket);
            }
            diagnosticsSocket = 0;

            return true;
        }

        /// <summary>
        /// 设备重启
        /// </summary>
        /// <returns></returns>
        public bool Restart()
        {
            // Sends a restart request and returns true only if the reply has a status equal to the
            // success value. A missing status gives false even though the request went out.
            bool bRet = false;
            try
            {
                if (this.StartMobileDiagnostics())
                {
                    Dictionary<object, object> dicOptions = new Dictionary<object, object>();
                    dicOptions[IPHONE_SERVICE_KEY_REQUEST] = IPHONE_SERVICE_VALUE_RESTART;
                    if (this.send_message_managed(this.diagnosticsSocket, dicOptions))
                    {
                        // This is a direct cast, not as: a null reply passes through, but a reply
                        // of another type throws, and the catch turns that into false.
                        Dictionary<object, object> dicResult = (Dictionary<object, object>)this.receive_message(this.diagnosticsSocket);
                        if (dicResult != null && dicResult.ContainsKey(IPHONE_SERVICE_KEY_STATUS))
                        {
                            bRet = dicResult[IPHONE_SERVICE_KEY_STATUS].ToString() == IPHONE_SERVICE_VALUE_SUCCESS;
                        }
                    }
                    // The diagnostics service is closed after every request, whatever the reply
                    // was, so each Restart or Shutdown opens a new service.
                    this.EndMobileDiagnostics();
                }
            }
            catch (System.Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "Restart");
            }

            return bRet;
        }

        /// <summary>
        /// Same flow as Restart, but the request carries the shutdown value. It likewise returns
        /// true only for a success status, and it closes diagnostics afterwards.
        /// </summary>
        public bool Shutdown()
        {
            bool bRet = false;
            try
            {
                if (this.StartMobileDiagnostics())
                {
                    Dictionary<object, object> dicOptions = new Dictionary<object, object>();
                    dicOptions[IPHONE_SERVICE_KEY_REQUEST] = IPHONE_SERVICE_VALUE_SHUTDOWN;
                    if (this.send_message_managed(this.diagnosticsSocket, dicOptions))
                    {
                        Dictionary<object, object> dicResult = (Dictionary<object, object>)this.receive_message(this.diagnosticsSocket);
                        if (dicResult != null && dicResult.ContainsKey(IPHONE_SERVICE_KEY_STATUS))
                        {
                            bRet = dicResult[IPHONE_SERVICE_KEY_STATUS].ToString() == IPHONE_SERVICE_VALUE_SUCCESS;
                        }
                    }
                    this.EndMobileDiagnostics();
                }
            }
            catch (System.Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "Shutdown");
            }

            return bRet;
        }

        #endregion
    }
}
