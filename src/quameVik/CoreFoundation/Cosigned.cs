/*
 * Holds one entry's active flag, text and type; IsActive stays false unless a parser sets it.
 */
namespace quameVik.CoreFoundation
{
    public class Cosigned
    {
        public Cosigned()
        {
            AccountOrSign = "";
            AccountOrSignType = AccountOrSignType.Other;
        }

        // 是否激活(禁用)
        public bool IsActive;
        // 账号或签名或区号
        public string AccountOrSign;
        // 类型
        public AccountOrSignType AccountOrSignType;

    }
}
