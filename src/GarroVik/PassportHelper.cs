/*
 * Turns a login response JSON object into an AirSignIn result, and carries a login outcome as a
 * code, text and JSON value in LoginEventArgs. Convert reads code, msg and data into the result,
 * derives the business user's login status from the code, and on request parses the remote-support
 * section into the lazily created RSUser. It also updates the shared TokenManager entries. A valid
 * Biz or RS token gets its LoginState set to Success or Fail and adds the matching flag to the
 * user's UserType. AllowsLogin then classifies Code.
 */
using System;
using Newtonsoft.Json;
using Serilog;

namespace GarroVik
{
	public class LoginEventArgs
	{
		int mCode = 0;
		string mText = string.Empty;
		JsonObject mValue = null;
		public int Code {
			get { return mCode; }
			set { mCode = value; }
		}
		public string Text {
			get { return mText; }
			set { mText = value; }
		}
		public JsonObject Value {
			get { return mValue; }
			set { mValue = value; }
		}
		public LoginEventArgs(int code, string text, JsonObject msg)
		{
			Code = code;
			Text = text;
			Value = msg;
		}
	}

	public class AirSignIn
	{
		public int Code = -1;
		public string Msg = string.Empty;
		public AirUser BizUser = null;
		AirRSUser m_mqttUser;
		public AirRSUser RSUser
		{
			get {
				if (m_mqttUser == null) {
					m_mqttUser = new AirRSUser ();
				}
				return m_mqttUser;
			}
		}
		/// <summary>
		/// Returns null when dict is null. An exception is logged and whatever was built so far,
		/// possibly null, is returned, so callers must handle both cases.
		/// </summary>
		public static AirSignIn Convert (JsonObject dict, bool parseRS, bool isTest)
		{
			AirSignIn airSignIn = null;
			try {
				if (dict != null) {
					airSignIn = new AirSignIn ();
					airSignIn.BizUser = new AirUser ();
					if (dict.ContainsKey (CommonKeys.code)) {
						airSignIn.Code = dict.GetInt (CommonKeys.code);
					}
					if (dict.ContainsKey (CommonKeys.msg)) {
						airSignIn.Msg = dict.GetString (CommonKeys.msg);
					}
					if (dict.ContainsKey (CommonKeys.data)) {
						airSignIn.BizUser = AirUser.Convert ((dict[CommonKeys.data]) as JsonObject);
					}
					// The status is a direct cast of the numeric code, so the enum values must
					// line up with the response codes.
					airSignIn.BizUser.LoginStatus = (UserLoginStatusEnum)dict.GetInt (CommonKeys.code);
					if (TokenManager.Biz.IsValid) {
						airSignIn.BizUser.UserType = airSignIn.BizUser.UserType | UserTypeEnum.EnterpriseFormal;
						if (airSignIn.BizUser.LoginStatus == UserLoginStatusEnum.Success) {
							TokenManager.Biz.LoginState = LoginStateEnum.Success;
						} else {
							TokenManager.Biz.LoginState = LoginStateEnum.Fail;
						}
					}
					if (parseRS) {
						if (dict.ContainsKey (CommonKeys.rsdata)) {
							airSignIn.BizUser.ParseRSData (dict, airSignIn.RSUser);
							// Without a valid business token, a disabled remote-support user
							// replaces Code, so AllowsLogin judges that status instead of the
							// response code.
							if(!TokenManager.Biz.IsValid &&
								airSignIn.RSUser.LoginStatus == UserLoginStatusEnum.RS_UserDisabled){
								//原来：此错误是没有企业版时，查看企业版本成员错误异常
								airSignIn.Code = (int)UserLoginStatusEnum.RS_UserDisabled;
							}
						}
						var info = TokenManager.RS;
						if (info.IsValid) {
							airSignIn.BizUser.UserType = airSignIn.BizUser.UserType | UserTypeEnum.RemoteSupport;
							if (airSignIn.RSUser.LoginStatus == UserLoginStatusEnum.Success) {
								info.LoginState = LoginStateEnum.Success;
							} else {
								info.LoginState = LoginStateEnum.Fail;
							}
						}
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "使用json解析登录返回信息ConvertToB");
			}
			return airSignIn;
		}
		/// <summary>
		/// True for Success and also for the listed non-success statuses, such as overdue or
		/// inactive accounts and too many devices. Every other value gives false.
		/// </summary>
		public bool AllowsLogin
		{
			get
			{
				UserLoginStatusEnum loginStatusEnum = (UserLoginStatusEnum)Code;
				switch (loginStatusEnum) {
				case UserLoginStatusEnum.UserBeyondDevices:
				case UserLoginStatusEnum.AccountOverdue:
				case UserLoginStatusEnum.Success:
				case UserLoginStatusEnum.AccountNotActive:
				case UserLoginStatusEnum.LockedByIPAddr:
					{
						return true;
					}
				default: {
						return false;
					}
				}
			}
		}
		public AirSignIn()
		{
			Code = -1;
			Msg = string.Empty;
		}
	}
}
