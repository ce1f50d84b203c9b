/*
 * Supplies the state that user types share: identity strings, the device list and groups, the
 * timer that refreshes device states, and the cached avatar. GetUserImage reads an avatar object
 * and queues StartDownAvatarImage on a background worker. The worker looks for a valid cached
 * image and downloads with retries when needed. It then stores the path in PersonImageFile and
 * raises OnUserInfoRefresh with ClassType as the argument.
 */
using System;
using System.Collections.Generic;
using Foundation;
using System.IO;

namespace GarroVik
{
	public class AirUserBase
	{
		/// <summary>
		/// 用户类型
		/// </summary>
		public string ClassType { get; set; } = "";
		/// <summary>
		/// 是否加载过设备列表
		/// </summary>
		public bool? HasLoadDevices { get; set; }

		/// <summary>
		/// 设备在线时间的有效天数
		/// 小于0无限制
		/// </summary>
		public int Expire_Days { get; set; } = 0;
        /// <summary>
        /// 我的设备列表
        /// </summary>
        public List<AirDevice> Devices
        {
            get
            {
                // Created on first read, so this getter never returns null, even after the field
                // has been set to null.
                if (devices == null)
                {
                    devices = new List<AirDevice>();
                }
                return devices;
            }
            set { this.devices = value; }
        }
        /// <summary>
        /// 群列表
        /// </summary>
        public List<BusinessItem> DeviceGroups
        {
            get { return deviceGroups; }
            set { deviceGroups = value; }
        }
        public AirCustomizeRole CustomizeRole { get; set; } = null;
        /// <summary>
        /// 批量获取更新设备状态定时器
        /// </summary>
        public NSTimer UpdateDevicesTimer
        {
            get { return updateDevicesTimer; }
            set { updateDevicesTimer = value; }
        }

        /// <summary>
        /// Invalidates the current timer before storing the new one, so at most one timer set
        /// through here keeps firing. Passing null simply stops the old timer.
        /// </summary>
        public void SetUpdateTimer(NSTimer updateTimer) {
            if (UpdateDevicesTimer != null) {
                UpdateDevicesTimer.Invalidate();
            }
            UpdateDevicesTimer = updateTimer;
        }

        /// <summary>
        /// 用户权限
        /// </summary>
        public UserRoleAuthorizeEnum RoleAuthorize { get; set; } = UserRoleAuthorizeEnum.All;

        /// <summary>
        /// 本机设备ID
        /// </summary>
        public string DeviceID { get; set; } = "";
        /// <summary>
        /// 账号备注名
        /// </summary>
        public string RemarkName { get; set; } = "";
        /// <summary>
        /// 本机公司的ID
        /// </summary>
        public string OwnerID { get; set; } = "";
        /// <summary>
        /// 账号ID
        /// </summary>
        public string AccountId { get; set; } = "";
        /// <summary>
        /// 账号
        /// </summary>
        public string Account { get; set; } = string.Empty;
        /// <summary>
        /// 用户昵称
        /// </summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// 用户头像URL
        /// </summary>
        public string AvatarUrl { get; set; } = string.Empty;
        /// <summary>
        /// cbs 用户昵称
        /// </summary>
        public string NickName { get; set; } = string.Empty;
        /// <summary>
        /// BizID
        /// </summary>
        public string Biz_ID { get; set; } = string.Empty;
        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; } = string.Empty;
        /// <summary>
        /// 设备GUID
        /// </summary>
        public string Unique_Id { get; set; } = "";

        public string Country { get; set; } = "china";

        /// <summary>
        /// 登录状态
        /// </summary>
        public UserLoginStatusEnum LoginStatus { get; set; }
        /// <summary>
        /// 是否有账号
        /// </summary>
        public bool IsEmpty { get { return AccountId.IsEmpty(); } }
        /// <summary>
        /// 头像文件
        /// </summary>
        public string PersonImageFile
        {
            get { return personImageFile; }
            set { this.personImageFile = value; }
        }

        #region Events
        public event EventHandler<string> OnUserInfoRefresh;
        #endregion

        public AirUserBase()
        {
        }

        /// <summary>
        /// Uses the avatar's last-updated value as a cache stamp, or the current time as
        /// yyyyMMddHHmmss when none is given. Without a URL nothing is queued and PersonImageFile
        /// is unchanged.
        /// </summary>
        public void GetUserImage(JsonObject avatardata)
        {
            if (avatardata == null) { return; }
            var strIconUrl = "";
            var strLastUpdateTime = "";
            if (avatardata.ContainsKey(AirUserKeys.Url))
            {
                strIconUrl = avatardata.GetString(AirUserKeys.Url);
                AvatarUrl = strIconUrl;
            }
            if (avatardata.ContainsKey(AirUserKeys.LastUpdated))
            {
                strLastUpdateTime = avatardata.GetString(AirUserKeys.LastUpdated);
            }
            else
            {
                strLastUpdateTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            }
            if (strIconUrl.IsNotEmpty())
            {
                // Queued under the name GetUserImage so the network download runs off the calling
                // thread.
                ThreadManager.Shares.Add("GetUserImage", () => {
                    StartDownAvatarImage(strIconUrl, strLastUpdateTime);
                });
            }
        }

        /// <summary>
        /// Runs on a worker thread. The cache path joins the stamp and the URL's file name: stamp
        /// v7 and a URL ending in head.png give v7_head.png in the cache folder. A new stamp
        /// therefore leads to a new file and a fresh download.
        /// </summary>
        void StartDownAvatarImage(string strIconUrl, string strLastUpdateTime)
        {
            var strImageFile = "";
            var nMaxTryCount = 3;
            var nTryCount = 0;
            var strAccount = strIconUrl;
            var strAccessTime = strLastUpdateTime;
            if (strAccount.IsNotEmpty())
            {
                var strTempFile = Folder.PersonImageCacheFolder + strAccessTime + "_" + Path.GetFileName(strAccount);

                if (File.Exists(strTempFile))
                {
                    // InvokeOnMainThread runs the block synchronously, so strImageFile is already
                    // set when it is tested below. The image validity check itself runs on the
                    // main thread.
                    Q.InvokeOnMainThread(() => {
                        if (strTempFile.IsValidImageFile())
                        {
                            strImageFile = strTempFile;
                        }
                    });
                }

                if (strImageFile.IsEmpty())
                {
                    // Makes at most three download attempts. Each attempt adds a fresh GUID as a
                    // nocache query so a cached copy is not returned. The loop stops as soon as
                    // the written file checks as a valid image.
                    do
                    {
                        var strURL = strIconUrl +
                               "?nocache=" +
                               Common.NewGuid();
                        WebHelper.Shares.DownloadFileForSync(strURL, strTempFile);
                        if (File.Exists(strTempFile))
                        {
                            Q.InvokeOnMainThread(() => {
                                if (strTempFile.IsValidImageFile())
                                {
                                    strImageFile = strTempFile;
                                }
                            });
                        }
                        if (strImageFile.IsNotEmpty())
                        {
                            break;
                        }
                        else
                        {
                            nTryCount++;
                        }
                    }
                    while (nTryCount < nMaxTryCount);
                }
            }
            // If every attempt fails, this stores an empty path in place of any earlier one. The
            // refresh event is raised either way.
            PersonImageFile = strImageFile;
            this.OnRefreshUserInfo();
        }

        public void OnRefreshUserInfo()
        {
            // Handlers get ClassType as the argument, for example "RSUser" for the remote-service
            // account.
            OnUserInfoRefresh?.Invoke(this,ClassType);
        }

        /// <summary>
        /// Static object used here only to reach InvokeOnMainThread from worker threads.
        /// </summary>
        static NSObject Q = new NSObject();
        List<AirDevice> devices;
        List<BusinessItem> deviceGroups;
        NSTimer updateDevicesTimer;
        string personImageFile = "";
    }
}
