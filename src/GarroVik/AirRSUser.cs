/*
 * Holds the remote-service account for one signed-in user on top of the shared user base, filled
 * from a JSON object sent by the server. ParseData copies each recognised key into a typed
 * property and leaves absent keys untouched, so repeated calls merge updates rather than reset the
 * object. It also merges per-feature permission levels into Features, which the two permission
 * properties read. UpdateUserInfo refreshes only the custom role, and Dispose tears down the
 * device timer and device list inherited from the base.
 */
using System;
using System.Collections.Generic;

namespace GarroVik
{
	public class AirRSUser : AirUserBase
	{

        public AirRSUser() : base()
        {
            // Stamped so OnUserInfoRefresh handlers receive "RSUser" as the event argument and can
            // tell this account type apart from other user types.
            ClassType = "RSUser";
        }
        /// <summary>
        /// 角色类型
        /// </summary>
        public RSUserRoleTypeEnum RoleType
        {
            get { return roleType; }
            set { this.roleType = value; }
        }

        /// <summary>
        /// 远程类型
        /// </summary>
        public RSTypeEnum RSType
        {
            get { return rsType; }
            set { this.rsType = value; }
        }

        /// <summary>
        /// 专业版是否购买过
        /// </summary>
        public bool Has_Bought
        {
            get { return hasBought; }
            set { hasBought = value; }
        }
        /// <summary>
        /// 技术顾问数额
        /// </summary>
        public int CounselorLimit
        {
            get { return counselorLimit; }
            set { counselorLimit = value; }
        }
        /// <summary>
        /// 已邀请技术顾问数额
        /// </summary>
        public int CounselorUsingCount
        {
            get { return counselorUsingCount; }
            set { counselorUsingCount = value; }
        }

        /// <summary>
        /// 是否是试用用户，专业版是否试用
        /// </summary>
        public bool Is_Trial
        {
            get { return is_Trial; }
            set { is_Trial = value; }
        }

        /// <summary>
        /// 权限逻辑，批量删除
        /// </summary>
        public BulkFilePermissionsEnum DeleteDeviceFeature {
            // Reads the stored auth status for feature id 69 and casts it directly to the enum. An
            // id missing from Features falls back to Hidden.
            get {
                if (Features.ContainsKey(69)) {
                    return (BulkFilePermissionsEnum)Features[69];
                }
                else {
                    return BulkFilePermissionsEnum.Hidden;
                }
            }
        }
        /// <summary>
        /// 远程设备的重命名功能权限
        /// </summary>
        public BulkFilePermissionsEnum EditDeviceInfoFeature {
            // Same lookup as DeleteDeviceFeature but for feature id 82, with Hidden as the
            // fallback when ParseData never stored that id.
            get {
                if (Features.ContainsKey(82)) {
                    return (BulkFilePermissionsEnum)Features[82];
                }
                else {
                    return BulkFilePermissionsEnum.Hidden;
                }
            }
        }

        /// <summary>
        /// Both overdue flags need RSType to be Trial and differ only on Has_Bought. Trial with
        /// Has_Bought false makes IsTrialUserOverdue true and IsPayUserOverdue false, and Trial
        /// with Has_Bought true flips them. Any other RSType leaves both false.
        /// </summary>
        public bool IsTrialUserOverdue { get { return RSType == RSTypeEnum.Trial && !Has_Bought; } }
        public bool IsPayUserOverdue { get { return RSType == RSTypeEnum.Trial && Has_Bought; } }
        /// <summary>
        /// 当前账户受限状态 0 正常-1 限制
        /// </summary>
        public int Account_Status
        {
            get { return account_Status; }
            set { account_Status = value; }
        }
        /// <summary>
        /// 当前服务状态 0 正常 -1 1天到期-2 3天到期 -3 7天到期-4 30天到期-5 未付费 -6 已过期或超时-7未知-8员工自己被禁用
        /// </summary>
        public int Status
        {
            get { return status; }
            set { this.status = value; }
        }
        /// <summary>
        /// 设备个数
        /// </summary>
        public int DeviceLimits
        {
            get { return deviceLimits; }
            set { deviceLimits = value; }
        }
        /// <summary>
        /// 总时长
        /// </summary>
        public int Total_Time
        {
            get { return total_Time; }
            set { total_Time = value; }
        }

        /// <summary>
        /// 已使用时间
        /// </summary>
        public int Used_Time
        {
            get { return used_Time; }
            set { used_Time = value; }
        }



        /// <summary>
        /// 是否有无人值守功能
        /// </summary>
        public bool Have_Unattended_Function
        {
            get { return have_Unattended_Function; }
            set { have_Unattended_Function = value; }
        }

        /// <summary>
        /// 试用到期时间
        /// </summary>
        public DateTime Trial_Expire_Time
        {
            get { return trial_Expire_Time; }
            set { trial_Expire_Time = value; }
        }
        /// <summary>
        /// 当前试用时间状态
        /// </summary>
        public int Time_Status
        {
            get { return time_Status; }
            set { time_Status = value; }
        }

        /// <summary>
        /// Maps a feature id to its auth status. ParseData only adds or overwrites entries and
        /// never removes them, so an id dropped from a later payload keeps its old status.
        /// </summary>
        public Dictionary<int,int> Features = new Dictionary<int, int>();

        /// <summary>
        /// Rebuilds CustomizeRole from the nested object under the CustomizeRole key using
        /// AirUserKeys names, whereas ParseData does the same with AirRSUserKeys. A missing key or
        /// a null object leaves the current role as it is.
        /// </summary>
        public void UpdateUserInfo(JsonObject dictData)
        {
            if (dictData.ContainsKey(AirUserKeys.CustomizeRole))
            {
                var coustomizeData = dictData.GetObject(AirUserKeys.CustomizeRole);
                if (coustomizeData != null)
                {
                    CustomizeRole = new AirCustomizeRole()
                    {
                        RoleType = (UserRoleTypeEnum)coustomizeData.GetInt(AirUserKeys.ID),
                        Name = coustomizeData.GetString(AirUserKeys.Name)
                    };
                }
            }
        }

        /// <summary>
        /// Resets the loaded flag to null and stops the batch status timer. It then disposes every
        /// device before emptying the list, passing isDispose through to each device. Exceptions
        /// are logged as warnings and not rethrown.
        /// </summary>
        public void Dispose(bool isDispose = false) {
            try {
                HasLoadDevices = null;
                if (UpdateDevicesTimer != null) {
                    UpdateDevicesTimer?.Invalidate();
                    UpdateDevicesTimer = null;
                }
                // Only a non-empty list is disposed and dropped. Because the Devices getter
                // recreates a list when the field is null, reading Devices afterwards yields a
                // fresh empty list, not null.
                if (Devices?.Count > 0) {
                    // Locking the list object keeps other code that locks the same list from
                    // working on it while devices are disposed and removed.
                    lock (Devices) {
                        Devices?.ForEach(device => {
                            device?.Dispose(isDispose);
                        });
                        Devices?.Clear();
                    }
                    Devices = null;
                }
            }
            catch (Exception ex) {
                Serilog.Log.Warning(ex, "释放设备内存发现异常！");
            }

        }

        /// <summary>
        /// Returns at once on null input. Every field is guarded by ContainsKey, so a partial
        /// payload changes only the fields it carries.
        /// </summary>
        public void ParseData(JsonObject dictdata)
        {
            if (dictdata == null) { return; }
            if (dictdata.ContainsKey(AirRSUserKeys.ID))
            {
                AccountId = dictdata.GetString(AirRSUserKeys.ID);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.RoleId))
            {
                RoleType = (RSUserRoleTypeEnum)dictdata.GetInt(AirRSUserKeys.RoleId);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.RemarkName))
            {
                RemarkName = dictdata.GetString(AirRSUserKeys.RemarkName);
            }

            if (dictdata.ContainsKey(AirRSUserKeys.CounselorLimit))
            {
                CounselorLimit = dictdata.GetInt(AirRSUserKeys.CounselorLimit);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.counselor_using_count))
            {
                CounselorUsingCount = dictdata.GetInt(AirRSUserKeys.counselor_using_count);
            }
            // Read with a literal key instead of an AirRSUserKeys constant. The value fills the
            // base-class Expire_Days.
            if (dictdata.ContainsKey("expireDays"))
            {
                Expire_Days = dictdata.GetInt("expireDays");
            }
            if (dictdata.ContainsKey(AirRSUserKeys.IsTrial))
            {
                Is_Trial = dictdata.GetBool(AirRSUserKeys.IsTrial);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.DeviceId))
            {
                DeviceID = dictdata.GetString(AirRSUserKeys.DeviceId);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.HasUnattended))
            {
                // The server sends an integer here: exactly 1 becomes true, while 0, 2 or any
                // other value becomes false.
                Have_Unattended_Function = dictdata.GetInt(AirRSUserKeys.HasUnattended) == 1;
            }
            // The Status key feeds Account_Status, while the separate RSStatus key below feeds
            // Status. Swapping them would mix the account restriction code with the service state
            // code.
            if (dictdata.ContainsKey(AirRSUserKeys.Status))
            {
                Account_Status = dictdata.GetInt(AirRSUserKeys.Status);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.Country))
            {
                Country = dictdata.GetString(AirRSUserKeys.Country);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.NickName))
            {
                NickName = dictdata.GetString(AirRSUserKeys.NickName);
            }
            // Not guarded by ContainsKey. Whenever an avatar object is present, each parse starts
            // the background avatar download through GetUserImage.
            var avatardata = dictdata.GetObject(AirRSUserKeys.Avatar);
            if (avatardata != null)
            {
                GetUserImage(avatardata);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.OwnerId))
            {
                OwnerID = dictdata.GetString(AirRSUserKeys.OwnerId);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.RSStatus))
            {
                Status = dictdata.GetInt(AirRSUserKeys.RSStatus);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.TotalTime))
            {
                Total_Time = dictdata.GetInt(AirRSUserKeys.TotalTime);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.UsedTime))
            {
                Used_Time = dictdata.GetInt(AirRSUserKeys.UsedTime);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.RSTimeStatus))
            {
                Time_Status = dictdata.GetInt(AirRSUserKeys.RSTimeStatus);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.Device_Limit))
            {
                DeviceLimits = dictdata.GetInt(AirRSUserKeys.Device_Limit);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.RSType))
            {
                RSType = (RSTypeEnum)dictdata.GetInt(AirRSUserKeys.RSType);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.has_bought))
            {
                Has_Bought = dictdata.GetBool(AirRSUserKeys.has_bought);
            }
            if (dictdata.ContainsKey(AirRSUserKeys.CustomizeRole))
            {
                var coustomizeData = dictdata.GetObject(AirRSUserKeys.CustomizeRole);
                if (coustomizeData != null)
                {
                    CustomizeRole = new AirCustomizeRole()
                    {
                        RoleType = (UserRoleTypeEnum)coustomizeData.GetInt(AirRSUserKeys.ID),
                        Name = coustomizeData.GetString(AirRSUserKeys.Name)
                    };
                }
            }
            // Each array entry is converted to an object holding a feature id and an auth status.
            // A repeated id keeps the last status seen: entries (69,1) then (69,2) leave
            // Features[69] as 2.
            if (dictdata.ContainsKey(AirRSUserKeys.FeatureInfo)) {
                var featureArray = dictdata.GetArray(AirRSUserKeys.FeatureInfo);
                if (featureArray != null) {
                    foreach (var featuredata in featureArray) {
                        var feature = featuredata.ToObject<JsonObject>();
                        if (feature != null) {
                            var id = feature.GetInt(AirRSUserKeys.FeatureId);
                            var status = feature.GetInt(AirRSUserKeys.AuthStatus);
                            Features[id] = status;
                        }
                    }
                }
            }
            if (dictdata.ContainsKey(AirRSUserKeys.RSTrialExpireTime))
            {
                var expireTime = dictdata.GetLong(AirRSUserKeys.RSTrialExpireTime);
                // The server value is in seconds. Zero or a negative value leaves the previous
                // Trial_Expire_Time, which is the DateTime default until a positive value arrives.
                if (expireTime > 0)
                {
                    Trial_Expire_Time = DateTimeHelper.FromSeconds(expireTime);
                }
            }
        }

        /// <summary>
        /// Defaults used until the server sends a value: the Owner role, the Basic remote type, and
        /// a time status of 2.
        /// </summary>
        RSUserRoleTypeEnum roleType = RSUserRoleTypeEnum.Owner;
        RSTypeEnum rsType = RSTypeEnum.Basic;
        bool hasBought;
        int counselorLimit;
        int counselorUsingCount;
        bool is_Trial;
        int account_Status;
        int status;
        int deviceLimits;
        int total_Time;
        int used_Time;
        bool have_Unattended_Function;
        DateTime trial_Expire_Time;
        int time_Status = 2;
	}
}
