/*
 * Handles messages that arrive over the push connection and keeps the signed-in user's devices,
 * alerts and connection state in step with them. recvCommFunction dispatches on the payload's
 * "uri" and, for business status changes, on the nested message's "name". Each case ends in a
 * callback, a state change, or a device refresh queued under the shared "#refreshDevices#" key.
 * refreshDevices reloads the device list and diffs it against UserDevices, which reads the user's
 * live list. Alerts pass device, beta, version, language and channel filters in AnalyseAlertNotify
 * before being raised. RestartPushServer holds a lock and retries until the state becomes
 * Connected or no user remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using WebSocket4Net;
using Foundation;

namespace GarroVik
{
    public partial class AirSocket:NSObject
    {
        /// <summary>
        /// Uses two nested tries. The outer one catches failures before the uri is known, such as a
        /// null dictData throwing at the key check. The inner one logs failures together with the
        /// uri. A payload without "uri" is dropped without logging. dictMsg carries the nested
        /// message, which only the business status branch reads.
        /// </summary>
        private void recvCommFunction(JsonObject dictData, JsonObject dictMsg, AirDevice dev)
        {
            try
            {
                if (!dictData.ContainsKey("uri")) return;
                string uri = dictData["uri"].ToString();
                Log.Debug("-->recvCommFunction.uri={0},dictMsg={1},dictData={2}",
                    uri, dictMsg != null ? dictMsg.SaveString() : "", dictData == null ? "" : dictData.SaveString());

                try
                {
                    switch (uri)
                    {
                        // The server is asking for this machine's details, and a reply is sent
                        // only when the sending device is known.
                        case "/cfunc/server_info_request/":
                            {
                                if (dev != null)
                                {
                                    sendPCInfo(dev);
                                }
                            }
                            break;
                        // Both the server's info reply and a login sub-message carry device
                        // details. The device is first removed from the ping manager. recvDevInfo
                        // runs only when a "result" key is present, and gets false as its flag,
                        // unlike the rename branch below.
                        case "/cfunc/server_info_response/":
                        case "/cfunc/login_sub_msg/":
                            {
                                if (dev != null)
                                {
                                    if (_pushPingMgr != null)
                                    {
                                        _pushPingMgr.RemoveDevice(dev);
                                    }                                
                                    if (dictData.ContainsKey("result"))
                                    {
                                        recvDevInfo(dev, dictData, false, uri);
                                    }
                                    
                                }
                            }
                            break;
                        // A rename calls recvDevInfo with true as its flag. This machine's details
                        // are then sent back to the device whether or not a result was present.
                        case "/cfunc/update_device_name/":
                            {
                                if (dev != null)
                                {
                                    if (_pushPingMgr != null)
                                    {
                                        _pushPingMgr.RemoveDevice(dev);
                                    }                                 
                                    if (dictData.ContainsKey("result"))
                                    {
                                        recvDevInfo(dev, dictData, true, uri);
                                    }
                                  
                                    sendPCInfo(dev);
                                }
                            }
                            break;
                        // Needs no payload fields, so the callback fires for any message on this
                        // uri.
                        case "/cfunc/password_change/":
                            {
                                OnCallbackForPwdChanged();
                            }
                            break;
                        case "/cfunc/knockout/":
                            {
                                // Acts only when the message names a key that differs from this
                                // machine's MAC address, so a knockout carrying this machine's own
                                // address is ignored. Type 1 means unbind, and every other type
                                // goes to the knockout callback with null info.
                                if (dictData.ContainsKey("key") && !AirCommon.GetMacAddress().Compare(dictData.GetString("key")))
                                {
                                    if (dictData.GetInt("type") == 1)
                                    {
                                        OnCallbackForUnbind();
                                    }
                                    else
                                    {
                                        OnCallbackForKnockout(null);    
                                        Log.Information("knockout ==> {0}: {1}", dev == null ? "" : dev.Info, dictData);               
                                    }     
                                }
                            }
                            break;
                        case "/cfunc/biz_status_change_msg/":
                            {
                                // The event name comes from dictMsg, not dictData. A null message
                                // or an empty name ends handling with nothing raised.
                                if (dictMsg == null) return;
                                string eventType = dictMsg.ContainsKey("name") ? dictMsg.GetString("name") : "";
                                if (!eventType.IsNotEmpty()) return;
                                Log.Debug("----->recvCommFundction -> eventType = {0}", eventType);
                                switch (eventType)
                                {
                                    case "op_end_signout":
                                        {

                                        }
                                        break;
                                    case "update_biz_info":
                                        {
                                            // The update callbacks receive only the relevant
                                            // sub-object ("info" or "device_info"), not the whole
                                            // message.
                                            OnCallBack(AirMsgType.Update_Biz_User_Info, dictMsg.GetObject("info"));
                                        }
                                        break;
                                    case "update_biz_device_info":
                                        {
                                            OnCallBack(AirMsgType.Update_Biz_Device_Info, dictMsg.GetObject("device_info"));
                                        }
                                        break;
                                    case "off_line":
                                        {
                                            // Unlike the knockout uri, the server's off_line event
                                            // passes its "info" object on to the knockout
                                            // callback.
                                            OnCallbackForKnockout(dictMsg.GetObject("info"));
                                        }
                                        break;
                                    case "biz_feedback_log_upload":
                                        {
                                            JsonObject info = dictMsg.GetObject("info");
                                            if (info == null) return;
                                            // A missing info object or a feedback_id of zero or
                                            // below stops here. Otherwise the upload runs on a
                                            // thread started through ThreadManager rather than
                                            // inside the push handler.
                                            int feedback_id = info.GetInt("feedback_id");
                                            if (feedback_id <= 0) return;
                                            ThreadManager.ShareInstance.Start("uploadLogFile", () =>
                                            {
                                                uploadLogFile(feedback_id);
                                            });
                                        }
                                        break;
                                    //账户权限修改
                                    case "auth_change":
                                        {
                                            if (!dictMsg.ContainsKey("info")) return;
                                            JsonObject info = dictMsg.GetObject("info");
                                            if (info == null || !info.ContainsKey("auth")) return;

                                            // Invalid() is checked only after the payload has been
                                            // validated. The numeric auth value is cast to
                                            // UserRoleAuthorizeEnum, stored on the user and
                                            // announced.
                                            if (this.Invalid()) return;
                                            User.RoleAuthorize = (UserRoleAuthorizeEnum)info.GetInt("auth");
                                            OnCallBack(AirMsgType.UserRoleAuthorizeChanged);
                                        }
                                        break;
                                    //访问权限设置
                                    case "daemon_access_change":
                                        {
                                            string strdeviceid = dictMsg.GetString("device_id");
                                            if (!strdeviceid.IsNotEmpty() || this.Invalid()) return;

                                            // The device is looked up by id in the live list, and
                                            // an unknown id drops the change.
                                            AirDevice currDevice = UserDevices.Find(aa => aa.DeviceID.Compare(strdeviceid));
                                            if (currDevice == null) return;

                                            var info = dictMsg.GetObject("info");
                                            if (info == null) return;

                                            // An access value of 1 turns authorization on, and any
                                            // other value turns it off; for example, access 0 sets
                                            // NeedAccessAuthorize to false.
                                            currDevice.NeedAccessAuthorize = info.GetInt("access") == 1;
                                            OnCallBack(AirMsgType.AccessAuthorizeChanged, currDevice);
                                        }
                                        break;
                                    //设备解绑
                                    case "undeploy":
                                        {
                                            // The raw device_ids array is passed on, and
                                            // undeployDevices returns at once when it is null.
                                            undeployDevices(dictMsg.GetArray("device_ids"));
                                        }
                                        break;
                                    //设备绑定
                                    case "deploy":
                                        {
                                            // Abort is called on the shared "#refreshDevices#" key
                                            // before Add, the same pairing every refresh trigger
                                            // here uses. Deploy is the only path that passes
                                            // device_ids, which later makes refreshDevices raise
                                            // DeviceAdded.
                                            ThreadManager.ShareInstance.Abort("#refreshDevices#", eventType);
                                            ThreadManager.ShareInstance.Add("#refreshDevices#", () =>
                                            {
                                                refreshDevices(eventType, dictMsg.GetArray("device_ids"));
                                            });
                                        }
                                        break;
                                    // Group membership changes refresh with allowShowTip false, so
                                    // devices dropped from the list are announced as unbound
                                    // without a tip.
                                    case "device_change_group":
                                    case "group_remove_member":
                                    case "group_set_member":
                                        {
                                            ThreadManager.ShareInstance.Abort("#refreshDevices#", eventType);
                                            ThreadManager.ShareInstance.Add("#refreshDevices#", () =>
                                            {
                                                refreshDevices(eventType, null, false);
                                            });
                                        }
                                        break;
                                    // Any other event name, including unrecognised ones, triggers
                                    // a refresh with tips allowed.
                                    default:
                                        {
                                            ThreadManager.ShareInstance.Abort("#refreshDevices#", eventType);
                                            ThreadManager.ShareInstance.Add("#refreshDevices#", () =>
                                            {
                                                refreshDevices(eventType,null,true);
                                            });
                                        }
                                        break;
                                }
                            }
                            break;
                        // A bind state change refreshes with the uri as fromModule and the default
                        // arguments: no device ids and tips allowed.
                        case "/bind_state/changed/":
                            {
                                ThreadManager.ShareInstance.Abort("#refreshDevices#", uri);
                                ThreadManager.ShareInstance.Add("#refreshDevices#", () =>
                                {
                                    refreshDevices(uri);
                                });
                            }
                            break;              
                        // Builds a completed, already-downloaded text task from a pushed message.
                        // A payload without "msg" is ignored. A message with no known device
                        // returns before saving, so only messages tied to a device are saved and
                        // raised.
                        case "/tmsg/content/":
                            {
                                if (!dictData.ContainsKey("msg")) return;
                                TaskInfo model = new TaskInfo()
                                {
                                    Pid = dictData.GetLong("pid"),
                                    Type = TaskTypeEnum.Text,
                                    Status = TaskStatusEnum.Completed,
                                    IsDownload = true,
                                };

                                if (dev != null)
                                {
                                    model.TransferFrom = AirTransferFrom.Transfer;
                                }
                                else
                                    model.TransferFrom = AirTransferFrom.Friend;
                                if (dev == null) return;
                                model.Device = dev;
                                model.Body = dictData.GetString("msg");
                                SaveGarroVikTeamMsg(model);
                                OnTextCallBack(model);
                            }
                            break;
                        case "/cfunc/dataflow/":
                            {
                                // With no signed-in user, the data-flow payload is ignored.
                                mUser?.ConvertDataFlow(dictData);
                            }
                            break;
                        default:
                            {
                                // Unknown uris are logged and otherwise ignored.
                                Log.Information("AirSocket-> recvCommFunction -> func no found: {0}", uri);
                            }
                            break;
                    }
                }
                catch (Exception ee)
                {
                    Log.Warning("AirSocket-> recvCommFunction -> Url = {0}, Error = {1}", uri, ee.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "recvCommFunction");
            }
        }

        /// <summary>
        /// Announces removal with the raw id array first. It then posts an UnbindDeviceEventArgs
        /// for each id found in the current device list. Ids that match no device are skipped.
        /// </summary>
        private void undeployDevices(JsonArray devices)
        {
            if (devices == null) return;
            OnCallBack(AirMsgType.DeviceRemoved, devices);
            // With no user, UserDevices is an empty list, so no lookups happen. Each array item is
            // matched through its ToString() text.
            if (mUser!=null && UserDevices.Count > 0)
            {
                foreach (var item in devices)
                {
                    string deviceid = item.ToString();
                    var device = UserDevices.Find(aa => aa.DeviceID.Compare(deviceid)) ;
                    if(device !=null)
                        EventBus.ShareInstance.Post(new UnbindDeviceEventArgs(device));
                }
            }
        }

        /// <summary>
        /// Fetches the user info JSON, builds the new device list from its "data" array, and diffs
        /// it against the old list using Equals. Example: old {A,B} and new {B,C}. A gets an unbind
        /// event and is disposed. B is marked not new. C keeps whatever IsNewDevice value Convert
        /// gave it. The new list then replaces currUserDevices, and DeviceChanged is raised with
        /// fromModule.
        /// </summary>
        private void refreshDevices(string fromModule, JsonArray devices = null, bool allowShowTip = true)
        {
            Log.Debug("------>refreshDevices={0}", fromModule);
            try
            {
                string njson = getUserInfo(fromModule);
                if (njson.IsNotEmpty())
                {
                    JsonObject dict = JsonParser.ParseString(njson);
                    if (dict != null && dict.ContainsKey("data"))
                    {
                        var newdevs = AirDevice.Convert(mUser?.AccountId, UserDevices, dict["data"] as JsonArray);
                        // Takes an array snapshot of the old list before currUserDevices is
                        // replaced, so the diff compares against a fixed set.
                        var oldDevices = UserDevices.ToArray();

                        if (oldDevices.Length > 0)
                        {
                            foreach (var aitem in oldDevices)
                            {
                                // Every old device loses its new flag. Those absent from the new
                                // list are announced as unbound, honouring allowShowTip, and then
                                // disposed with false.
                                aitem.IsNewDevice = false;
                                if (!newdevs.Exists(a => a.Equals(aitem)))
                                {
                                    EventBus.ShareInstance.Post(new UnbindDeviceEventArgs(aitem, allowShowTip));
                                    Log.Information("AirSocket->recvCommFunction.dev:{0} -> isAlive = false", aitem.Info);
                                    aitem.Dispose(false);
                                }

                            }
                        }
                        newdevs.ForEach(aitem =>
                        {
                            // A device present in both lists is marked not new, so IsNewDevice
                            // stays set only on devices the user did not have before.
                            if (oldDevices.Length > 0 && oldDevices.Any(aa => aa.Equals(aitem)))
                            {
                                aitem.IsNewDevice = false;
                            }                      
                        });
                        // Clears the snapshot's references once the diff is done.
                        Array.Clear(oldDevices, 0, oldDevices.Length);

                        // New-device notifications are raised only when HasLoadUserDevices is
                        // true.
                        if (mUser?.HasLoadUserDevices == true) addNewDeviceNotify(newdevs);

                        UserDeviceGroups = getUserDeviceGroups();                  
                        currUserDevices = newdevs;

                        // DeviceAdded fires only when an id array was passed, which in this file
                        // is the deploy event. DeviceChanged fires on every refresh that reaches
                        // this point.
                        if (devices != null)
                        {
                            OnCallBack(AirMsgType.DeviceAdded, devices);
                        }
                        OnCallBack(AirMsgType.DeviceChanged, newdevs, fromModule);
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // An abort is caught separately above and ends the refresh without logging. Other
                // failures are logged here, and a failure before currUserDevices is assigned
                // leaves the old list in place.
                Log.Warning(ex, "refreshDevices");
            }
        }

     

        /// <summary>
        /// Returns the user's own list object, so changes made through it change mUser.Devices.
        /// Without a user or a device list, it returns a new empty list on each call, and items
        /// added to that list are lost.
        /// </summary>
        public List<AirDevice> UserDevices
        {          
            get
            {
                if (mUser != null && mUser.Devices != null)
                {
                    return mUser.Devices;
                }
                return new List<AirDevice>();
            }
        }

        /// <summary>
        /// Handles only "notification" events. The notification is converted, stamped with the
        /// envelope's fields, and checked against the per-device file filter before anything else
        /// happens.
        /// </summary>
        private void recvComm(JsonObject dictData, string eventType, AirDevice dev, AirMsgBase msgBase, int enType)
        {
            try
            {
                if (dev == null)
                {
                    Log.Information("recvComm -> dev is null");
                }
				
                if (eventType == "notification")
                {
                    AirNotify notify = AirNotify.Convert(this, dictData);
                    if (notify == null) return;
                    setAirMsgBase(msgBase, notify);

                    // A filter match drops the notification before it is stored or collected.
                    if (dev != null && AirConfig.ShareInstance.IsFileNotifyFiltered(dev.DeviceID, notify.Content)) return;
                    AirNotifyDB.ShareInstance.InsertNotify(notify);
                    AirNotifyCollector.ShareInstance.AddNotify(notify, enType);
					
                    // The empty title-and-content check comes after storage and collection, so an
                    // empty notification is still saved but is not shown.
                    if (String.IsNullOrEmpty(notify.Title) && String.IsNullOrEmpty(notify.Content.Trim())) return;
                    if (notify != null && dev != null)
                    {
                        // Only notifications from a known device are marked as phone
                        // notifications, set unread, appended to that device's list and raised.
                        notify.NotifyType = AirNotifyType.Phone;
                        notify.IsUnread = true;
                        dev.Notifys.Add(notify);

                        OnCallBack(AirMsgType.SocketNotify, notify, dev);
                    }
                }			
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RecvComm");
            }
        }

        /// <summary>
        /// Copies the device, sender and PType from the envelope onto the message. A null envelope
        /// leaves the message unchanged and logs a warning.
        /// </summary>
        private void setAirMsgBase(AirMsgBase msgbase, IAirMsg msg)
        {
            if (msgbase != null)
            {
                msg.Device = msgbase.Device;
                msg.From = msgbase.From;
                msg.PType = msgbase.PType;
            }
            else
            {
                Log.Warning("setAirMsgBase msgbase isnull");
            }
        }

        /// <summary>
        /// Reads the "eventarray" under "body". A missing body or array ends quietly, and any
        /// exception ends the whole batch.
        /// </summary>
        private void RecvEvent(AirDevice dev, JsonObject dict)
        {
            try
            {
                JsonObject body = dict.GetObject("body");

                if (body == null || !body.ContainsKey("eventarray"))
                    return;

                foreach (var item in body.GetArray("eventarray"))
                {
                    // Each item is cast to JsonString, and its text is parsed as a separate JSON
                    // object.
                    JsonObject eventinfo = JsonParser.ParseString(((JsonString)item).Value);

                    if (eventinfo == null || eventinfo.ContainsKey("event") == false ||
                            eventinfo.ContainsKey("data") == false)
                    {
                        // An entry lacking "event" or "data" is forwarded only when its ptype is
                        // "device_event". It is wrapped under a "msg" key and passed to the
                        // single-argument RecvEvent overload.
                        if (eventinfo.GetString("ptype").Compare("device_event"))
                        {
                            var jsonTemp = new JsonObject();
                            jsonTemp.Add("msg", eventinfo);
                            RecvEvent(jsonTemp);
                        }
                    }
                    else
                    {
                        string eventType = eventinfo.GetString("event");
                        if (string.IsNullOrEmpty(eventType)) continue;
                        switch (eventType)
                        {
                            case "notification":
                                {
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RecvEvent");
            }
        }

        /// <summary>
        /// The envelope's PType picks the payload shape: "ann" carries one object under "data",
        /// "alert" carries an array under "datas", and any other type is ignored. Alerts that
        /// AnalyseAlertNotify rejects are skipped.
        /// </summary>
        private void recvAlert(JsonObject jsonData, AirMsgBase msgBase)
        {
            string type = msgBase.PType;
            switch (type)
            {
                case "ann":
                    {
                        if (jsonData == null || !jsonData.ContainsKey("data")) return;
                        var content = jsonData.GetObject("data");
                        var alert = AnalyseAlertNotify(content, type);                       
                        if (alert != null)
                        {
                            //收集
                            if (AirConfig.ShareInstance.Ann_Collect)
                            {
                                // For announcements, the click stat depends on the global
                                // Ann_Collect setting. Array alerts use each alert's own IsCollect
                                // flag instead.
                                AirDataCollector.ShareInstance.SendPushClickStat(alert.MsgID, User.AccountId, this.DeviceID, "1");
                            }
                            // NeedInsertToDb is copied onto the shared envelope. In the array case
                            // each accepted alert overwrites it, so the last accepted alert
                            // decides.
                            msgBase.NeedInsertToDb = alert.NeedInsertToDb;
                            OnCallBack(AirMsgType.SocketNotify, alert);                       
                        }
                    }
                    break;
                case "alert":
                    {
                        if (jsonData == null || !jsonData.ContainsKey("datas")) return;
                        var datas = jsonData.GetArray("datas");
                        if (datas == null || datas.Count == 0) return;

                        foreach (var item in datas)
                        {
                            // Items that are not JSON objects are passed on as null content.
                            var content = item as JsonObject;
                            var alert = AnalyseAlertNotify(content, type);
                            if (alert != null)
                            {
                                //收集
                                if (alert.IsCollect)
                                {
                                    AirDataCollector.ShareInstance.SendPushClickStat(alert.MsgID, User.AccountId, this.DeviceID, "1");
                                }
                                msgBase.NeedInsertToDb = alert.NeedInsertToDb;
                                OnCallBack(AirMsgType.SocketNotify, alert);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Converts the content into an alert and returns null for any alert this client should not
        /// show. Each targeting field is a string holding a list. An empty value, "[]", or (for
        /// language and channel) "all" means no restriction; otherwise the quoted local value must
        /// appear in it. If conversion yields null, the first property assignment throws, the
        /// warning is logged, and null is returned.
        /// </summary>
        public AirNotify AnalyseAlertNotify(JsonObject content, string alertType)
        {
            AirNotify alert = null;
            try
            {
                alert = AirNotify.Convert(this, content, alertType);
                alert.NotifyType = AirNotifyType.Alert;
                alert.ApkID = AirHelper.GarroVikSku;

                // Device targeting must include a quoted "mac" entry, compared ignoring case. For
                // example, ["win"] rejects the alert while ["mac","win"] keeps it.
                if (!alert.AlertDeviceType.IsEmpty() && !alert.AlertDeviceType.Compare("[]") &&
                     !alert.AlertDeviceType.ContainsEx("\"mac\"", StringComparison.OrdinalIgnoreCase)
                    )
                {
                    return null;
                }

                //比较是否为beta版本
                if (alert.AlertOnlyBete && !Common.IsBeta)
                {
                    return null;
                }

                //比较版本
                bool appVerMin = true;
                bool appVerMax = true;
                // A version bound of 0 means no limit on that side. Example: start 120, end 0 and
                // a current version of 115 fails the lower bound, so the alert is dropped; a
                // current version of 130 passes.
                int CurrVer = Common.GetVersionNumber();
                if (alert.AlertAppVerStart != 0 && CurrVer < alert.AlertAppVerStart)
                {
                    appVerMin = false;
                }
                if (alert.AlertAppVerEnd != 0 && CurrVer > alert.AlertAppVerEnd)
                {
                    appVerMax = false;
                }
                if (!appVerMin || !appVerMax)
                {
                    Log.Information("alert.AlertAppVerStart: {0}, alert.AlertAppVerEnd: {1}", alert.AlertAppVerStart, alert.AlertAppVerEnd);
                    return null;
                }

                //比较语言在不在下发工作范围,在下发范围则接受通知显示,否则忽略
                if (!alert.AlertLanguage.IsEmpty() && !alert.AlertLanguage.Compare("[]") && !alert.AlertLanguage.Compare("all")
                    && !alert.AlertLanguage.ContainsEx("\"" + AirConfig.ShareInstance.CLanguageName + "\"", StringComparison.InvariantCultureIgnoreCase))
                {
                    return null;
                }

                // Language and channel filters work alike, matching the quoted local value
                // ignoring case. For example, a language list of ["en","fr"] with a local language
                // name of de drops the alert. The channel list is checked the same way against the
                // id from Common.GetChannelID.
                if (!alert.AlertChannel.IsEmpty() && !alert.AlertChannel.Compare("[]") && !alert.AlertChannel.Compare("all")
                    && !alert.AlertChannel.ContainsEx("\"" + Common.GetChannelID() + "\"", StringComparison.InvariantCultureIgnoreCase))
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.AnalyseAlertNotify");
            }
            return alert;
        }

        /// <summary>
        /// Acts only when "url_resign" is present and true: cached push and post URLs are cleared
        /// and the push connection is restarted. RestartPushServer runs its retry loop on the
        /// calling thread, so this call can block until that loop ends.
        /// </summary>
        private void onRecvMpsConfig(JsonObject dictEvent)
        {
            var resign = false;
            if (dictEvent.ContainsKey("url_resign"))
            {
                resign = dictEvent.GetBool("url_resign");
                if (resign)
                {
                    AirSetting.ClearPushAndPostUrl();
                    RestartPushServer(string.Format("onRecvMpsConfig->{0}", resign));
                }
            }
        }

        /// <summary>
        /// Records a receive stat only for encrypted packages, marking whether decryption succeeded
        /// or failed. Unencrypted packages produce no stat.
        /// </summary>
        private void addToPushRecvStat(bool blnIsEncry, bool blnIsDecryptSuccess, JsonObject dict, JsonObject dictMsg,
            int intPackageLength)
        {
            if (blnIsEncry)
            {
                // stat tell 解密成功
                if (blnIsDecryptSuccess)
                {
                    AirDataCollector.ShareInstance.AddReceiveMsgPushStat(dict, dictMsg, AirPushState.DecryptSuccess, "", intPackageLength);
                }
                else
                {
                    AirDataCollector.ShareInstance.AddReceiveMsgPushStat(dict, dictMsg, AirPushState.DecryptFail, "", intPackageLength);
                }
            }
        }

        /// <summary>
        /// Loads the business configuration in two steps. A pointer config names which config key
        /// applies, then that config is fetched, decrypted and parsed into AirConfig. Returns true
        /// only when the second config was parsed, and false at once without a signed-in user.
        /// </summary>
        private bool getPCConfig(object obj)
        {
            bool success = false;
            if (mUser != null)
            {
                try
                {
                    string pckey = "default";
                    var model = WebHelper.ShareInstance.GetCommonConfig("business_pcconfig_key");
                    if (model != null && model.IsOk)
                    {
                        string njson = AirHelper.GetDecryptString(model.Value.ToString(), AirCommon.Get_Business_Key);
                        if (njson.IsNotEmpty())
                        {
                            JsonObject def_dict = JsonParser.ParseString(njson);
                            if (def_dict != null && def_dict.ContainsKey("data"))
                            {
                                JsonObject def_data = def_dict.GetObject("data");
                                if (def_data != null)
                                {
                                    // An entry keyed by this build's version wins over the general
                                    // "key" entry.
                                    if (def_data.ContainsKey(Common.GetSoftVersion(true)))
                                    {
                                        pckey = def_data.GetString(Common.GetSoftVersion(true));
                                    }
                                    else
                                    {
                                        pckey = def_data.GetString("key");
                                    }
                                }
                            }
                        }
                    }
                    // Any failure in the first step leaves pckey as "default", and an empty result
                    // is reset to it. For example, a pointer value of abc fetches
                    // business_pcconfig_abc, while an empty one fetches business_pcconfig_default.
                    if (pckey.IsEmpty())
                    {
                        pckey = "default";
                    }
                    string key = string.Format("business_pcconfig_{0}", pckey);
                    model = WebHelper.ShareInstance.GetCommonConfig(key);
                    if (model != null && model.IsOk)
                    {
                        string njson = AirHelper.GetDecryptString(model.Value.ToString(), AirCommon.Get_Business_Key);
                        if (njson.IsNotEmpty())
                        {
                            AirConfig.ShareInstance.Parse(njson);

                            // When the parsed config reports updated icons, the app's image cache
                            // folder is cleared.
                            if (AirConfig.ShareInstance.ServerHasIconUpdate)
                            {
                                Folder.ClearFolder(Folder.AppImageCacheFolder);
                            }
                            success = true;
                        }
                    }
                    else
                    {
                        Log.Information("AirSocket->getPCConfig->Code={0},Message={1}", model.ReturnCode, model.Message);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "GetPCConfig");                   
                }
            }
            return success;
        }

        /// <summary>
        /// Runs the reconnect loop on the caller's thread. Setting the state to ReConnecting first
        /// makes another call return at once while a loop is running. Each pass notifies listeners,
        /// stops the old socket, and waits the time getNextRetryAfter gives for the raised retry
        /// count. If the network is up, it then starts a fresh connection with cleared URLs. The
        /// loop ends when the state becomes Connected or no user remains.
        /// </summary>
        public void RestartPushServer(string fromModule)
        {
            Log.Information("AirSocket.RestartPushServer->{0} from {1}", _pushConnectState, fromModule);
            if (_pushConnectState == AirPushConnectState.ReConnecting) return;
            _pushConnectState = AirPushConnectState.ReConnecting;
            _isFromReconnect = true;
            if (_pushConnectState != AirPushConnectState.Connected)
            {
                lock (mRestartListenLocker)
                {
                    try
                    {
                        // The account id is captured once, so every retry starts the server for
                        // the same account.
                        string usid = mUser?.AccountId;
                        while (_pushConnectState != AirPushConnectState.Connected)
                        {
                            if (mUser == null)
                            {
                                Log.Information("AirSocket->RestartPushServer break user is null");
                                break;
                            }
                            OnCallBack(AirMsgType.PushReconnecting);
                            StopRemoteListen();
                            mCurrentRetryCount = mCurrentRetryCount + 1;
                            int waitTime = getNextRetryAfter(mCurrentRetryCount);
                            Log.Information("AirSocket->RestartRemoteListen: retryCount: {0}, waitTime: {1}", mCurrentRetryCount, waitTime);
                            Utility.WaitSeconds(waitTime, () =>
                            {
                                // The predicate gives false once the network is connected and true
                                // otherwise.
                                if (SCNetworkReachability.ShareInstance.IsNetworkConnected)
                                    return false;
                                return true;
                            });

                            if (SCNetworkReachability.ShareInstance.IsNetworkConnected)
                            {
                                AirSetting.ClearPushAndPostUrl();
                                StartPushServer(true, usid);
                                // Blocks for up to ConnectingTimeout seconds (StartWait takes
                                // seconds), waiting for the new connection before the loop
                                // checks the state again.
                                AirWatch.StartWait(_pushConfig.ConnectingTimeout, "pushconnection");

                                // The failure notice is raised only on the pass where the retry
                                // count equals BatchRetryCount, and only when the config does not
                                // suppress it.
                                if (mCurrentRetryCount == _pushConfig.BatchRetryCount && !AirConfig.ShareInstance.NotShowPushFailure)
                                {
                                    var alert = new AirNotify()
                                    {
                                        ApkID = AirHelper.GarroVikSku,
                                        Content = ResourcesHelper.GetString("Notify_Push_Reconnecting"),
                                        Identifier = AirHelper.CustomPushIdentifier,
                                        Date = DateTime.Now,
                                        Title = ResourcesHelper.GetString("Notify_Push_Connect_Failed"),
                                        AppInfo = new AppInfo()
                                        {
                                            Name = Common.GetApplicationName()
                                        },
                                        NotifyType = AirNotifyType.Custom,
                                        IgnoreAutoClose = true,
                                        NotShowAgain = true
                                    };
                                    TDConnector.ShareInstance.Collect(null, AirModelKey.Login, AirModelKey.AirSocketReConnecting, "", FunctionSucceed.None);
                                    OnCallBack(AirMsgType.SocketNotify, alert);
                                }
                            }
                            else
                            {
                                Log.Information("AirSocket->RestartPushServer break NetworkConnected is false");
                                // A pass without a network is not counted. The count is
                                // decremented back, so offline time neither lengthens the next
                                // wait nor brings the failure notice closer.
                                mCurrentRetryCount = mCurrentRetryCount - 1;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "RestartRemoteListen");
                    }
                }
            }
            // Reached when the loop ended without a connection, for example after the user signed
            // out. Listeners get WebSocketListenFail, and the state resets to NotConnected, which
            // also lets a later call run the loop again.
            if (_pushConnectState != AirPushConnectState.Connected)
            {
                Log.Information("AirSocket->RestartPushServer.WebSocketListenFail");
                OnCallBack(AirMsgType.WebSocketListenFail);
                _pushConnectState = AirPushConnectState.NotConnected;
            }
        }

        /// <summary>
        /// Reads true only in the Connected state, so ReConnecting reads as false. Setting it
        /// writes Connected or NotConnected, replacing any ReConnecting state.
        /// </summary>
        public bool IsPushConnected
        {
            get
            {
                return _pushConnectState == AirPushConnectState.Connected;
            }
            set
            {
                if (value)
                {
                    _pushConnectState = AirPushConnectState.Connected;
                }
                else
                {
                    _pushConnectState = AirPushConnectState.NotConnected;
                }
            }
        }

        /// <summary>
        /// Closes the push socket and then stops the ping manager. Errors are logged rather than
        /// thrown, which lets RestartPushServer call this on every pass.
        /// </summary>
        public void StopRemoteListen()
        {

            try
            {
                closeTcpSocket();
                if (_pushPingMgr != null)
                {                 
                    _pushPingMgr.Stop();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "StopRemoteListen");
            }
        }

        /// <summary>
        /// Performs the same close-then-stop sequence as the parameterless overload.
        /// </summary>
        public void StopRemoteListen(bool isNetworkDisconnect)
        {

            try
            {
                closeTcpSocket();
                if (_pushPingMgr != null)
                {
                    _pushPingMgr.Stop();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "StopRemoteListen");
            }
        }

        /// <summary>
        /// Hands the current push socket to tcpSocket_Disponse when one exists, and does nothing
        /// when there is none.
        /// </summary>
        private void closeTcpSocket()
        {
            if (_pushSocket != null)
            {
                tcpSocket_Disponse(_pushSocket);
            }
        }
    }
}
