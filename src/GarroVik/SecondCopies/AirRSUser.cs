/*
 * Holds an account's profile and remote-support entitlements, and fills them from JSON. ParseData
 * copies each field whose key is present and records feature permissions in Features. It passes an
 * avatar object to GetUserImage, which queues downloadPersonImage on ThreadManager.Shares. That
 * method fills a cache file, stores its path in PersonImageFile and raises OnUserInfoRefresh with
 * ClassType. DeleteDeviceFeature and EditDeviceInfoFeature read the Features map back, and Dispose
 * releases the device list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
namespace GarroVik
{
    public class AirUserBase
    {
        /// <summary>
        /// Sent as the string argument of OnUserInfoRefresh; AirRSUser sets it to "mc.rs".
        /// </summary>
        public string ClassType { get; set; } = "";
        private List<AirDevice> _userDevices;
        /// <summary>
        /// Nullable, so it has three states; Dispose resets it to null.
        /// </summary>
        public bool? HasLoadDevices { get; set; }
        public UserRoleAuthorizeEnum RoleAuthorize { get; set; } = UserRoleAuthorizeEnum.All;
        public string DeviceID { get; set; } = "";
        public string RemarkName { get; set; } = "";
        public string OwnerID { get; set; } = "";
        public string AccountId { get; set; } = "";
        public string Name { get; set; } = string.Empty;
        public string NickName { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
        public string Unique_Id { get; set; } = "";
        public string Country { get; set; } = "CN";
        public string PersonImageFile { get; set; } = "";
        /// <summary>
        /// The getter creates an empty list when the field is null, so reads never yield null, even
        /// after Dispose or after a null assignment.
        /// </summary>
        public List<AirDevice> Devices
        {
            get
            {
                if (_userDevices is null)
                {
                    _userDevices = new List<AirDevice>();
                }

                return _userDevices;
            }

            set
            {
                _userDevices = value;
            }
        }

        public List<BusinessItem> DeviceGroups { get; set; }
        public AirCustomizeRole CustomizeRole { get; set; }
        public UserLoginStatusEnum LoginStatus { get; set; }
        /// <summary>
        /// Static and shared by every instance; it is used only to run the image-validity checks on
        /// the main thread.
        /// </summary>
        private static Foundation.NSObject _objInvoker = new Foundation.NSObject();
        public event EventHandler<string> OnUserInfoRefresh;


        /// <summary>
        /// Returns without effect when avatardata is null or has no non-empty "url". When
        /// "last_updated" is missing, the current local time formatted as yyyyMMddHHmmss takes its
        /// place, so the cache file name differs from earlier names of the same image.
        /// </summary>
        public void GetUserImage(JsonObject avatardata)
        {
            if (avatardata is null)
            {
                return;
            }

            string strIconUrl = "";
            string strLastUpdateTime = "";
            if (avatardata.ContainsKey("url"))
            {
                strIconUrl = avatardata.GetString("url");
            }

            if (avatardata.ContainsKey("last_updated"))
            {
                strLastUpdateTime = avatardata.GetString("last_updated");
            }
            else
            {
                strLastUpdateTime = DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            if (strIconUrl.IsNotEmpty())
            {
                // The download goes through ThreadManager.Shares under this key, with the url and
                // the time stamp captured as locals.
                ThreadManager.Shares.Add("airrsuser.getavatar", () =>
                {
                    downloadPersonImage(strIconUrl, strLastUpdateTime);
                }, null);
            }
        }

        private void downloadPersonImage(string imageUrl, string updateTime)
        {
            int maxCount = 3;
            string fileUrl = imageUrl;
            string last_updated = updateTime;
            int count = 0;
            string strImageFile = "";
            if (fileUrl.IsNotEmpty())
            {
                // The cache name is last_updated + "_" + the URL's file name. For example, time
                // stamp T and a URL ending in face.png give PersonImageCacheFolder + T +
                // "_face.png", so a new time stamp means a new file.
                string strTempFile = Folder.PersonImageCacheFolder + last_updated + "_" + System.IO.Path.GetFileName(fileUrl);
                if (System.IO.File.Exists(strTempFile))
                {
                    // InvokeOnMainThread waits for the delegate to finish, so strImageFile is
                    // already set when it is tested below. An existing file that is not a valid
                    // image falls through to the download loop.
                    _objInvoker.InvokeOnMainThread(() =>
                    {
                        if (strTempFile.IsValidImageFile())
                        {
                            strImageFile = strTempFile;
                        }
                    });
                }

                if (strImageFile.IsEmpty())
                {
                    // At most maxCount (3) attempts are made. After each failure count goes 0 to 1
                    // to 2 to 3, and the loop ends at 3; a valid image breaks out early.
                    do
                    {
                        // A new GUID query string gives each attempt a distinct URL.
                        string strNewUrl = fileUrl + "?" + Common.NewGuid();
                        WebHelper.Shares.DownloadFileForSync(strNewUrl, strTempFile);
                        if (System.IO.File.Exists(strTempFile))
                        {
                            _objInvoker.InvokeOnMainThread(() =>
                            {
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

                        count += 1;
                    }
                    while (count < maxCount);
                }
            }

            // Runs even when every attempt failed, which leaves PersonImageFile empty, and
            // handlers are notified either way.
            PersonImageFile = strImageFile;
            OnRefreshUserInfo();
        }

        public void OnRefreshUserInfo()
        {
            // Copying the delegate first stops a concurrent unsubscribe from nulling it between
            // the check and the call.
            var handler = OnUserInfoRefresh;
            handler?.Invoke(this, ClassType);
        }
    }

    public class AirRSUser : AirUserBase
    {
        public RSUserRoleTypeEnum RoleType { get; set; } = RSUserRoleTypeEnum.Owner;
        public RSTypeEnum RSType { get; set; } = RSTypeEnum.Basic;
        /// <summary>
        /// Maps a feature id (FeatureTypeEnum values) to its auth status (BulkFilePermissionsEnum
        /// values); ParseData fills it.
        /// </summary>
        public Dictionary<int, int> Features = new Dictionary<int, int>();
        /// <summary>
        /// Stays 2 until "rs_time_status" is parsed.
        /// </summary>
        public int Time_Status { get; set; } = 2;

        public AirRSUser()
        {
            ClassType = "mc.rs";
        }

        public int CounselorLimit { get; set; }
        public bool Is_Trial { get; set; }

        /// <summary>
        /// For example, a "feature_info" entry with feature_id 69 and auth_status 2 makes this
        /// ReadOnly; with no entry for 69 it returns Hidden.
        /// </summary>
        public BulkFilePermissionsEnum DeleteDeviceFeature
        {
            get
            {
                if (Features.ContainsKey((int)FeatureTypeEnum.DeleteDevice))
                {
                    return (BulkFilePermissionsEnum)Features[(int)FeatureTypeEnum.DeleteDevice];
                }

                return BulkFilePermissionsEnum.Hidden;
            }
        }

        /// <summary>
        /// Same lookup as DeleteDeviceFeature, keyed by 82.
        /// </summary>
        public BulkFilePermissionsEnum EditDeviceInfoFeature
        {
            get
            {
                if (Features.ContainsKey((int)FeatureTypeEnum.EditDeviceInfo))
                {
                    return (BulkFilePermissionsEnum)Features[(int)FeatureTypeEnum.EditDeviceInfo];
                }

                return BulkFilePermissionsEnum.Hidden;
            }
        }

        public int Account_Status { get; set; }
        public int Status { get; set; }
        public int Total_Time { get; set; }
        public int Used_Time { get; set; }
        public bool Have_Unattended_Function { get; set; }
        public DateTime Trial_Expire_Time { get; set; }

        /// <summary>
        /// Refreshes only the custom role, built the same way as in ParseData; all other fields
        /// stay unchanged.
        /// </summary>
        public void UpdateUserInfo(JsonObject dictData)
        {
            if (dictData.ContainsKey("customize_role"))
            {
                var customizeObj = dictData.GetObject("customize_role");
                if (customizeObj is object)
                {
                    CustomizeRole = new AirCustomizeRole() { RoleType = (UserRoleTypeEnum)customizeObj.GetInt("id"), Name = customizeObj.GetString("name") };
                }
            }
        }

        /// <summary>
        /// Passes isDispose to each device's Dispose, clears the list under its own lock and nulls
        /// the field, after which Devices returns a new empty list. An empty list is left in place.
        /// Exceptions are logged as warnings and not rethrown.
        /// </summary>
        public void Dispose(bool isDispose = false)
        {
            try
            {
                HasLoadDevices = null;
                if (Devices.Count > 0)
                {
                    lock (Devices)
                    {
                        Devices.ForEach(obj =>
                        {
                            obj.Dispose(isDispose);
                        });
                        Devices.Clear();
                    }

                    Devices = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirUser.Dispose");
            }
        }

        /// <summary>
        /// Only keys present in dictdata overwrite fields, so a partial payload keeps the earlier
        /// values.
        /// </summary>
        public void ParseData(JsonObject dictdata)
        {
            if (dictdata.ContainsKey("id"))
            {
                AccountId = dictdata.GetString("id");
            }

            if (dictdata.ContainsKey("role_id"))
            {
                RoleType = (RSUserRoleTypeEnum)dictdata.GetInt("role_id");
            }

            if (dictdata.ContainsKey("counselor_limit"))
            {
                CounselorLimit = dictdata.GetInt("counselor_limit");
            }

            if (dictdata.ContainsKey("remark_name"))
            {
                RemarkName = dictdata.GetString("remark_name");
            }

            if (dictdata.ContainsKey("is_trial"))
            {
                Is_Trial = dictdata.GetBool("is_trial");
            }

            if (dictdata.ContainsKey("device_id"))
            {
                DeviceID = dictdata.GetString("device_id");
            }

            if (dictdata.ContainsKey("has_unattended_func"))
            {
                // Only 1 gives true; 0 or any other number gives false.
                Have_Unattended_Function = dictdata.GetInt("has_unattended_func") == 1;
            }

            if (dictdata.ContainsKey("status"))
            {
                Account_Status = dictdata.GetInt("status");
            }

            // Read without a key check, and processed only when an object comes back.
            var avatardata = dictdata.GetObject("avatar");
            if (avatardata is object)
            {
                GetUserImage(avatardata);
            }

            if (dictdata.ContainsKey("owner_id"))
            {
                OwnerID = dictdata.GetString("owner_id");
            }

            if (dictdata.ContainsKey("rs_status"))
            {
                Status = dictdata.GetInt("rs_status");
            }

            if (dictdata.ContainsKey("total_time"))
            {
                Total_Time = dictdata.GetInt("total_time");
            }

            if (dictdata.ContainsKey("used_time"))
            {
                Used_Time = dictdata.GetInt("used_time");
            }

            if (dictdata.ContainsKey("rs_time_status"))
            {
                Time_Status = dictdata.GetInt("rs_time_status");
            }

            if (dictdata.ContainsKey("rs_type"))
            {
                RSType = (RSTypeEnum)dictdata.GetInt("rs_type");
            }

            if (dictdata.ContainsKey("customize_role"))
            {
                var customizeObj = dictdata.GetObject("customize_role");
                if (customizeObj is object)
                {
                    CustomizeRole = new AirCustomizeRole() { RoleType = (UserRoleTypeEnum)customizeObj.GetInt("id"), Name = customizeObj.GetString("name") };
                }
            }

            if (dictdata.ContainsKey("feature_info"))
            {
                var featuresArray = dictdata.GetArray("feature_info");
                if (featuresArray is object)
                {
                    foreach (IJsonType item in featuresArray)
                    {
                        var feature = item.ToObject<JsonObject>();
                        if (feature is object)
                        {
                            int featureID = feature.GetInt("feature_id");
                            int status = feature.GetInt("auth_status");
                            // When a feature_id repeats, the last status in the array wins.
                            Features[featureID] = status;
                        }
                    }
                }
            }

            if (dictdata.ContainsKey("rs_trial_expire_time"))
            {
                long exp_second = dictdata.GetLong("rs_trial_expire_time");
                // A zero or negative value leaves the previous expiry unchanged.
                if (exp_second > 0)
                {
                    Trial_Expire_Time = DateTimeHelper.FromSeconds(exp_second);
                }
            }
        }
    }
}
