/*
 * Holds one login mode's access and refresh tokens, their lifetimes and the time they were issued.
 * Parse fills the fields from a server reply and stamps the current Unix time, and Clear puts the
 * defaults back. The mode type chooses the refresh URL and the device type. JObject gives a JSON
 * snapshot of the tokens, and IsValid requires both tokens to be non-empty.
 */
using System;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public class TokenInfo
	{
		/// <summary>
		/// These defaults, 7200 and 3600*24*7 = 604800, are the same values Clear restores.
		/// </summary>
		public long TokenExpired { get; set; } = 7200;

		public long RefreshTokenExpired { get; set; } = 3600 * 24 * 7;

		public string Mode_Type { get; set; }

		public string Token { get; set; }

		public LoginStateEnum LoginState { get; set; }

		public string RefreshToken { get; set; }

		public long LastTokenTime { get; set; }

		public long LastRefreshTime { get; set; }

		public bool NeedVerify2fa { get; set; }

		public string DeviceID { get; set; }

		public object Locker = new object ();

		public TokenInfo (string mode_Type)
		{
			this.Mode_Type = mode_Type;
			this.Token = "";
			this.RefreshToken = "";
		}

		/// <summary>
		/// Includes only the tokens, mode, lifetimes and LastTokenTime; LoginState,
		/// LastRefreshTime, NeedVerify2fa and DeviceID are left out.
		/// </summary>
		public JObject JObject 
		{
			get {
				JObject jObj = new JObject ();
				jObj.Add ("Token", this.Token);
				jObj.Add ("RefreshToken", this.RefreshToken);
				jObj.Add ("Mode_Type", this.Mode_Type);
				jObj.Add ("TokenExpired", this.TokenExpired);
				jObj.Add ("RefreshTokenExpired", this.RefreshTokenExpired);
				jObj.Add ("LastTokenTime", this.LastTokenTime);
				return jObj;
			}
		}

		/// <summary>
		/// Any mode other than the Biz or RS mode gets an empty string.
		/// </summary>
		public string RereshTokenUrl {
			get {
				if (this.Mode_Type.Compare (AirHelper.Biz_Mode_Type))
					return AirSetting.UrlOfRefreshUToken;
				else if (this.Mode_Type.Compare (AirHelper.RS_Mode_Type))
					return AirRSUrls.UrlRefreshRSToken;
				return "";
			}
		}

		public string Device_Type {
			get {
				if (this.Mode_Type.Compare (AirHelper.Biz_Mode_Type))
					return AirHelper.Biz_Device_Type;
				else if (this.Mode_Type.Compare (AirHelper.RS_Mode_Type))
					return AirHelper.RS_Device_Type;
				return "";
			}
		}

		/// <summary>
		/// Keys missing from dict leave their fields unchanged. If reading a key throws, the keys
		/// after it and both time stamps are skipped, and only a warning is logged.
		/// </summary>
		public void Parse (JsonObject dict)
		{
			try {
				if (dict.ContainsKey ("utoken")) {
					this.Token = dict.GetString ("utoken");
				}

				if (dict.ContainsKey ("utoken_expired")) {
					this.TokenExpired = dict.GetLong ("utoken_expired");
				}

				if (dict.ContainsKey ("urefresh_token")) {
					this.RefreshToken = dict.GetString ("urefresh_token");
				}

				if (dict.ContainsKey ("urefresh_token_expired")) {
					this.RefreshTokenExpired = dict.GetLong ("urefresh_token_expired");
				}

				if (dict.ContainsKey ("need_verify_2fa")) {
					this.NeedVerify2fa = dict.GetBool ("need_verify_2fa");
				}

				if (dict.ContainsKey ("device_id")) {
					this.DeviceID = dict.GetString ("device_id");
				}

				this.LastTokenTime = DateTimeHelper.CurrentUnixSeconds;
				this.LastRefreshTime = DateTimeHelper.CurrentUnixSeconds;
			} catch (Exception ex) {
				Log.Warning (ex, "TokenInfo.Parse");
			}
		}

		/// <summary>
		/// Mode_Type, DeviceID and LastRefreshTime are left as they are.
		/// </summary>
		public void Clear ()
		{
			this.Token = "";
			this.RefreshToken = "";
			this.NeedVerify2fa = false;
			this.TokenExpired = 7200;
			this.RefreshTokenExpired = 3600 * 24 * 7;
			this.LastTokenTime = 0;
			this.LoginState = LoginStateEnum.None;
		}

		public bool IsValid {
			get {
				//判断是否可用，只有TOKEN、REFRESHTOKEN都有的时候才返回真
				return this.Token.IsNotEmpty () && this.RefreshToken.IsNotEmpty ();
			}
		}
	}
}
