/*
 * Kinds of second-step login check, with explicit codes; the default 0 is the e-mail code.
 */
namespace GarroVik
{
    public enum LoginValidTypeEnum
    {
        VerificationCode = 0, //邮件验证码
        AlternateSecurityCode = 1, //备用验证码
    }
}
