namespace GarroVik
{
    /// <summary>
    /// None is 0 and the default; Success is the only positive code below the token codes.
    /// </summary>
    public enum UserLoginStatusEnum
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
        IsNotEnterpriseAccount = -14,
        AccountOverdue = -15,
        Observerexpired = -36,
        Observerunavailable = -37,
        NeedTwoStepValid = -39,
        ValidateCodeFail = -41,
        InvalidStandbyCode = -45,
        NeedInputCodeValid = -46,
        DisableCommonUser = -47,
        DisableAdminUser = -48,
        UserBeyondDevices = -49,
        /// <summary>
        /// 0x9C41, 0x9C42 and 0x9C48 are 40001, 40002 and 40008, the only positive failure codes.
        /// </summary>
        JTokenError = 0x9C41,
        JTokenOverdue = 0x9C42,
        RS_AccountNotExist = 0x9C48,
        RS_UserDisabled = -247,
        /// <summary>
        /// Codes are explicit and sparse, so a cast of an unlisted number yields an unnamed value.
        /// </summary>
        RS_OtherError = -996,
        RS_SeatsBeyond = -997,
        RS_ChannelTakeup = -998,
        LoginFailed = -999,
        ServicesError = -99999,
        /// <summary>
        /// Statuses the code tests for whose server codes are not in this source: each has a
        /// value below ServicesError that no reply carries, so no status read from a reply equals
        /// it (as GarroVik.LoginStatus does for the expiry statuses).
        /// </summary>
        AccountNotActive = -100001,
        LockedByIPAddr = -100002,
        Freeze = -100003,
        NO_ROLE = -100004,
        PublicNetBizDeploy = -100005,
        DATA_CONNECTTIMEOUT = -100006
    }
}
