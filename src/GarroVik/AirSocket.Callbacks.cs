/*
 * Holds the connection state of a single shared client session and links it to each registered
 * device. A link first tries a direct LAN check-login over HTTP and otherwise opens a WAN pipe
 * through a data address fetched from a server. Link attempts are serialized per device by its LAN
 * and WAN lock objects and counted by try counters. Their outcomes set the device's LinkState and
 * are reported through the OnCallBack overloads, which all end in the CallBack event. Outgoing
 * commands are wrapped in a JSON request envelope and written to the device pipe under one send
 * lock, and assigning User disposes the previous user and registers the new user's devices for
 * pinging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Foundation;
using Serilog;
using SuperSocket.ClientEngine;

namespace GarroVik
{
	public partial class AirSocket : NSObject
	{
		private NSObject _objInvoker = new NSObject();

		private DateTime _socketOpenTime = DateTime.Now;

		private Queue<string> _socketMsgs = new Queue<string>();

		private object _objlockSocket = new object();

		public AirTpType LoginTpType = AirTpType.Account;

		private string mAcct = string.Empty;

		private string mPwd = string.Empty;

		private string mDeviceID = string.Empty;

		private string mSessionToken = string.Empty;

		private List<string> mlstHistoryMsg = new List<string>();

		/// <summary>
		/// Serializes SendCommand, so reading a device's pid and token and writing to its pipe
		/// happen as one step across threads.
		/// </summary>
		private object mSendLocker = new object();

		private AirPushConfig _pushConfig = new AirPushConfig();

		private object mRestartListenLocker = new object();

		/// <summary>
		/// Sums two independent draws in [0, maxval), so the result lies in [0, 2*maxval-2] and
		/// clusters near maxval. Random.Next returns 0 for a zero bound and throws for a negative
		/// one.
		/// </summary>
		private int getDeviceStartVal(int maxval)
		{
			Random random = new Random();
			return random.Next(maxval) + random.Next(maxval);
		}

		/// <summary>
		/// The delay grows linearly with the attempt number and adds a random spread. With
		/// CnnInterval 10 and retry 3, the result is 30 plus a value from 0 to 18. A retry of zero
		/// or less is treated as retry 1.
		/// </summary>
		private int getNextRetryAfter(int intCurrentRetry)
		{
			if (intCurrentRetry <= 0)
			{
				intCurrentRetry = 1;
			}
			int cnnInterval = _pushConfig.CnnInterval;
			return getDeviceStartVal(cnnInterval) + intCurrentRetry * cnnInterval;
		}

		public bool SendDevInfoRequest(AirDevice dev)
		{
			return SendDevInfoRequest(dev, 0);
		}

		/// <summary>
		/// Returns true without sending anything when no user is logged in, so callers see that
		/// case as success. Otherwise it publishes a server-info request that carries the account
		/// id as channel, this client's public key, and the current Unix seconds as pid.
		/// </summary>
		public bool SendDevInfoRequest(AirDevice dev, int intExpire)
		{
			if (mUser == null)
			{
				return true;
			}
			string uri = "/cfunc/server_info_request/";
			return sendToPub(dev, new Newtonsoft.Json.Linq.JObject
			{
				{
					"pid",
					DateTimeHelper.CurrentUnixSeconds
				},
				{
					"uri",
					uri
				},
				{
					"channel_id",
					mUser?.AccountId
				},
				{
					"pub_key",
					AirEncryption.ShareInstance.PublicKey
				}
			}, "comm_function", intExpire, false);
		}

		/// <summary>
		/// Announces this computer's name, IP and file-server port in two requests. The first
		/// pushes a server_info_response to the account's phones, and the second updates the PC
		/// record keyed by device ID and MAC. Any exception is logged and swallowed, so if the
		/// first request throws, the second is not sent.
		/// </summary>
		public void PushPCInfo()
		{
			if (mUser == null)
			{
				return;
			}
			try
			{
				string uri = "/cfunc/server_info_response/";
				Newtonsoft.Json.Linq.JObject result = new Newtonsoft.Json.Linq.JObject
				{
					{
						"sname",
						Common.GetComputerName()
					},
					{
						"ip",
						Common.GetIPAddress()
					},
					{
						"fport",
						AirFileServer.FILE_SERVER_PORT
					},
					{
						"channel_id",
						mUser?.AccountId
					}
				};
				Newtonsoft.Json.Linq.JObject value = new Newtonsoft.Json.Linq.JObject
				{
					{
						"pid",
						AirCommon.CreatePid()
					},
					{
						"uri",
						uri
					},
					{
						"result",
						result
					}
				};
				Newtonsoft.Json.Linq.JObject message = value;
				string url = string.Format(AirSetting.UrlPushToDevice, AirSetting.UrlPostNoPrivate(mUser?.AccountId), AirConfig.ShareInstance.AppType, mUser.AccountId, "phone", WebHelper.ShareInstance.UrlEncode(message.ToString()), "0", getPubToken(mUser?.AccountId));
				url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url, addJtoken: true, addBasicUrl: true);
				WebHelper.ShareInstance.GetString(url, mSessionToken);
				string updateUrl = string.Format(AirSetting.UrlUpdatePC, mDeviceID, AirCommon.GetMacAddress(), Common.GetIPAddress(), AirFileServer.FILE_SERVER_PORT);
				updateUrl = WebHelper.ShareInstance.AppendBasicInfoToUrl(updateUrl, addJtoken: true, addBasicUrl: true);
				WebHelper.ShareInstance.GetString(updateUrl, mSessionToken);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "PushPCInfo");
			}
		}

		public event EventHandler<AirEventArgs> LoginCallBack;

		public event EventHandler<AirEventArgs> CallBack;

		public event EventHandler TextCallback;

		/// <summary>
		/// Every assignment of Connected increments CurrentConnectedCount, even when the state is
		/// already Connected, so the count tracks connect calls rather than transitions.
		/// </summary>
		public GarroVikStateEnum SocketState
		{
			get
			{
				return _SocketState;
			}
			set
			{
				if (value == GarroVikStateEnum.Connected)
				{
					CurrentConnectedCount++;
				}
				_SocketState = value;
			}
		}

		public static AirSocket Shares => ShareInstance;
		/// <summary>
		/// Creates the instance lazily under _locker. If the constructor throws, the error is
		/// logged and null is returned, and the next access tries again.
		/// </summary>
		public static AirSocket ShareInstance
		{
			get
			{
				if (_instance == null)
				{
					lock (_locker)
					{
						try
						{
							_instance = new AirSocket();
						}
						catch (Exception ex)
						{
							Log.Warning(ex, "AirSocket.Instance");
						}
					}
				}
				return _instance;
			}
		}

		/// <summary>
		/// Created on first access and reused afterwards.
		/// </summary>
		public Dictionary<string, ManualResetEvent> TimeoutControllers
		{
			get
			{
				if (_TimeoutControllers == null)
				{
					_TimeoutControllers = new Dictionary<string, ManualResetEvent>();
				}
				return _TimeoutControllers;
			}
		}

		public Dictionary<string, string> RemoteMessages
		{
			get
			{
				if (_RemoteMessages == null)
				{
					_RemoteMessages = new Dictionary<string, string>();
				}
				return _RemoteMessages;
			}
		}

		public string SessionToken => mSessionToken;

		public string DeviceID => mDeviceID;

		public string RS_DeviceID
		{
			get
			{
				if (mUser == null)
				{
					return "";
				}
				return mUser.RS_DeviceID;
			}
		}

		public string UniqueID => AirConfig.ShareInstance.Unique_Device_ID;

		/// <summary>
		/// Guarded on User and User.Devices being set, then searches UserDevices for any Android
		/// entry. Returns false when there is no user or no device list.
		/// </summary>
		public bool IsExistsAndroidDevice
		{
			get
			{
				bool result = false;
				if (User != null && User.Devices != null)
				{
					result = UserDevices.Any((AirDevice aa) => aa.DeviceType == AirDeviceType.Android);
				}
				return result;
			}
		}

		/// <summary>
		/// True when UserDevices holds an entry whose DeviceID compares equal to dev's. Returns
		/// false for a null dev, no user or no list.
		/// </summary>
		public bool IsExistsDevice(AirDevice dev)
		{
			bool result = false;
			if (dev != null && User != null && UserDevices != null)
			{
				AirDevice airDevice = UserDevices.Find((AirDevice a) => a.DeviceID.Compare(dev.DeviceID));
				if (airDevice != null)
				{
					dev = airDevice;
				}
				result = UserDevices.Any((AirDevice aa) => aa.DeviceID.Compare(dev.DeviceID));
			}
			return result;
		}

		public List<AirDevice> SOSDevices
		{
			get
			{
				if (_sosDevices == null)
				{
					_sosDevices = new List<AirDevice>();
				}
				return _sosDevices;
			}
		}

		public bool IsOnlyRemoteSupport
		{
			get
			{
				if (User == null)
				{
					return false;
				}
				return User.UserType == UserTypeEnum.RemoteSupport;
			}
		}

		/// <summary>
		/// Replacing the user first disposes the previous one. Each device of the new user is then
		/// bound and registered while the new Devices list is locked. A non-null value must have a
		/// non-null Devices list, and setting null only disposes the old user.
		/// </summary>
		public AirUser User
		{
			get
			{
				return mUser;
			}
			set
			{
				if (mUser != null)
				{
					mUser.Dispose(true);
				}
				mUser = value;
				if (value != null && value.Devices.Count > 0)
				{
					lock (value.Devices)
					{
						value.Devices.ForEach(delegate(AirDevice dev)
						{
							AddDeviceCallback(dev, "AirSocket.User");
						});
					}
				}
			}
		}

		/// <summary>
		/// Marks the device alive, binds it to this socket and hands it to the ping manager when
		/// one exists. Exceptions are logged, not thrown.
		/// </summary>
		public void AddDeviceCallback(AirDevice dev, string fromModule)
		{
			try
			{
				if (dev != null)
				{
					Log.Information("AddDeviceCallback->{0},from:{1}", dev.Info, fromModule);
					dev.IsAlive = true;
					dev.Socket = this;
					if (_pushPingMgr != null)
					{
						_pushPingMgr.AddDevice(dev);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AddDeviceCallback");
			}
		}

		/// <summary>
		/// Only Free accounts are limited. Their data flow is refreshed first, and the result is
		/// true once total minus used is zero or less, e.g. total 500 and used 500 gives true. Any
		/// other account type, or no user, gives false.
		/// </summary>
		public bool CheckDataflowOvertop()
		{
			bool isOvertop = false;
			if (User != null && User.AccountType == AirAccountType.Free)
			{
				User.GetDataFlow(null);
				isOvertop = (User.TotalDataFlow - User.UsedDataFlow <= 0);
			}
			Log.Information("DataflowOvertop : " + isOvertop, Array.Empty<object>());
			return isOvertop;
		}

		/// <summary>
		/// Chooses the limit by account type. GarroVikTeam shares the Premium limit, while
		/// NotAccountLogin and any unlisted type get 0. A user must be set, since mUser is read
		/// directly.
		/// </summary>
		public long UserMaxFileSize
		{
			get
			{
				switch (mUser.AccountType)
				{
				default:
					return 0L;
				case AirAccountType.NotAccountLogin:
					return 0L;
				case AirAccountType.Free:
					return mUser.FreeMaxFileSize;
				case AirAccountType.Unlock:
					return mUser.UnlockMaxFileSize;
				case AirAccountType.Premium:
					return mUser.PremiumMaxFileSize;
				case AirAccountType.GarroVikTeam:
					return mUser.PremiumMaxFileSize;
				}
			}
		}

		public long MaxMsgMid => mMaxMsgMid;

		/// <summary>
		/// Private, so instances come only through ShareInstance. Each one registers with the event
		/// bus when constructed.
		/// </summary>
		private AirSocket()
		{
			EventBus.ShareInstance.Register(this);
		}

		/// <summary>
		/// Without a type, the command goes under the "command" key with the device's 7bb token
		/// appended, or the literal "null" when no token is set. With a type, cmd is stored
		/// verbatim under that key. The pid is the device's CurrentPid, returned through strPid so
		/// callers can match the reply. Errors are logged, and strPid stays empty if reading the
		/// device failed.
		/// </summary>
		public void SendCommand(AirDevice dev, string cmd, out string strPid, string type = null)
		{
			strPid = string.Empty;
			lock (mSendLocker)
			{
				try
				{
					strPid = dev.CurrentPid;
					string token7bb = dev.Token7bb;
					if (string.IsNullOrEmpty(token7bb))
					{
						token7bb = "null";
					}
					Newtonsoft.Json.Linq.JObject body = new Newtonsoft.Json.Linq.JObject();
					if (type == null)
					{
						body.Add("command", Newtonsoft.Json.Linq.JToken.FromObject($"{cmd}&7bb={token7bb}"));
					}
					else
					{
						body.Add(type, cmd);
					}
					Newtonsoft.Json.Linq.JObject message = new Newtonsoft.Json.Linq.JObject();
					message.Add("pid", Newtonsoft.Json.Linq.JToken.FromObject(strPid));
					message.Add("from", Newtonsoft.Json.Linq.JToken.FromObject("web"));
					message.Add("to", Newtonsoft.Json.Linq.JToken.FromObject("phone"));
					message.Add("ptype", Newtonsoft.Json.Linq.JToken.FromObject("request"));
					message.Add("body", body);
					string json = message.ToString(Newtonsoft.Json.Formatting.None);
					dev.PipeWebSocket.Send(json, "");
					Log.Debug("----->SendCommand.name={1},cmd={0}", cmd, dev.Info);
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "AirSocket.Send");
				}
			}
		}

		/// <summary>
		/// Makes up to three attempts to fetch the bit-data address and parse it into
		/// dev.LBSBitData, stopping at the first parsed result. Returns 0 when the first attempt
		/// succeeds. Otherwise it returns the code of the most recent failed attempt, even when a
		/// later attempt succeeded, so callers check LBSBitData rather than the code.
		/// </summary>
		private int getBitDataAddress(AirDevice dev)
		{
			int tryCount = 0;
			int maxTries = 3;
			int errorCode = 0;
			do
			{
				ExecuteResult bitDataAddress = AirHelper.GetBitDataAddress(dev.DeviceID, dev.IMSI);
				if (bitDataAddress.NoError && bitDataAddress.Value != null)
				{
					dev.LBSBitData = AirLBSBitData.Convert(bitDataAddress.Value as JsonObject, false);
					if (dev.LBSBitData != null)
					{
						break;
					}
				}
				errorCode = bitDataAddress.Code;
				tryCount++;
				// The condition never holds, so this waits the full 300 ms, including after the
				// last attempt.
				SpinWait.SpinUntil(() => false, 300);
			}
			while (tryCount < maxTries);
			return errorCode;
		}

		/// <summary>
		/// Falls back to 5 when there is no user or the user's value is not positive.
		/// WanConnTimeout below falls back to 30 the same way.
		/// </summary>
		public int LanConnTimeout
		{
			get
			{
				if (mUser != null && mUser.LanConnTimeOut > 0)
				{
					return mUser.LanConnTimeOut;
				}
				return 5;
			}
		}

		public int WanConnTimeout
		{
			get
			{
				if (mUser != null && mUser.WanConnTimeout > 0)
				{
					return mUser.WanConnTimeout;
				}
				return 30;
			}
		}

		/// <summary>
		/// Builds the check-login request and sends it over the device pipe instead of direct HTTP.
		/// For E2EE devices, the public key and a verification token are appended, and then the
		/// whole query is encrypted into one q parameter plus the device type. The localhost host
		/// only lets UriBuilder parse the relative command and is dropped again, leaving the path
		/// followed by the new query.
		/// </summary>
		public void SendCheckLoginCmd(AirDevice dev, out string strPid, bool isFirstChecklogin)
		{
			Log.Information("AirSocket->sendCheckLogin -> {0}", dev?.Info);
			string cmd = "";
			cmd = string.Format(AirPhoneInterface.URL_CHECKLOGIN, getLogicKey(dev), Common.GetComputerName().ToUrlEncode(), getTimeStampMD5(), isFirstChecklogin ? 1 : 0, DeviceID, User.NickName.ToUrlEncode(), User.Account.ToUrlEncode(), dev.OwnerID);
			cmd = WebHelper.ShareInstance.AppendBasicInfoToUrl(cmd, addJtoken: false, addBasicUrl: true);
			if (dev.EnableE2ee)
			{
				cmd = $"{cmd}&pub={AirEncryption.ShareInstance.PublicKey.ToUrlEncode()}&pv={getPubKeyVerification(dev)}";
				UriBuilder uriBuilder = new UriBuilder(string.Format("http://127.0.0.1{0}", cmd));
				string query = uriBuilder.Query.TrimStart('?');
				uriBuilder.Query = $"q={AirHelper.EncryptCheckLoginString(query, dev)}&device_type={AirHelper.Biz_Device_Type}";
				cmd = $"{uriBuilder.Path}{uriBuilder.Query}";
			}
			Log.Debug("LinkLanWithoutLocker->CheckLogin");
			SendCommand(dev, cmd, out strPid);
		}

		/// <summary>
		/// Succeeds only when the HTTP ping returns a JSON object containing a port key. On that
		/// response it records whether E2EE is on and, when access_state is present, whether access
		/// authorization is needed (value 1). It raises NeedAccessAuthorize only if callbacks are
		/// allowed and IsLessVer1012 is false.
		/// </summary>
		private bool sendPingCmd(AirDevice dev, bool allowCallback = true)
		{
			bool result = false;
			try
			{
				string ipAddress = dev.NetOption.IPAddress;
				string port = dev.NetOption.Port.ToString();
				ExecuteResult pingResult = WebHelper.ShareInstance.GetStringWithoutJToken($"http://{ipAddress}:{port}{AirPhoneInterface.URL_PING}", LanConnTimeout);
				if (pingResult.IsOk)
				{
					string response = pingResult.ToString();
					if (response.IsEmpty())
					{
						Log.Debug("sendPingCmd device:{0} -> return value is empty", dev.Info);
					}
					else if (JsonParser.ParseJson(response) is JsonObject jsonObject && jsonObject.ContainsKey("port"))
					{
						result = true;
						dev.EnableE2ee = jsonObject.GetBool("e2e_encrypt");
						if (jsonObject.ContainsKey("access_state"))
						{
							dev.NeedAccessAuthorize = (jsonObject.GetInt("access_state") == 1);
						}
						if (dev.NeedAccessAuthorize && allowCallback && !dev.IsLessVer1012())
						{
							OnCallBack(AirMsgType.NeedAccessAuthorize, "", dev);
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.SendPing");
			}
			return result;
		}

		/// <summary>
		/// Returns a fresh GUID followed by the hash of that GUID, the device ID and this client's
		/// public key, so each call yields a different value.
		/// </summary>
		private string getPubKeyVerification(AirDevice dev)
		{
			string guid = Common.NewGuid();
			string hash = Common.GetHashString(guid + dev.DeviceID + AirEncryption.ShareInstance.PublicKey);
			return guid + hash;
		}

		/// <summary>
		/// Pings without raising the NeedAccessAuthorize callback.
		/// </summary>
		public bool SendPingDevice(AirDevice device)
		{
			return sendPingCmd(device, allowCallback: false);
		}

		/// <summary>
		/// True for Terminate, SignOut, Knockout and None, and false for any other state such as
		/// Connected.
		/// </summary>
		public bool IsTerminate
		{
			get
			{
				if (SocketState != GarroVikStateEnum.Terminate && SocketState != GarroVikStateEnum.SignOut && SocketState != GarroVikStateEnum.Knockout)
				{
					return SocketState == GarroVikStateEnum.None;
				}
				return true;
			}
		}

		/// <summary>
		/// Performs the direct LAN login without taking the device's LAN lock; LinkLan adds the
		/// lock and try counting around it. The steps are a ping and then an HTTP check-login sent
		/// straight to the device address. On pass=1 with a 7bb token, the device switches to LAN:
		/// monitoring and any WAN attempt stop, the old pipe closes, the returned address, keys and
		/// versions are stored, and a LAN pipe is opened.
		/// </summary>
		public void LinkLanWithoutLocker(AirDevice dev, string fromModle = "")
		{
			if (dev == null || dev.NetOption.IsEmpty)
			{
				Log.Debug("LinkLanWithoutLocker -> dev is null or netoption is null");
				return;
			}
			Log.Information("LinkLanWithoutLocker -> ping device: {0}, {1}, type = {2} from {3}", dev.Info, dev.NetOption.ToString(), dev.DeviceType, fromModle);
			fromModle += "->LinkLanWithoutLocker";
			if (!sendPingCmd(dev))
			{
				return;
			}
			dev.LinkState = LinkDeviceStateEnum.PingLanSucc;
			string logicKey = getLogicKey(dev);
			string requestUri = "";
			requestUri = $"http://{dev.NetOption.IPAddress}:{dev.NetOption.Port}{string.Format(AirPhoneInterface.URL_CHECKLOGIN, logicKey, Common.GetComputerName().ToUrlEncode(), getTimeStampMD5(), dev.IsFirstCheckLogin ? 1 : 0, DeviceID, User.NickName.ToUrlEncode(), User.Account.ToUrlEncode(), dev.OwnerID)}";
			if (dev.EnableE2ee)
			{
				requestUri = $"{requestUri}&pub={AirEncryption.ShareInstance.PublicKey.ToUrlEncode()}&pv={getPubKeyVerification(dev)}";
				UriBuilder uriBuilder = new UriBuilder(requestUri);
				// Unlike SendCheckLoginCmd, the absolute URI keeps its host here, and only the
				// query is replaced by the encrypted q parameter.
				uriBuilder.Query = $"q={AirHelper.EncryptCheckLoginString(uriBuilder.Query.TrimStart('?'), dev)}";
				requestUri = uriBuilder.ToString();
			}
			Log.Information("LinkLanWithoutLocker->CheckLogin->{0}", dev.Info);
			// A device waiting for access authorization gets a fixed timeout of 30 instead of the
			// normal LAN timeout.
			int connTimeout = dev.NeedAccessAuthorize ? 30 : LanConnTimeout;
			ExecuteResult executeResult = WebHelper.ShareInstance.GetString(requestUri, mSessionToken, connTimeout);
			if (!executeResult.NoError)
			{
				Log.Information("AirSocket->LinkLAN -> Code={0},Message={1}", executeResult.ReturnCode, executeResult.Message);
			}
			else
			{
				string response = executeResult.ToString();
				// E2EE responses are decrypted before parsing. A response that does not parse to
				// an object ends up in the final logging branch.
				JsonObject jsonObject = JsonParser.ParseJson(dev.EnableE2ee ? AirEncryption.ShareInstance.DecrpytData(response) : response) as JsonObject;
				if (jsonObject != null && jsonObject.GetInt("pass") == 1 && jsonObject.ContainsKey("7bb"))
				{
					dev.StopLanMonitor();
					dev.AbortLinkWan(fromModle);
					dev.Token7bb = jsonObject.GetString("7bb");
					dev.LinkState = LinkDeviceStateEnum.Success;
					// The old pipe is closed before the new address fields are stored and the LAN
					// pipe is created further down.
					dev.PipeWebSocket.Close(fromModle);
					if (jsonObject.ContainsKey("usewifi"))
					{
						dev.NetOption.UseWiFi = jsonObject.GetBool("usewifi");
					}
					if (jsonObject.ContainsKey("ip"))
					{
						dev.NetOption.IPAddress = jsonObject.GetString("ip");
					}
					if (jsonObject.ContainsKey("port"))
					{
						dev.NetOption.Port = jsonObject.GetInt("port");
					}
					// socket_port, dk and ak are read without a key check, unlike the optional
					// fields above.
					dev.NetOption.SocketPort = jsonObject.GetInt("socket_port");
					dev.EnKey = jsonObject.GetString("dk");
					dev.ASKey = jsonObject.GetString("ak");
					string previousAppVersion = dev.AppVersion;
					if (jsonObject.ContainsKey("appver"))
					{
						dev.AppVersion = jsonObject.GetString("appver");
					}
					string sdkLevel = jsonObject.GetString("sdklevel");
					if (sdkLevel.IsNotEmpty())
					{
						dev.SDKApiLevel = sdkLevel;
					}
					dev.Status = AirDeviceStatus.Lan;
					dev.PipeWebSocket.CreateDevicePipe(fromModle + ".AirSocket.LinkLan", AirDeviceStatus.Lan);
					// When both beta and appver are present, appver is read again as an integer
					// and compared with the version held before this login. Only a change rewrites
					// AppVersion and refreshes the beta relation.
					if (jsonObject.ContainsKey("beta") && jsonObject.ContainsKey("appver"))
					{
						dev.IsBeta = jsonObject.GetBool("beta");
						int appVersion = jsonObject.GetInt("appver");
						if (previousAppVersion.ToInt32() != appVersion)
						{
							dev.AppVersion = appVersion.ToString();
							dev.GetBetaRelation();
						}
					}
					if (dev.NeedAccessAuthorize)
					{
						OnCallBack(AirMsgType.DeviceAuthSuccess, "", dev);
					}
					dev.LinkWatch.Finish();
				}
				else if (jsonObject != null && jsonObject.ContainsKey("err"))
				{
					// An err key takes precedence over the pass=0 case below, which is only
					// considered for devices that need access authorization.
					doRecvResponseErr(dev, jsonObject);
				}
				else if (jsonObject != null && dev.NeedAccessAuthorize && jsonObject.ContainsKey("pass") && jsonObject.GetInt("pass") == 0)
				{
					doRecvResponsePass(dev, jsonObject);
				}
				else
				{
					Log.Information("AirSocket->LinkLAN.CheckLogin.Device={0}, Result={1}", dev.Info, executeResult.Value);
				}
			}
		}

		/// <summary>
		/// Skips devices that lack network options or are not alive. AddLANLockNum is called before
		/// waiting on LockLinkLAN, and CheckTryLinkLANCount decides whether to attempt. The count
		/// is incremented in finally, so every call past the early returns counts, including
		/// refused or failed ones.
		/// </summary>
		public void LinkLan(AirDevice dev, string callFrom)
		{
			if (dev == null)
			{
				Log.Information("AirSocket->LinkLAN -> dev == null");
				return;
			}
			if (dev.NetOption.IsEmpty || !dev.IsAlive)
			{
				Log.Information("AirSocket->LinkLan.return -> name: {0}, hasNetOption: {1}, isAlive: {2}", dev.Info, !dev.NetOption.IsEmpty, dev.IsAlive);
				return;
			}
			try
			{
				dev.AddLANLockNum();
				lock (dev.LockLinkLAN)
				{
					if (dev.CheckTryLinkLANCount())
					{
						LinkLanWithoutLocker(dev, "AirSocket.LinkLAN");
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				dev.LinkState = LinkDeviceStateEnum.Exception;
				Log.Warning(ex, "ThreadLinkLAN");
			}
			finally
			{
				dev.AddTryLinkLANCount();
			}
		}

		/// <summary>
		/// Remote-support devices get a WAN pipe directly. Other devices fetch a data address
		/// first; on success the websocket URL is built with the channel token and client IDs, the
		/// WAN pipe opens, DevicePipeConnecting is raised, and the bit-data address is loaded if
		/// missing. Like LinkLan, the try count is raised after every attempt that passes the early
		/// return.
		/// </summary>
		public void LinkWan(AirDevice dev, string fromModule)
		{
			if (mUser == null || dev == null || !dev.IsAlive)
			{
				Log.Information("AirSocket->LinkWan -> dev == null || !dev.IsAlive from: {0}", fromModule);
				return;
			}
			Log.Information("LinkWan -> {0} at {1} from: {2}", dev.Info, DateTime.Now, fromModule);
			try
			{
				dev.AddWANLockNum();
				lock (dev.LockLinkWAN)
				{
					if (dev.CheckTryLinkWANCount())
					{
						if (dev.IsRemoteSupport)
						{
							dev.PipeWebSocket.CreateDevicePipe(fromModule + ".AirSocket.LinkWan", AirDeviceStatus.Wan);
						}
						else
						{
							JsonObject dataAddress = AirHelper.GetLBDataAddress(dev.DeviceID);
							if (dataAddress.ContainsKey("GetDataAddress"))
							{
								// The server error is added to a fixed base to form the link
								// state, so an ErrorCode of 5 gives -1340995.
								dev.LinkState = (LinkDeviceStateEnum)(-1341000 + dataAddress.GetInt("ErrorCode"));
								OnCallBack(AirMsgType.DeviceGetSocketAddressFaild, JsonParser.SaveString(dataAddress), dev);
							}
							else
							{
								AirLBSData airLBSData = AirLBSData.Convert(dataAddress, false);
								if (airLBSData == null)
								{
									dev.LinkState = LinkDeviceStateEnum.ParseDataAddressFailed;
									OnCallBack(AirMsgType.DeviceCanNotAnalysisData, string.Empty, dev);
								}
								else
								{
									dev.LBSData = airLBSData;
									dev.LBSData.RealDataUrl = $"{airLBSData.WssUrl}/web?id={dev.DeviceID}&token={dev.ChannelToken}&heartbeat=1&version={Common.GetSoftVersion(true)}&device_type={AirHelper.Biz_Device_Type}&client_device_id={ShareInstance.DeviceID}&device_id={ShareInstance.DeviceID}";
									dev.LBSData.RealDataUrl = WebHelper.ShareInstance.AppendBasicInfoToUrl(dev.LBSData.RealDataUrl, addJtoken: true, addBasicUrl: true);
									Log.Debug("LinkWan.LBSData.Url-> " + airLBSData.WssUrl);
									dev.PipeWebSocket.CreateDevicePipe(fromModule + ".AirSocket.LinkWan", AirDeviceStatus.Wan);
									OnCallBack(AirMsgType.DevicePipeConnecting, string.Empty, dev);
									int errorCode = 0;
									if (dev.LBSBitData == null)
									{
										errorCode = getBitDataAddress(dev);
									}
									if (dev.LBSBitData == null)
									{
										// Uses the same scheme with another base, so an error code
										// of 7 gives -1341993.
										dev.LinkState = (LinkDeviceStateEnum)(-1342000 + errorCode);
									}
								}
							}
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				dev.LinkState = LinkDeviceStateEnum.Exception;
				Log.Warning(ex, "ThreadLinkWAN");
			}
			dev.AddTryLinkWANCount();
		}

		/// <summary>
		/// Raises CallBack with the changed device list and logs any handler exception instead of
		/// propagating it.
		/// </summary>
		public void OnCallBack(AirMsgType t, List<AirDevice> changedDevices, string callFrom = "")
		{
			try
			{
				this.CallBack?.Invoke(this, new AirEventArgs(t, changedDevices)
				{
					CallFrom = callFrom
				});
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.OnCallBack");
			}
		}

		/// <summary>
		/// These shorter overloads all forward to the five-argument form below; this one passes the
		/// device with a null message.
		/// </summary>
		public void OnCallBack(AirMsgType t, AirDevice dev)
		{
			OnCallBack(t, null, dev);
		}

		public void OnCallBack(AirMsgType t, AirDevice dev, string err, object value)
		{
			OnCallBack(t, null, dev, err, value);
		}

		public void OnCallBack(AirMsgType t)
		{
			OnCallBack(t, dev: null, err: null, value: string.Empty);
		}

		public void OnCallBack(AirMsgType t, object msg)
		{
			OnCallBack(t, msg, null, string.Empty);
		}

		public void OnCallBack(AirMsgType t, object msg, AirDevice dev)
		{
			OnCallBack(t, msg, dev, string.Empty);
		}

		/// <summary>
		/// Records the message type on the device before raising the event, so LastMsgType is set
		/// even without subscribers. Handler exceptions are logged and do not reach the caller, and
		/// a throwing handler stops the remaining subscribers for that event.
		/// </summary>
		public void OnCallBack(AirMsgType t, object msg, AirDevice dev, string err, object value = null)
		{
			try
			{
				if (dev != null)
				{
					dev.LastMsgType = t;
				}
				this.CallBack?.Invoke(this, new AirEventArgs(t, msg, dev, err)
				{
					Value = value
				});
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.OnCallBack");
			}
		}

		public void ShowAlert(object alert)
		{
			OnCallBack(AirMsgType.NewAlert, alert);
		}

		public bool IsConnected => SocketState == GarroVikStateEnum.Connected;

		public bool IsNotAccountLogin
		{
			get
			{
				if (User != null)
				{
					return User.AccountType == AirAccountType.NotAccountLogin;
				}
				return false;
			}
		}

		/// <summary>
		/// Fires only while connected, so a report that arrives after disconnecting is dropped. The
		/// RS-account, knockout, password and unbind callbacks below use the same gate.
		/// </summary>
		public void OnCallbackForJTokenKnockout()
		{
			if (IsConnected)
			{
				OnCallBack(AirMsgType.KnockoutByJToken, dev: null, err: null, value: string.Empty);
			}
		}

		public void OnCallbackForRSAccountNotExist()
		{
			if (IsConnected)
			{
				OnCallBack(AirMsgType.KnockoutRSAccountNotExist, dev: null, err: null, value: string.Empty);
			}
		}

		/// <summary>
		/// Only true has an effect: it marks push as not connected and sets the socket state to
		/// Knockout. Assigning false does nothing.
		/// </summary>
		public bool Knockout
		{
			set
			{
				if (value)
				{
					_pushConnectState = AirPushConnectState.NotConnected;
					SocketState = GarroVikStateEnum.Knockout;
				}
			}
		}

		/// <summary>
		/// showAlert travels to handlers as the event's Value.
		/// </summary>
		public void OnCallbackForSwitchAccount(bool showAlert = true)
		{
			OnCallBack(AirMsgType.SwitchAccount, dev: null, err: null, value: showAlert);
		}

		public void OnCallbackForChangedLanguageAndAutoLogin()
		{
			OnCallBack(AirMsgType.ChangedLanguageAndAutoLogin, dev: null, err: null, value: string.Empty);
		}

		public void OnCallbackForChangedLanguageNoLogin()
		{
			OnCallBack(AirMsgType.ChangedLanguageNoLogin, dev: null, err: null, value: string.Empty);
		}

		public void OnCallbackForKnockout(object json)
		{
			if (IsConnected && SocketState != GarroVikStateEnum.Knockout)
			{
				OnCallBack(AirMsgType.Knockout, json, null, string.Empty);
			}
		}

		public void OnCallbackForPwdChanged()
		{
			if (IsConnected)
			{
				OnCallBack(AirMsgType.PwdChange);
			}
		}

		public void OnCallbackForUnbind()
		{
			if (IsConnected)
			{
				OnCallBack(AirMsgType.Unbind);
			}
		}

		/// <summary>
		/// Reloads devices from the user-info response. Only code 1 with a data array replaces
		/// currUserDevices and the groups, after merging with the current UserDevices, and raises
		/// DeviceChanged; any other response leaves the list unchanged. callBack runs in finally,
		/// so it runs after success, failure or an ignored response.
		/// </summary>
		private void refreshDevices(Action callBack, bool refreshDeviceStatus = true, bool allowSendDevInfoRequest = true)
		{
			try
			{
				string userInfo = getUserInfo("refreshDevices");
				Log.Debug("refreshDevices->{0}", userInfo);
				if (userInfo.IsNotEmpty())
				{
					if (JsonParser.ParseString(userInfo) is JsonObject jsonObject && jsonObject.GetInt("code") == 1 && jsonObject.GetArray("data") is JsonArray array)
					{
						List<AirDevice> devices = AirDevice.Convert(mUser.AccountId, UserDevices.ToList(), array);
						UserDeviceGroups = getUserDeviceGroups();
						currUserDevices = devices;
						OnCallBack(AirMsgType.DeviceChanged, devices);
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.RefreshDevices");
			}
			finally
			{
				callBack?.Invoke();
			}
		}

		/// <summary>
		/// Deactivates each device whose AirMirror is activated. Does nothing when no user is
		/// logged in.
		/// </summary>
		public void SetAirMirrorDeactivated()
		{
			if (mUser != null)
			{
				List<AirDevice> activatedDevices = UserDevices.Where((AirDevice aa) => aa.AirMirror.IsActivated).ToList();
				if (activatedDevices != null && activatedDevices.Count > 0)
				{
					activatedDevices.ForEach(delegate(AirDevice device)
					{
						device.SetAirMirrorDeActivated();
					});
				}
			}
		}
	}
}
