namespace GarroVik
{
    /// <summary>
    /// Unknow is -1 and None is 0. Later members count up implicitly, so Ok is 1 and
    /// GetServerConfigFail is 16.
    /// </summary>
    public enum CameraResultEnum
    {
        Unknow = -1,
        None,//nothing
        Ok, //success
        Connecting, //连接中,
        StopCamera,//关闭camera
        RecvImage,//已经可以建立连接,image
        CameraFail,//摄像头相关故障
        InitCameraFail,//设备初始化失败
        CameraDestroyed,//摄像头关闭
        UnPermission,//授权问题,AndroidManifest.xml未声明
        ServiceExists, //已经开辟了一个Service,并且正在使用
        WebsocketConnectFailed, //连接服务器失败
        CantRecvImage,//无法获取
        NoRemoteAccess,
        UseByOtherClient,//正在被别的Client占用
        NotCamera,//设备没有摄像头
        CameraDisable,
        GetServerConfigFail,
    }
}
