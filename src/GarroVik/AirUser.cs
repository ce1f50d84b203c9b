/*
 * Holds the signed-in account as parsed from server JSON: profile, plan and file-size limits,
 * data-flow counters, remote-support fields and the device list. Convert builds a user through
 * UpdateUserInfo, then reads the business fields. As a side effect it also overwrites shared state
 * in AirSetting, AirConfig and TokenManager.Biz. ParseRS and ParseRSData add the remote-support
 * block, mostly filling only fields that are still empty. The avatar download runs as a
 * ThreadManager task, and GetDataFlow is serialized by a lock; each of these paths ends by raising
 * a refresh event.
 */
using System;
using System.Collections.Generic;
using SeldeVia;
using Foundation;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public class AirUser
	{

		/// <summary>
		/// Shared by all users and used here only to run image validation on the main thread from
		/// the background avatar download.
		/// </summary>
		private static NSObject _objInvoker = new NSObject();

		#region 记录设备流量信息

		/// <summary>
		/// 流量总量
		/// </summary>
		public Int64 TotalDataFlow;

		/// <summary>
		/// 使用量
		/// </summary>
		public Int64 UsedDataFlow;

		/// <summary>
		/// 流量刷新日期
		/// </summary>
		public Int64 DataFlowRefreshDays;

		/// <summary>
		/// 充值天数
		/// </summary>
		public Int64 TotalDay;

		/// <summary>
		/// 判断用户是否连续充值
		/// </summary>
		public int IsRecurring;

		/// <summary>
		/// 使用流量事件
		/// </summary>
		public event Action OnDataFlowRefresh;
		#endregion

		//用户状态
		public bool ClosePrivilege { get; set; }

		public BusinessTypeEnum BusinessType { get; set; }

		public int LanConnTimeOut { get; set; }

		public int WanConnTimeout { get; set; }

		public UserLoginStatusEnum LoginStatus { get; set; }
		//true表示用户为有效用户  false表示返回数据异常
		public bool IsValid
		{
			get
			{
				// Only Success counts as valid; every other status, including the ones
				// IsDisabledUser flags, gives false.
				return LoginStatus == UserLoginStatusEnum.Success;
			}
		}

		//true表示过期或冻结用户，显示为购买地址
		public bool IsDisabledUser
		{
			get
			{
				// Frozen and overdue accounts are the disabled ones; any other status, Success or
				// not, gives false here.
				switch (LoginStatus)
				{
					case UserLoginStatusEnum.Freeze:
					case UserLoginStatusEnum.AccountOverdue:
						return true;
					default:
						return false;
				}
			}
		}


		public UserRoleTypeEnum RoleType;// 记录用户权限类型
		/// <summary>
		/// UserRole is another name for the RoleType field, so setting either one changes both.
		/// </summary>
		public UserRoleTypeEnum UserRole { get => RoleType; set => RoleType = value; }

		// Software deployment of the business account, filled by the add-devices window.
		public int DeployStatus { get; set; }
		public int DeployCode { get; set; }
		public string DeployDaemonDownloadUrl { get; set; } = "";

		public UserRoleAuthorizeEnum RoleAuthorize = UserRoleAuthorizeEnum.All;

		public UserTypeEnum UserType;  // 记录用户用户类型

		public BusinessFunctionFeatureEnum FunctionFeature { get; set; } = BusinessFunctionFeatureEnum.Basic;


		//Remote Assist
		public RSUserRoleTypeEnum RS_RoleType { get; set; }

		public string RS_RemarkName { get; set; }

		public string RS_OwnerID { get; set; }

		public string PhotoUrl { get; set; }


		public int RS_CounselorLimit { get; set; }

		public int Status { get; set; }

		public int RS_Status { get; set; }

		public int RS_Total_Time { get; set; }

		public int RS_Used_Time { get; set; }

		public DateTime RS_Trial_Expire_Time { get; set; }

		/// <summary>
		/// Days until the business plan expires, as AirUserBase keeps it for the remote-support
		/// account; 0 while unknown.
		/// </summary>
		public int Expire_Days { get; set; }

		public UserLoginStatusEnum RS_LoginStatus { get; set; }

		/// <summary>
		/// Starts at 2, and ParseRS overwrites it with whatever rs_time_status reads as whenever a
		/// data object is present.
		/// </summary>
		public int RS_Time_Status { get; set; } = 2;


		public string AppLastModify = string.Empty;


		/// <summary>
		/// Starts as "CN", so ParseRS, which fills Country only when it is empty, replaces it only
		/// after UpdateUserInfo has set an empty en_key.
		/// </summary>
		public string Country = "CN";


		public string AutoToken = string.Empty;


		public AirAccountType AccountType = AirAccountType.Free;


		public Int64 FreeMaxFileSize = 20000000;


		public Int64 UnlockMaxFileSize = 200000000;

		public Int64 PremiumMaxFileSize = 1000000000;

		public Int64 PremiumMaxFMFileSize = 200000000;

		public Int64 UnlockDataFlow = 1000000000; //分享解锁

		public string PersonImageFile = string.Empty;


		public string SessionToken = string.Empty;


		public string Account = string.Empty;

		public string AccountId = string.Empty;   //user_id


		public string Name = string.Empty;


		public string NickName = string.Empty;


		public string CompanyName = string.Empty;

		public string Logo_Url = string.Empty;

		public string Biz_ID = string.Empty;

		public bool IsUnlock;

		public bool HasDevice;

		public bool ReadNew;

		public bool MailVerify;

		//用于判断文件夹是否能被传输
		public bool CanSendFolder;

		//用于标识是否已经加载Devices数据
		public bool? HasLoadUserDevices;

		//用户当前device DeviceID
		public string DeviceID;
		//用户当前Reomte Assist DeviceID
		//如果有值：与DeviceID不同
		public string RS_DeviceID;

		/// <summary>
		/// Held by GetDataFlow for the whole request and counter update, so concurrent GetDataFlow
		/// calls run one after another.
		/// </summary>
		private object mDataFlowLock = new object();


		private List<AirDevice> _userDevices;

		/// <summary>
		/// Reading never gives null: a null list, such as the one Dispose leaves, is replaced by a
		/// new empty list on the next read.
		/// </summary>
		public List<AirDevice> Devices
		{
			get {
				if (_userDevices == null) {
					_userDevices = new List<AirDevice>();
				}
				return this._userDevices;
			}
			set
			{ _userDevices = value; }
		}

		/// <summary>
		/// 复制用户的AccountId与Device列表
		/// </summary>
		/// <returns></returns>
		public AirUser Clone()
		{
			// Only AccountId and a new list holding the same AirDevice objects are copied; the
			// devices are shared with the original, and every other field keeps its default.
			AirUser airUser = new AirUser();
			try
			{
				airUser.AccountId = this.AccountId;
				airUser.Devices = new List<AirDevice>(this.Devices);
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), "AirFileNode.Clone");
			}
			return airUser;
		}

		/// <summary>
		/// 获取用户指定的Device
		/// </summary>
		/// <param name="devId"></param>
		/// <returns></returns>
		public AirDevice GetDevice(string devId)
		{
			// Each AirDevice is compared through its Equals with the raw id string; returns null
			// when nothing matches.
			return Devices.Find(a => a.Equals(devId));
		}

		/// <summary>
		/// 判断用户是否存在该Device
		/// </summary>
		/// <param name="devId"></param>
		/// <returns>True 存在</returns>
		public bool ExistsDevice(string devId)
		{
			// Uses the same match rule as GetDevice, but only reports whether any device passes
			// it.
			return Devices.Exists(a => a.Equals(devId));
		}

		/// <summary>
		/// 判断设备是否为安卓端
		/// </summary>
		/// <param name="devId"></param>
		/// <returns></returns>
		public bool IsAndroidDevice(string devId)
		{
			var isResult = false;
			// Gives false when the list is empty or when no device's DeviceID passes Compare
			// against devId.
			if (Devices != null && Devices.Count > 0)
			{
				var device = Devices.Find(aa => aa.DeviceID.Compare(devId));
				if (device != null)
				{
					isResult = device.DeviceType == AirDeviceType.Android;
				}
			}
			return isResult;
		}

		/// <summary>
		/// 安卓端系统版本
		/// </summary>
		public int LastAndroidVersion { get; set; }

		/// <summary>
		/// 以字典的方式初始化用户属性值
		/// </summary>
		/// <param name="dict"></param>
		public AirUser(JsonObject dict):this()
		{
			// If UpdateUserInfo returns early because the dict has no non-empty id, the new user
			// keeps an empty AccountId and an empty device list.
			UpdateUserInfo(dict);

		}

		public AirUser() {
			this.Devices = new List<AirDevice>();
		}

		/// <summary>
		/// 使用特权转换
		/// </summary>
		/// <param name="dict"></param>
		/// <returns></returns>
		public static AirUser Convert(JsonObject dict)
		{
			// Returns null for a null dict. An exception partway through is logged, and the partly
			// filled user is still returned.
			AirUser airUser = null;
			try
			{
				if (dict != null)
				{
					airUser = new AirUser(dict);
					if (dict.ContainsKey("business_type"))
					{
						airUser.BusinessType = (BusinessTypeEnum)dict.GetInt("business_type");
					}
					// Every converted user gets All here, whatever the dict holds, which replaces
					// the Basic default.
					airUser.FunctionFeature = BusinessFunctionFeatureEnum.All;
					if (dict.ContainsKey("close_privilege"))
					{
						airUser.ClosePrivilege = dict.GetInt("close_privilege") == 1;
					}
					if (dict.ContainsKey("app_last_modify"))
						airUser.AppLastModify = dict.GetString("app_last_modify");
					if (dict.ContainsKey("device"))
					{
						// Replaces the list made by the constructor with one parsed under the
						// AccountId that UpdateUserInfo has just set.
						airUser.Devices = AirDevice.Convert(airUser.AccountId, null, dict["device"] as JsonArray);
					}
					if (dict.ContainsKey("push_pub_url"))
					{
						// AirSetting values are shared, so converting a user also overwrites the
						// push URLs and the server timestamp held there.
						AirSetting.UrlPostBase = dict.GetString("push_pub_url");
					}
					if (dict.ContainsKey("push_tcp_sub_url"))
					{
						AirSetting.UrlPush = dict.GetString("push_tcp_sub_url");
					}
					if (dict.ContainsKey("role_id"))
						airUser.RoleType = (UserRoleTypeEnum)dict.GetInt("role_id");
					if (dict.ContainsKey("user_type"))
					{
						airUser.UserType = (UserTypeEnum)dict.GetInt("user_type");
					}
					if (dict.ContainsKey("auth")) {
						airUser.RoleAuthorize = (UserRoleAuthorizeEnum)dict.GetInt("auth");
					}

					//隧道服务器的时间戳
					if (dict.ContainsKey("server_timestamp"))
					{
						AirSetting.ServerTimeStamp = dict.GetLong("server_timestamp");
					}
					// This is set unconditionally, so a dict without a usable id writes an empty
					// account id into the shared config.
					AirConfig.ShareInstance.AccountID = airUser.AccountId;

					if (dict.ContainsKey("ftoken")) {
						AirConfig.ShareInstance.FToken = dict.GetString("ftoken");
					}
					TokenManager.Biz.Parse(dict);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirUser.Convert");
			}
			return airUser;
		}


    		

		public void DownPersonImage(JsonObject avatardata)
		{ 
			ThreadManager.ShareInstance.Add("airuser.getavatar", () => downloadPersonImage(avatardata), null);
		}

		/// <summary>
		/// 解析远程控制中的用户信息
		/// </summary>
		/// <param name="dict"></param>
		public void ParseRS(JsonObject dict) {
			// Expects the remote-support part under rs_data, holding a code and a data object.
			// Identity fields that UpdateUserInfo also sets are filled only while empty. RS_
			// fields, Status, remark, owner and time counters are always overwritten. An exception
			// is logged and keeps the fields set so far.
			try {
				var rsData = dict.GetObject("rs_data");
				if (rsData != null) {
					// The code is cast directly to the enum, so any number the server sends
					// becomes a status, even one with no named member.
					this.RS_LoginStatus = (UserLoginStatusEnum)rsData.GetInt("code");
					var data = rsData.GetObject("data");
					if (data != null) {
						TokenManager.RS.Parse(data);
						if (this.AccountId.IsEmpty()) {
							this.AccountId = data.GetString("id");
						}
						this.RS_RoleType = (RSUserRoleTypeEnum)data.GetInt("role_id");
						this.RS_CounselorLimit = data.GetInt("counselor_limit");

						if (this.NickName.IsEmpty()) {
							this.NickName = data.GetString("nickname");
						}
						if (this.CompanyName.IsEmpty()) {
							this.CompanyName = data.GetString("organization_name");
						}
						//RS_ID
						if (this.CompanyName.IsEmpty()) {
							this.CompanyName = data.GetString("company_name");
						}
						//biz_id
						if (data.ContainsKey("biz_id")) {
							this.Biz_ID = data.GetString("biz_id");
						}
						this.RS_RemarkName = data.GetString("remark_name");
						if (this.DeviceID.IsEmpty()) {
							this.DeviceID = data.GetString("device_id");
						}
						// RS_DeviceID always takes device_id, while DeviceID keeps any earlier
						// value, so the two can differ only when DeviceID was set before.
						this.RS_DeviceID = data.GetString("device_id");
						if (this.SessionToken.IsEmpty()) {
							this.SessionToken = data.GetString("session");
						}
						if (this.Country.IsEmpty()) {
							this.Country = data.GetString("country");
						}
						if (this.Logo_Url.IsEmpty()) {
							this.Logo_Url = data.GetString("logo_url");
						}
						this.Status = data.GetInt("status");
						if (data.GetObject("avatar") != null) {
							this.PhotoUrl = data.GetString("url");
						}
						if (this.Account.IsEmpty()) {
							this.Account = data.GetString("mail");
						}
						this.RS_OwnerID = data.GetString("owner_id");
						this.RS_Status = data.GetInt("rs_status");
						this.RS_Total_Time = data.GetInt("total_time");
						this.RS_Used_Time = data.GetInt("used_time");
						this.RS_Time_Status = data.GetInt("rs_time_status");
						if (data.ContainsKey("rs_trial_expire_time")) {
							var expireTime = data.GetLong("rs_trial_expire_time");
							// Zero or negative seconds leave RS_Trial_Expire_Time as it was, which
							// is DateTime.MinValue unless set earlier.
							if (expireTime > 0) {
								this.RS_Trial_Expire_Time = DateTimeHelper.FromSeconds(expireTime);
							}
						}
						AirSetting.ParsePushUrl(data);
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "AirRSUser.Convert");
			}
		}

		/// <summary>
		/// The sign-in's remote-support part: ParseRS fills this user's empty fields, and rsUser
		/// gets the login status and the member data. The shared account id is taken from it only
		/// when nothing set it before.
		/// </summary>
		public void ParseRSData(JsonObject dict, AirRSUser rsUser) {
			ParseRS(dict);
			rsUser.LoginStatus = this.RS_LoginStatus;
			var data = dict.GetObject("rs_data")?.GetObject("data");
			if (data != null) {
				rsUser.ParseData(data);
				if (AirConfig.ShareInstance.AccountID.IsEmpty())
					AirConfig.ShareInstance.AccountID = rsUser.AccountId;
			}
		}

		/// <summary>
		/// Under a lock on the list, each device is disposed with the given flag, then the list is
		/// cleared and nulled; an empty list is left as it is. Because the Devices getter recreates
		/// the list, reading it afterwards gives a fresh empty list, and HasLoadUserDevices is back
		/// to null.
		/// </summary>
		public void Dispose(bool isDispose = false){
			try {
				this.HasLoadUserDevices = null;
				if (this.Devices.Count > 0) {
					lock (this.Devices) {
						this.Devices.ForEach(obj=>obj.Dispose(isDispose));
						this.Devices.Clear();
					}
				
					this.Devices = null;
				}
			}catch(Exception ex){
				Log.Warning (ex, "AirUser.Dispose");
			}
		}

		/// <summary>
		/// Applies only to the same account. A missing or empty id, or one that differs (ignoring
		/// case) from a non-empty AccountId, leaves the user untouched and raises no event. For
		/// example, AccountId "abc" with dict id "ABC" passes, and AccountId becomes "ABC".
		/// </summary>
		public void UpdateUserInfo(JsonObject dict){
			string accountid = "";
			if (dict.ContainsKey ("id"))
				accountid = dict.GetString ("id");
			if (accountid.IsEmpty())
				return;
			if (!this.AccountId.IsEmpty() && string.Compare(this.AccountId,accountid,true) != 0)
				return;
			this.AccountId = accountid;
			if (dict.ContainsKey ("country"))
				this.Country = (dict["country"] as JsonObject).GetString("en_key");
			if (dict.ContainsKey ("mail"))
				this.Account = dict.GetString ("mail").Trim ();
			if (dict.ContainsKey ("name"))
				this.Name = dict.GetString ("name");
			if (dict.ContainsKey ("nickname"))
				this.NickName = dict.GetString ("nickname");
			if (dict.ContainsKey ("organization_name")) {
				this.CompanyName = dict.GetString ("organization_name");
			}
			// company_name is a fallback, used only when CompanyName is still empty after
			// organization_name.
			if (this.CompanyName.IsEmpty()) {
				if (dict.ContainsKey ("company_name"))
					this.CompanyName = dict.GetString ("company_name");
			}
			if (dict.ContainsKey ("logo_url"))
				this.Logo_Url = dict.GetString ("logo_url");
			if (dict.ContainsKey ("biz_id"))
				this.Biz_ID = dict.GetString ("biz_id");
			
			// A missing nickname is derived from the mail account through AirHelper.GetNickName.
			if (this.NickName.IsEmpty()) {
				if (!this.Account.IsEmpty())
					this.NickName = AirHelper.GetNickName(this.Account);
			}
			// This is read without a key check, so the total is rewritten on every update, even
			// when data_flow_total is absent.
			this.TotalDataFlow = dict.GetLong ("data_flow_total");

			if (dict.ContainsKey ("read_new"))
				this.ReadNew= dict.GetString ("read_new")=="1"?true:false; //消息是否已读
			if (dict.ContainsKey ("mail_verify"))
				this.MailVerify= dict.GetString ("mail_verify")=="1"?true:false; //邮箱是否已认证
			if (dict.ContainsKey ("has_device"))
				this.HasDevice= dict.GetString ("has_device")=="1"?true:false; //是否有Device
			if (dict.ContainsKey ("is_recurring"))
				this.IsRecurring = dict.GetInt ("is_recurring");
			
			// Folder sending is switched on at every update, whatever the dict holds.
			this.CanSendFolder = true;

			if (dict.ContainsKey ("device_id"))
				this.DeviceID = dict.GetString ("device_id");
			if (dict.ContainsKey("session"))
				this.SessionToken = dict.GetString("session");


			if (dict.ContainsKey ("config")) {
				var config = dict.GetObject ("config");
				if (config != null) {
					// Each limit is replaced only when its key is present, and the server value
					// passes through ToLinuxByte before it is stored.
					if (config.ContainsKey ("unlock_max_file_size"))
						this.UnlockMaxFileSize = config.GetLong ("unlock_max_file_size").ToLinuxByte ();
					if (config.ContainsKey ("vip_max_file_size"))
						this.PremiumMaxFileSize = config.GetLong ("vip_max_file_size").ToLinuxByte ();
					if (config.ContainsKey ("default_max_file_size"))
						this.FreeMaxFileSize = config.GetLong ("default_max_file_size").ToLinuxByte ();
					if (config.ContainsKey ("share_add_data_flow"))
						this.UnlockDataFlow = config.GetLong ("share_add_data_flow").ToLinuxByte ();
				}
			}
				
			
			if (dict.ContainsKey ("account_type"))
				this.AccountType = (AirAccountType)dict.GetInt("account_type");

			if (dict.ContainsKey("local_timeout"))
				this.LanConnTimeOut = dict.GetInt("local_timeout");

			if (dict.ContainsKey("remote_timeout"))
				this.WanConnTimeout = dict.GetInt("remote_timeout");

			if (dict.ContainsKey("last_phone_version"))
				this.LastAndroidVersion = dict.GetInt("last_phone_version");
			
			AirSetting.ParsePushUrl (dict);
			
			Log.Information("AirUser->current_soft_version:{0}, last_phone_version:{1}, deviceId:{2}", Common.GetSoftVersion(true), LastAndroidVersion, DeviceID);
			// This is raised last, after every field above is set, and runs synchronously on the
			// caller's thread.
			this.OnRefreshUserInfo ();
		}

        public event Action OnUserInfoRefresh;

		public void OnRefreshUserInfo()
		{
			if (OnUserInfoRefresh != null)
				OnUserInfoRefresh();
		}

		/// <summary>
		/// 截取图片名称
		/// </summary>
		/// <param name="strIconUrl"></param>
		/// <returns></returns>
		private string getUriFileName(string strIconUrl){
			return System.IO.Path.GetFileName (WebHelper.ShareInstance.UrlEncode (strIconUrl)).Split('?')[0];
		}

		/// <summary>
		/// 下载用户头像
		/// </summary>
		/// <param name="dictAvatar"></param>
		private void downloadPersonImage(JsonObject dictAvatar)
		{
			// A null avatar does nothing, not even the refresh event. The cache name joins the
			// cache folder, the last_updated stamp (or the current time as yyyyMMddHHmmss) and the
			// URL's file name, so a new stamp means a new download.
			if (dictAvatar != null) {
				string strImageUrl = "";
				string strTimestamp = "";
				if (dictAvatar.ContainsKey ("url"))
					strImageUrl = dictAvatar.GetString ("url");
				if (dictAvatar.ContainsKey ("last_updated"))
					strTimestamp = dictAvatar.GetString ("last_updated");
				else
					strTimestamp = DateTime.Now.ToString ("yyyyMMddHHmmss");
				

				//下载文件
				int iCnt = 0;
				string strImageFile = "";
				if (!strImageUrl.IsEmpty ()) {
					// Folder and stamp are joined by plain concatenation, with no separator added.
					var strTempFile = Folder.PersonImageCacheFolder + strTimestamp + "_" +System.IO.Path.GetFileName (strImageUrl);
					if (System.IO.File.Exists(strTempFile)) {
						// InvokeOnMainThread waits for the block, so strImageFile is already set
						// when the next check reads it.
						_objInvoker.InvokeOnMainThread(() => {
							if (strTempFile.IsValidImageFile())
								strImageFile = strTempFile;
						});
					}
					if (strImageFile.IsEmpty ()) {
						// Makes up to three attempts, each with a fresh GUID query appended to the
						// URL; a valid cached file skips the loop. Example: if attempts one and
						// two fail validation and the third passes, iCnt is 2 when the loop
						// breaks.
						do {
							var fulUrl = strImageUrl+ "?"+Common.NewGuid();
							WebHelper.ShareInstance.DownloadFileForSync (fulUrl, strTempFile);
							if (System.IO.File.Exists (strTempFile)) {
								_objInvoker.InvokeOnMainThread (() => {
									if (strTempFile.IsValidImageFile())
										strImageFile = strTempFile;
								});
							}
							if (!strImageFile.IsEmpty ())
								break;
							//重试下载
							iCnt++;
						} while (iCnt < 3);
					}
				}

				// This is empty after a missing URL or three failed attempts, and it is still
				// written and the event raised in either case.
				PersonImageFile = strImageFile;
				this.OnRefreshUserInfo ();
			}
		}

		#region 获取设备流量接口

		/// <summary>
		/// Sends the account id, encrypted with the business key, inside the request URL and
		/// decrypts the reply with the personal key. Returns false when the request fails or the
		/// reply carries no usable data object; exceptions are logged.
		/// </summary>
		public bool GetDataFlow(object sender)
		{
			JsonObject objResult = null;
			lock (mDataFlowLock)
			{
				try
				{
					//{"account_id": "xxx"}
					string strContent = "";
					string strResponse = "";
					strContent = (new JObject { { "account_id", this.AccountId } }).ToString (Newtonsoft.Json.Formatting.None);
					strContent = AirHelper.GetEncryptString (strContent, AirCommon.Get_Business_Key);
					var retExecute = WebHelper.ShareInstance.GetString (string.Format (AirSetting.UrlGetDataflow,strContent));
					if (retExecute.IsOk && !retExecute.ToString().IsEmpty ()) {
						strResponse = AirHelper.GetDecryptString (retExecute.ToString (), AirCommon.Get_Personal_Key);
						var objDict = JsonParser.ParseString (strResponse);
						// The reply must parse and carry a code of 1, and its data must be an
						// object, or the fetch counts as failed.
						if (objDict != null && objDict.ContainsKey ("code") && ((JsonNumber)objDict ["code"]).Value == 1) {
							objResult = objDict ["data"] as JsonObject;
						}
					}
					if (objResult == null)
						return false;
					this.ConvertDataFlow (objResult);
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "AirUser.GetDataFlow");
				}
			}
			return true;
		}

		/// <summary>
		/// 转换流量信息
		/// </summary>
		/// <param name="dictResult"></param>
		public void ConvertDataFlow(JsonObject dictResult)
		{
			// Each counter changes only when its key is present, so a partial reply keeps the
			// older values; OnDataFlowRefresh fires afterwards even if nothing changed.
			if (dictResult.ContainsKey("left_day"))
				this.DataFlowRefreshDays = dictResult.GetLong("left_day");
			if (dictResult.ContainsKey("total"))
				this.TotalDataFlow = dictResult.GetLong("total");
			if (dictResult.ContainsKey("used"))
				this.UsedDataFlow = dictResult.GetLong("used");
			if (dictResult.ContainsKey("total_day"))
				this.TotalDay = dictResult.GetLong("total_day");
			if (OnDataFlowRefresh != null)
				OnDataFlowRefresh();
		}
		#endregion
	}
}
