using quameVik.Cast;
using quameVik.CoreFoundation;
using System;
using System.Collections.Generic;

namespace quameVik.Android
{
    /// <summary>
    /// 已连接的设备
    /// 通过ws连接进来的设备按唯一ID保存，也可按cast_key查找
    /// </summary>
    public class MyDevice
    {
        //通过ws连接进来时保存的设备信息
        static object mLocker = new object();
        static skDevice mDev = new skDevice();
        static Dictionary<string, skDevice> dict_connected_device = new Dictionary<string, skDevice>(); 
        public static skDevice Get(string uniqueId, skDevice dev = null,bool isRemove = false,string devJson = "")
        {
            skDevice retDev = null;
            lock (mLocker)
            {
                if (isRemove)
                {
                    if (!string.IsNullOrEmpty(uniqueId) && dict_connected_device.ContainsKey(uniqueId))
                    {
                        dict_connected_device.Remove(uniqueId);
                    }
                    else if (dev != null) {
                        foreach (var item in dict_connected_device) {
                            if (item.Value == dev) {
                                dict_connected_device.Remove(item.Key);
                                break;
                            }
                        }
                    }
                }
                else {
                    if (dict_connected_device.ContainsKey(uniqueId))
                    {
                        retDev = dict_connected_device[uniqueId];
                        if (retDev != dev && !string.IsNullOrEmpty(devJson))
                        {
                            retDev = MyJson.DeserializeFromJsonString(devJson, retDev);
                        }
                    }
                    else {
                        if (dev == null)
                        {
                            dev = new skDevice();
                            dev.unique_id = uniqueId;
                        }
                        dict_connected_device[uniqueId] = dev;
                        retDev = dev;
                    }
                }
            }          
            return retDev;
        }


        public static skDevice GetByKey(string rsKey)
        {
            skDevice retDev = null;
            try{
                foreach (var dev in dict_connected_device.Values)
                {
                    if (dev.cast_key == rsKey)
                    {
                        retDev = dev;
                        break;
                    }
                }
                if (retDev == null)
                {
                    retDev = mDev;
                }
            }
            catch (Exception e){
                Common.LogException(e, "GetByKey");
            }
            return retDev;
        }

        public static void Remove(string peerName)
        {
            Get(peerName, null,true);
        }

        public static void Remove(skDevice dev)
        {
            Get(dev.unique_id, dev, true);
        }

        //通过websocket连上来设备，想要操控，那需要允许控制权限，和设备VIP
        public static bool CheckCanControl(skDevice dev)
        {
            bool ret = false;
            try
            {
                if (dev.user_info != null){
                    //如果获取过用户信息
                    if (dev.user_info.isvip >= 1 && (dev.user_info.feature_type & (skFeatureType.Control)) == skFeatureType.Control)
                    {
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "CheckCanControl");
            }
            //返回最终控制器结果
            return ret;
        }



        public static bool SendPingToApp(string ipAddress,string port){
            bool ret = false;
            try
            {
                skPingInfo obj = ServerTool.GetDataByType<skPingInfo>(
                    string.Format(AirSetting.UrlCheckApp, ipAddress,port)
                    );
                if (obj != null && obj.port > 0)
                {
                    ret = true;
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "SendPingToApp");
            }
            return ret;
        }
    }
}
