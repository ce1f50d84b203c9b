/*
 * Turns replies and pushed notifications from a linked device into changes to that device's state
 * and into callbacks. RecvResponse is the entry point for replies. It checks the reply's pid
 * against the device, sends remote-support auth results to their own handler, then unwraps and
 * optionally decrypts the body data. It then hands the parsed data to the link-success, link-error
 * or authorize-timeout handler, depending on which key the data holds. Those handlers set the
 * AirDevice's LinkState and Status, raise OnCallBack and finish the device's LinkWatch.
 * RecvDeviceNotify dispatches pushed notifications by action, and passes "mqtt_msg" bodies to
 * RecvMqttMessage, which dispatches by message type.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using GarroVik;
using Foundation;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// 设备链接socket对象，用于处理链接，鉴权，root设备等处理。
    /// </summary>
    public partial class AirSocket : NSObject
    {
        /// <summary>
        /// Reached from RecvResponse when the parsed data has pass equal to 0; a refuse value of 2
        /// means the user never answered, and any other refuse value is treated as an explicit
        /// rejection.
        /// </summary>
        private void RecvDeviceAuthorizeTimeout(AirDevice dev, JsonObject dict)
        {
            try
            {
                var refuse = dict.GetInt(CommonKeys.refuse);
                var type = AirMsgType.Unknown;
                var state = LinkDeviceStateEnum.None;
                if (refuse == 2)
                {
                    state = LinkDeviceStateEnum.UserAuthorizeTimeout;
                    type = AirMsgType.UserAuthorizeTimeout;
                }
                else
                {
                    state = LinkDeviceStateEnum.UserRejectAuth;
                    type = AirMsgType.UserRefusedAuthorize;
                }

                // The state is stored before the callback so listeners reading dev.LinkState
                // inside the callback see the new value.
                dev.LinkState = state;
                OnCallBack(type, dev);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RecvDeviceAuthorizeTimeout");
            }
            finally
            {
                // Runs in finally so the link timing is closed even when the callback throws; the
                // catch above only logs.
                dev?.LinkWatch?.Finish();
            }
        }

        /// <summary>
        /// Reached from RecvResponse when the parsed data has an err key; err is lowercased first
        /// so the comparisons below match "Forbidden" and "forbidden" alike.
        /// </summary>
        private void RecvDeviceLinkError(AirDevice dev, JsonObject dict)
        {
            try
            {
                var err = dict.GetString(CommonKeys.err).ToLower();
                Log.Debug($"DeviceLinkError::{dev.Info}-{err}");
                // "forbidden" and "normal" both mean another client holds the device; reason and
                // info are joined for the callback, so reason "busy" with info "pc1" is reported
                // as "busy-pc1".
                if (err.Compare("forbidden") || err.Compare("normal"))
                {
                    var reason = dict.GetString("reason");
                    var info = dict.GetString("info");
                    if (info.IsNotEmpty())
                    {
                        reason = $"{reason}-{info}";
                    }
                    dev.LinkState = LinkDeviceStateEnum.UsedByAnother;
                    OnCallBack(AirMsgType.DeviceUseByOther, reason, dev);
                }
                else if (err.Compare("timeout"))
                {
                    // A timeout leaves the device online and its pipe open; the finally block
                    // still finishes LinkWatch.
                    return;
                }

                // Reached for "forbidden", "normal" and any unrecognised err value, so every
                // non-timeout error drops the device offline and closes its pipe.
                dev.Status = AirDeviceStatus.OffLine;
                dev.PipeWebSocket.Close("DeviceLinkError", true);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "DeviceLinkError");
            }
            finally
            {
                dev?.LinkWatch?.Finish();
            }
        }

        /// <summary>
        /// Reached from RecvResponse when the parsed data has token7bb. The sdklevel value is
        /// applied on every call, but the rest of the update only runs when the token is non-empty
        /// and differs from the stored one.
        /// </summary>
        private void RecvLinkResult(AirDevice dev, JsonObject dict)
        {
            Log.Information($"RecvLinkResult-{dev.Info}");
            var token7bb = dict.GetString(CommonKeys.token7bb);

            var sdklevel = dict.GetString(CommonKeys.sdklevel);
            if (sdklevel.IsNotEmpty())
            {
                dev.SDKApiLevel = sdklevel;
            }

            // With a stored token "abc", a second reply carrying "abc" skips this whole block, so
            // the success callbacks and heartbeat start fire only once per new token.
            if (token7bb.IsNotEmpty() && !dev.Token7bb.Compare(token7bb))
            {
                dev.LinkState = LinkDeviceStateEnum.Success;
                dev.Token7bb = token7bb;
                dev.EnKey = dict.GetString(CommonKeys.dk);
                dev.ASKey = dict.GetString(CommonKeys.ak);
                // Each network and version field is overwritten only when its key is present, so
                // values from an earlier link survive a reply that omits them.
                if (dict.ContainsKey(CommonKeys.usewifi))
                {
                    dev.NetOption.UseWiFi = dict.GetBool(CommonKeys.usewifi);
                }

                if (dict.ContainsKey(CommonKeys.ip))
                {
                    dev.NetOption.IPAddress = dict.GetString(CommonKeys.ip);
                }

                if (dict.ContainsKey(CommonKeys.port))
                {
                    dev.NetOption.Port = dict.GetInt(CommonKeys.port);
                }

                if (dict.ContainsKey(CommonKeys.appver))
                {
                    dev.AppVersion = dict.GetString(CommonKeys.appver);
                }

                if (dict.ContainsKey(CommonKeys.networktype))
                {
                    dev.NetworkType = (NetworkTypeEnum) dict.GetInt(CommonKeys.networktype);
                }

                // The device is marked Wan before the wakeup is aborted and before the callbacks
                // below, so listeners see it as reachable.
                dev.Status = AirDeviceStatus.Wan;

                dev.AbortWakeup("RecvLinkResult");

                if (dict.ContainsKey(CommonKeys.rootmode))
                {
                    dev.RootState = (AirRootState) dict.GetInt(CommonKeys.rootmode);
                }

                // Both flags need the value 1 and a passing IsEQAndroid7x check; a 1 from any
                // other device still yields false.
                dev.IsAccessibilityOn = dict.GetInt(CommonKeys.isAccessibilityOn) == 1 && dev.IsEQAndroid7x();
                dev.IsSupportMultiGesture = dict.GetInt(CommonKeys.gesturemode) == 1 && dev.IsEQAndroid7x();
                // DeviceAuthSuccess is raised only for devices that needed access authorization,
                // while DevicePipeConnected is raised for every successful link, after the
                // heartbeat has started.
                if (dev.NeedAccessAuthorize)
                {
                    OnCallBack(AirMsgType.DeviceAuthSuccess, dev);
                }

                dev.PipeWebSocket.StartImeHeartBeat();
                OnCallBack(AirMsgType.DevicePipeConnected, dev);
            }

            dev.LinkWatch.Finish();
        }

        /// <summary>
        /// 远程支持鉴权
        /// </summary>
        private void RecvRemoteSupportRecvRsAuthResult(AirDevice dev, JsonObject dict)
        {
            // Handles the remote-support auth reply. Code 1 fills the device from device_info and
            // company_info and raises DeviceAuthSuccess. Any other code picks a LinkState, marks
            // the device offline and raises DeviceAuthFail.
            try
            {
                var code = dict.GetCodeValue();
                // A missing unattend_error_code becomes -1, which for code 0 falls to the default
                // UserRejectAuth branch below.
                var unattendcode = dict.ContainsKey(CommonKeys.unattend_error_code)
                    ? dict.GetInt(CommonKeys.unattend_error_code)
                    : -1;
                Log.Debug($"RecvRemoteSupportRecvRsAuthResult code={code},unattendcode={unattendcode}");
                if (code == 1)
                {
                    dev.LinkState = LinkDeviceStateEnum.Success;
                    // For remote support the share token becomes the link token, which is the
                    // field RecvLinkResult compares against.
                    dev.Token7bb = dev.ShareToken;
                    dev.Status = AirDeviceStatus.Wan;

                    var deviceInfoDict = dict.GetObject(CommonKeys.device_info);
                    if (deviceInfoDict != null)
                    {
                        dev.Target_DeviceType = (AirDeviceType)deviceInfoDict.GetInt(CommonKeys.devicetype);
                        // DeviceType is replaced only when the target reports iOS_RemoteSupport or
                        // no type was known yet, so an already known type is kept for other
                        // targets.
                        if (dev.Target_DeviceType == AirDeviceType.iOS_RemoteSupport || dev.DeviceType == AirDeviceType.Unknown)
                        {
                            dev.DeviceType = dev.Target_DeviceType;
                        }

                        dev.IsScreenReady = deviceInfoDict.GetBool(CommonKeys.screen_ready);
                        dev.Name = deviceInfoDict.GetString(CommonKeys.name);
                        dev.Model = deviceInfoDict.GetString(CommonKeys.model);
                        dev.Manufacturer = deviceInfoDict.GetString(CommonKeys.manu);
                        if (deviceInfoDict.ContainsKey(CommonKeys.screens))
                        {
                            dev.Screens = deviceInfoDict.GetInt(CommonKeys.screens);
                        }
                        if (deviceInfoDict.ContainsKey(CommonKeys.screenindex))
                        {
                            dev.CurrentScreen = deviceInfoDict.GetInt(CommonKeys.screenindex);
                        }

                        // osverion is read first as a fallback and sdk_api_level overrides it when
                        // present.
                        dev.SDKApiLevel = deviceInfoDict.GetString(CommonKeys.osverion);
                        if (deviceInfoDict.ContainsKey(CommonKeys.sdk_api_level))
                        {
                            dev.SDKApiLevel = deviceInfoDict.GetString(CommonKeys.sdk_api_level);
                        }

                        // These capability flags stay null when the key is absent, so "not
                        // reported" can be told apart from "reported as unsupported".
                        if (deviceInfoDict.ContainsKey(CommonKeys.support_2d_camera))
                        {
                            dev.IsSupport2D_Camera = deviceInfoDict.GetInt(CommonKeys.support_2d_camera) == 1;
                        }
                        else
                        {
                            dev.IsSupport2D_Camera = null;
                        }

                        if (deviceInfoDict.ContainsKey(CommonKeys.support_ar))
                        {
                            dev.IsSupportAR = deviceInfoDict.GetInt(CommonKeys.support_ar) == 1;
                        }
                        else
                        {
                            dev.IsSupportAR = null;
                        }

                        dev.AppVersion = deviceInfoDict.GetString(CommonKeys.AppVersion);
                        dev.signaling_type = deviceInfoDict.GetString(CommonKeys.signaling_type);
                    }

                    var companyInfoDict = dict.GetObject(CommonKeys.company_info);
                    if (companyInfoDict != null)
                    {
                        dev.CompanyId = companyInfoDict.GetString(CommonKeys.id);
                        dev.CompanyName = companyInfoDict.GetString(CommonKeys.name);
                        // The wire values mean "disabled", so 0 is turned into allowed and any
                        // other value into not allowed.
                        dev.AllowsUserControl = companyInfoDict.GetInt(CommonKeys.is_remotecontrol_disabled) == 0;
                        dev.AllowsTransferFile = companyInfoDict.GetInt(CommonKeys.is_filetransfer_disabled) == 0;
                    }

                    dev.MqttKey = dict.GetString(CommonKeys.ak);
                    OnCallBack(AirMsgType.DeviceAuthSuccess, dev);
                }
                else
                {
                    // Codes other than 0, 2 and 3 leave LinkState as it was, but still take the
                    // device offline and raise DeviceAuthFail below.
                    switch (code)
                    {
                        case 0:
                            // The unattend code narrows a code-0 failure, e.g. code 0 with
                            // unattend code 3 sets ScreenIsLocked.
                            switch (unattendcode)
                            {
                                case 0:
                                    dev.LinkState = LinkDeviceStateEnum.AddonNotDownload;
                                    break;
                                case 1:
                                    dev.LinkState = LinkDeviceStateEnum.AddonNotOpen;
                                    break;
                                case 2:
                                    dev.LinkState = LinkDeviceStateEnum.NoScreenPermission;
                                    break;
                                case 3:
                                    dev.LinkState = LinkDeviceStateEnum.ScreenIsLocked;
                                    break;
                                case 4:
                                    dev.LinkState = LinkDeviceStateEnum.ForbidExternalAccess;
                                    break;
                                case 5:
                                    dev.LinkState = LinkDeviceStateEnum.AddonVersioinIsLower;
                                    break;
                                case 6:
                                    dev.LinkState = LinkDeviceStateEnum.NoFloatLayerPermission;
                                    break;
                                default:
                                    dev.LinkState = LinkDeviceStateEnum.UserRejectAuth;
                                    break;
                            }
                            break;
                        case 2:
                            dev.LinkState = LinkDeviceStateEnum.ConnectTakeup;
                            break;
                        case 3:
                            dev.LinkState = LinkDeviceStateEnum.ConnectTimeout;
                            break;
                    }

                    dev.SetStatus(AirDeviceStatus.OffLine);
                    OnCallBack(AirMsgType.DeviceAuthFail, dev);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RecvRemoteSupportRecvRsAuthResult");
            }
            finally
            {
                dev?.LinkWatch.Finish();
            }
        }

        /// <summary>
        /// Entry point for replies; a reply without a pid is ignored. timelogId joins device id and
        /// pid, so device "D1" with pid "42" is timed as "D142".
        /// </summary>
        public void RecvResponse(AirDevice dev, JsonObject dict)
        {
            if (dev == null || dict == null || !dict.ContainsKey(CommonKeys.pid))
            {
                return;
            }

            var pid = dict.GetString(CommonKeys.pid);
            var timelogId = dev.DeviceID + pid;
            Log.Debug($"Client RecvResponse {dev.Info}-{pid}");
            try
            {
                // The pid is checked here, before RemovePid runs at the end of this method. A
                // reply for an unknown or already handled pid is still parsed and logged, but it
                // is not dispatched.
                var existsPid = pid.IsNotEmpty() && dev.ExistsPid(pid);
                LogPerformance(timelogId, $"RecvResponse1,timelogId={timelogId}");
                // The remote-support auth result is handled first and processing then goes on to
                // the body, so one reply can drive both paths.
                if (dev.IsRemoteSupport)
                {
                    if (dict.ContainsKey(CommonKeys.code))
                    {
                        RecvRemoteSupportRecvRsAuthResult(dev, dict);
                    }
                }

                var body = dict.GetObject(CommonKeys.body);
                if (body != null && body.ContainsKey(CommonKeys.data))
                {
                    var data = body.GetString(CommonKeys.data);
                    // Marked content is extracted before decryption, so for E2EE devices
                    // decryption works on the extracted text.
                    data = data.ContainsEx("garrovik-agent-app") ? data.GetJsonContent(dev) : data;
                    if (dev.EnableE2ee)
                    {
                        data = AirEncryption.Shares.DecrpytData(data);
                    }

                    if (data.IsNotEmpty())
                    {
                        LogPerformance(timelogId, data.ContainsEx("JsonContentError") ? data.GetJsonError(dev) : data);
                    }

                    JsonObject dataDict = JsonParser.ParseString(data);
                    // correctData only feeds the diagnostic log line below; dispatch depends on
                    // dataDict alone.
                    var correctData = data.StartsWithEx("{") && data.EndsWithEx("}");
                    if (!correctData && dataDict == null)
                    {
                        Log.Information($"Bug correctData :{correctData}-{dataDict == null}");
                    }

                    if (dataDict != null && existsPid)
                    {
                        // The checks run in order, so data holding both token7bb and err is
                        // treated as a link result.
                        if (dataDict.ContainsKey(CommonKeys.token7bb))    //链接鉴权
                        {
                            RecvLinkResult(dev, dataDict);
                        }
                        else if (dataDict.ContainsKey(CommonKeys.err))
                        {
                            RecvDeviceLinkError(dev, dataDict);
                        }
                        else if (dataDict.ContainsKey(CommonKeys.pass) && dataDict.GetInt(CommonKeys.pass) == 0)
                        {
                            RecvDeviceAuthorizeTimeout(dev, dataDict);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"RecvResponse error");
            }
            // Placed after the try block so the pid is released and timing closed even when
            // handling threw.
            if (dev != null && pid.IsNotEmpty())
            {
                dev.RemovePid(pid);
            }
            FinishLogPerformance(timelogId);
        }

        /// <summary>
        /// 设备的回调通知
        /// </summary>
        /// <param name="dict"></param>
        private void RecvDeviceNotify(JsonObject dict, JsonObject body, AirDevice dev)
        {
            // Dispatches a pushed notification by its action string. The outer catch covers
            // reading the action, and the inner catch logs failures together with the action.
            // Actions not listed are only logged.
            try
            {
                if (!dict.ContainsKey("action")) return;
                var action = dict["action"].ToString();
                try
                {
                    switch (action)
                    {
                        // The float-window notice is forwarded only when its body carries a status
                        // key; the body object itself is passed to the callback.
                        case "fw":
                            if (dict.ContainsKey("body"))
                            {
                                var status = dict.GetObject("body");
                                if (status.ContainsKey("status"))
                                {
                                    OnCallBack(AirMsgType.Float_Window_Status, status, dev);
                                }
                            }
                            break;
                        case "dev_info_update":
                            if (dev != null)
                            {
                                RefreshDeviceState(dev);
                            }
                            break;
                        // "wifi" and "net" report a network change only when tri_event is present,
                        // passing false; "net_change" passes true and refreshes the device state
                        // even without tri_event.
                        case "wifi":
                        case "net":
                            if (dev != null && dict.ContainsKey("tri_event"))
                            {
                                NetworkChanged(dev, dict, false, action);
                            }
                            break;
                        case "net_change":
                            if (dev != null)
                            {
                                if (dict.ContainsKey("tri_event"))
                                {
                                    NetworkChanged(dev, dict, true, action);
                                }
                                RefreshDeviceState(dev);
                            }
                            break;
                        case "zero_user_change_pass":
                            OnCallbackForPwdChanged();
                            break;
                        case "unbind":
                            // Unbind is acted on only when the target deviceid differs from this
                            // machine's MAC address per Compare. clear_data 1 triggers the unbind
                            // callback, and any other value triggers a knockout with no body.
                            if (dict.ContainsKey("deviceid") &&
                                AirCommon.GetMacAddress().Compare(dict.GetString("deviceid")) == false)
                            {
                                if (dict.GetInt("clear_data") == 1)
                                    OnCallbackForUnbind();
                                else
                                {
                                    OnCallbackForKnockout(null);
                                    Log.Information("Knockout and Unbind Failed:: " + dev?.Info + "//" + dict);
                                }
                            }
                            break;
                        case "mqtt_msg":
                            // These two actions use the separate body argument, not the body key
                            // inside dict.
                            RecvMqttMessage(body);
                            break;
                        case "remote_control":
                            RecvMqttRemoteControlMessage(body);
                            break;
                        case "msg":
                            if (dict.ContainsKey("param"))
                            {
                                // The message's pid becomes the task id and the text comes from
                                // param; the task is saved and raised only when a device is
                                // present.
                                var taskInfo = new TaskInfo
                                {
                                    Pid = dict.GetLong("pid"),
                                    Type = TaskTypeEnum.Text,
                                    Status = TaskStatusEnum.Completed,
                                    IsDownload = true,
                                };

                                if (dev != null)
                                {
                                    taskInfo.TransferFrom = AirTransferFrom.Transfer;
                                }
                                else
                                {
                                    taskInfo.TransferFrom = AirTransferFrom.Friend;
                                }

                                if (dev != null)
                                {
                                    taskInfo.Device = dev;
                                    taskInfo.Body = dict.GetString("param");
                                    SaveGarroVikTeamMsg(taskInfo);
                                    OnTextCallBack(taskInfo);
                                }
                            }
                            break;
                        case "flow":
                            //AirUser will handle the convert
                            m_bizUser?.ConvertDataFlow(dict);
                            break;
                        default:
                            Log.Information($"RecvDeviceNotify Other: action = {action}");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning("action={Action}, {Error}", action, ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"Recv DeviceNotify Other");
            }
        }

        /// <summary>
        /// Dispatches an MQTT message by its type; a null message or a missing or empty type is
        /// ignored. Apart from knockout and user-info updates, every type is dropped until m_rsUser
        /// has loaded its devices.
        /// </summary>
        private void RecvMqttMessage(JsonObject dict)
        {
            if (dict != null)
            {
                var type = dict.ContainsKey(AirMqtt.type) ? dict.GetString(AirMqtt.type) : "";

                if (type.IsNotEmpty())
                {
                    Log.Debug("RecvMqttMessage Type:{Type}", type);
                    JsonObject body = dict.GetObject("body");
                    switch (type)
                    {
                        case AirMqtt.Types.KnockoutNotify:
                            OnCallbackForKnockout(dict.GetObject("body"));
                            break;
                        case AirMqtt.Types.BizUserInfoUpdated: //biz_user_info_updated
                            OnCallBack(AirMsgType.Update_Biz_User_Info, body, "mqtt");
                            break;
                        case AirMqtt.Types.BizDeviceupdated: //biz_device_info_updated
                            if (m_rsUser.HasLoadDevices == true)
                            {
                                OnCallBack(AirMsgType.Update_Biz_Device_Info, dict.GetObject("body"), "mqtt");
                            }
                            break;
                        case AirMqtt.Types.DeviceUpdateinfo: //device_update_info
                            if (m_rsUser.HasLoadDevices == true)
                            {
                                // This type forwards the whole message, not just its body as the
                                // neighbouring types do.
                                OnCallBack(AirMsgType.Device_Update_Info, dict, "mqtt");
                            }
                            break;
                        case "biz_device_deploy":
                            if (m_rsUser.HasLoadDevices == true)
                            {
                                var deployDevices = dict.GetArray(CommonKeys.DeviceIds);
                                // The id array is read before queuing, so the background job works
                                // on the ids from this message.
                                ThreadManager.Shares.Add("biz_transfer_data",
                                    () => HandleBizDeviceBinding(deployDevices, false, type), null);
                            }
                            break;
                        case AirMqtt.Types.BizDevicebingding: //biz_device_binding
                            if (m_rsUser.HasLoadDevices == true)
                            {
                                // Binding changes are handled right away on the calling thread
                                // rather than queued.
                                HandleBizDeviceBinding(dict.GetArray(CommonKeys.DeviceIds), false);
                            }
                            break;
                        case AirMqtt.Types.BizTransferdata: // biz_transfer_data
                        case "biz_device_move_junk":
                        case "biz_device_move_box":
                            if (m_rsUser.HasLoadDevices == true)
                            {
                                // Transfer, junk and box moves share one queue key. Clusters are
                                // reloaded before the binding refresh runs with no id list.
                                ThreadManager.Shares.Add("biz_transfer_data", () =>
                                {
                                    AirRSUser.Shares.ReloadClusters(true);
                                    HandleBizDeviceBinding(null, false, type);
                                }, null);
                            }
                            break;
                    }
                }
            }
        }
    }
}
