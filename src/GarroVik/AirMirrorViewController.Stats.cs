using System;
using AppKit;
using CoreGraphics;
using Foundation;
using AVFoundation;
using SeldeVia;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Serilog;

namespace GarroVik
{
    public partial class AirMirrorViewController : NSViewController
    {
        public enum AirMirrorDisplayImageTypeEnum : int
        {
            Suitable = 0,
            Customized = 1
        }

#if false // second copy of AirMirrorTipActionCodeEnum (None, Action), the fuller one is built from AirMirrorViewController.InputAndScreenshots.cs
        private enum AirMirrorTipActionCodeEnum : int
        {
            None = 0,
            Action = 1
        }
#endif

        /// <summary>
        /// Builds one JSON record for a screen-mirroring session outcome and queues it for the
        /// statistics service. spend_time is in seconds and defaults to 0. Any exception is logged
        /// as a warning, so the caller never sees a failure and the record may not be queued.
        /// </summary>
        private void sendVDSStat(MCSErrorEnum errorCode, double spend_time = 0)
        {
            try
            {
                var connectStatus = Device.LinkStatText;

                // Only RecvImage counts as success ("1"); every other step code is a failure ("0")
                // unless the range check below turns it into "2".
                var status = errorCode == MCSErrorEnum.RecvImage ? "1" : "0";
                int code = (int)errorCode;
                // Step codes from -1430105 to -1430100 inclusive are reported as status "2"
                // instead of "0"; RecvImage cannot reach "2" unless its value falls in that range.
                if (code >= -1430105 && code <= -1430100)
                {
                    status = "2";
                }

                JObject tmpObj = new JObject();
                // An invalid socket instance yields an empty account id; a null User yields a null
                // value.
                tmpObj.Add("account_id", ObjectExtension.Invalid(AirSocket.ShareInstance) ? "" : AirSocket.ShareInstance.User?.AccountId);
                tmpObj.Add("local_ip", Common.GetIPAddress()); //本地IP
                tmpObj.Add("device_type", this.Device.IsRemoteSupport ? AirHelper.RS_Device_Type : AirHelper.Biz_Device_Type); //终端类型
                tmpObj.Add("step_code", (int)errorCode); //步骤值
                tmpObj.Add("err_desc", errorCode.ToString()); //状态码描述
                tmpObj.Add("pc_os_version", Common.GetOSVersion()); // pc的操作系统版本
                tmpObj.Add("pc_app_version", Common.GetSoftVersion(true));
                tmpObj.Add("is_remote", this.Device.Status == AirDeviceStatus.Wan ? "1" : "0"); //0 局域网 1 远程
                tmpObj.Add("unique_id", AirCommon.GetMacAddress());
                tmpObj.Add("phone_model", this.Device.Model); //手机型号
                tmpObj.Add("phone_device_id", this.Device.DeviceID); //手机系统唯一id
                tmpObj.Add("phone_os_version", this.Device.SDKApiLevel); //手机系统版本
                tmpObj.Add("phone_app_version", this.Device.AppVersion);
                tmpObj.Add("event_time", DateTimeHelper.CurrentUnixSeconds); //事件时间
                tmpObj.Add("status", status); //1成功  0失败  2错误
                tmpObj.Add("spend_time", spend_time); //花费时间，单位秒
                tmpObj.Add("connect_result", connectStatus); //连接结果
                tmpObj.Add("is_accessibity_airmirror", this.Device.AirMirror.IsAccessibilityOn ? 1 : 0); // 是否开启辅助功能

                // Failed steps are logged back to the device only for non remote-support devices;
                // the statistic below is queued either way.
                if (errorCode != MCSErrorEnum.RecvImage && !this.Device.IsRemoteSupport)
                {
                    Device.AirMirror.SendStreamingLog(0, (int)errorCode, errorCode.ToString());
                }

                AirDataCollector.ShareInstance.AddTask(
                    AirDataCollector.ShareInstance.SendAirMirrorScreenshotStat, tmpObj.ToString(Formatting.None));
            }
            catch (Exception exc)
            {
                Log.Warning(exc, "setAirMirrorScreenshotStat");
            }
        }

        
        /// <summary>
        /// Camera counterpart of sendVDSStat. It always reports the Biz device type, has only
        /// statuses "1" and "0", and adds no accessibility field.
        /// </summary>
        private void sendCameraStat(MCSErrorEnum errorCode, double spend_time = 0)
        {
            try
            {
                var connectStatus = Device.LinkStatText;

                JObject tmpObj = new JObject();
                tmpObj.Add("account_id", ObjectExtension.Invalid(AirSocket.ShareInstance) ? "" : AirSocket.ShareInstance.User?.AccountId);
                tmpObj.Add("local_ip", Common.GetIPAddress()); //本地IP
                tmpObj.Add("device_type", AirHelper.Biz_Device_Type); //终端类型
                tmpObj.Add("step_code", (int)errorCode); //步骤值
                tmpObj.Add("err_desc", errorCode.ToString()); //状态码描述
                tmpObj.Add("pc_os_version", Common.GetOSVersion()); // pc的操作系统版本
                tmpObj.Add("pc_app_version", Common.GetSoftVersion(true));
                tmpObj.Add("is_remote", this.Device.Status == AirDeviceStatus.Wan ? "1" : "0"); //0 局域网 1 远程
                tmpObj.Add("unique_id", AirCommon.GetMacAddress());
                tmpObj.Add("phone_model", this.Device.Model); //手机型号
                tmpObj.Add("phone_device_id", this.Device.DeviceID); //手机系统唯一id
                tmpObj.Add("phone_os_version", this.Device.SDKApiLevel); //手机系统版本
                tmpObj.Add("phone_app_version", this.Device.AppVersion);
                tmpObj.Add("event_time", DateTimeHelper.CurrentUnixSeconds); //事件时间
                tmpObj.Add("status", errorCode == MCSErrorEnum.RecvImage ? "1" : "0"); //1成功  0失败
                tmpObj.Add("spend_time", spend_time); //花费时间，单位秒
                tmpObj.Add("connect_result", connectStatus); //连接结果

                // Unlike the mirroring path, every failed camera step is logged to the device,
                // whatever the device type.
                if (errorCode != MCSErrorEnum.RecvImage)
                {
                    Device.AirMirror.SendStreamingLog(0, (int)errorCode, errorCode.ToString());
                }
                AirDataCollector.ShareInstance.AddTask(
                    AirDataCollector.ShareInstance.SendAirMirrorCamera, tmpObj.ToString(Formatting.None));
            }
            catch (Exception exc)
            {
                Log.Warning(exc, "setAirMirrorScreenshotStat");
            }
        }
    }
}
