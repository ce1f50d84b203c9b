namespace GarroVik
{
    public enum PhoneVerifyEnum
    {
        /// <summary>
        /// The values 1 to 4 escalate in strictness, with Blacklist at 4.
        /// </summary>
        None = 0,
        Accept = 1, // 不需验证接受
        NeedVerify = 2,//需要验证
        MustVerify = 3,//必须验证
        Blacklist = 4,//进入黑名单

    }
}
