/*
 * Gives static access to service addresses and caches the push and post endpoints that the load
 * balancer hands out. Most properties read an entry of AirUrl.ShareInstance on every access. The
 * push subscribe address, its backup, the post base and the derived post address live in static
 * fields. GetPushUrl, UrlPost, UrlPostNoPrivate and GetSession fill these fields lazily by calling
 * the load balancer when they are empty, or when ClearPushAndPostUrl has set the refresh flag.
 * ParsePushUrl and GetPostUrl write the fields from the replies, and GetPostUrl or GetPushUrl
 * clears the flag again.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Security.Cryptography;
using Serilog;

namespace GarroVik
{
    public class AirSetting
    {
        /// <summary>
        /// Holds UseTCP in text form; UseTCP fills it on first read and parses it with bool.Parse.
        /// </summary>
        private static string mUseTCP = string.Empty;
        /// <summary>
        /// Backup push address, returned by GetPushUrl once reconnects pass the configured maximum.
        /// It is copied from mUrlPush whenever it is empty and a primary exists.
        /// </summary>
        private static string mUrlPushBak = string.Empty;

        private static string mUrlPush = string.Empty;
		/// <summary>
		/// Makes the next lookup call the load balancer even when addresses are cached. GetPostUrl
		/// clears it on a reply that has push_pub_url. GetPushUrl clears it when it returns a
		/// non-empty primary.
		/// </summary>
		private static bool mNeedRefreshLB = false;

		/// <summary>
		/// Always mUrlPostBase followed by "/push". Every writer of mUrlPostBase in this class sets
		/// both together, so they stay in step.
		/// </summary>
		private static string mUrlPost = string.Empty;
		private static string mUrlPostBase = string.Empty;

		/// <summary>
		/// Only read and written through ServerTimeStamp; starts at 0.
		/// </summary>
		private static long mServerTimeStamp = 0;

        /// <summary>
        /// These and the other Url* pass-through properties read AirUrl.ShareInstance on every
        /// access, so they reflect whatever that instance currently holds.
        /// </summary>
        public static string UrlStreamingLog { get { return AirUrl.ShareInstance.UrlStreamingLog; } }
        public static string UrlStreamingRSLog { get { return AirUrl.ShareInstance.UrlStreamingRSLog; } }
        public static string UrlGarroVikDeviceWall { get { return AirUrl.ShareInstance.UrlGarroVikDeviceWall; } }

        /// <summary>
        /// Does not erase any cached address. The next GetPushUrl, UrlPost, UrlPostNoPrivate or
        /// GetSession call asks the load balancer again, and if that request yields nothing, the
        /// old values are still returned.
        /// </summary>
        public static void ClearPushAndPostUrl()
        {
            mNeedRefreshLB = true;
        }

		public static string UrlDeviceLinkGuid 		{ get { return AirUrl.ShareInstance.UrlDeviceLinkGuid; 	} }
        public static string UrlDevice6xAuthorizeHelp { get { return AirUrl.ShareInstance.UrlDevice6xAuthorizeHelp; } }
        /// <summary>
        /// Returns a fixed address rather than an AirUrl entry.
        /// </summary>
        public static string UrlMoreMirrorHelp { get { return "https://help.devicehub.example/hc/sections/360001816993"; } }
		public static string UrlGarroVikHelp 		{ get { return AirUrl.ShareInstance.UrlGarroVikHelp; 	} }
        public static string UrlReset2FA { get { return AirUrl.ShareInstance.UrlReset2FA; } }
        public static string UrlTurnServer 		{ get { return AirUrl.ShareInstance.UrlTurnServer; 	} }
		public static string UrlCheckFeaturesStatus 	    { get { return AirUrl.ShareInstance.UrlCheckFeaturesStatus;     } }
		public static string UrlRemoteResponse 		 		{ get { return AirUrl.ShareInstance.UrlRemoteResponse; 	} }

        public static string UrlReset2FABackupCode { get { return AirUrl.ShareInstance.UrlReset2FABackupCode; } }
        public static string UrlQuickGuide {  get { return AirUrl.ShareInstance.UrlQuickGuide; } }
        public static string UrlApkBeta { get { return AirUrl.ShareInstance.UrlApkBeta; } }
        public static string UrlApkRelease { get { return AirUrl.ShareInstance.UrlApkRelease; } }
        public static string UrlGooglePlayBeta { get { return AirUrl.ShareInstance.UrlGooglePlayBeta; } }
        public static string UrlBizTask { get { return AirUrl.ShareInstance.UrlBizTask; } }
        public static string UrlBizTaskDelete { get { return AirUrl.ShareInstance.UrlBizTaskDelete; } }
        public static string UrlBizDelTaskList { get { return AirUrl.ShareInstance.UrlBizDelTaskList; } }
        public static string UrlBizDelTaskRetry { get { return AirUrl.ShareInstance.UrlBizDelTaskRetry; } }
        public static string UrlBizTaskFileList { get { return AirUrl.ShareInstance.UrlBizTaskFileList; } }
        public static string UrlBizDelTaskCreate { get { return AirUrl.ShareInstance.UrlBizDelTaskCreate; } }
        public static string UrlBizDelTaskDelete { get { return AirUrl.ShareInstance.UrlBizDelTaskDelete; } }
        public static string UrlBizDelTaskDetail { get { return AirUrl.ShareInstance.UrlBizDelTaskDetail; } }
        public static string UrlGetBusinessGroup { get { return AirUrl.ShareInstance.UrlGetBusinessGroup; } }
        public static string UrlBizTaskDetail { get { return AirUrl.ShareInstance.UrlBizTaskDetail; } }
        public static string UrlBizRetry { get { return AirUrl.ShareInstance.UrlBizRetry; } }
        public static string UrlGooglePlayRelease { get { return AirUrl.ShareInstance.UrlGooglePlayRelease; } }
        public static string UrlPCBeta { get { return AirUrl.ShareInstance.UrlPCBeta; } }
        public static string UrlSaveTeamMsg { get { return AirUrl.ShareInstance.UrlSaveTeamMsg; } }
        public static string UrlGetAvatar { get { return AirUrl.ShareInstance.UrlGetAvatar; } }
        public static string UrlChangeNickname { get { return AirUrl.ShareInstance.UrlChangeNickname; } }
        public static string UrlS3PartAuth { get { return AirUrl.ShareInstance.UrlS3PartAuth; } }
        public static string UrlBizAuth { get { return AirUrl.ShareInstance.UrlBizAuth; } }
        public static string UrlBizCompleteTask { get { return AirUrl.ShareInstance.UrlBizCompleteTask; } }
        public static string UrlS3PartComplete { get { return AirUrl.ShareInstance.UrlS3PartComplete; } }
        public static string UrlS3PartBizComplete { get { return AirUrl.ShareInstance.UrlS3PartBizComplete; } }
        public static string UrlS3PartUpload { get { return AirUrl.ShareInstance.UrlS3PartUpload; } }
        public static string UrlSystemNotifyResp { get { return AirUrl.ShareInstance.UrlSystemNotifyResp; } }
        public static string UrlSystemNotify { get { return AirUrl.ShareInstance.UrlSystemNotify; } }
        public static string UrlSendByEmail { get { return AirUrl.ShareInstance.UrlSendByEmail; } }
        public static string UrlGetBetaRelation { get {  return AirUrl.ShareInstance.UrlGetBetaRelation; } }
        public static string UrlLog { get { return AirUrl.ShareInstance.UrlLog; } }
        public static string UrlSignout { get { return AirUrl.ShareInstance.UrlSignout; } }
        public static string UrlPushCollect { get { return AirUrl.ShareInstance.UrlPushCollect; } }
        public static string UrlFriend { get { return AirUrl.ShareInstance.UrlFriend; } }
        public static string UrlAppMsgStat { get { return AirUrl.ShareInstance.UrlAppMsgStat; } }
        public static string UrlGetFindDevice { get { return AirUrl.ShareInstance.UrlGetFindDevice; } }
        public static string UrlPostActionData { get { return AirUrl.ShareInstance.UrlPostActionData; } }
        public static string UrlThirdPartyLogin { get { return AirUrl.ShareInstance.UrlThirdPartyLogin; } }
        public static string UrlThirdPartyRegUser { get { return AirUrl.ShareInstance.UrlThirdPartyRegUser; } }
        public static string UrlGetPCConfig { get { return AirUrl.ShareInstance.UrlGetPCConfig; } }
        public static string UrlPhoneOpStat { get { return AirUrl.ShareInstance.UrlPhoneOpStat; } }
        public static string UrlUpgradeLog { get { return AirUrl.ShareInstance.UrlUpgradeLog; } }
		public static string UrlAirMirrorUseLog		    { get { return AirUrl.ShareInstance.UrlAirMirrorUseLog; 	} }
        public static string UrlAirIMEStat { get { return AirUrl.ShareInstance.UrlAirIMEStat; } }
		public static string UrlVerifyAccount 			{ get { return AirUrl.ShareInstance.UrlVerifyAccount; 		} }
        public static string UrlAirCloudStat { get { return AirUrl.ShareInstance.UrlAirCloudStat; } }
		public static string UrlGetWebSiteUrl 			{ get { return AirUrl.ShareInstance.UrlGetWebSiteUrl; 		} }
		public static string UrlLinkDeviceStat 			{ get { return AirUrl.ShareInstance.UrlLinkDeviceStat; 		} }


        public static string UrlFeedback { get { return AirUrl.ShareInstance.UrlFeedback; } }
        public static string UrlBusinessFeedback { get { return AirUrl.ShareInstance.UrlBusinessFeedback; } }
        public static string UrlDataLB { get { return AirUrl.ShareInstance.UrlDataLB; } }
        public static string UrlBitDataLB { get { return AirUrl.ShareInstance.UrlBitDataLB; } }
        public static string UrlSendPubKey { get { return AirUrl.ShareInstance.UrlSendPubKey; } }
        public static string UrlPushStat { get { return AirUrl.ShareInstance.UrlPushStat; } }
        public static string UrlSendPubKeyStat { get { return AirUrl.ShareInstance.UrlSendPubKeyStat; } }
		public static string UrlStartUpStat 		 	{ get { return AirUrl.ShareInstance.UrlStartUpStat; 	} }
        public static string UrlBizNodeUse { get { return AirUrl.ShareInstance.UrlBizNodeUse; } }
		public static string UrlBizForwardClient 		{ get { return AirUrl.ShareInstance.UrlBizForwardClient; 	} }
		public static string UrlVNCForward 			{ get { return AirUrl.ShareInstance.UrlVNCForward; 				} }
		public static string UrlCloudDownload 			{ get { return AirUrl.ShareInstance.UrlCloudDownload; 			} }
        public static string UrlGetBlackList { get { return AirUrl.ShareInstance.UrlGetBlackList; } }
        public static string UrlManageMyAccount { get { return AirUrl.ShareInstance.UrlManageMyAccount; } }
        public static string UrlQuota { get { return AirUrl.ShareInstance.UrlQuota; } }
        public static string UrlUpdatePersonImage { get { return AirUrl.ShareInstance.UrlUpdatePersonImage; } }
        public static string UrlUpdateBlacklist { get { return AirUrl.ShareInstance.UrlUpdateBlacklist; } }


        /// <summary>
        /// Set once from TokenManager.Biz when the class is first initialised and not read again
        /// after that.
        /// </summary>
        public static TokenInfo TokenInfo { get; } = TokenManager.Biz;
        
        /// <summary>
        /// Fills the {0} slot of the session template with the post base, refreshing the base first
        /// when it is empty or flagged. Returns an empty string when either the base or the
        /// template is empty. strRet and strErr carry the reply and error text of that refresh, and
        /// stay empty when no request was made.
        /// </summary>
        public static string GetSession(string acctID, out string strRet, out string strErr)
		{
			strRet = "";
			strErr = "";
			if (string.IsNullOrEmpty(mUrlPostBase) || mNeedRefreshLB) {
				GetPostUrl (acctID, out strRet, out strErr);
			}

			string sessionURL = AirUrl.ShareInstance.UrlGetSession;

            if (String.IsNullOrEmpty(mUrlPostBase) || String.IsNullOrEmpty(sessionURL))
				return string.Empty;

			// Example: a template "{0}/session" with base B gives "B/session"; the base is used
			// without the "/push" suffix.
			return string.Format(sessionURL, mUrlPostBase);
		}

        public static string UrlErrorCollection 	{ get { return AirUrl.ShareInstance.UrlErrorCollection; 	    } }
		public static string UrlGetToken 			{ get { return AirUrl.ShareInstance.UrlGetToken; 	} }
		public static string UrlOffLineMsg 			{ get { return AirUrl.ShareInstance.UrlOffLineMsg; 	} }
        public static string UrlPCStat { get { return AirUrl.ShareInstance.UrlPCStat; } }
        public static string UrlUnbindPC { get { return AirUrl.ShareInstance.UrlUnbindPC; } }
        public static string UrlPushToDevice { get { return AirUrl.ShareInstance.UrlPushToDevice; } }

        public static string UrlGetCountry { get { return AirUrl.ShareInstance.UrlGetCountry; } }
        public static string UrlPhonePhoto { get { return AirUrl.ShareInstance.UrlPhonePhoto; } }
        public static string UrlUpdatePC { get { return AirUrl.ShareInstance.UrlUpdatePC; } }

        /// <summary>
        /// Reads UrlBusinessGetDevices, not an entry of the same name; UrlLogin and UrlAutoLogin
        /// likewise read business entries.
        /// </summary>
        public static string UrlGetUserInfo { get { return AirUrl.ShareInstance.UrlBusinessGetDevices; } }
        public static string UrlGetUploadAuth { get { return AirUrl.ShareInstance.UrlGetUploadAuth; } }
        public static string UrlCloudResponse { get { return AirUrl.ShareInstance.UrlCloudResponse; } }
        public static string UrlGetRegUser { get { return AirUrl.ShareInstance.UrlGetRegUser; } }
        public static string UrlCaptcha { get { return AirUrl.ShareInstance.UrlCaptcha; } }
        public static string UrlForgetPassword { get { return AirUrl.ShareInstance.UrlForgetPassword; } }
        public static string UrlPushLB { get { return AirUrl.ShareInstance.UrlPushLB; } }
        public static string UrlPostLB { get { return AirUrl.ShareInstance.UrlPostLB; } }
        public static string UrlLogin { get { return AirUrl.ShareInstance.UrlBusinessLogin; } }
        public static string UrlNewBusinessLogin { get { return AirUrl.ShareInstance.UrlNewBusinessLogin; } }

        public static string UrlChangePassword { get { return AirUrl.ShareInstance.UrlChangePassword; } }
        public static string UrlNotFoundNearbyFAQ { get { return AirUrl.ShareInstance.UrlNotFoundNearbyFAQ; } }
        public static string UrlGetUploadPersonIcon { get { return AirUrl.ShareInstance.UrlGetUploadPersonIcon; } }
        public static string UrlGetDataflow { get { return AirUrl.ShareInstance.UrlGetDataflow; } }
        public static string UrlLoginRecord { get { return AirUrl.ShareInstance.UrlLoginRecord; } }
		public static string UrlAppIcon 			{ get { return AirUrl.ShareInstance.UrlAppIcon; 	} }

		public static string UrlUploadStat 			{ get { return AirUrl.ShareInstance.UrlUploadStat; 	} }
        public static string UrlDownloadStat        { get { return AirUrl.ShareInstance.UrlDownloadStat; } }

        public static string UrlCheckUpgrade { get { return AirUrl.ShareInstance.UrlCheckUpgrade; } }
        public static string UrlCheckBusinessUpgrade { get { return AirUrl.ShareInstance.UrlCheckBusinessUpgrade; } }

        public static string UrlEula { get { return AirUrl.ShareInstance.UrlEula; } }
		public static string UrlSignup 				{ get { return AirUrl.ShareInstance.UrlSignup; 		} }

        public static string UrlSeniorSNS { get { return AirUrl.ShareInstance.UrlSeniorSNS; } }

        public static string UrlSNS { get { return AirUrl.ShareInstance.UrlSNS; } }
        public static string UrlPrivacyPolicy { get { return AirUrl.ShareInstance.UrlPrivacyPolicy; } }

		public static string UrlUpgradeWebPackage 	{ get { return AirUrl.ShareInstance.UrlUpgradeWebPackage; 	} }


		/// <summary>
		/// Returns the bare post base without "/push", refreshing it the same way GetSession does.
		/// The reply and error text of that refresh are discarded.
		/// </summary>
		public static string UrlPostNoPrivate(string acctID)
		{
			string strRet = string.Empty;
			string strErr = string.Empty;
			if (string.IsNullOrEmpty(mUrlPostBase) || mNeedRefreshLB) {
				GetPostUrl (acctID, out strRet, out strErr);
			}

			return mUrlPostBase;
		}			

        public static string UrlBusinessHome { get { return AirUrl.ShareInstance.UrlBusinessHome; } }
        public static string UrlBusinessTwoStepValid { get { return AirUrl.ShareInstance.UrlBusinessTwoStepValid; } }
        public static string UrlSOSHelper { get { return AirUrl.ShareInstance.UrlSOSHelper; } }
        public static string UrlNonRootHelper { get { return AirUrl.ShareInstance.UrlNonRootHelper; } }
        public static string UrlAutoLogin { get { return AirUrl.ShareInstance.UrlBusinessAutoLogin; } }
        public static string UrlGarroVikPremium { get { return AirUrl.ShareInstance.UrlGarroVikPremium; } }
        public static string UrlGarroVikBrowser { get { return AirUrl.ShareInstance.UrlGarroVikBrowser; } }
        public static string DownloadRSApkUrl { get { return AirUrl.ShareInstance.DownloadRSApkUrl; } }
        public static string CopyRSUrl { get { return AirUrl.ShareInstance.CopyRSUrl; } }


        public static string UrlHowToAddDevices { get { return AirUrl.ShareInstance.UrlHowToAddDevices; } }

        public static string UrlGarroVik 		{ get { return AirUrl.ShareInstance.UrlGarroVik; 	} }
        public static string UrlGarroVikDownload { get { return AirUrl.ShareInstance.UrlGarroVikDownload; } }
        public static string UrlGarroVikBusinessTrial { get { return AirUrl.ShareInstance.UrlGarroVikBusinessTrial; } }
        public static string UrlGarroVikBusinessAboutUS { get { return AirUrl.ShareInstance.UrlGarroVikBusinessAboutUS; } }
        public static string UrlGarroVikBusinessDownload { get { return AirUrl.ShareInstance.UrlGarroVikBusinessDownload; } }
        public static string UrlGarroVikBeta { get { return AirUrl.ShareInstance.UrlGarroVikBeta; } }
        public static string UrlQiniu { get { return AirUrl.ShareInstance.UrlQiniu; } }

        public static string UrlOfRefreshToken 			{ get { return AirUrl.ShareInstance.UrlOfRefreshToken; 		} }
		public static string UrlOfRefreshUToken 	    { get { return AirUrl.ShareInstance.UrlOfRefreshUToken; 	    } }



		/// <summary>
		/// Nothing else in the class writes mUseTCP, so the first read sets it to "true", and the
		/// TCP branch of ParsePushUrl is the one taken.
		/// </summary>
		public static bool UseTCP
		{
			get{
				if (string.IsNullOrEmpty(mUseTCP)) {
					mUseTCP = "true";
					
					if (string.IsNullOrEmpty(mUseTCP)) {
						mUseTCP = "true";
					}
				}
				
				return bool.Parse(mUseTCP);
			}
		}
		
		/// <summary>
		/// Copies addresses out of a load balancer reply, and a null reply changes nothing. In TCP
		/// mode an absent or empty key keeps the cached value. In the WebSocket branch a present
		/// key is always taken, even when empty. This reply can also set the post base, and it
		/// updates mUrlPost along with it.
		/// </summary>
		public static void ParsePushUrl(JsonObject dict)
		{
			if( dict != null )
			{
				// TCP replies use the push_tcp_* keys and may also carry push_pub_url. WebSocket
				// replies use push_ws_* and never touch the post base.
				if (UseTCP) {
					string key = "push_tcp_sub_url";
					if (dict.ContainsKey (key) && !dict.GetString (key,false).IsEmpty ()) {
						mUrlPush = dict.GetString (key,false);
					}

					key = "push_pub_url";
					if (dict.ContainsKey (key) && !dict.GetString (key,false).IsEmpty ()) {
						mUrlPostBase = dict.GetString (key,false);
						mUrlPost = string.Format ("{0}/push", mUrlPostBase);
					}

					key = "push_tcp_sub_url_bak";
					if (dict.ContainsKey (key) && !dict.GetString (key,false).IsEmpty ()) {
						mUrlPushBak = dict.GetString (key,false);
					}
				} else {
					var key = "push_ws_sub_url";
					if (dict.ContainsKey (key) ) {
						mUrlPush = dict.GetString (key,false);
					}
					
					key = "push_ws_sub_url_bak";
					if (dict.ContainsKey (key) ) {
						mUrlPushBak = dict.GetString (key,false);
					}
				}

				// Falls back to the primary as backup, so GetPushUrl has an address to return past
				// the reconnect limit even when the reply gave no backup.
				if (mUrlPushBak.IsEmpty () && mUrlPush.IsNotEmpty ()) {
					mUrlPushBak = mUrlPush;
				}
			}
		}

        /// <summary>
        /// Calls the load balancer only when no primary is cached or a refresh is flagged. The
        /// request fills UrlPushLB's {0} with the account ID and {1} with its push key. On success
        /// strRet gets the raw reply; on failure strErr gets the message and it is logged.
        /// </summary>
        public static string GetPushUrl(string acctID, int reConnectCount, out string strRet, out string strErr)
        {
			strErr = string.Empty;
			strRet = string.Empty;

            if (mUrlPush.IsEmpty() || mNeedRefreshLB)
            {
				var wrapper = WebHelper.ShareInstance.GetString(string.Format(UrlPushLB,acctID,AirHelper.GetPCPushKey(acctID)));
				if (wrapper.NoError) {
					strRet = wrapper.ToString();
				} else {
					strErr = wrapper.Message;
					Log.Information ("AirSocket->GetUrlPush -> Code={0},Message={1}", wrapper.ReturnCode, wrapper.Message);
				}
				
				// A failed request leaves strRet empty, so nothing is parsed and the cached
				// addresses stay as they were.
				if (strRet.IsNotEmpty ()) {
					ParsePushUrl (JsonParser.ParseJson (strRet) as JsonObject);
				}
			}

			// Repeated outside the refresh block because the primary may have come from the
			// UrlPush setter, which never fills the backup.
			if (mUrlPushBak.IsEmpty () && mUrlPush.IsNotEmpty ()) {
				mUrlPushBak = mUrlPush; 
			}
	
            // Example: with a maximum of 3, counts up to 3 get the primary and count 4 gets the
            // backup. The refresh flag is left set on this path, so the next call asks the load
            // balancer again.
            if (reConnectCount > AirConfig.ShareInstance.ReconnectMaxCount )
            {
                return mUrlPushBak;
            }
            else
            {
                // Clears the flag as soon as a non-empty primary is about to be returned, even
                // when the refresh request itself failed and the old primary is reused.
                if (!mUrlPush.IsEmpty() && mNeedRefreshLB)
                {
                    mNeedRefreshLB = false;
                }

                return mUrlPush;
            }
        }

        /// <summary>
        /// Swaps the port of a host:port address for AirConfig's PushPort when that is set. For
        /// example, "host.example:9520" with port 443 becomes "host.example:443". Only the text
        /// before the first colon is kept, and an address with no colon gets ":port" appended. When
        /// PushPort is empty, the input is returned unchanged.
        /// </summary>
        public static string GetUrlPush(string pushUrl)
        {  
            string ret = pushUrl;
            string port = AirConfig.ShareInstance.PushPort;
            if (!port.IsEmpty())
            {
                string[] datas = pushUrl.Split(new char[] { ':' }); //host.example:9520
                ret = datas[0] + ":" + port;
            }

            return ret;
        }

		/// <summary>
		/// Sets the primary directly without touching the backup; GetPushUrl fills the backup later
		/// if it is empty.
		/// </summary>
		public static string UrlPush 
		{
			get{
				return mUrlPush;
			}
			set{
				mUrlPush = value;
			}
		}
		
        /// <summary>
        /// Setting the base also rebuilds the post address: base B makes mUrlPost "B/push".
        /// </summary>
        public static string UrlPostBase
        {
            get
            {
				return mUrlPostBase;
            }
            set
            {
				mUrlPostBase = value;

                mUrlPost = string.Format("{0}/push", mUrlPostBase);
            }
        }

		/// <summary>
		/// Returns the base plus "/push", refreshing through GetPostUrl when it is empty or a
		/// refresh is flagged. The result can still be empty if the refresh got no usable reply.
		/// </summary>
		public static string UrlPost(string acctID, out string strRet, out string strErr)
		{
			strRet = string.Empty;
			strErr = string.Empty;
			if (string.IsNullOrEmpty(mUrlPost) || mNeedRefreshLB) {
				GetPostUrl( acctID, out strRet, out strErr);
			}

			return mUrlPost;
		}

		/// <summary>
		/// Requests UrlPostLB with the account ID and push key up to retryCount times, stopping
		/// early on a reply whose JSON has push_pub_url. A non-empty push_pub_url replaces the base
		/// and the post address. An empty one keeps both but still clears the refresh flag. An
		/// empty reply, or one without that key, counts as a failed attempt and leaves the flag
		/// set.
		/// </summary>
		private static void GetPostUrl(string acctID, out string strRet, out string strErr)
		{
			int retryCount = 1;
			int index = 0;
			strRet = "";
			strErr = "";


			while ( index < retryCount ) {
				var url = string.Format(UrlPostLB,acctID,AirHelper.GetPCPushKey(acctID));
				var ret = WebHelper.ShareInstance.GetString(url);
				// The wrapper's text is used even when it reports an error; only an empty text
				// counts as no reply.
				var dataStr = ret.ToString();
				strRet = dataStr;
				if (!ret.NoError) {
					strErr = ret.Message;
				}

				// strRet and strErr end up holding the last attempt's reply and error text.
				Log.Debug ("AirSocket->GetPostUrl -> sub address: {0}, error: {1}", dataStr, strErr);
				if (String.IsNullOrEmpty (dataStr)) {
				    index++;
				} else {
					if (string.IsNullOrEmpty(dataStr)) {
						break;
					}
					
					var dict = JsonParser.ParseJson (dataStr) as JsonObject;
					
					// A reply that is not a JSON object gives a null dict here and is treated like
					// a missing key.
					if (dict != null && dict.ContainsKey ("push_pub_url")) {
						if (!dict.GetString ("push_pub_url",false).IsEmpty ()) {
							mUrlPostBase = (dict ["push_pub_url"] as JsonString).Value;
							mUrlPost = string.Format ("{0}/push", mUrlPostBase);
						}
						mNeedRefreshLB = false;
						break;
					} else {
						index++;
					}
				}
			}
		}

		/// <summary>
		/// Plain static storage with no conversion or checks; other code supplies the value.
		/// </summary>
		public static long ServerTimeStamp 
		{ 
			get{
				return mServerTimeStamp;
			}
			set{
				mServerTimeStamp = value;
			}
		}

        /// <summary>
        /// Fixed text rather than an AirUrl entry.
        /// </summary>
        public static string EnableNotificationAndroidSDKVersion { get { return "13"; } }

        public static string UrlS3FeedbackAuthPart { get { return AirUrl.ShareInstance.UrlS3FeedbackAuthPart; } }
        public static string UrlS3FeedbackComplete { get { return AirUrl.ShareInstance.UrlS3FeedbackComplete; } }
        
        public static string UrlFeedbackAuth { get { return AirUrl.ShareInstance.UrlFeedbackAuth; } }
        public static string UrlFeedbackBind { get { return AirUrl.ShareInstance.UrlFeedbackBind; } }
        public static string UrlPCFeedback { get { return AirUrl.ShareInstance.UrlPCFeedback; } }
        public static string UrlFriendRemark { get { return AirUrl.ShareInstance.UrlFriendRemark; } }

        public static string UrlFileManagerOfUpload { get { return AirUrl.ShareInstance.UrlFileManagerOfUpload; } }
        public static string UrlFileManagerOfDownload { get { return AirUrl.ShareInstance.UrlFileManagerOfDownload; } }


        public static string UrlNewLoginStat 		    { get { return AirUrl.ShareInstance.UrlNewLoginStat; 		    } }
		public static string UrlAirMirrorScreenshotStat { get { return AirUrl.ShareInstance.UrlAirMirrorScreenshotStat; } }
		public static string UrlAirMirrorCamera			{ get { return AirUrl.ShareInstance.UrlAirMirrorCamera; 	} }
		/// <summary>
		/// The personal and business common-config entries are separate AirUrl values and are read
		/// independently.
		/// </summary>
		public static string UrlGetCommonConfig			{ get { return AirUrl.ShareInstance.UrlGetCommonConfig; 	} }
        public static string UrlGetBusinessCommonConfig { get { return AirUrl.ShareInstance.UrlGetBusinessCommonConfig; } }

        public static string UrlGetFavorites { get { return AirUrl.ShareInstance.UrlGetFavorites; } }
        public static string UrlUpdateFavorites { get { return AirUrl.ShareInstance.UrlUpdateFavorites; } }

        public static string UrlHome 			{ get { return AirUrl.ShareInstance.UrlHome; 	} }	
    }
}
