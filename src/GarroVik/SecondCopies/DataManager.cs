/*
 * Defines integer-coded enums for account type, platform role, login result and per-account access
 * rights. Every member has an explicit value, so a stored or exchanged code must match the number,
 * not the member's position.
 */
namespace GarroVik
{
    /// <summary>
    /// The values 1, 2 and 4 are separate bits, so an OR such as 1|4 = 5 differs from every single
    /// member. No [Flags] attribute is declared, so ToString of 5 prints the number.
    /// </summary>
    public enum UserTypeEnum : int
    {
        None = 0,
        EnterpriseTrial = 1,
        EnterpriseFormal = 2,
        RemoteSupport = 4,    
    }

    //平台角色权限
    public enum UserRoleTypeEnum : int
    {
        None = 0,
        PrimaryAccount = 1, //主账户管理员
        Administrator = 2, //管理员
        OrdinaryUser = 3, //普通用户
        ObserverUser = 4, //观察者账户
    }

    /// <summary>
    /// Only Success and the client codes from 40001 up are positive. A test like value &gt; 0 would
    /// therefore treat 40001 as success.
    /// </summary>
    public enum UserLoginStatusEnum : int
    {
        None = 0,
        Success = 1,
        ParameterError = -1,    
        LoginAccountDoesnotExist = -2,
        LoginCreateTokenFail = -3,
        LoginTokenInvalid = -4,
        LoginFailedCountNimiety = -5,
        LoginMaintenance = -6,
        LoginVersionIsLow = -7,     
        UnsupportTwoStepAuth = -8,

        IsNotEnterpriseAccount = -14, //企业号不存在
        AccountOverdue = -15, //账号过期

        Observerexpired = -36, //监控账户到期
        Observerunavailable = -37, //监控账户不可用

        NeedTwoStepValid = -39, //登陆失败/需要进行二步认证
        ValidateCodeFail = -41, //短信认证码/邮箱认证码错误

        InvalidStandbyCode = -45, //无效的待机退出密码
        NeedInputCodeValid = -46, //需要输入短信/邮箱认证码进行认证
        DisableCommonUser = -47, //企业管理员禁止了普通用户手机端/桌面端登录
        DisableAdminUser = -48, //企业管理员禁止了所有用户手机端/桌面端登陆
        UserBeyondDevices = -49, //用户登陆的设备已经超出了系统的设定

        //自定义客户端错误吗
        JTokenError = 40001,
        JTokenOverdue = 40002,

        RS_AccountNotExist = 40008,

        RS_UserDisabled = -247, //用户帐号被禁用, validate_result 返回该值
        RS_OtherError = -996, //其他未知错误
        RS_SeatsBeyond = -997, //坐席超出可用数
        RS_ChannelTakeup = -998, //坐席号被占用

        LoginFailed = -999, //登陆失败
        ServicesError = -99999
    }

    //用户账号的访问权限
    public enum UserRoleAuthorizeEnum : int
    {
        None = 0,
        Camera = 1,
        File = 2,
        AirMirror = 4,
        VirtualDisplay = 8,
        GoHomepage = 16,
        /// <summary>
        /// 31 is 1|2|4|8|16, the OR of every single right, so (All &amp; File) == File holds for
        /// each right. A right with value 32 would need All raised to 63.
        /// </summary>
        All = 31,
    }
}
