/*
 * Handles incoming push frames and request replies for the socket. recvRemote takes each raw text
 * frame, marks the heartbeat alive and records the latest message id. It hands event frames to
 * RecvEvent, which resolves the sending device, decrypts the body, drops repeats by a key kept in
 * mlstHistoryMsg and dispatches on ptype, event name or business type to device, camera, IME,
 * control and other handlers. RecvResponse stores each reply in RemoteMessages under the device id
 * plus pid and routes link outcomes to doRecvResponseOk, doRecvResponseErr, doRecvResponsePass or
 * doRecvResponseRS. Those handlers update the device's LinkState, Status and keys, report through
 * OnCallBack and finish its LinkWatch, and RecvResponse then removes the pid and signals the
 * matching TimeoutControllers entry.
 */
using System;
using System.IO;
using System.Text;
using Foundation;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        /// <summary>
        /// Decrypts the message body in place according to its etype and reports through the out
        /// parameters whether it was encrypted and whether decryption succeeded. An etype of 0
        /// leaves the message untouched, with blnIsEncry false and blnDecryResult true. Any other
        /// value marks the message encrypted and replaces body with JSON parsed from the processed
        /// string.
        /// </summary>
        void doDecryptBody(JsonObject dictMsg, AirDevice dev, out bool blnDecryResult, out bool blnIsEncry, out int enType)
        {
            // Defaults to success, so the unencrypted path and etype 3 report a successful
            // decryption without any further check.
            blnDecryResult = true;
            blnIsEncry = false;
            enType = dictMsg.GetInt("etype");
            if (enType != 0)
            {
                blnIsEncry = true;
                var strBody = dictMsg.GetString("body");
                // Each case turns the body string into plaintext: 1 uses AirHelper with a success
                // flag, 2 uses the shared AirEncryption instance, and 3 uses the overload that
                // takes the device, so it is skipped when no device was found. Values outside 1 to
                // 3 pass the string through unchanged to the parse below.
                switch (enType)
                {
                    case 1:
                        {
                            strBody = AirHelper.GetDecryptString(strBody, out blnDecryResult);
                        }
                        break;
                    case 2:
                        {
                            strBody = AirEncryption.ShareInstance.DecrpytData(strBody, out blnDecryResult);
                        }
                        break;
                    case 3:
                        {
                            if (dev != null)
                            {
                                strBody = AirHelper.GetDecryptString(strBody, dev);
                            }
                        }
                        break;
                }
                // The body is stored back as parsed JSON so RecvEvent can read it as an object;
                // this runs for every nonzero etype, including the pass-through cases.
                dictMsg["body"] = JsonParser.ParseString(strBody);
            }
        }

        /// <summary>
        /// Processes one push frame whose msg field carries the message either as a JSON string or
        /// as an embedded object. The steps run in a fixed order: resolve the device, refresh its
        /// app version, measure and decrypt the body, record receive statistics, derive a dedup
        /// key, check the account and then dispatch. Two nested try blocks keep failures apart:
        /// parsing and lookup errors are logged as RecvRemoteEvent, and dispatch errors as
        /// RecvRemoteEvent.dictEvent.
        /// </summary>
        public void RecvEvent(JsonObject dict)
        {
            try
            {
                // Once the socket is terminated, incoming events are dropped before any parsing or
                // statistics.
                if (IsTerminate)
                    return;

                JsonObject dictMsg = null;
                int intMsgLen = 0;
                string strBizType = string.Empty;
                JsonObject dictBody = null;
                JsonObject dictEventData = null;

                // The msg payload may arrive serialized as a string, which is parsed here, or
                // already as an object.
                switch ((JsonTypeCode)dict["msg"].JsonTypeCode)
                {
                    case JsonTypeCode.String:
                        {
                            dictMsg = JsonParser.ParseJson(dict.GetString("msg")) as JsonObject;
                            break;
                        }
                    case JsonTypeCode.Object:
                        {
                            dictMsg = dict.GetObject("msg");
                            break;
                        }
                }

                AirDevice dev = null;
                // The device is looked up first among the user's devices and then in SOSDevices.
                // It stays null for an unknown or empty id, and later steps treat a null device as
                // a message not tied to any device.
                if (dictMsg.ContainsKey("deviceid"))
                {
                    string devID = dictMsg.GetString("deviceid");
                    if (devID.IsNotEmpty())
                    {
                        dev = mUser.GetDevice(devID);
                        if (dev == null)
                        {
                            dev = SOSDevices.Find(aa => aa.DeviceID.Compare(devID));
                        }
                    }
                }

                string appVer = "";
                if (dictMsg.ContainsKey("ver"))
                {
                    appVer = dictMsg.GetString("ver");
                    // The app version is refreshed only when a device is known and the reported
                    // version is non-empty and differs from the stored one.
                    if (dev != null && appVer.IsNotEmpty() && !dev.AppVersion.Compare(appVer))
                    {
                        dev.RefreshAppVersion(appVer);
                    }
                }

                // The length is taken from the message as serialized before decryption, so the
                // statistics report the received size, not the plaintext size.
                intMsgLen = JsonParser.SaveString(dictMsg).Length;
                bool blnDecryResult, blnIsEncry;
                int enType;
                // Decryption must follow the device lookup because etype 3 needs the device. The
                // body read further down depends on this call having replaced the encrypted
                // string.
                doDecryptBody(dictMsg, dev, out blnDecryResult, out blnIsEncry, out enType);
                addToPushRecvStat(blnIsEncry, blnDecryResult, dict, dictMsg, intMsgLen);

                if (AirHelper.IsVerboseLog)
                {
                    // The verbose log shows the message after decryption, not as received.
                    string strRecvMsg = JsonParser.SaveString(dictMsg);
                    Serilog.Log.Debug("--->RecvEvent={0}", strRecvMsg);
                }

                if (dictMsg.ContainsKey("body"))
                {
                    dictBody = dictMsg.GetObject("body");
                }

                // The event payload comes from the body's data field and falls back to a nested
                // body field; strBizType is the body's type.
                if (dictBody != null)
                {
                    strBizType = dictBody.GetString("type");
                    if (dictBody.ContainsKey("data"))
                    {
                        dictEventData = dictBody.GetObject("data");
                    }
                    else if (dictBody.ContainsKey("body"))
                    {
                        dictEventData = dictBody.GetObject("body");
                    }
                }

                // Every message that gets this far is recorded as received before the dedup check,
                // so repeated pushes are counted too.
                AirDataCollector.ShareInstance.AddReceiveMsgPushStat(dict, dictMsg, AirPushState.RecvSuceess, "", intMsgLen);

                string mSepcialID = "";
                string bid = "";
                // The bid is the first one available of: a top-level bid in the message, a bid in
                // the event data, the event data's time, or the frame's mid. time and mid are
                // numbers formatted with the round-trip "R" format. When there is no event data,
                // only mid is tried, and when nothing matches, bid stays empty.
                if (dictMsg.ContainsKey("bid"))
                    bid = dictMsg["bid"].ToString();
                else if (dictEventData != null)
                {
                    if (dictEventData.ContainsKey("bid"))
                        bid = dictEventData.GetString("bid");
                    else if (dictEventData.ContainsKey("time"))
                        bid = (dictEventData["time"] as JsonNumber).Value.ToString("R");
                    else if (dict.ContainsKey("mid"))
                        bid = (dict["mid"] as JsonNumber).Value.ToString("R");
                }
                else if (dict.ContainsKey("mid"))
                    bid = (dict["mid"] as JsonNumber).Value.ToString("R");

                // The device id, business type and bid are concatenated. For example, device D1,
                // type comm and bid 42 give D1comm42; without a device the key is comm42.
                if (dev != null)
                    mSepcialID = dev.DeviceID + strBizType + bid;
                else
                    mSepcialID = strBizType + bid;

                // A key seen before means a repeated push, which is dropped without dispatch. The
                // key is added before dispatch, so a message that fails later still counts as
                // seen.
                if (mlstHistoryMsg.Contains(mSepcialID))
                    return;

                mlstHistoryMsg.Add(mSepcialID);
                // The history is bounded. When the 501st key is added, the oldest 200 are removed
                // and 301 remain, so keys older than that window are accepted again.
                if (mlstHistoryMsg.Count > 500)
                {
                    mlstHistoryMsg.RemoveRange(0, 200);
                }

                AirMsgBase modelAirMsg = new AirMsgBase(dev);
                if (dictMsg.ContainsKey("from"))
                    modelAirMsg.From = dictMsg.GetString("from");
                // PType is lowercased so the ptype switches below match whatever casing the sender
                // used.
                if (dictMsg.ContainsKey("ptype"))
                    modelAirMsg.PType = dictMsg.GetString("ptype").ToLower();

                string accountId = dictMsg.ContainsKey("account_id") ? dictMsg.GetString("account_id") : "";

                // A server-sent message addressed to an account other than the signed-in user is
                // reported as an error statistic and discarded. The check applies only when the
                // message carries account_id and a user is present.
                if (modelAirMsg.From.Compare("server") && accountId.IsNotEmpty() && mUser != null)
                {
                    if (!accountId.Compare(mUser?.AccountId))
                    {
                        string uri = dictBody.ContainsKey("uri") ? dictBody.GetString("uri") : string.Empty;
                        AirDataCollector.ShareInstance.AddTask(AirDataCollector.ShareInstance.SendErrorStat,
                            "1",
                            "0",
                            mUser?.AccountId,
                            mDeviceID,
                            mSessionToken,
                            mUser?.Account,
                            "-1210001",
                            uri,
                            accountId,
                            AirHelper.Biz_Device_Type,
                            AirHelper.Biz_Mode_Type);
                        return;
                    }
                }

                try
                {
                    // A message lacking body or from is used only for mps_config, which is handled
                    // by ptype; every other message of this shape is ignored.
                    if (!dictMsg.ContainsKey("body") || !dictMsg.ContainsKey("from"))
                    {
                        switch (modelAirMsg.PType)
                        {
                            case "mps_config":
                                {
                                    this.onRecvMpsConfig(dictBody);
                                }
                                break;
                        }
                        return;
                    }

                    // Bodies missing type or event are routed here by ptype or by event name and
                    // then return. Only bodies that have both type and event reach the
                    // business-type dispatch further down.
                    if (dictBody == null || !dictBody.ContainsKey("type") || !dictBody.ContainsKey("event"))
                    {
                        if (dictBody == null)
                        {
                            // With no body object, only a user_update ptype is acted on, and the
                            // raw body field is passed on as a string.
                            if (dictMsg.ContainsKey("ptype") && dictMsg.GetString("ptype").Compare("user_update"))
                            {
                                refreshUserInfo(dictMsg.GetString("body", true));
                            }
                        }
                        else
                        {
                            if (!dictBody.ContainsKey("event"))
                            {
                                // Bodies without an event are dispatched by ptype. Any ptype not
                                // listed goes to recvCommFunction with the body and the whole
                                // message.
                                switch (modelAirMsg.PType)
                                {
                                    case "user_update":
                                        {
                                            refreshUserInfo(dictMsg.GetString("body", true));
                                        }
                                        break;
                                    case "offline_file_notify":
                                        {
                                            recvCloudDownload(dictMsg);
                                        }
                                        break;
                                    case "alert":
                                    case "ann":
                                        {
                                            recvAlert(dictBody, modelAirMsg);
                                        }
                                        break;
                                    case "clipboard":
                                        {
                                            recvClipboard(dictBody);
                                        }
                                        break;
                                    case "device_function_result":
                                        {

                                        }
                                        break;
                                    default:
                                        {
                                            // The message's uniqueId is copied into the body under
                                            // Knockoutkey, so the body passed on carries it.
                                            if (dictMsg.ContainsKey("uniqueId"))
                                            {
                                                dictBody.Add("Knockoutkey", dictMsg["uniqueId"]);
                                            }
                                            recvCommFunction(dictBody, dictMsg, dev);
                                        }
                                        break;
                                }

                                //对于系统推送的消息, 我们也要存储起来
                                if (modelAirMsg.From.Compare("server"))
                                {
                                    switch (modelAirMsg.PType)
                                    {
                                        case "ann":
                                        case "alert":
                                        case "friends_function_msg":
                                            {
                                                //推送跨用户收到时不判断账号
                                                modelAirMsg.Content = JsonParser.SaveString(dictMsg);
                                                // The stored content is the whole decrypted message.
                                                // The account falls back to the message's account_id
                                                // only when no user is signed in.
                                                modelAirMsg.AccountID = (mUser != null ? mUser.AccountId : accountId);
                                                if (modelAirMsg.NeedInsertToDb)
                                                    AirMsgDB.ShareInstance.InsertMsg(modelAirMsg);
                                            }
                                            break;
                                    }
                                }
                            }
                            else if (dictBody.ContainsKey("event"))
                            {
                                // This branch covers bodies that carry an event but no type. A
                                // device_event message can take the device offline, and then the
                                // event name is dispatched separately.
                                switch (modelAirMsg.PType)
                                {
                                    case "device_event":
                                        {
                                            if (dictEventData != null && dictEventData.ContainsKey("msg"))
                                            {
                                                string strMsg = dictEventData.GetString("msg");
                                                // logout and the two battery messages close the
                                                // device's pipe socket and IME channel and mark the
                                                // device offline; the battery messages also flag
                                                // power saving. Nothing happens without a resolved
                                                // device.
                                                if ((strMsg.Compare("logout") ||
                                                    strMsg.Compare("battery_close") ||
                                                    strMsg.Compare("battery_offline")) && dev != null)
                                                {
                                                    if (strMsg.Compare("battery_close") ||
                                                            strMsg.Compare("battery_offline"))
                                                    {
                                                        dev.IsBattery_Offline = true;
                                                        Serilog.Log.Debug("{0}---->enter power saving mode", dev.Info);
                                                    }
                                                    dev.PipeWebSocket.Close("AirSocket.RecvEvent");
                                                    dev.PipeWebSocket.CloseIme();
                                                    dev.Status = AirDeviceStatus.OffLine;
                                                }
                                            }
                                        }
                                        break;
                                    case "device_status":
                                        Console.WriteLine("");
                                        break;
                                }

                                string strEvtType = dictBody.GetString("event");
                                Serilog.Log.Information("RecvEvent->recv event: {0},Device: {1}",strEvtType, dev != null ? dev.Info?.ToString() : "null");
                                switch (strEvtType)
                                {
                                    case "device_status":
                                        {
                                            if (dev != null)
                                            {
                                                // Battery fields are applied only when present, and
                                                // the battery event is posted even if neither field
                                                // was present.
                                                if (dictEventData.ContainsKey("battery"))
                                                {
                                                    dev.Battery = dictEventData.GetInt("battery");
                                                }

                                                if (dictEventData.ContainsKey("batterycharging"))
                                                {
                                                    dev.IsBatteryCharging = dictEventData.GetBool("batterycharging");
                                                }
                                                EventBus.ShareInstance.Post(new GarroVik.DeviceBatteryEventArgs(dev));
                                            }
                                        }
                                        break;
                                    case "camera_orientation":
                                        {
                                            // Camera events change state only while the device
                                            // mirror is in camera mode and the camera is open.
                                            if (dev != null && dev.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera &&
                                                dev.AirMirror.IsCameraOpen)
                                            {
                                                dev.AirMirror.CameraOrientation = dictEventData.GetInt("orientation");
                                            }
                                        }
                                        break;
                                    case "cameraflash_open":
                                        {
                                            if (dev != null && dev.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera &&
                                                dev.AirMirror.IsCameraOpen)
                                            {
                                                dev.AirMirror.IsSetCameraFlash = false;
                                                string msg = dictEventData.GetString("msg");
                                                // A msg of flashfail means the flash did not turn
                                                // on, and any other msg counts as success. The
                                                // pending-flash flag is cleared either way.
                                                dev.AirMirror.IsFlashOn = !msg.Compare("flashfail");
                                                if (dev.AirMirror.IsFlashOn)
                                                    OnCallBack(AirMsgType.CameraFlashOn, dev);
                                                else
                                                    OnCallBack(AirMsgType.CameraFlashFail, dev);
                                            }
                                        }
                                        break;
                                    case "cameraflash_close":
                                        {
                                            if (dev != null && dev.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera &&
                                                dev.AirMirror.IsCameraOpen)
                                            {
                                                dev.AirMirror.IsSetCameraFlash = false;
                                                dev.AirMirror.IsFlashOn = false;
                                                OnCallBack(AirMsgType.CameraFlashOff, dev);
                                            }
                                        }
                                        break;
                                    case "camera_destroy":
                                        {
                                            if (dev != null && dev.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera &&
                                                dev.AirMirror.IsCameraOpen && dev.AirMirror.IsRunning)
                                            {
                                                Serilog.Log.Debug("RecvEvent->{0},IgnoreCameraDistroy={1}", strEvtType,dev.AirMirror.IgnoreCameraDestroy);
                                                // IgnoreCameraDestroy works as a counter:
                                                // camera_created decrements it, and while it is
                                                // nonzero a destroy event is ignored. This return
                                                // leaves RecvEvent entirely, after the message was
                                                // already recorded as seen.
                                                if (dev.AirMirror.IgnoreCameraDestroy != 0)
                                                    return;
                                                dev.AirMirror.IsCameraOpen = false;
                                                OnCallBack(AirMsgType.CameraDestroyed, dev);
                                            }
                                        }
                                        break;
                                    case "camera_created":
                                        {
                                            if (dev != null && dev.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera)
                                            {
                                                // The counter is decremented on every created event
                                                // in camera mode, whether or not the camera opened.
                                                // For example, a value of 1 becomes 0, and the next
                                                // qualifying destroy is then honoured.
                                                dev.AirMirror.IgnoreCameraDestroy--;
                                                string msg = dictEventData.GetString("msg");
                                                Serilog.Log.Debug("RecvEvent->{0},Message={1},IgnoreCameraDistroy={2}", strEvtType,msg,dev.AirMirror.IgnoreCameraDestroy);
                                                // open marks the camera open and completes whichever
                                                // action was pending, with a camera switch taking
                                                // precedence over a flash change. Any other msg is
                                                // treated as the camera having been destroyed.
                                                if (msg.Compare("open"))
                                                {
                                                    dev.AirMirror.IsCameraOpen = true;
                                                    if (dev.AirMirror.IsSwitchCamera)
                                                    {
                                                        dev.AirMirror.IsSwitchCamera = false;
                                                        OnCallBack(AirMsgType.CameraSwitched, dev);
                                                    }
                                                    else if (dev.AirMirror.IsSetCameraFlash)
                                                    {
                                                        // The flash state comes from the value requested
                                                        // when the flash change was set, not from anything
                                                        // in this event.
                                                        if (dev.AirMirror.SetCameraFlashOpenState)
                                                            dev.AirMirror.IsFlashOn = true;
                                                        else
                                                            dev.AirMirror.IsFlashOn = false;
                                                        dev.AirMirror.IsSetCameraFlash = false;

                                                        OnCallBack(dev.AirMirror.IsFlashOn ? AirMsgType.CameraFlashOn : AirMsgType.CameraFlashOff, dev);
                                                    }
                                                }
                                                else
                                                {
                                                    dev.AirMirror.IsCameraOpen = false;
                                                    OnCallBack(AirMsgType.CameraDestroyed, dev);
                                                }
                                            }
                                        }
                                        break;
                                    case "ime_show":
                                    case "ime_hide":
                                    case "select_otherime":
                                    case "select_airime":
                                        {
                                            // All four IME events share one callback that carries
                                            // the event name.
                                            OnCallBack(AirMsgType.ImeChange, strEvtType, dev);
                                        }
                                        break;
                                    case "foregroundProcessName":
                                        {
                                            // A missing event data object yields an empty process
                                            // name.
                                            OnCallBack(AirMsgType.ImeForegroundProcessChange, dictEventData == null ? "" : dictEventData.GetString("processName"), dev);
                                        }
                                        break;
                                    default:

                                        break;
                                }
                            }
                        }
                        return;
                    }

                    // The business-type dispatch needs a known device, a non-empty event and a
                    // non-empty type.
                    if (dev == null)
                        return;

                    string eventType = dictBody.GetString("event");
                    if(string.IsNullOrEmpty(eventType)||string.IsNullOrEmpty(strBizType))
                        return;

                    // Each handler gets the event payload taken from data or the nested body. comm
                    // also gets the message model and enType, and comm_function_result gets the
                    // whole message.
                    switch (strBizType)
                    {
                        case "comm":
                            {
                                recvComm(dictEventData, eventType, dev, modelAirMsg, enType);
                            }
                            break;
                        case "comm_function_result":
                            {
                                recvCommFunction(dictEventData, dictMsg, dev);
                            }
                            break;
                        case "control":
                            {
                                recvControl(dictEventData, dev);
                            }
                            break;
                        case "virtualdisplay":
                            {
                                recvVirtualDisplay(dictEventData, eventType, dev);
                            }
                            break;
                        case "gesture":
                            {
                                recvGesture(dictEventData, eventType, dev);
                            }
                            break;
                        case "webrtc_audio":
                        case "webrtc_voip":
                            {
                                recvWebrtcEvent(strBizType, dictEventData, dev);
                            }
                            break;
                        case "device_status":
                            break;
                        default:
                            //事件不处理
                            break;
                    }
                }
                catch (Exception e)
                {
                    Serilog.Log.Warning(e, "RecvRemoteEvent.dictEvent");
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, "RecvRemoteEvent");
            }
        }

        void recvGesture(JsonObject dictData, string eventType, AirDevice dev)
        {
            // Every gesture event is logged, but only gesture_cancel is forwarded. The template
            // orders its placeholders {0}, {2}, {1}, so the device appears before the payload.
            Serilog.Log.Information("recvGesture eventType: {0} dev ={2} dict: {1}", eventType, JsonParser.SaveString(dictData), dev == null ? "" : dev.Info);

            if (eventType == "gesture_cancel")
            {
                OnCallBack(AirMsgType.Gesture_Cancel, eventType, dev);
            }
        }

        /// <summary>
        /// Runs the system zip tool from the document folder and waits for it to finish. With -q,
        /// -r and -D it quietly packs the logs folder recursively, without directory entries, into
        /// a uniquely named archive. The archive is then queued as a cloud upload tied to
        /// feedbackId. Nothing is queued if zip produced no file, and exceptions are logged and not
        /// rethrown.
        /// </summary>
        private void uploadLogFile(int feedbackId)
        {
            try
            {
                // A new GUID name keeps repeated uploads from overwriting each other's archive.
                string strDstFile = Path.Combine(Folder.DocumentFolder, Common.NewGuid() + ".zip");
                AirHelper.DoTaskWaitUntilExit("/usr/bin/zip", Folder.DocumentFolder, "-q", "-r", "-D", strDstFile, Folder.LogsFolderName);
                if (File.Exists(strDstFile))
                {
                    Serilog.Log.Information("uploadLogFile->feedbackId={0},strdstfile={1}", feedbackId, strDstFile);
                    TaskInfo task = new TaskInfo();
                    FileInfo fInfo = new FileInfo(strDstFile);
                    task.TransferFrom = AirTransferFrom.LogFile;
                    task.FilePath = strDstFile;
                    task.FileName = Path.GetFileName(strDstFile);
                    task.FileSize = fInfo.Length;
                    // The task is a cloud transfer with SizeLimit off. It carries a fresh LogFile_
                    // identity and a device built from the configured unique device id.
                    task.IsCloud = true;
                    task.FeedbackId = feedbackId;
                    task.SizeLimit = false;
                    task.Identify = "LogFile_" + Common.NewGuid();
                    task.Device = new AirDevice(AirConfig.ShareInstance.Unique_Device_ID);
                    task.WhenCompleteDeleteSourceFile = true;
                    TransferManager.ShareInstance.Add(task);
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, "FeedbackController.uploadLogFile");
            }
        }

        /// <summary>
        /// Only init_virtualdisplay is acted on, forwarding the integer result field as the VDSInit
        /// code. Other events, and missing data, are only logged.
        /// </summary>
        void recvVirtualDisplay(JsonObject dictData, string eventType, AirDevice dev)
        {
            Serilog.Log.Information("recvVirtualDisplay eventType: {0} dev: {2} dict: {1}", eventType, JsonParser.SaveString(dictData), dev == null ? "" : dev.Info);
            if (eventType == "init_virtualdisplay")
            {
                if (dictData != null)
                {
                    int intCode = dictData.GetInt("result");
                    OnCallBack(AirMsgType.VDSInit, intCode, dev);
                }
            }
        }

        /// <summary>
        /// Handles key_input control events, whose nested data object has its own type. ime_CC and
        /// ime_CX text is written to the local pasteboard with the device id. Types starting with
        /// clipboard sync non-empty text and raise ReceivedClipData.
        /// </summary>
        void recvControl(JsonObject dictData, AirDevice dev)
        {
            if (dictData != null && dictData.GetString("type").Compare("key_input"))
            {
                JsonObject dataJo = dictData.GetObject("data");
                if (dataJo != null)
                {
                    string strEvt = dataJo.GetString("type");
                    if (strEvt.Compare("ime_CC") || strEvt.Compare("ime_CX"))
                    {
                        string str = dataJo.GetString("text");
                        PasteboardWatcher.ShareWatcher.SaveContentToPasteboard(str, dev?.DeviceID);
                    }

                    if (strEvt.StartsWithEx("clipboard"))
                    {
                        string str = dataJo.GetString("text");
                        if (str.IsNotEmpty())
                        {
                            PasteboardWatcher.ShareWatcher.SyncToPasteboard(str, dev);
                            OnCallBack(AirMsgType.ReceivedClipData, str, dev);
                        }
                    }
                }
            }
        }

        void recvClipboard(JsonObject dictData) { }

        /// <summary>
        /// Entry point for each raw text frame from the push socket. Any non-empty frame counts as
        /// proof the connection is alive, and the +h frame carries nothing else, so processing
        /// stops there. Frames with a top-level ptype go to recvConfig; otherwise a frame is
        /// processed as an event only when it has msg, and text that does not parse to an object is
        /// ignored.
        /// </summary>
        void recvRemote(string strMsg)
        {
            try
            {
                if (strMsg.IsNotEmpty())
                {
                    _isHeartBeatSuccess = true;
                }

                if (strMsg.Compare("+h"))
                    return;

                var dict = JsonParser.ParseJson(strMsg) as JsonObject;
                if (dict == null) return;

                if (dict.ContainsKey("mid"))
                {
                    // The frame's mid is kept and persisted as the latest push id, replacing the
                    // previous value whatever its size.
                    mMaxMsgMid = dict.GetLong("mid");
                    AirConfig.ShareInstance.LatestPushMid = mMaxMsgMid;
                }

                if (dict.ContainsKey("ptype"))
                {
                    this.recvConfig(dict);
                }
                else
                {
                    if (dict.ContainsKey("msg"))
                    {
                        this.RecvEvent(dict);
                    }
                }

            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, "WebSocketLB_OnMessage");
            }
        }

        /// <summary>
        /// Stores or overwrites the reply text for a request key. RecvResponse writes a placeholder
        /// first and may replace it with the real data.
        /// </summary>
        private void setRemoteReturnMessage(string key, string data)
        {
            this.RemoteMessages[key] = data;
        }

        /// <summary>
        /// Signals the controller registered for the key, if there is one; keys with no registered
        /// controller are ignored.
        /// </summary>
        private void setRemoteTimeoutController(string key)
        {
            if (this.TimeoutControllers.ContainsKey(key))
                this.TimeoutControllers[key].Set();
        }

        /// <summary>
        /// Handles a reply whose pass is 0. A refuse value of 2 means the user did not answer in
        /// time, and any other value counts as a rejection. The finally block finishes the link
        /// watch even if the update throws.
        /// </summary>
        void doRecvResponsePass(AirDevice dev, JsonObject dictData)
        {
            try
            {
                int refuse = dictData.GetInt("refuse");
                if (refuse == 2)
                {
                    dev.LinkState = LinkDeviceStateEnum.UserAuthorizeTimeout;
                    OnCallBack(AirMsgType.UserAuthorizeTimeout, dev);
                }
                else
                {
                    dev.LinkState = LinkDeviceStateEnum.UserRejectAuth;
                    OnCallBack(AirMsgType.UserRefusedAuthorize, dev);
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, "doRecvResponsePass");
            }
            finally
            {
                dev?.LinkWatch?.Finish();
            }
        }

        /// <summary>
        /// Maps an err reply to a link state, matching the error text after lowercasing it. in use
        /// and in_use report who holds the device: nickname N with mail M becomes N (M), or just N
        /// when there is no mail. wait_confirmation returns early, leaving the device connected and
        /// the link watch running. Every other error ends with the device offline, its pipe closed
        /// and the watch finished.
        /// </summary>
        void doRecvResponseErr(AirDevice dev, JsonObject dictData)
        {
            try
            {
                var strErr = dictData.GetString("err").ToLower();
                Serilog.Log.Information("doRecvResponseErr->{0}->{1}",dev.Info,strErr);
                if (strErr.Compare("in use") || strErr.Compare("in_use"))
                {
                    string nn = dictData.GetString("nn");
                    string mail = dictData.GetString("mail");
                    if (mail.IsNotEmpty())
                        nn = string.Format("{0} ({1})", nn, mail);
                    dev.LinkState = LinkDeviceStateEnum.UseByOther;
                    OnCallBack(AirMsgType.DeviceUseByOther, nn, dev);
                }
                else if (strErr.Compare("wait_confirmation"))
                {
                    return;
                }
                else if (strErr.Compare("no account"))
                {

                }
                else if (strErr.Compare("illegal key") || strErr.Compare("auth failed"))
                {

                }
                else if (strErr.Compare("forbidden"))
                {

                }
                dev.Status = AirDeviceStatus.OffLine;
                dev.PipeWebSocket.Close("doRecvResponseErr");
                dev.LinkWatch.Finish();
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, "doRecvResponseErr");
            }
        }

        /// <summary>
        /// Applies a successful link reply only when the 7bb token is new or differs from the
        /// stored one; a repeated token only updates sdklevel and finishes the link watch. The keys
        /// come from the reply data, while the network options, the beta flag and the integer
        /// appver come from the outer response.
        /// </summary>
        void doRecvResponseOk(AirDevice dev, JsonObject dict, JsonObject dictData)
        {
            Serilog.Log.Information("AirSocket->recevie 7bb name = {0}", dev.Info);
            var str7bb = dictData.GetString("7bb");

            string strSdkVersion = dictData.GetString("sdklevel");
            if (strSdkVersion.IsNotEmpty())
            {
                dev.SDKApiLevel = strSdkVersion;
            }

            if (str7bb.IsNotEmpty() && (dev.Token7bb.IsEmpty() || !dev.Token7bb.Compare(str7bb)))
            {
                dev.LinkState = LinkDeviceStateEnum.Success;
                dev.Token7bb = str7bb;
                dev.EnKey = dictData.GetString("dk");
                dev.ASKey = dictData.GetString("ak");
                if (dict.ContainsKey("usewifi"))
                    dev.NetOption.UseWiFi = dict.GetBool("usewifi");
                if (dict.ContainsKey("ip"))
                    dev.NetOption.IPAddress = dict.GetString("ip");
                if (dict.ContainsKey("port"))
                    dev.NetOption.Port = dict.GetInt("port");
                if (dictData.ContainsKey("appver"))
                    dev.AppVersion = dictData.GetString("appver");

                dev.Status = AirDeviceStatus.Wan;
                dev.AbortWakeup("doRecvResponseOk");
                // Beta info applies only when the outer response has both beta and appver. A
                // stored AppVersion of 120 against an outer appver of 121 is replaced with 121 and
                // the beta relation is refreshed; equal values leave both unchanged.
                if (dict.ContainsKey("beta") && dict.ContainsKey("appver"))
                {
                    dev.IsBeta = dict.GetBool("beta");
                    var nAppver = dict.GetInt("appver");
                    if (dev.AppVersion.ToInt32() != nAppver)
                    {
                        dev.AppVersion = nAppver.ToString();
                        dev.GetBetaRelation();
                    }
                }
                // Devices needing access authorization also report auth success before the
                // pipe-connected callback.
                if (dev.NeedAccessAuthorize)
                    OnCallBack(AirMsgType.DeviceAuthSuccess, "", dev);
                dev.PipeWebSocket.StartImeHeartBeat();
                OnCallBack(AirMsgType.DevicePipeConnected, dev);
            }
            dev.LinkWatch.Finish();
        }

        /// <summary>
        /// Handles a code-based reply. code 1 marks success, adopts the share token as Token7bb,
        /// copies the device info and the ak value as MqttKey, and reports auth success. Any other
        /// code marks the device offline and raises DevicePipeConnected. Codes other than 0, 2 and
        /// 3 keep the previous LinkState.
        /// </summary>
        private void doRecvResponseRS(AirDevice dev, JsonObject dict)
        {
            int code = dict.GetInt("code");
            if (code == 1)
            {
                dev.LinkState = LinkDeviceStateEnum.Success;
                dev.Token7bb = dev.ShareToken;
                dev.Status = AirDeviceStatus.Wan;

                JsonObject deviceInfo = dict.GetObject("device_info");
                if (deviceInfo != null)
                {
                    dev.DeviceType = (AirDeviceType)deviceInfo.GetInt("device_type");
                    dev.IsScreenReady = deviceInfo.GetBool("screen_ready");
                    dev.Name = deviceInfo.GetString("name");
                    dev.Model = deviceInfo.GetString("model");
                    dev.Manufacturer = deviceInfo.GetString("manu");
                    // os_version fills SDKApiLevel first and is overridden by sdk_api_level when
                    // that key is present.
                    dev.SDKApiLevel = deviceInfo.GetString("os_version");
                    if (deviceInfo.ContainsKey("sdk_api_level"))
                    {
                        dev.SDKApiLevel = deviceInfo.GetString("sdk_api_level");
                    }
                    // The capability flags are tri-state: true only for 1, false for any other
                    // number, and null when the key is absent.
                    if (deviceInfo.ContainsKey("support_2d_camera"))
                    {
                        dev.IsSupport2D_Camera = (deviceInfo.GetInt("support_2d_camera") == 1);
                    }
                    else
                        dev.IsSupport2D_Camera = null;

                    if (deviceInfo.ContainsKey("support_ar"))
                    {
                        dev.IsSupportAR = (deviceInfo.GetInt("support_ar") == 1);
                    }
                    else
                        dev.IsSupportAR = null;
                    dev.AppVersion = deviceInfo.GetString("app_version");
                }

                dev.MqttKey = dict.GetString("ak");
                OnCallBack(AirMsgType.DeviceAuthSuccess, "", dev);
            }
            else
            {
                switch (code)
                {
                    case 0:
                        dev.LinkState = LinkDeviceStateEnum.UserRejectAuth;
                        break;
                    case 2:
                        dev.LinkState = LinkDeviceStateEnum.ConnectTakeup;
                        break;
                    case 3:
                        dev.LinkState = LinkDeviceStateEnum.ConnectTimeout;
                        break;
                }
                dev.Status = AirDeviceStatus.OffLine;
                OnCallBack(AirMsgType.DevicePipeConnected, dev);
            }
            dev.LinkWatch.Finish();
        }

        /// <summary>
        /// Handles a reply to a request identified by pid. The reply key is the device id followed
        /// by the pid, so D1 and p7 give D1p7. Only a pid the device still lists as pending can
        /// change link state; other replies are only stored. The finally block removes the pid and
        /// signals the timeout controller even when parsing throws, after the return message was
        /// already set.
        /// </summary>
        public void RecvResponse(AirDevice dev, JsonObject dict)
        {
            if (dict == null || !dict.ContainsKey("pid"))
                return;
            string pid = dict.GetString("pid");
            string returnKey = dev.DeviceID + pid;
            bool existsPid = (pid.IsNotEmpty() && dev.ExistsPid(pid));
            Serilog.Log.Information("RecvResponse->{0}, pid: {1}", dev.Info, pid);
            try
            {
                // A placeholder is stored first, so the waiter signalled in the finally block
                // finds a reply even if the body cannot be read.
                setRemoteReturnMessage(returnKey, "#receivedata " + returnKey);

                // A code-based reply is handled here and still continues through the body parsing
                // below.
                if (dev.IsRemoteSupport && dict.ContainsKey("code"))
                {
                    doRecvResponseRS(dev, dict);
                }

                JsonObject dictBody = dict.GetObject("body");
                // A missing body or data field ends processing through the catch, and the finally
                // block still cleans up.
                if (dictBody == null || !dictBody.ContainsKey("data"))
                    throw new Exception("dictBody is null or dictBody Contains data is null");

                string strData = dictBody.GetString("data");
                // Data containing a quoted content field is unwrapped for the device before any
                // end-to-end decryption.
                if (strData.ContainsEx("\"content\""))
                    strData = strData.GetJsonContent(dev);

                if (dev.EnableE2ee)
                    strData = AirEncryption.ShareInstance.DecrpytData(strData);

                if (strData.IsNotEmpty())
                {
                    // A reply carrying an err field is stored as the extracted error text instead
                    // of the raw data.
                    setRemoteReturnMessage(returnKey, strData.ContainsEx("\"err\"") ? strData.GetJsonError(dev) : strData);
                }

                JsonObject dictData = JsonParser.ParseString(strData);

                // Array text is accepted even though it does not parse to an object; any other
                // text that fails to parse is treated as an error.
                if(!(strData.StartsWithEx("[")&&strData.EndsWithEx("]"))&&dictData==null)
                {
                    throw new Exception(string.Format("in RecvResponse isValidstr = {0} or dictData (isnull = {1})",
                                                      strData.StartsWithEx("[")&&strData.EndsWithEx("]"),dictData==null));
                }
                // Order matters: a 7bb reply is handled before err, and pass is considered only
                // when its value is 0.
                if (dictData != null && dictData.ContainsKey("7bb") && existsPid)
                {
                    doRecvResponseOk(dev, dict, dictData);

                }
                else if (dictData != null && dictData.ContainsKey("err") && existsPid)
                {
                    doRecvResponseErr(dev, dictData);
                }
                else if (dictData != null && dictData.ContainsKey("pass") && dictData.GetInt("pass") == 0 && existsPid)
                {
                    doRecvResponsePass(dev, dictData);
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, "RecvResponse");
            }
            finally
            {
                // After the pid is removed, a later reply with the same pid only has its text
                // stored and cannot change link state.
                if (dev != null && pid.IsNotEmpty())
                    dev.RemovePid(pid);
                setRemoteTimeoutController(returnKey);
            }
        }
    }
}
