/*
 * Holds the state of one download task: what is fetched, where it is saved, how far it has got,
 * and the store details that come with it. Most members are plain get/set pairs over private
 * fields. A few getters derive a value lazily and cache it: Url comes from the first ListUrl
 * entry, IconUrl and DownloadIdIniTunes are parsed from AppleMetadata, and IconCachePath also
 * creates its folders on disk. The download, temp, config, combine and merge paths are all built
 * from SaveFolder, MergeFolder and Name, so changing one of those moves every path derived from
 * it. Tasks sort with the highest Sort first, and AppleDownload tasks compare and hash by ItemId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Extends EventArgs so an instance can be passed as event data; the IComparable order comes
    /// from CompareTo below.
    /// </summary>
    public class MultiThreadDownloadItemInfo : EventArgs, IComparable<MultiThreadDownloadItemInfo>
    {
        private long m_TaskID;

        /// <summary>
        /// Total size used as the denominator of Progress; zero or less makes Progress report 0.
        /// </summary>
        private long m_ResourceSize;

        /// <summary>
        /// Amount received so far, the numerator of Progress.
        /// </summary>
        private long m_ReceiveSize;

        private ResourceClass m_Class;

        private ResourceType m_Type;

        private TaskState m_Status;

        private bool m_FileCreate;

        private bool m_IsDeleted;

        private bool m_IsSingleThread;

        private DateTime m_CreateTime;

        private DateTime m_ModifyTime;

        private DateTime m_DeleteTime;

        private DateTime m_CompletedTime;

        private DateTime m_UpdateTime;

        /// <summary>
        /// Ordering key read by CompareTo; larger values sort first.
        /// </summary>
        private long m_Sort;

        private string m_Category;

        private string m_Name;

        private string m_SaveFolder;

        /// <summary>
        /// Cached copy of the first ListUrl key; the Url getter refills it while it is empty.
        /// </summary>
        private string m_Url;

        private string m_IconUrl;

        private string m_AppleUrl;

        private string m_SourceUrl;

        private string m_Version;

        private string m_Identifier;

        private string m_Requirements;

        private string m_Developer;

        private string m_Description;

        private List<MultiThreadDownloadSubThreadInfo> m_SubThreadInfoList;

        /// <summary>
        /// Pairs of download URL (key) and reference URL (value). Entry 0 backs both Url and
        /// ReferenceUrl, and for AppleDownload tasks the Url setter seeds the list with ten copies.
        /// </summary>
        private List<KeyValuePair<string, string>> m_ListUrl;

        private TaskSource m_TaskSource;

        private Dictionary<string, string> m_Cookies;

        private bool m_NeedCookie;

        private TaskFailedState m_FailedState;

        private string m_UploadUrl;

        /// <summary>
        /// Cached result of the IconCachePath getter; once it is non-empty it is returned as is.
        /// </summary>
        private string m_IconCachePath;

        private string m_AppleMetadata;

        private string m_AppleId;

        private string m_ItemId;

        private string m_StoreId;

        private string m_Company;

        private string m_Price;

        private string m_RealPrice;

        private string m_PriceDisplay;

        private string m_DeviceId;

        private bool m_IsUpdate;

        private bool m_IsFree;

        private bool m_IsAccountDifferent;

        private long m_VersionId;

        /// <summary>
        /// Filled lazily from AppleMetadata by the DownloadIdIniTunes getter while it is empty.
        /// </summary>
        private string m_DownloadIdIniTunes;

        /// <summary>
        /// Empty means fall back to SaveFolder, as the MergeFolder getter shows.
        /// </summary>
        private string m_MergeFolder;

        private string m_FilePath;

        private string m_ErrorMsg;

        private long m_AverageSpeed;

        private string m_ServerIP;

        private string m_UrlId;

        private string m_LoadId;

        private bool m_LoadPlist;

        private bool m_CombineResult;

        private bool m_CanUseHead;

        private bool m_Jailbreak;

        private bool m_IsRepair;

        private bool m_AirIsGetSizeSuccess;

        private string m_BeforeRedirectUrl;

        private string m_UserID;

        private int m_DeviceFrom;

        private string m_DeviceType;

        private bool m_IsBlock;

        private string m_ItemName;

        private string m_MD5;

        private bool m_IsNeedTryDown;

        private object m_AppleMsg;

        private bool m_IsWelmeroZB;

        private bool m_IsSupport1331;

        private bool m_ShowTip;

        /// <summary>
        /// Every string field starts as an empty string, and the URL list, sub-thread list and
        /// cookie dictionary start empty, so the Length and Count checks in the getters below run
        /// without null tests. The five timestamps start at DateTime.MinValue and Source at
        /// Welmero. Fields not set here, such as Status, Class, Type, Sort, TaskID and the sizes,
        /// keep their type defaults.
        /// </summary>
        public MultiThreadDownloadItemInfo()
        {
            this.m_CreateTime = DateTime.MinValue;
            this.m_ModifyTime = DateTime.MinValue;
            this.m_DeleteTime = DateTime.MinValue;
            this.m_CompletedTime = DateTime.MinValue;
            this.m_UpdateTime = DateTime.MinValue;
            this.m_Category = "";
            this.m_Name = string.Empty;
            this.m_SaveFolder = string.Empty;
            this.m_AppleUrl = string.Empty;
            this.m_SourceUrl = string.Empty;
            this.m_Version = string.Empty;
            this.m_Identifier = string.Empty;
            this.m_Requirements = string.Empty;
            this.m_Developer = string.Empty;
            this.m_Description = string.Empty;
            this.m_UrlId = string.Empty;
            this.m_LoadId = string.Empty;
            this.m_SubThreadInfoList = new List<MultiThreadDownloadSubThreadInfo>();
            this.m_ListUrl = new List<KeyValuePair<string, string>>();
            this.m_TaskSource = TaskSource.Welmero;
            this.m_Cookies = new Dictionary<string, string>();
            this.m_Url = string.Empty;
            this.m_FailedState = TaskFailedState.UnKnown;
            this.m_UploadUrl = string.Empty;
            this.m_IconUrl = string.Empty;
            this.m_IconCachePath = string.Empty;
            this.m_AppleMetadata = string.Empty;
            this.m_AppleId = string.Empty;
            this.m_ItemId = string.Empty;
            this.m_Company = string.Empty;
            this.m_Price = string.Empty;
            this.m_PriceDisplay = string.Empty;
            this.m_DeviceId = string.Empty;
            // IsFree, LoadPlist, CombineResult, CanUseHead, AirIsGetSizeSuccess and ShowTip
            // default to true; every other bool field starts false.
            this.m_IsFree = true;
            this.m_MergeFolder = string.Empty;
            this.m_FilePath = string.Empty;
            this.m_LoadPlist = true;
            this.m_StoreId = string.Empty;
            this.m_ErrorMsg = string.Empty;
            this.m_DownloadIdIniTunes = string.Empty;
            this.m_BeforeRedirectUrl = string.Empty;
            this.m_ServerIP = string.Empty;
            // AverageSpeed starts at -1, not 0, so code that reads it should expect a negative
            // value before any speed is stored.
            this.m_AverageSpeed = -1L;
            this.m_CombineResult = true;
            this.m_CanUseHead = true;
            this.m_AirIsGetSizeSuccess = true;
            this.m_UserID = string.Empty;
            this.m_DeviceType = string.Empty;
            this.m_ItemName = string.Empty;
            this.m_MD5 = string.Empty;
            this.m_RealPrice = "";
            this.m_ShowTip = true;
        }

        public bool IsSupport1331
        {
            get
            {
                return this.m_IsSupport1331;
            }
            set
            {
                this.m_IsSupport1331 = value;
            }
        }

        public bool IsWelmeroZB
        {
            get
            {
                return this.m_IsWelmeroZB;
            }
            set
            {
                this.m_IsWelmeroZB = value;
            }
        }

        public object AppleMsg
        {
            get
            {
                return this.m_AppleMsg;
            }
            set
            {
                this.m_AppleMsg = value;
            }
        }

        /// <summary>
        /// Public field with no default; it stays null until assigned.
        /// </summary>
        public PackageInfo PackageInfo;

        public string MD5
        {
            get
            {
                return this.m_MD5;
            }
            set
            {
                this.m_MD5 = value;
            }
        }

        /// <summary>
        /// Public field with no default; it stays null until assigned.
        /// </summary>
        public object MusicInfo;

        public string ItemName
        {
            get
            {
                return this.m_ItemName;
            }
            set
            {
                this.m_ItemName = value;
            }
        }

        public bool CanUseHead
        {
            get
            {
                return this.m_CanUseHead;
            }
            set
            {
                this.m_CanUseHead = value;
            }
        }

        public bool Jailbreak
        {
            get
            {
                return this.m_Jailbreak;
            }
            set
            {
                this.m_Jailbreak = value;
            }
        }

        public bool IsRepair
        {
            get
            {
                return this.m_IsRepair;
            }
            set
            {
                this.m_IsRepair = value;
            }
        }

        public bool LoadPlist
        {
            get
            {
                return this.m_LoadPlist;
            }
            set
            {
                this.m_LoadPlist = value;
            }
        }

        public bool CombineResult
        {
            get
            {
                return this.m_CombineResult;
            }
            set
            {
                this.m_CombineResult = value;
            }
        }

        public long TaskID
        {
            get
            {
                return this.m_TaskID;
            }
            set
            {
                this.m_TaskID = value;
            }
        }

        public long ResourceSize
        {
            get
            {
                return this.m_ResourceSize;
            }
            set
            {
                this.m_ResourceSize = value;
            }
        }

        public long ReceiveSize
        {
            get
            {
                return this.m_ReceiveSize;
            }
            set
            {
                this.m_ReceiveSize = value;
            }
        }

        public ResourceClass Class
        {
            get
            {
                return this.m_Class;
            }
            set
            {
                this.m_Class = value;
            }
        }

        public ResourceType Type
        {
            get
            {
                return this.m_Type;
            }
            set
            {
                this.m_Type = value;
            }
        }

        public TaskState Status
        {
            get
            {
                return this.m_Status;
            }
            set
            {
                this.m_Status = value;
            }
        }

        public bool FileCreate
        {
            get
            {
                return this.m_FileCreate;
            }
            set
            {
                this.m_FileCreate = value;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return this.m_IsDeleted;
            }
            set
            {
                this.m_IsDeleted = value;
            }
        }

        public bool IsSingleThread
        {
            get
            {
                return this.m_IsSingleThread;
            }
            set
            {
                this.m_IsSingleThread = value;
            }
        }

        public DateTime CreateTime
        {
            get
            {
                return this.m_CreateTime;
            }
            set
            {
                this.m_CreateTime = value;
            }
        }

        public DateTime ModifyTime
        {
            get
            {
                return this.m_ModifyTime;
            }
            set
            {
                this.m_ModifyTime = value;
            }
        }

        public DateTime DeleteTime
        {
            get
            {
                return this.m_DeleteTime;
            }
            set
            {
                this.m_DeleteTime = value;
            }
        }

        public DateTime CompletedTime
        {
            get
            {
                return this.m_CompletedTime;
            }
            set
            {
                this.m_CompletedTime = value;
            }
        }

        public DateTime UpdateTime
        {
            get
            {
                return this.m_UpdateTime;
            }
            set
            {
                this.m_UpdateTime = value;
            }
        }

        public long Sort
        {
            get
            {
                return this.m_Sort;
            }
            set
            {
                this.m_Sort = value;
            }
        }

        public string Category
        {
            get
            {
                return this.m_Category;
            }
            set
            {
                this.m_Category = value;
            }
        }

        public string Name
        {
            get
            {
                return this.m_Name;
            }
            set
            {
                // Characters that Windows file names do not allow are handled by
                // Common.ReplaceWinIllegalName first, and the result is then capped at 200
                // characters.
                this.m_Name = Common.ReplaceWinIllegalName(value);
                int maxNameLength = 200;
                if (this.m_Name.Length > maxNameLength)
                {
                    // Keeps the last 200 characters, not the first, so the end of the name, such
                    // as an extension, survives; a 250-character name loses its first 50.
                    this.m_Name = this.m_Name.Substring(this.m_Name.Length - maxNameLength, maxNameLength);
                }
            }
        }

        public string SaveFolder
        {
            get
            {
                return this.m_SaveFolder;
            }
            set
            {
                this.m_SaveFolder = value;
            }
        }

        public string Url
        {
            get
            {
                // Copies the first ListUrl key into m_Url while m_Url is null or empty. The copy
                // then stays, so a later direct edit of ListUrl[0] is not seen here until Url is
                // set again.
                if (string.IsNullOrEmpty(this.m_Url) && this.m_ListUrl.Count > 0)
                {
                    this.m_Url = this.m_ListUrl[0].Key;
                }
                return this.m_Url;
            }
            set
            {
                // When entries exist, only the key of entry 0 is replaced; its reference URL value
                // and all later entries are kept.
                if (this.m_ListUrl.Count > 0)
                {
                    this.m_ListUrl[0] = new KeyValuePair<string, string>(value, this.m_ListUrl[0].Value);
                }
                else
                {
                    // With an empty list, an AppleDownload task gets ten identical entries with
                    // empty reference URLs and any other source gets one. Source must therefore be
                    // set before the first Url assignment for the entry count to follow it.
                    if (this.Source == TaskSource.AppleDownload)
                    {
                        for (int i = 0; i < 10; i++)
                        {
                            this.m_ListUrl.Add(new KeyValuePair<string, string>(value, string.Empty));
                        }
                    }
                    else
                    {
                        this.m_ListUrl.Add(new KeyValuePair<string, string>(value, string.Empty));
                    }
                }
                this.m_Url = value;
            }
        }

        public string IconUrl
        {
            get
            {
                // Parsed once from AppleMetadata for AppleDownload tasks while no icon URL is set,
                // then cached. GetStrBetween shows how the three markers are applied.
                if (this.m_IconUrl.Length == 0 && this.Source == TaskSource.AppleDownload && this.AppleMetadata.Length > 0)
                {
                    this.m_IconUrl = this.GetStrBetween("\"pictureUrl\":\"", "\",\"artistName\"", "\"", this.AppleMetadata);
                }
                return this.m_IconUrl;
            }
            set
            {
                this.m_IconUrl = value;
            }
        }

        public string IconCachePath
        {
            get
            {
                string result;
                // A stored path is returned without touching the disk.
                if (this.m_IconCachePath.Length > 0)
                {
                    result = this.m_IconCachePath;
                }
                else
                {
                    string iconKey = "";
                    // The folder key comes from ItemId, or else from Identifier, each passed
                    // through ReplaceWinIllegalName. With neither set, the empty cached path is
                    // returned and no folder is created.
                    if (this.ItemId.Length > 0)
                    {
                        iconKey = Common.ReplaceWinIllegalName(this.ItemId);
                    }
                    else
                    {
                        if (this.Identifier.Length > 0)
                        {
                            iconKey = Common.ReplaceWinIllegalName(this.Identifier);
                        }
                    }
                    if (iconKey.Length == 0)
                    {
                        result = this.m_IconCachePath;
                    }
                    else
                    {
                        // Reading this property creates CacheFolder\RemoteImageCache and the
                        // per-item subfolder if they are missing.
                        string cachePath = Path.Combine(Folder.CacheFolder, "RemoteImageCache");
                        if (!Directory.Exists(cachePath))
                        {
                            Directory.CreateDirectory(cachePath);
                        }
                        cachePath = Path.Combine(cachePath, iconKey);
                        if (!Directory.Exists(cachePath))
                        {
                            Directory.CreateDirectory(cachePath);
                        }
                        // The file is named after Version, or else after the key. For example,
                        // ItemId 123 with Version 2.0 gives RemoteImageCache\123\2.0.jpg, and with
                        // no Version it gives RemoteImageCache\123\123.jpg.
                        if (this.Version.Length > 0)
                        {
                            cachePath = Path.Combine(cachePath, Common.ReplaceWinIllegalName(string.Format("{0}.jpg", this.Version)));
                        }
                        else
                        {
                            cachePath = Path.Combine(cachePath, Common.ReplaceWinIllegalName(string.Format("{0}.jpg", iconKey)));
                        }
                        // Cached, so later changes to ItemId, Identifier or Version do not change
                        // the path.
                        this.m_IconCachePath = cachePath;
                        result = this.m_IconCachePath;
                    }
                }
                return result;
            }
        }

        public string ReferenceUrl
        {
            get
            {
                string result;
                // Reads the value of entry 0, the same entry whose key backs Url; it is empty when
                // the list is empty.
                if (this.m_ListUrl.Count <= 0)
                {
                    result = string.Empty;
                }
                else
                {
                    result = this.m_ListUrl[0].Value;
                }
                return result;
            }
            set
            {
                if (this.m_ListUrl.Count > 0)
                {
                    this.m_ListUrl[0] = new KeyValuePair<string, string>(this.m_ListUrl[0].Key, value);
                }
                else
                {
                    // With an empty list this adds an entry with an empty key, so a later Url
                    // getter copies that empty key and Url stays empty until it is set.
                    this.m_ListUrl.Add(new KeyValuePair<string, string>(string.Empty, value));
                }
            }
        }

        public string AppleUrl
        {
            get
            {
                return this.m_AppleUrl;
            }
            set
            {
                this.m_AppleUrl = value;
            }
        }

        public string SourceUrl
        {
            get
            {
                return this.m_SourceUrl;
            }
            set
            {
                this.m_SourceUrl = value;
            }
        }

        public string Version
        {
            get
            {
                return this.m_Version;
            }
            set
            {
                this.m_Version = value;
            }
        }

        public string Identifier
        {
            get
            {
                return this.m_Identifier;
            }
            set
            {
                this.m_Identifier = value;
            }
        }

        public string Requirements
        {
            get
            {
                return this.m_Requirements;
            }
            set
            {
                this.m_Requirements = value;
            }
        }

        public string Developer
        {
            get
            {
                return this.m_Developer;
            }
            set
            {
                this.m_Developer = value;
            }
        }

        public string Description
        {
            get
            {
                return this.m_Description;
            }
            set
            {
                this.m_Description = value;
            }
        }

        public string DownloadPath
        {
            get
            {
                // Path.Combine of SaveFolder and the already sanitised Name; TempPath, ConfigPath
                // and CombineTempPath each append a suffix to it.
                return Path.Combine(this.m_SaveFolder, this.m_Name);
            }
        }

        public string TempPath
        {
            get
            {
                return this.DownloadPath + "_bp";
            }
        }

        public string ConfigPath
        {
            get
            {
                // For SaveFolder D:\dl and Name a.ipa this is D:\dl\a.ipa_bp.cfg, next to the
                // a.ipa_bp temp file.
                return this.TempPath + ".cfg";
            }
        }

        public string CombineTempPath
        {
            get
            {
                // Built from DownloadPath like TempPath, so unlike FilePath it does not follow
                // MergeFolder.
                return this.DownloadPath + "_ct";
            }
        }

        public string MergeFolder
        {
            get
            {
                string result;
                // A null or empty merge folder falls back to SaveFolder, so FilePath equals
                // DownloadPath until MergeFolder is set.
                if (string.IsNullOrEmpty(this.m_MergeFolder))
                {
                    result = this.m_SaveFolder;
                }
                else
                {
                    result = this.m_MergeFolder;
                }
                return result;
            }
            set
            {
                this.m_MergeFolder = value;
            }
        }

        public string FilePath
        {
            get
            {
                return Path.Combine(this.MergeFolder, this.m_Name);
            }
        }

        public int Progress
        {
            get
            {
                int result = 0;
                try
                {
                    // Integer percent, truncated: 512 of 2048 gives 51200 / 2048 = 25. A size of
                    // zero or less returns 0, and the value is not clamped, so a ReceiveSize above
                    // ResourceSize gives more than 100.
                    if (this.m_ResourceSize > 0L)
                    {
                        result = Convert.ToInt32(this.m_ReceiveSize * 100L / this.m_ResourceSize);
                    }
                }
                catch (Exception ex)
                {
                    // If the quotient exceeds the int range, Convert.ToInt32 throws; the exception
                    // is logged with both sizes and 0 is returned.
                    Common.LogException(string.Concat(new string[]
                    {
                        this.m_ReceiveSize.ToString(),
                        " / ",
                        this.m_ResourceSize.ToString(),
                        " = ",
                        ex.ToString()
                    }), "MTDItemInfo.Progress");
                }
                return result;
            }
        }

        public string ErrorMsg
        {
            get
            {
                return this.m_ErrorMsg;
            }
            set
            {
                this.m_ErrorMsg = value;
            }
        }

        public string UrlId
        {
            get
            {
                return this.m_UrlId;
            }
            set
            {
                this.m_UrlId = value;
                // Null is stored as empty, so readers can rely on a non-null string.
                if (this.m_UrlId == null)
                {
                    this.m_UrlId = string.Empty;
                }
            }
        }

        public string LoadId
        {
            get
            {
                return this.m_LoadId;
            }
            set
            {
                this.m_LoadId = value;
            }
        }

        /// <summary>
        /// Url, IconUrl, DownloadIdIniTunes, Equals and GetHashCode all branch on this value, so it
        /// should be set before those are used.
        /// </summary>
        public TaskSource Source
        {
            get
            {
                return this.m_TaskSource;
            }
            set
            {
                this.m_TaskSource = value;
            }
        }

        public List<KeyValuePair<string, string>> ListUrl
        {
            get
            {
                return this.m_ListUrl;
            }
            set
            {
                this.m_ListUrl = value;
                // Url is set from the new list's first key. That writes the same key back into
                // entry 0 and refreshes the cached m_Url; an empty list leaves m_Url unchanged.
                if (value.Count > 0)
                {
                    this.Url = this.m_ListUrl[0].Key;
                }
            }
        }

        public Dictionary<string, string> Cookies
        {
            get
            {
                return this.m_Cookies;
            }
            set
            {
                this.m_Cookies = value;
            }
        }

        public string CookiesString
        {
            get
            {
                // Formats Cookies as one header-style line; for example {a:1, b:2} gives a=1;
                // b=2;.
                return this.GetHttpHead(this.Cookies);
            }
        }

        public string UserID
        {
            get
            {
                return this.m_UserID;
            }
            set
            {
                this.m_UserID = value;
            }
        }

        public int DeviceFrom
        {
            get
            {
                return this.m_DeviceFrom;
            }
            set
            {
                this.m_DeviceFrom = value;
            }
        }

        public string DeviceType
        {
            get
            {
                return this.m_DeviceType;
            }
            set
            {
                this.m_DeviceType = value;
            }
        }

        public bool IsBlock
        {
            get
            {
                return this.m_IsBlock;
            }
            set
            {
                this.m_IsBlock = value;
            }
        }

        /// <summary>
        /// Each cookie becomes "name=value;" followed by a space, in the dictionary's key order.
        /// The trailing space is trimmed. An empty dictionary gives an empty string.
        /// </summary>
        private string GetHttpHead(Dictionary<string, string> cooke)
        {
            StringBuilder stringBuilder = new StringBuilder();
            char c = ' ';
            foreach (string current in cooke.Keys)
            {
                stringBuilder.AppendFormat("{0}={1};{2}", current, cooke[current], c);
            }
            string result = stringBuilder.ToString().TrimEnd(new char[]
            {
                ' '
            });
            // Clears the builder after its text is taken; the returned string is not affected.
            stringBuilder.Remove(0, stringBuilder.Length);
            stringBuilder = null;
            return result;
        }

        public TaskFailedState TaskFailedState
        {
            get
            {
                return this.m_FailedState;
            }
            set
            {
                this.m_FailedState = value;
            }
        }

        public bool NeedCookie
        {
            get
            {
                return this.m_NeedCookie;
            }
            set
            {
                this.m_NeedCookie = value;
            }
        }

        public string UploadUrl
        {
            get
            {
                return this.m_UploadUrl;
            }
            set
            {
                this.m_UploadUrl = value;
            }
        }

        public string AppleMetadata
        {
            get
            {
                return this.m_AppleMetadata;
            }
            set
            {
                this.m_AppleMetadata = value;
            }
        }

        public string AppleId
        {
            get
            {
                return this.m_AppleId;
            }
            set
            {
                // Stored in lowercase.
                this.m_AppleId = value.ToLower();
            }
        }

        public string ItemId
        {
            get
            {
                return this.m_ItemId;
            }
            set
            {
                this.m_ItemId = value;
            }
        }

        public string StoreId
        {
            get
            {
                return this.m_StoreId;
            }
            set
            {
                this.m_StoreId = value;
            }
        }

        public string Company
        {
            get
            {
                return this.m_Company;
            }
            set
            {
                this.m_Company = value;
            }
        }

        public string Price
        {
            get
            {
                return this.m_Price;
            }
            set
            {
                this.m_Price = value;
            }
        }

        public string RealPrice
        {
            get
            {
                return this.m_RealPrice;
            }
            set
            {
                this.m_RealPrice = value;
            }
        }

        public string PriceDisplay
        {
            get
            {
                return this.m_PriceDisplay;
            }
            set
            {
                this.m_PriceDisplay = value;
            }
        }

        public string DeviceId
        {
            get
            {
                return this.m_DeviceId;
            }
            set
            {
                this.m_DeviceId = value;
            }
        }

        public bool IsUpdate
        {
            get
            {
                return this.m_IsUpdate;
            }
            set
            {
                this.m_IsUpdate = value;
            }
        }

        public bool IsFree
        {
            get
            {
                return this.m_IsFree;
            }
            set
            {
                this.m_IsFree = value;
            }
        }

        public bool IsAccountDifferent
        {
            get
            {
                return this.m_IsAccountDifferent;
            }
            set
            {
                this.m_IsAccountDifferent = value;
            }
        }

        public bool IsNeedTryDown
        {
            get
            {
                return this.m_IsNeedTryDown;
            }
            set
            {
                this.m_IsNeedTryDown = value;
            }
        }

        public long VersionId
        {
            get
            {
                return this.m_VersionId;
            }
            set
            {
                this.m_VersionId = value;
            }
        }

        public string DownloadIdIniTunes
        {
            get
            {
                // Extracted once from AppleMetadata for AppleDownload tasks while it is empty,
                // then cached. GetStrBetween takes the text after the downloadID element marker,
                // then after the next closing string tag, up to the next "id".
                if (this.m_DownloadIdIniTunes.Length == 0 && this.Source == TaskSource.AppleDownload && this.AppleMetadata.Length > 0)
                {
                    this.m_DownloadIdIniTunes = this.GetStrBetween("<dict><key>downloadID</key><string>", "</string>", "id", this.AppleMetadata);
                }
                return this.m_DownloadIdIniTunes;
            }
            set
            {
                this.m_DownloadIdIniTunes = value;
            }
        }

        public long AverageSpeed
        {
            get
            {
                return this.m_AverageSpeed;
            }
            set
            {
                this.m_AverageSpeed = value;
            }
        }

        public string ServerIP
        {
            get
            {
                return this.m_ServerIP;
            }
            set
            {
                this.m_ServerIP = value;
            }
        }

        public bool AirIsGetSizeSuccess
        {
            get
            {
                return this.m_AirIsGetSizeSuccess;
            }
            set
            {
                this.m_AirIsGetSizeSuccess = value;
            }
        }

        public string BeforeRedirectUrl
        {
            get
            {
                return this.m_BeforeRedirectUrl;
            }
            set
            {
                this.m_BeforeRedirectUrl = value;
            }
        }

        public int CompareTo(MultiThreadDownloadItemInfo other)
        {
            int result;
            // Descending order: a larger Sort counts as smaller, so List.Sort puts it first. With
            // Sort values 5 and 3, the 5 task's CompareTo returns -1 and it comes before the 3
            // task; equal values return 0.
            if (this.Sort == other.Sort)
            {
                result = 0;
            }
            else
            {
                result = this.Sort < other.Sort ? 1 : -1;
            }
            return result;
        }

        /// <summary>
        /// Finds key and drops everything up to its end, then drops everything up to the end of the
        /// next startsWith, and keeps what comes before the next endsWith, trimmed. An absent key
        /// gives an empty string. If a step throws, the exception is logged and the text cut by the
        /// earlier steps is returned, trimmed.
        /// </summary>
        private string GetStrBetween(string key, string startsWith, string endsWith, string metaData)
        {
            string result = "";
            if (metaData.Contains(key))
            {
                int index = 0;
                try
                {
                    index = metaData.IndexOf(key, StringComparison.InvariantCulture);
                    result = metaData.Substring(index + key.Length);
                    index = result.IndexOf(startsWith, StringComparison.InvariantCulture);
                    result = result.Substring(index + startsWith.Length);
                    index = result.IndexOf(endsWith, StringComparison.InvariantCulture);
                    result = result.Substring(0, index);
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "GetContentBetween");
                }
            }
            return result.Trim();
        }

        public bool DownloadJPG()
        {
            bool result = false;
            // No icon URL means there is nothing to fetch, and false is returned.
            if (this.IconUrl.Length == 0)
            {
                result = result;
            }
            else
            {
                // An existing cached file is reused without fetching again.
                if (!File.Exists(this.IconCachePath))
                {
                    try
                    {
                        // Anything that is not an existing local file is downloaded, so an https
                        // URL also takes this branch; an existing local path is copied over the
                        // cache file. Failures are logged and not rethrown.
                        if (this.IconUrl.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) || !File.Exists(this.IconUrl))
                        {
                            Common.DownloadImage(this.IconUrl, 10000, this.IconCachePath);
                        }
                        else
                        {
                            File.Copy(this.IconUrl, this.IconCachePath, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.LogException(ex.ToString(), "preview download");
                    }
                }
                // Success is judged only by whether the cache file exists afterwards.
                if (File.Exists(this.IconCachePath))
                {
                    result = true;
                }
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            bool result = false;
            // A null, or an object of a different runtime type including a subclass, is never
            // equal.
            if (obj == null || base.GetType() != obj.GetType())
            {
                result = result;
            }
            else
            {
                // The same instance is equal to itself whatever its Source.
                if (object.ReferenceEquals(obj, this))
                {
                    result = true;
                }
                else
                {
                    // Only this instance's Source is checked. For AppleDownload, two tasks are
                    // equal when their ItemId strings match; otherwise the check falls back to
                    // EventArgs, which compares references.
                    if (this.Source == TaskSource.AppleDownload)
                    {
                        MultiThreadDownloadItemInfo multiThreadDownloadItemInfo = (MultiThreadDownloadItemInfo)obj;
                        if (this.ItemId == multiThreadDownloadItemInfo.ItemId)
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        result = base.Equals(obj);
                    }
                }
            }
            return result;
        }

        public override int GetHashCode()
        {
            // Mirrors Equals: AppleDownload tasks hash by ItemId. Changing Source or ItemId while
            // the item is a dictionary key or in a HashSet changes its hash, and the item can then
            // no longer be found.
            if (this.Source == TaskSource.AppleDownload)
            {
                return (this.ItemId ?? string.Empty).GetHashCode();
            }
            return base.GetHashCode();
        }

        public bool ShowTip
        {
            get
            {
                return this.m_ShowTip;
            }
            set
            {
                this.m_ShowTip = value;
            }
        }
    }
}
