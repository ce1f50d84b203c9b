namespace GarroVik
{
    /// <summary>
    /// Codes of a token-refresh reply. 1 is success, as in every reply; 40001 and 40008 are the
    /// token-error and account-missing codes (CommonError) whose handling these share. The two
    /// device codes are not known from this source; they hold numbers no reply carries, so their
    /// case is never taken.
    /// </summary>
    public static class AirCommonReturnCode
    {
        public const int Success = 1;

        public const int AccessDenied = CommonError.JTokenError;

        public const int AccountNotExist = CommonError.RSAccountNotExist;

        public const int DeviceIDNotExsist = int.MinValue;

        public const int UserDeviceNotExists = int.MinValue + 1;
    }
}
