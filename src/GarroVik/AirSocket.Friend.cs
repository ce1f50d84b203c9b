/*
 * Sends a referral mail request for the current account to the friend service and reports the
 * service's reply code. The account id and target mail go into a JSON object, which is encrypted
 * with the business key into the query string of a GET request. A successful response is decrypted
 * and parsed, and its "code" is read.
 */
using System;
using Newtonsoft.Json.Linq;
using Foundation;
using Serilog;

namespace GarroVik{
	/// <summary>
	/// Air socket.主要处理Air与账户中心的交互
	/// 其他模块请勿调用此类
	/// </summary>
	public partial class AirSocket : NSObject
	{
		private static AirSocket _instance = null;
		private static object _locker = new object ();

		#region Air Friend interface


		/// <summary>
		/// 发送本地邀请函
		/// </summary>
		/// <returns><c>true</c>, if friend code was sent, <c>false</c> otherwise.</returns>
		/// <param name="fMail">F mail.</param>
		public bool SendReferrerMail(string fMail, out int err)
		{
			// Stays 0 when the request fails, the reply lacks "code" or an exception is thrown, so
			// err is 0 in all those cases.
			int rerr = 0;
			try {
				JObject paras = new JObject ();
				paras.Add ("aid", this.mUser?.AccountId);
				paras.Add ("fmail", fMail);
				var data = paras.ToString ();
				var url = AirSetting.UrlFriend + string.Format ("sendreferrermail?q={0}",
					AirHelper.GetEncryptString (data, AirCommon.Get_Business_Key));


				var result = WebHelper.ShareInstance.GetString (url);

				if (result.IsOk) {
					var reply = JsonParser.ParseString (AirHelper.GetDecryptString (result.ToString (), AirCommon.Get_Business_Key));
					if (reply != null && reply.ContainsKey ("code")) {
						rerr = reply.GetInt ("code");
					}
				} else {
					Log.Information ("AirSocket->SendReferrerMail -> Code={0},Message={1}", result.ReturnCode, result.Message);
				}
			} catch (Exception ex) {
				Log.Warning (ex, "SendReferrerMail");
			}
			err = rerr;
			// Only a reply code of exactly 1 counts as success; any other code is still passed
			// back through err.
			return rerr == 1;
		}

		#endregion


	}
}
