namespace GarroVik
{
    //限制大小：501
    //数据量：502
    //账户界面：503
    //视频备份：507
    public enum AirPayFromType
    {
        SingleFileOverSize = 501,//单文件数量超过限制
        DataFlowNotEnough = 502,//流量不足
        UpgradeInUserCenter = 503,//个人中心升级
        RenewInUserCenter = 504,//个人中心续费
        TransferFolder = 505,//文件访问权限超过30条
        SNSPage = 506,//多媒体入口支付
        VideoBackup = 507,
        RemoteCamera = 508,//互传AR
        AccountExpired = 509,//到期
        Biz_Pay = 5003,//企业版支付
        RS_Pay = 5005,//RS支付
    }
}
