/*
 * Turns a sign-in response JSON object into an AirSignIn holding the result code, the message and
 * the parsed AirUser, and records the outcome in the shared TokenManager login states. Convert
 * first handles the main account part. It marks the user as enterprise when the Biz token is valid
 * and maps the login status to Biz.LoginState. With isRS set, it then merges the Remote Support
 * part, flags the user for Remote Support and maps RS_LoginStatus to the RS token's state.
 * AllowLogin then reads Code to decide whether sign-in may proceed.
 */
using System;
using System.Text;

namespace GarroVik
{
    public class AirSignIn
    {
        /// <summary>
        /// Stays -1 when the response has no code key.
        /// </summary>
        public int Code = -1;
        public string Msg = string.Empty;
        public AirUser User;

        public static AirSignIn Convert(JsonObject dict, bool isRS)
        {
            AirSignIn item = null;

            try
            {
                // A null dict gives null, not an empty result.
                if (dict == null)
                    return item;

                item = new AirSignIn();
                if (dict.ContainsKey("code"))
                    item.Code = dict.GetInt("code");
                if (dict.ContainsKey("msg"))
                    item.Msg = dict.GetString("msg", false);

                if (dict.ContainsKey("data"))
                {
                    item.User = AirUser.Convert(dict["data"] as JsonObject);
                    // The top-level code also serves as the user's login status, read as a
                    // UserLoginStatusEnum value.
                    item.User.LoginStatus = (UserLoginStatusEnum)dict.GetInt("code");
                }

                if (item.User != null && TokenManager.Biz.IsValid)
                    item.User.UserType |= UserTypeEnum.EnterpriseFormal;

                // This must come after the assignment above, which supplies the LoginStatus read
                // here. Four blocking statuses map to Skip, Success maps to Success, and every
                // other status maps to Fail.
                if (TokenManager.Biz.IsValid && item.User != null)
                {
                    UserLoginStatusEnum loginStatus = item.User.LoginStatus;
                    if (loginStatus == UserLoginStatusEnum.AccountOverdue
                        || loginStatus == UserLoginStatusEnum.DisableAdminUser
                        || loginStatus == UserLoginStatusEnum.DisableCommonUser
                        || loginStatus == UserLoginStatusEnum.UserBeyondDevices)
                        TokenManager.Biz.LoginState = LoginStateEnum.Skip;
                    else if (loginStatus == UserLoginStatusEnum.Success)
                        TokenManager.Biz.LoginState = LoginStateEnum.Success;
                    else
                        TokenManager.Biz.LoginState = LoginStateEnum.Fail;
                }

                if (isRS)
                {
                    if (dict.ContainsKey("rs_data"))
                    {
                        // A response with RS data but no data key still gets a user object to hold
                        // the RS fields.
                        if (item.User == null)
                            item.User = new AirUser();
                        item.User.ParseRS(dict);

                        if (!TokenManager.Biz.IsValid && item.User.RS_LoginStatus == UserLoginStatusEnum.RS_UserDisabled)
                            item.Code = -247;       // 只有Remote Support登录，并且登录账号封禁
                    }

                    if (item.User != null && TokenManager.RS.IsValid)
                        item.User.UserType |= UserTypeEnum.RemoteSupport;

                    // Same three-way mapping as for Biz, applied to the RS token, which has its
                    // own pair of Skip statuses.
                    TokenInfo rsInfo = TokenManager.RS;
                    if (rsInfo.IsValid && item.User != null)
                    {
                        if (item.User.RS_LoginStatus == UserLoginStatusEnum.AccountOverdue
                            || item.User.RS_LoginStatus == UserLoginStatusEnum.RS_AccountNotExist)
                            rsInfo.LoginState = LoginStateEnum.Skip;
                        else if (item.User.RS_LoginStatus == UserLoginStatusEnum.Success)
                            rsInfo.LoginState = LoginStateEnum.Success;
                        else
                            rsInfo.LoginState = LoginStateEnum.Fail;
                    }

                    if (dict.ContainsKey("avatar_data") && item.User != null)
                        item.User.DownPersonImage(dict.GetObject("avatar_data"));
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and the partly filled item is returned, so a caller can
                // receive a Code with no User.
                Log.Warning(e, "AirSignIn.Convert");
            }
            return item;
        }

        public bool AllowLogin
        {
            get
            {
                // The range check depends on the numeric order of the enum: every status from
                // UserTypeHigher to CurrentUserTypeLower inclusive is accepted.
                UserLoginStatusEnum logincode = (UserLoginStatusEnum)this.Code;
                if ((logincode == UserLoginStatusEnum.FreeUser) //账户过期-免费用户
                    || (logincode >= UserLoginStatusEnum.UserTypeHigher && logincode <= UserLoginStatusEnum.CurrentUserTypeLower) //其他账户过期
                    || (logincode == UserLoginStatusEnum.AccountOverdue) //维持原有账户过期
                    || (logincode == UserLoginStatusEnum.Success)//正常
                    )
                {
                    return true;
                }
                return false;
            }
        }
    }
}
