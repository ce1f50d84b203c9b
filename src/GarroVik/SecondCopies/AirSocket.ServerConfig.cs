/*
 * Fetches encrypted server configuration, account, authorization and settings data for the
 * business and RS accounts, and keeps the push connection alive, as part of AirSocket. Most
 * fetches follow one path: build a URL or hash, send it through WebHelper.Shares, decrypt the
 * reply with a shared key when needed, parse it with JsonParser, and act only when the reply's
 * code equals 1. Results land in shared state: AirConfig.Shares, m_bizUser and m_rsUser. Listeners
 * hear of changes through OnCallBack. Push recovery moves m_pushConnectState through ReConnecting,
 * Connected and NotConnected, with a backoff delay that grows with mCurrentRetryCount. Friend
 * requests and replies send an encrypted data query parameter to AirSetting.UrlFriend.
 */
using System;
using System.Data;
using System.Text;
using System.Threading;
using System.Xml;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public partial class AirSocket : NSObject
	{
		/// <summary>
		/// Returns at once and does the work on a background thread named GetServerConfig. A
		/// failure anywhere is only logged, so callers never see it and the existing download
		/// settings stay as they were.
		/// </summary>
		public void GetServerConfig()
		{
			ThreadManager.Shares.Start("GetServerConfig", () =>
			{
				try
				{
					string hash = "owck7GUCoVWQEhnXA3kwUh/CzWQMrIdhEARKlKX2nZ+fqgUc";
					var saResult = WebHelper.Shares.GetCommonConfig(hash);
					if (saResult != null && saResult.IsOk)
					{
						string retString = saResult.Value.ToString();
						string str = AirHelper.GetDecryptString(retString, AirCommon.Get_Business_Key);
						if (str.IsNotEmpty())
						{
							var jsonObj = JsonParser.ParseString(str);

							if (jsonObj != null && jsonObj.GetCodeValue() == 1)
							{
								var dataObj = jsonObj.GetDataObject();
								if (dataObj != null)
								{
									string value = dataObj.GetString("RSAppDlUrl");
									// A missing or empty field leaves the current value in place,
									// so a partial reply never blanks a setting that was already
									// known.
									if (value.IsNotEmpty())
									{
										AirConfig.Shares.RS_App_Download_Url = value;
									}

									value = dataObj.GetString("appstoreIdentifier");
									if (value.IsNotEmpty())
									{
										AirConfig.Shares.RS_App_Download_Name = value;
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "GetServerConfig");
				}
			});
		}

		/// <summary>
		/// Wraps the account id in a compact JSON object, encrypts it with the business key and
		/// puts it into UrlGetBizInfo. Returns true whenever the reply's code is 1, even if it has
		/// no data object; in that case no user fields change and no callback fires.
		/// </summary>
		private bool GetBizUserInfo(object objAccountId)
		{
			string id = Convert.ToString(objAccountId);
			var jObj = new Newtonsoft.Json.Linq.JObject();
			jObj.Add(AD_GetUserInfo.account_id, id);

			string baseStr = jObj.ToString(Newtonsoft.Json.Formatting.None);
			string encryptStr = AirHelper.GetEncryptString(baseStr, AirCommon.Get_Business_Key);
			string url = string.Format(AirSetting.UrlGetBizInfo, encryptStr);
			var execResult = WebHelper.Shares.GetString(url, LAN_DATA_TIMEOUT, true, "", 1, true, "", true, false, TokenManager.Biz.Mode_Type, false, "", 0L, true);

			if (execResult.NoError)
			{
				var jsonObj = execResult.JsonObject;

				// When the response did not arrive as JSON, the raw text is taken to be encrypted
				// with the business key. It is decrypted and parsed here before the code check.
				if (jsonObj == null)
				{
					string retStr = execResult.ToString();
					if (retStr.IsNotEmpty())
					{
						retStr = AirHelper.GetDecryptString(retStr, AirCommon.Get_Business_Key);
						jsonObj = JsonParser.ParseString(retStr);
					}
				}

				if (jsonObj != null && jsonObj.GetInt(CommonKeys.code) == 1)
				{
					var data = jsonObj.GetObject(CommonKeys.data);
					if (data != null)
					{
						// m_bizUser may be null, and then nothing is parsed, yet
						// UserAuthorizeChanged is still raised with true.
						m_bizUser?.Parse(data);
						OnCallBack(AirMsgType.UserAuthorizeChanged, null, true);
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// objIsBiz chooses between the business account (true) and the RS account (false). That choice
		/// sets the URL, the mode type, and which object parses the returned data.
		/// </summary>
		private bool GetBizAuth(object objIsBiz)
		{
			bool isBiz = Convert.ToBoolean(objIsBiz);

			// A missing user turns into an empty id, so the URL is still built and sent rather
			// than failing locally.
			string UserId = (isBiz ? m_bizUser?.AccountId : m_rsUser?.AccountId) ?? "";
			string url = string.Format(isBiz ? AirSetting.UrlGetUserAuthinfo : AirRSUrls.UrlGetRSUserAuthinfo, UserId);
			string mode_type = isBiz ? TokenManager.Biz.Mode_Type : TokenManager.RS.Mode_Type;
			var execResult = WebHelper.Shares.GetString(url, LAN_DATA_TIMEOUT, true, "", 1, true, "", true, false, mode_type, false, "", 0L, true);

			if (execResult.NoError)
			{
				var jsonObj = execResult.JsonObject;

				if (jsonObj == null)
				{
					string retStr = execResult.ToString();
					if (retStr.IsNotEmpty())
					{
						retStr = AirHelper.GetDecryptString(retStr, AirCommon.Get_Business_Key);
						jsonObj = JsonParser.ParseString(retStr);
					}
				}

				if (jsonObj != null && jsonObj.GetInt(CommonKeys.code) == 1)
				{
					var data = jsonObj.GetObject(CommonKeys.data);
					if (data != null)
					{
						if (isBiz)
						{
							m_bizUser?.ParseFeatures(data);
						}
						else
						{
							m_rsUser?.ParseData(data);
						}

						// The isBiz flag goes out with the callback, so listeners can tell which
						// account's authorization changed.
						OnCallBack(AirMsgType.UserAuthorizeChanged, null, isBiz);
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns false when IsValid fails, when the request fails or when the code is not 1. Any
		/// exception along the way, including a reply with no data object or no config array, is
		/// logged and also gives false.
		/// </summary>
		private bool GetBizSetting(object objIsBiz)
		{
			bool result = false;

			try
			{
				bool isBiz = Convert.ToBoolean(objIsBiz);
				if (this.IsValid())
				{
					string url = isBiz ? AirSetting.UrlBusinessSetting : AirRSUrls.UrlRSSetting;
					string token = isBiz ? AirConfig.Shares.MainToken.Token : TokenManager.RS.Token;
					string UserId = (isBiz ? m_bizUser?.AccountId : m_rsUser?.AccountId) ?? "";
					string mode_type = isBiz ? TokenManager.Biz.Mode_Type : TokenManager.RS.Mode_Type;
					string deviceId = "zujc1K2SavBflXVrhFBm0cH7XwcEntcJdfuYuNYu7mfRName";
					// The target URL format receives its placeholders in this order: token, user
					// id, device id. The token for the business account comes from the main token,
					// and for RS from TokenManager.RS.
					string iurl = string.Format(url, token, UserId, deviceId);
					var execResult = WebHelper.Shares.GetString(iurl, LAN_DATA_TIMEOUT, true, "", 1, true, "", true, false, mode_type, false, "", 0L, true);

					if (execResult.NoError)
					{
						JsonObject jsonObj = execResult.JsonObject;
						if (jsonObj == null)
						{
							// Unlike the account and authorization calls, this reply text is
							// parsed as plain JSON with no decryption step.
							jsonObj = JsonParser.ParseString(execResult.ToString());
						}

						if (jsonObj != null && jsonObj.GetCodeValue() == 1)
						{
							var arr = jsonObj.GetDataObject().GetArray("config");
							foreach (var obj in arr)
							{
								var item = obj.ToObject<JsonObject>();
								string name = item.GetString("switch");

								// Each config entry names its switch. The "2" switch sets the
								// visible-safe-mode flag for whichever account was asked for, and
								// "nfcrslave" sets AllowsUseSafeMode for both kinds of call. A
								// value of 1 means true, and any other value means false.
								if (name == "2")
								{
									if (isBiz)
									{
										AirConfig.Shares.AllowsVisibleSafeMode = item.GetInt("value") == 1;
									}
									else
									{
										AirConfig.Shares.AllowsRSVisibleSafeMode = item.GetInt("value") == 1;
									}
								}
								else if (name == "nfcrslave")
								{
									AirConfig.Shares.AllowsUseSafeMode = item.GetInt("value") == 1;
								}
							}

							result = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetBizSetting");
			}


			return result;
		}

		/// <summary>
		/// objHash is passed through as string; a non-string argument becomes null. The reply is
		/// decrypted with Common.Get_Personal_Key, not the business key used elsewhere in this
		/// file.
		/// </summary>
		private bool GetBizVendorRuleDevInfo(object objHash)
		{
			var res = WebHelper.Shares.GetCommonConfig(objHash as string, "");
			if (res != null && res.IsOk)
			{
				string retString = res.Value.ToString();
				string str = AirHelper.GetDecryptString(retString, Common.Get_Personal_Key);
				if (str.IsNotEmpty())
				{
					var jsonObj = JsonParser.ParseString(str);

					if (jsonObj != null && jsonObj.ContainsKey("data"))
					{
						var data = jsonObj.GetObject("data") as JsonObject;
						if (data != null)
						{
							if (data.ContainsKey("DeviceOwnerError"))
							{
								AirConfig.Shares.DeviceOwnerError = data.GetObject("DeviceOwnerError");
							}
							if (data.ContainsKey("AndroidVendors"))
							{
								AirConfig.Shares.AndroidVendors = data.GetObject("AndroidVendors");
							}

							// Returns true once a data object exists, even if it holds neither
							// key. AirConfig values are replaced only for the keys that are
							// present.
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Works in two steps. The first config fetch yields a value keyed by the current software
		/// version. That value is then put in front of a fixed suffix to form the hash for the
		/// second fetch, which returns the full configuration.
		/// </summary>
		private bool GetGlobalConfig(object obj)
		{
			bool result = false;

			if (this.IsValid())
			{
				try
				{
					string hash = "qHOQ4iBgPqY30lk8CEgoYkav8A2SYSIJgxk2CgsCqAIDyzcK";
					string server_value = "CcbCIfb0VoIz132JDkrfUPjlEu0YgfZ8";
					var saResult = WebHelper.Shares.GetCommonConfig(hash, "");
					if (saResult != null && saResult.IsOk)
					{
						string retString = saResult.Value.ToString();
						string str = AirHelper.GetDecryptString(retString, AirCommon.Get_Business_Key);
						if (str.IsNotEmpty())
						{
							var jsonObj = JsonParser.ParseString(str);
							if (jsonObj != null)
							{
								var dataObj = jsonObj.GetDataObject();
								if (dataObj != null)
								{
									var key = Common.GetSoftVersion(true);
									// The lookup uses the version key when the data holds it and
									// otherwise uses the "b171067" entry. If the first fetch fails
									// entirely, the initial server_value stays in use.
									if (dataObj.ContainsKey(key))
									{
										server_value = dataObj.GetString(key);
									}
									else
									{
										server_value = dataObj.GetString("b171067");
									}
								}
							}
						}
					}

					// An empty result from either lookup falls back to the same default, so the
					// second request always has a non-empty prefix.
					if (server_value.IsEmpty())
					{
						server_value = "CcbCIfb0VoIz132JDkrfUPjlEu0YgfZ8";
					}

					hash = string.Format("{0}wOB9XSz04/0AI8K3FkfKqrAWDHl6ssG7qO7DbTutxbOYXhuA5sal9xybul4KwSJ6", server_value);
					saResult = WebHelper.Shares.GetCommonConfig(hash, "");
					if (saResult != null && saResult.IsOk)
					{
						string retString = saResult.Value.ToString();
						string str = AirHelper.GetDecryptString(retString, AirCommon.Get_Business_Key);
						if (str.IsNotEmpty())
						{
							AirConfig.Shares.Parse(str);
							// When the parsed configuration reports an icon update, the app image
							// cache folder is cleared so that stale icons are not shown.
							if (AirConfig.Shares.ServerHasIconUpdate)
							{
								Folder.ClearFolder(Folder.AppImageCacheFolder);
							}

							result = true;
						}
					}
					else
					{
						Log.Information("GetGlobalConfig_fail", saResult.ReturnCode, saResult.Message);
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "GetGlobalConfig");
				}
			}

			return result;
		}

		/// <summary>
		/// If a restart is already in progress, its ListenReStart thread is aborted first, so at
		/// most one restart runs through that thread name. State and _isFromReconnect are set
		/// before the new work is queued.
		/// </summary>
		public void RestartPushServer(string fromModule)
		{
			Log.Debug("RestartPushServer start", m_pushConnectState, fromModule);
			if (m_pushConnectState == AirPushConnectState.ReConnecting)
			{
				ThreadManager.Shares.Abort(Threads.ListenReStart, "");
			}

			m_pushConnectState = AirPushConnectState.ReConnecting;
			_isFromReconnect = true;
			ThreadManager.Shares.Add(Threads.ListenReStart, () =>
			{
				string appId = m_bizUser?.AccountId ?? "";
				StartPushServer(true, appId, UseUrlPushBack, true, "RestartPushRealy", fromModule);
			});
		}

		/// <summary>
		/// Loops until the push state becomes Connected. It stops early when there is no business
		/// user, when IsConnected is false, or when the state has been set to NotConnected.
		/// Whatever the way out, including a thread abort, the check after the loop marks failure
		/// and raises WebSocketListenFail unless a connection was made.
		/// </summary>
		private void ReTryStartPush(string fromMethod)
		{
			try
			{
				Log.Debug("ReTryStartPush", fromMethod);

				while (m_pushConnectState != AirPushConnectState.Connected)
				{
					if (m_bizUser == null || IsConnected == false || m_pushConnectState == AirPushConnectState.NotConnected)
					{
						Log.Information("ReTryStartPush StopFlg", m_bizUser == null ? "mAirUser=null" : "mAirUser.Xx", IsConnected);
						break;
					}

					// 发送重启动命令
					OnCallBack(AirMsgType.PushReconnecting);

					// 断流程
					StopRemoteListen();

					mCurrentRetryCount++;
					// The delay grows with each counted attempt. For example, the third attempt
					// waits about three connection intervals plus a random part.
					int sleepSecond = GetTimerOutTime(mCurrentRetryCount);
					// The wait is passed a check of network reachability, which returns true once
					// the network is connected.
					Utility.WaitSeconds(sleepSecond, () =>
					{
						if (SCNetworkReachability.Shares.NetworkIsConnected)
						{
							return true;
						}

						return false;
					});

					Log.Debug("ReTryStartPush doing", mCurrentRetryCount, sleepSecond, SCNetworkReachability.Shares.IsNetworkConnected);

					string appId = m_bizUser?.AccountId ?? "";

					if (SCNetworkReachability.Shares.IsNetworkConnected)
					{
						AirSetting.ClearPushAndPostUrl();
						StartPushServer(true, appId, UseUrlPushBack, true, "ReTryRetMessage::" + fromMethod);
						// After each start attempt, the loop waits up to ConnectingTimeout
						// seconds, given here in milliseconds, before it checks the state again.
						AirWatch.StartWait((_pushConfig.ConnectingTimeout * 1000), "ReTryStartPush");

						Log.Debug("ReTryStartPush result", m_pushConnectState);

						// The equality test means the failure notice is sent once, when the count
						// reaches BatchRetryCount exactly, and only if notices are not turned off.
						// It is marked NotShowAgain and is also reported through
						// TD.Shares.Collect.
						if (mCurrentRetryCount == _pushConfig.BatchRetryCount && AirConfig.Shares.NotShowPushFailure == false)
						{
							AirNotify notify = new AirNotify()
							{
								ApkID = AirHelper.GarroVikSku,
								Content = ResourcesHelper.GetString("MacSocket_reconnect_fail"),
								Identifier = AirHelper.CustomPushIdentifier,
								Date = DateTime.Now,
								Title = "Connection_failed".LocalBString(true),
								AppInfo = new AppInfo() { Name = Common.GetApplicationName() },
								NotifyType = AirNotifyType.Custom,
								IgnoreAutoClose = true,
								NotShowAgain = true,
							};
							OnCallBack(AirMsgType.SocketNotify, notify);
							TD.Shares.Collect(null, AirModelKey.Login, AirModelKey.AirSocketReConnecting, "", FunctionSucceed.None);
						}
					}
					else
					{
						// 没有网络重试不加计数
						Log.Debug("ReTryStartPush WaitNetWork");
						// The decrement undoes the increment above, so time spent offline does not
						// lengthen later backoff delays.
						mCurrentRetryCount--;
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ReTryStartPush");
			}

			if (m_pushConnectState != AirPushConnectState.Connected)
			{
				Log.Information("ReTryStartPush connect_to_fail");
				m_pushConnectState = AirPushConnectState.NotConnected;
				OnCallBack(AirMsgType.WebSocketListenFail);
			}
		}

		/// <summary>
		/// 判断当前是否是正常连接
		/// </summary>
		public bool IsPushConnected
		{
			get
			{
				return m_pushConnectState == AirPushConnectState.Connected;
			}
		}

		/// <summary>
		/// 关闭WebSocket通道
		/// </summary>
		public void StopRemoteListen()
		{
			try
			{
				StopRemoteListen("StopRemoteListen");
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "StopRemoteListen");
			}
		}

		/// <summary>
		/// 关闭PushWebSocket通道
		/// </summary>
		public void StopRemoteListen(bool isNetworkDisconnect)
		{
			try
			{
				StopRemoteListen("StopRemoteListen");
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "StopRemoteListen");
			}
		}

		/// <summary>
		/// Only sends the close command when a push socket exists. The caller's name goes in front
		/// of the command text.
		/// </summary>
		private void StopRemoteListen(string fromModule)
		{
			if (_pushSocket != null)
			{
				SendResponseCmd(fromModule + ",CloseWebSocket");
			}
		}

		/// <summary>
		/// 根据重连次数设定延迟等待时间
		/// </summary>
		private int GetTimerOutTime(int connCount)
		{
			// Counts below one are treated as one, so the delay is never shorter than one interval
			// plus the random part. For example, with CnnInterval 5 and count 0 or 1, the result
			// is 5 plus AirCommon.GetRandom(5).
			if (connCount <= 0)
			{
				connCount = 1;
			}

			int conTime = _pushConfig.CnnInterval;
			return (AirCommon.GetRandom(conTime) + (conTime * connCount));
		}

		/// <summary>
		/// Forwards to the overload with an expiry of 0.
		/// </summary>
		public bool SendDevInfoRequest(AirDevice dev)
		{
			return SendDevInfoRequest(dev, 0);
		}

		public bool SendDevInfoRequest(AirDevice dev, int intExpire)
		{
			return true;
		}

		/// <summary>
		/// Does nothing without a business user. Otherwise it makes two GET requests whose results
		/// are not checked. The first pushes a PushPcInfo message (computer name, IP, file server
		/// port and account id) to the account's devices. The second updates the PC record with the
		/// device name, MAC address, IP and port.
		/// </summary>
		public void PushPCInfo()
		{
			if (m_bizUser == null)
			{
				return;
			}

			try
			{
				string cmd = "PushPcInfo";
				Newtonsoft.Json.Linq.JObject pcinfo = new Newtonsoft.Json.Linq.JObject();
				pcinfo.Add("pcn", Common.GetComputerName());
				pcinfo.Add("ip", Common.GetIPAddress());
				pcinfo.Add("port", AirFileServer.FILE_SERVER_PORT);
				pcinfo.Add(CommonKeys.AccountId, m_bizUser?.AccountId ?? "");
				Newtonsoft.Json.Linq.JObject jObj = new Newtonsoft.Json.Linq.JObject();
				// The message envelope carries a new id from CreatePid under "lg", the command
				// name under "sn", and the payload under "data". It is URL-encoded into the push
				// URL along with a signature computed for the account id.
				jObj.Add("lg", AirCommon.CreatePid());
				jObj.Add("sn", cmd);
				jObj.Add("data", pcinfo);
				string pcInfoUrl = string.Format(AirSetting.UrlPushToDevice, AirSetting.UrlPostNoPrivate(m_bizUser?.AccountId ?? ""), AirConfig.Shares.AppType, m_bizUser.AccountId, CommonKeys.act, WebHelper.Shares.UrlEncode(jObj.ToString()), "ms", GetMessageSign(m_bizUser?.AccountId ?? ""));
				pcInfoUrl = WebHelper.Shares.AppendBasicInfoToUrl(pcInfoUrl, true, true);
				WebHelper.Shares.GetString(pcInfoUrl, m_sessionToken);

				string updatePcInfoUrl = string.Format(AirSetting.UrlUpdatePC, m_deviceName, AirCommon.GetMacAddress(), Common.GetIPAddress(), AirFileServer.FILE_SERVER_PORT);
				updatePcInfoUrl = WebHelper.Shares.AppendBasicInfoToUrl(updatePcInfoUrl, true, true);
				WebHelper.Shares.GetString(updatePcInfoUrl, m_sessionToken);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "PushPCInfo");
			}
		}

		/// <summary>
		/// The request and nickname token are sent encrypted. On result 1 the returned data fills
		/// the friend. Any other result is stored as ErrorCode together with the mail, and
		/// NotGarroVikUser still counts as valid.
		/// </summary>
		public AirFriend AddFriend(string fId, string fMail)
		{
			// A fresh AirFriend is returned when the request fails, when the reply lacks result or
			// data, or when an exception occurs. Callers get an object in every case, never null.
			AirFriend result = new AirFriend();
			try
			{
				var request = new Newtonsoft.Json.Linq.JObject();
				request.Add("myId", m_bizUser?.AccountId ?? "");
				request.Add("fId", fId);
				request.Add("fMail", fMail);
				request.Add("dk", Biz_DeviceID);
				request.Add("src", 24);
				string param = request.ToString();
				string token = string.Empty;
				var tokenobj = new Newtonsoft.Json.Linq.JObject();
				tokenobj.Add("t", "friendRequest");
				var nickNames = new Newtonsoft.Json.Linq.JArray();
				nickNames.Add(BizUser.NickName);
				tokenobj.Add("ns", nickNames);

				token = tokenobj.ToString();
				// fo and fd are added after the nickname token is built. The encrypted request
				// therefore carries a friendRequest token holding the current user's nickname.
				request.Add("fo", 1);
				request.Add("fd", token);
				string encryptStr = AirSetting.UrlFriend + string.Format("?data={0}", AirHelper.GetEncryptString(request.ToString(), AirCommon.Get_Business_Key));
				ExecuteResult execResult = WebHelper.Shares.GetString(encryptStr);
				if (execResult.IsOk)
				{
					var jRet = JsonParser.ParseString(AirHelper.GetDecryptString(execResult.ToString(), AirCommon.Get_Business_Key));
					if (jRet != null && jRet.ContainsKey("result") && jRet.ContainsKey("data"))
					{
						if (jRet.GetInt("result") == 1)
						{
							JsonObject data = jRet["data"] as JsonObject;
							result.Convert(data);
						}
						else
						{
							result.Mail = fMail;
							result.ErrorCode = (AirFriendErrCode)jRet.GetInt("result");
							if (result.ErrorCode == AirFriendErrCode.NotGarroVikUser)
							{
								result.IsValid = true;
							}
						}
					}
				}
				else
				{
					Log.Information("AddFriend", execResult.ReturnCode, execResult.Message);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AddFriend");
			}

			return result;
		}

		/// <summary>
		/// Success is read from the "result" field of the decrypted reply. A failed request, or any
		/// exception, gives false.
		/// </summary>
		public bool ResponseOfAddFriend(string fId, int operation)
		{
			bool bRet = false;
			try
			{
				var request = new Newtonsoft.Json.Linq.JObject();
				request.Add("myId", m_bizUser?.AccountId ?? "");
				request.Add("fId", fId);
				request.Add("cf", operation);
				request.Add("dk", Biz_DeviceID);
				request.Add("src", 24);

				// Only operation 1 attaches a beFriendResponse token with the user's nickname.
				// Other operations send only the id fields and the cf value.
				if (operation == 1)
				{
					string token = string.Empty;
					var tokenobj = new Newtonsoft.Json.Linq.JObject();
					tokenobj.Add("t", "beFriendResponse");
					var nickNames = new Newtonsoft.Json.Linq.JArray();
					nickNames.Add(BizUser.NickName);
					tokenobj.Add("ns", nickNames);
					token = tokenobj.ToString();
					request.Add("fo", 1);
					request.Add("fd", token);
				}

				string encryptStr = AirSetting.UrlFriend + string.Format("?data={0}", AirHelper.GetEncryptString(request.ToString(), AirCommon.Get_Business_Key));
				ExecuteResult execResult = WebHelper.Shares.GetString(encryptStr);
				if (execResult.IsOk)
				{
					bRet = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(execResult.ToString(), AirCommon.Get_Business_Key), "result");
				}
				else
				{
					Log.Information("ResponseOfAddFriend", execResult.ReturnCode, execResult.Message);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ResponseOfAddFriend");
			}

			return bRet;
		}

		/// <summary>
		/// Runs ResponseOfAddFriend on a background thread and passes its boolean result to the
		/// callback. A null callback is allowed, and then the result is dropped.
		/// </summary>
		public void ResponseOfAddFriendThread(string fid, int operation, EventHandler<BooleanEventArgs> callback)
		{
			ThreadStart ths = delegate ()
			{
				bool result = ResponseOfAddFriend(fid, operation);
				if (callback != null)
				{
					callback(this, new BooleanEventArgs(result));
				}
			};

			ThreadManager.Shares.Start("ResponseOfAddFriendThread", ths);
		}
	}
}
