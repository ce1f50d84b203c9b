namespace GarroVik
{
    public enum AirErrorCode
    {
        /// <summary>
        /// Success is 1 and None is 0; every failure code is negative.
        /// </summary>
        None=0x00,
        Success=0x01,       // 操作成功
        UiKnockout=-10210000, //ui端被踢下线

        /// <summary>
        /// 各种登录错误
        /// </summary>
        Signin = -1100000,

        /// <summary>
        /// 用户名密码错误
        /// </summary>
        UserNameOrPwdError = Signin - 20001,

        /// <summary>
        /// 登录错误
        /// </summary>
        SignInOtherException = Signin - 20002,

        /// <summary>
        /// 帐号不匹配
        /// </summary>
        UserAccountDoesNotMatch = Signin - 20003,

        /// <summary>
        /// 获取session 错误
        /// </summary>
        GetSession = Signin - 20004,

        /// <summary>
        /// 远控席位数超出
        /// </summary>
        RSSeatsBeyond = Signin - 20005,


        /// <summary>
        /// 收到错误进行消息
        /// </summary>
        RecvWrongPushMsg = -1210001,

        /// <summary>
        /// 获取长连接数据错误
        /// </summary>
        GetPushAddress = -1210002,

        /// <summary>
        /// 进行长连接失败
        /// </summary>
        ConnectPushSocket = -1210003,

        /// <summary>
        /// 长连接未进行Login时关闭
        /// </summary>
        PushSocketClosedOnLogin = -1210004,

        /// <summary>
        /// 长连接重连时关闭
        /// </summary>
        PushSocketClosedOnReconnect = -1210005,

        /// <summary>
        /// Common_Lgoin_Error sits between the Signin base (-1100000) and the push codes (-1210001
        /// onward), outside the Signin - 2000x range.
        /// </summary>
        Common_Lgoin_Error = -1130000,
        UnSet = -9999999
    }
}
