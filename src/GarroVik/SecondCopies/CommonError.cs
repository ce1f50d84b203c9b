/*
 * Server error codes as int constants: 40001 to 40004 cover JToken failures, 40008 a missing RS
 * account, and the negative codes a service error and an overdue account.
 */
namespace GarroVik
{
    public static class CommonError
    {
        public const int JToken_Error = 40001;
        public const int JToken_Invalidate = 40002;
        public const int JToken_Refresh_Error = 40003;
        public const int JToken_Refresh_Invalidate = 40004;

        //续订被动退出
        public const int RSAccountNotExist = 40008;

        public const int ParameterError = 10001;
        public const int ServiceError = -99999;
        public const int AccountOverdue = -15;
    }
}
