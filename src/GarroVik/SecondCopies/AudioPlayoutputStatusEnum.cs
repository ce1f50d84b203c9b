/*
 * Audio output results: negative codes mark refusals, and PermissionDenied, Permissioned and Close
 * take the powers of two 2, 4 and 8.
 */
namespace GarroVik
{
    public enum AudioPlayoutputStatusEnum
    {
        DisablePolicy = -5, //Policy禁止APP权限(麦克风权限)
        RemoteAccessDenied = -4,//service端开启关闭服务返回
        Failure = 0,
        Success = 1,
        PermissionDenied = 2, //授权失败
        Permissioned = 4, //授权
        Close = 8, //手动关闭
    }

}
