/*
 * Login outcome codes 0 to 3; None is 0 and the default.
 */
namespace GarroVik
{
    public enum LoginStateEnum
    {
        None = 0,
        Success = 1,
        Skip = 2, //跳过验证
        Fail = 3, //登录失败
    }
}
