namespace GarroVik
{
    /// <summary>
    /// Expiry statuses of a signed-in user. The server's codes for them are not in this source
    /// (UserLoginStatusEnum has none of them): each is null, so no login status equals it.
    /// </summary>
    public static class LoginStatus
    {
        public static readonly UserLoginStatusEnum? ExpireLongTime;

        public static readonly UserLoginStatusEnum? ExpireShortTime;

        public static readonly UserLoginStatusEnum? D2d_Expire;

        public static readonly UserLoginStatusEnum? D2d_ExpireActivelyUnbound;
    }
}
