/*
 * Handles push traffic from the socket for the business user. OnReceiveData sends each incoming
 * event, chosen by its name field, to callbacks, background jobs or device state updates. The
 * other methods turn SMS and alert payloads into AirNotify objects, filter them and pass them on
 * through OnCallBack. Several events are ignored until m_bizUser.HasLoadDevices is true, and some
 * also need this.Invalid() not to be true. Background work goes through ThreadManager.Shares under
 * thread keys such as _AckMsgFeedbackThread and DeviceZoneChangeThread.
 */
using Foundation;
using System;
using System.Data;
using System.Diagnostics;
using System.Security.Authentication;
using System.Text;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        /// <summary>
        /// Reads the event name from the raw object's name key, using an empty string when the key
        /// is missing. Null input or an empty name does nothing, and names with no matching case
        /// fall through the switch with no effect.
        /// </summary>
        private void OnReceiveData(JsonObject raw)
        {
            if (raw != null)
            {
                string eventType = raw.ContainsKey(CommonKeys.name) ? raw.GetString(CommonKeys.name) : "";
                if (eventType.IsNotEmpty())
                {
                    Log.Debug("Socket接收到event:{0}", eventType);
                    switch (eventType)
                    {
                        case AirEvent.BindPhoneResult:
                            // Only the PData sub-object is passed to the callback, not the whole
                            // message.
                            OnCallBack(AirMsgType.BindPhone, raw.GetObject(AirmessageKeys.PData));
                            break;
                        case AirEvent.BizUserInfo:
                            OnCallBack(AirMsgType.Update_Biz_User_Info, raw.GetObject(AirmessageKeys.PData), _MsgResponseSuccess);
                            break;
                        case AirEvent.bizInfo:
                            {
                                // Comparing against true means any value other than true drops the
                                // device update.
                                if (m_bizUser.HasLoadDevices != true) break;
                                OnCallBack(AirMsgType.Update_Biz_Device_Info, raw.GetObject(AirmessageKeys.PData), _MsgResponseSuccess);
                                break;
                            }
                        case AirEvent.deviceInfo:
                            {
                                if (m_bizUser.HasLoadDevices != true) break;
                                // Unlike the neighbouring cases, this passes the whole raw message
                                // rather than its PData.
                                OnCallBack(AirMsgType.Device_Update_Info, raw, _MsgResponseSuccess);
                                break;
                            }
                        case AirEvent.DeviceUnbind:
                            OnCallbackForKnockout(raw.GetObject(AirmessageKeys.PData));
                            break;
                        case AirEvent.bizReportEvent:
                            {
                                JsonObject data = raw.GetObject(AirmessageKeys.PData);
                                if (data == null) break;
                                // A missing or non-positive feedback_id sends no acknowledgement,
                                // so a feedback_id of 0 stops here.
                                int feedback_id = data.GetInt(CommonKeys.feedback_id);
                                if (feedback_id <= 0) break;
                                // The MT_GetMsgFeedback acknowledgement is built and sent inside a
                                // lambda given to ThreadManager.Shares.Start under the
                                // _AckMsgFeedbackThread key, and the lambda captures feedback_id.
                                // Exceptions from building or sending the request are logged as
                                // warnings and swallowed, and the End line is logged either way.
                                ThreadManager.Shares.Start(_AckMsgFeedbackThread, () =>
                                {

                                    Log.Information("MT_GetMsgFeedback Start");

                                    try
                                    {
                                        JsonObject param = new JsonObject();
                                        param.Add(CommonKeys.feedback_id, feedback_id);
                                        Send(new AirMsgRequestAll(this, CommonKeys.MT_GetMsgFeedback, param));

                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e, "MT_GetMsgFeedback error");
                                    }
                                    Log.Information("MT_GetMsgFeedback End");
                                });
                                break;
                            }
                        case AirEvent.userRoleAuth:
                            {
                                // All four conditions must hold: PData is present, PData is an
                                // object, it holds role_authorize, and the socket is not invalid.
                                // If any fails, the role is left unchanged and no callback fires.
                                if (
                                    raw.ContainsKey(AirmessageKeys.PData)
                                    && raw.GetObject(AirmessageKeys.PData) is JsonObject data
                                    && data.ContainsKey(CommonKeys.role_authorize)
                                    && this.Invalid() != true
                                )
                                {
                                    // The integer is cast straight to the enum, so a number with
                                    // no matching member gives an undefined enum value rather than
                                    // an exception.
                                    BizUser.RoleAuthorize = (UserRoleAuthorizeEnum)data.GetInt(CommonKeys.role_authorize);
                                    OnCallBack(AirMsgType.UserRoleAuthorizeChanged);
                                }
                                break;
                            }
                        case AirEvent.call_log:
                            {
                                // device_id is read from the top level of the raw message, not
                                // from PData. The event is dropped if the id is empty, if the
                                // socket is invalid, or if no device in BizDevices has that id.
                                string deviceId = raw.GetString(CommonKeys.device_id);
                                if (!deviceId.IsNotEmpty() || this.Invalid() == true) break;
                                AirDevice device = BizDevices.Find(item => item.DeviceID == deviceId);
                                if (device == null) break;
                                if (raw.GetObject(AirmessageKeys.PData) is JsonObject data)
                                {
                                    // Only a value of exactly 1 sets the flag to true. 0, 2 or a
                                    // missing value all set it to false.
                                    device.NeedAccessAuthorize = data.GetInt(CommonKeys.need_access_authorize) == 1;
                                    OnCallBack(AirMsgType.AccessAuthorizeChanged, device);
                                }
                                break;
                            }
                        case AirEvent.livelayoutStart:
                            {
                                if (m_bizUser.HasLoadDevices == true)
                                {
                                    JsonArray deviceIds = raw.GetArray(CommonKeys.DeviceIds);
                                    // The start event calls NotifyDeviceShareUpdate at once with
                                    // isSharing true. Both stop events queue it through
                                    // ThreadManager.Shares.Add with the default of false.
                                    NotifyDeviceShareUpdate(deviceIds, true);
                                }
                                break;
                            }
                        case AirEvent.livelayoutStop:
                            if (m_bizUser.HasLoadDevices == true)
                            {
                                JsonArray deviceIds = raw.GetArray(CommonKeys.DeviceIds);
                                // The lambda wraps the update in try/catch and logs start and end.
                                // The livelayoutStop01 case below queues the bare call with no
                                // logging or exception handling.
                                ThreadManager.Shares.Add(DeviceZoneChangeThread, () =>
                                {
                                    Log.Information("DeviceZoneChangeThread Start");

                                    try
                                    {
                                        NotifyDeviceShareUpdate(deviceIds);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e, "DeviceZoneChange error");
                                    }
                                    Log.Information("DeviceZoneChangeThread End");

                                });


                            }
                            else Console.WriteLine("用户还未加载拥有的设备,socket消息被丢弃!");
                            break;
                        case AirEvent.livelayoutStop01:
                            if (m_bizUser.HasLoadDevices == true)
                            {
                                JsonArray deviceIds = raw.GetArray(CommonKeys.DeviceIds);
                                ThreadManager.Shares.Add(DeviceZoneChangeThread, () => NotifyDeviceShareUpdate(deviceIds));
                            }
                            else Console.WriteLine("用户还未加载拥有的设备,socket消息被丢弃!");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty id array returns without any callback. Both start and stop are reported
        /// as AirMsgType.DeviceRemoved, with DevicesToDiscover as the last argument. isSharing only
        /// chooses between _MsgResponseSuccess and _MsgResponseSwitch.
        /// </summary>
        private void NotifyDeviceShareUpdate(JsonArray deviceIds, bool isSharing = false)
        {
            if (deviceIds == null || deviceIds.Count == 0) { return; }
            OnCallBack(AirMsgType.DeviceRemoved, deviceIds, null, "", isSharing ? _MsgResponseSuccess : _MsgResponseSwitch, DevicesToDiscover);
        }

        /// <summary>
        /// Only sms events are handled; this method uses neither other event types nor the user
        /// parameter. A null sendDevice only logs a warning and processing goes on: the notify is
        /// still stored, but no SocketNotify callback is raised.
        /// </summary>
        private void OnCallbackForPushMessage(JsonObject raw, string eventType, AirDevice sendDevice, AirMsgBase msgSocket, int user)
        {
            try
            {
                if (sendDevice == null)
                {
                    Log.Warning("decEvent  时发件箱没有发送者，该条消息不理茬");
                }

                if (eventType == AirEvent.sms)
                {
                    AirNotify notify = AirNotify.Convert(this, raw, "");

                    if (notify == null)
                        return;
                    // Copies Device, From and PType from msgSocket onto the notify before any
                    // filtering, so the stored record carries them.
                    UpdateNotifyWithMsgSocket(msgSocket, notify);

                    // The file filter is checked only when the sender is known. A filtered
                    // notification is neither stored nor raised.
                    if (sendDevice != null && AirConfig.Shares.IsFileNotifyFiltered(sendDevice.DeviceID, notify.Content))
                        return;

                    // Storing happens before the empty check below, so a notification with an
                    // empty title and blank content is still saved but no callback is raised for
                    // it.
                    AirNotifyDB.Shares.InsertNotify(notify);

                    // filter empty title && empty content
                    if (string.IsNullOrEmpty(notify.Title) && string.IsNullOrEmpty(notify.Content.Trim()))
                        return;
                    if (notify != null && sendDevice != null)
                    {
                        // Notifications raised to the callback are marked as phone type and
                        // unread.
                        notify.NotifyType = AirNotifyType.Phone;
                        notify.IsUnread = true;
                        OnCallBack(AirMsgType.SocketNotify, notify, sendDevice);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "decMSms error");
            }
        }

        /// <summary>
        /// With a null msgSocket the message is left as it is and only a warning is logged.
        /// </summary>
        private void UpdateNotifyWithMsgSocket(AirMsgBase msgSocket, IAirMsg message)
        {
            if (msgSocket != null)
            {
                message.Device = msgSocket.Device;
                message.From = msgSocket.From;
                message.PType = msgSocket.PType;
            }
            else { Log.Warning("s元素后decMSms decMsgSocket==null"); }
        }

        /// <summary>
        /// Each notify_list entry must be a JSON string that holds another JSON object, parsed with
        /// JsonParser.ParseString. Only parsed items lacking PType or PData are looked at; of
        /// those, only call_log items are passed on, and items with both keys are skipped here. Any
        /// exception, including a failed cast of an entry to JsonString, ends the whole loop and is
        /// logged once.
        /// </summary>
        private void ProcessNotifyList(AirDevice device, JsonObject content)
        {
            try
            {
                JsonObject data = content.GetObject(AirmessageKeys.PData);
                if (data == null || !data.ContainsKey(CommonKeys.notify_list)) { return; }
                JsonArray notifyList = data.GetArray(CommonKeys.notify_list);

                foreach (IJsonType bean in notifyList)
                {
                    string itemJson = ((JsonString)bean).Value;
                    JsonObject item = JsonParser.ParseString(itemJson);
                    if (item == null || !item.ContainsKey(AirmessageKeys.PType) || !item.ContainsKey(AirmessageKeys.PData))
                    {
                        if (item.GetString(AirmessageKeys.name).Compare(AirEvent.call_log))
                        {
                            // The parsed item becomes the PData of a new wrapper object, and that
                            // wrapper is handed to RecvEvent.
                            JsonObject bigRawObj = new JsonObject();
                            bigRawObj.Add(AirmessageKeys.PData, item);
                            RecvEvent(bigRawObj);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Log.Warning(e, "save message to DB occurs error( at foreach )");
            }
        }

        /// <summary>
        /// The message type comes from msgSocket.PType, so msgSocket must not be null. For a single
        /// alert, PData is read as one object. For multi alerts it is read as an array, and each
        /// object element is handled on its own; non-object entries and rejected alerts are
        /// skipped.
        /// </summary>
        void DecMsgAlert(JsonObject raw, AirMsgBase msgSocket)
        {
            string messageType = msgSocket.PType;
            if (messageType == ProtocalType.Mt_Alert_Anns)
            {
                if (raw == null || !raw.ContainsKey(AirmessageKeys.PData)) { return; }
                JsonObject data = raw.GetDataObject();
                AirNotify notify = AnalyseAlertNotify(data, messageType);
                if (notify == null)
                    return;
                // For a single alert, click statistics are sent when the global Ann_Collect
                // setting is on. The multi case uses each notify's own IsCollect flag instead.
                if (AirConfig.Shares.Ann_Collect)
                {
                    AirDataCollector.Shares.SendPushClickStat(notify.MsgID, BizUser.AccountId, Biz_DeviceID, AirPushState.MonitorIdChangeWithDeviceChange);
                }
                // NeedInsertToDb on msgSocket takes the accepted alert's value. In the multi case
                // it is overwritten for each alert, so the last accepted alert's value wins.
                msgSocket.NeedInsertToDb = notify.NeedInsertToDb;
                if (notify != null)
                {
                    OnCallBack(AirMsgType.SocketNotify, notify);
                }
            }
            else if (messageType == ProtocalType.Mt_Alert_Anns_Multi)
            {
                if (raw == null || !raw.ContainsKey(AirmessageKeys.PData)) { return; }

                JsonArray alerts = raw.GetArray(AirmessageKeys.PData);
                if (alerts == null || alerts.Count == 0) return;
                foreach (IJsonType bean in alerts)
                {
                    if (bean is JsonObject jsonObject)
                    {
                        AirNotify notify = AnalyseAlertNotify(jsonObject, messageType);
                        if (notify != null)
                        {
                            if (notify.IsCollect)
                            {
                                AirDataCollector.Shares.SendPushClickStat(notify.MsgID, BizUser.AccountId, Biz_DeviceID, AirPushState.MonitorIdChangeWithDeviceChange);
                            }
                            msgSocket.NeedInsertToDb = notify.NeedInsertToDb;
                            OnCallBack(AirMsgType.SocketNotify, notify);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns the converted notify, or null when any audience check rejects it. On an
        /// exception the warning is logged and whatever notify holds at that point is returned.
        /// </summary>
        public AirNotify AnalyseAlertNotify(JsonObject content, string alertType)
        {
            AirNotify notify = null;
            try
            {
                notify = AirNotify.Convert(this, content, alertType);
                notify.NotifyType = AirNotifyType.Alert;
                notify.ApkID = AirHelper.GarroVikSku;

                // An empty AlertDeviceType or All passes. Otherwise the field must contain
                // GarroVik_Business, compared without regard to case.
                if (!notify.AlertDeviceType.IsEmpty() && !notify.AlertDeviceType.Compare(AirAlertSyncDevice.All) && !notify.AlertDeviceType.ContainsEx(AirAlertSyncDevice.GarroVik_Business, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                // Alerts flagged AlertOnlyBete are dropped on builds where Common.IsBeta is false.
                if (notify.AlertOnlyBete && !Common.IsBeta)
                {
                    return null;
                }
                bool appVerStartPass = true;
                bool appVerEndPass = true;
                // A bound of 0 means no limit, and both bounds are inclusive. For example, start
                // 100 and end 200 accept version 150 and reject 99 and 201, while start 0 and end
                // 200 check only the upper bound.
                int versionNumber = Common.GetVersionNumber();

                if (notify.AlertAppVerStart != 0 && versionNumber < notify.AlertAppVerStart)
                {
                    appVerStartPass = false;
                }

                if (notify.AlertAppVerEnd != 0 && versionNumber > notify.AlertAppVerEnd)
                {
                    appVerEndPass = false;
                }

                if (!(appVerStartPass & appVerEndPass))
                {
                    Log.Information("appVerStartPass & appVerEndPass is False < s,s >", notify.AlertAppVerStart, notify.AlertAppVerEnd);

                    return null;
                }
                // The current language name, wrapped in commas, must occur in the field, so the
                // field needs leading and trailing commas. For example, ",en,fr," matches en, but
                // "en,fr" does not, because ",en," never occurs in it. Empty, All and None skip
                // the check.
                if (!notify.AlertLanguage.IsEmpty() && !notify.AlertLanguage.Compare(AirAlertSyncDevice.All) && !notify.AlertLanguage.Compare(AirAlertSyncDevice.None) && !notify.AlertLanguage.ContainsEx("," + AirConfig.Shares.CLanguageName + ",", StringComparison.InvariantCultureIgnoreCase))
                {
                    return null;
                }
                // The channel id is matched the same comma-delimited way as the language above.
                if (!notify.AlertChannel.IsEmpty() && !notify.AlertChannel.Compare(AirAlertSyncDevice.All) && !notify.AlertChannel.Compare(AirAlertSyncDevice.None) && !notify.AlertChannel.ContainsEx("," + Common.GetChannelID() + ",", StringComparison.InvariantCultureIgnoreCase))
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "OCFS Alert-ssage `错误");
            }
            return notify;
        }

        /// <summary>
        /// Starts GetPCConfigThread1 under the GetB2CPCConfigThread key.
        /// </summary>
        public void GetPCConfigThread()
        {
            ThreadManager.Shares.Start(GetB2CPCConfigThread, GetPCConfigThread1);
        }

        /// <summary>
        /// Only an explicit true reset_server acts. It first clears the stored push and post URLs,
        /// then restarts the push server with the flag formatted into the restart argument. A
        /// missing or false flag does nothing.
        /// </summary>
        private void HandleResetServer(JsonObject data)
        {
            bool resetServer = false;
            if (data.ContainsKey(AirmessageKeys.reset_server))
            {
                resetServer = data.GetBool(AirmessageKeys.reset_server);
                if (resetServer == true)
                {
                    AirSetting.ClearPushAndPostUrl();
                    RestartPushServer(string.Format(AirmessageKeys.DLocalPush_mResetServer_LocalPushXXResetServerTrue, resetServer));
                }
            }
        }

        /// <summary>
        /// Records nothing unless logSend is true. Otherwise it records DecryptSuccess or
        /// DecryptFail, with an empty string and the given user id.
        /// </summary>
        private void ReportMsgDecrypt(bool logSend, bool success, JsonObject sendLogData, JsonObject pDataObject, int userId)
        {
            if (logSend)
            {
                if (success)
                {
                    AirDataCollector.Shares.AddReceiveMsgPushStat(sendLogData, pDataObject, AirPushState.DecryptSuccess, "", userId);
                }
                else
                {
                    AirDataCollector.Shares.AddReceiveMsgPushStat(sendLogData, pDataObject, AirPushState.DecryptFail, "", userId);
                }
            }
        }

        /// <summary>
        /// Starts DeGetBusinessSettingThread under a literal string key rather than a field like
        /// the other background starts.
        /// </summary>
        public void GetBusinessSettingThread()
        {
            ThreadManager.Shares.Start("GetBusinessSettingThread", DeGetBusinessSettingThread);
        }
    }
}
