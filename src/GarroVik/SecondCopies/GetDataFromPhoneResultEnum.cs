/*
 * Results of reading data from a phone: 1 is success and 0 is none. Failures count down from -1001
 * to -1014, one code per cause, including several Android permission cases.
 */
namespace GarroVik
{
    public enum GetDataFromPhoneResultEnum
    {
        //通用
        Ok = 1, //成功
        None = 0,
        Unknow = -1001, //未知
        LinkDeviceFail = -1002, //关联失败
        DataFlowInsufficient = -1003, //流量不足
        Offline = -1004, //设备离线
        Timeout = -1005, //访问超时
        ForbiddenError = -1006, //访问被设备拒绝
        PingError = -1007, //Ping失败
        NoPermission = -1008, //没有权限
        DataIsEmpty = -1009,//数据为空
        NetWorkDisconnection = -1010, //网络断开
        NoPermissionForAndroid11Over = -1011,
        NoPermissionForAndroidData13 = -1012,
        NoPermissionForAndroidData11 = -1013,
        NoPermissionForAndroidOBB11 = -1014,
    }
}
