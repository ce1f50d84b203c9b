/*
 * Outcomes of linking to a device: Success is 1, None is 0, and most failure codes count down from
 * -1340001 to -1340020. Two members stand apart at -1341000 and -1342000, so a range test on
 * -13400xx alone would miss them.
 */
using System;

namespace GarroVik
{
    public enum LinkDeviceStateEnum
    {
        None = 0,
        Success = 1, //0成功

        // 问题归类，数据地址，无网络
        Unknow = -1340000,
        ConnectToDataAddressFailed = -1340001,
        NotMatch = -1340002, 
        NotCheckLogin = -1340003, 
        UsedByAnother = -1340004, 

        //数据问题
        NoDataAddress = -1341000,
        ParseDataAddressFailed = -1340006,

        //首次10s比特数据地址
        GetBitDataAddressFail = -1342000,
        UserRejectAuth = -1340008,//被拒绝
        PingLanSucc = -1340009,//Ping到局域网
         
        Exception = -1340010,
        ConnectTakeup = -1340011, //被占用
        ConnectTimeout = -1340012,

        UserAuthorizeTimeout = -1340013, //授权超时

        AddonNotDownload = -1340014,//AR插件没有下载
        AddonNotOpen = -1340015,//AR插件没有开启

        NoScreenPermission = -1340016, //没有屏幕权限
        ScreenIsLocked = -1340017, //屏幕锁定了

        ForbidExternalAccess = -1340018,//禁止外部访问，提示客户加对应的ip

        AddonVersioinIsLower = -1340019, //AR插件版本比较低

        NoFloatLayerPermission = -1340020, //悬浮窗权限问题
    }
}
