/*
 * Holds the metadata of one app package, such as names, versions, identifiers, store and artist
 * data, signing and SDK details, dates and flags, in a mutable object that callers fill through
 * properties. A subclass adds container and disk-usage data for file sharing. Most string getters
 * turn a null or empty backing field into an empty string and store it. Icons load lazily from
 * AppIconUrl, and this object owns them until Dispose or the finalizer releases them. Archive
 * checks and the artwork image read the file at PackagePath on each call. Equality keys on
 * identifier plus version and falls back to the package path.
 */
using System;
using Langben.Lang.Cn;
using System.IO;
using System.Collections.Generic;
using CoreGraphics;
using AppKit;
using Foundation;
using Serilog;
using Utility = GarroVik.Utility;
namespace quameVik.CoreFoundation
{
	/// <summary>
	/// 应用信息
	/// </summary>
	public class PackageInfo : IDisposable
	{
		#region 基本信息
		
		//应用名
		private string _Name;
		
		/// <summary>
		/// English-form name. Its setter turns null into an empty string, and the
		/// FileSharingPackageInfo copy constructor does not copy it.
		/// </summary>
		private string _NameEN;
		
		// 应用版本
		private string _Version;
		
		/// <summary>
		/// Bundle build version, kept apart from Version. Equals ignores it, and the
		/// FileSharingPackageInfo copy constructor leaves it at its empty default.
		/// </summary>
		private string _CFBundleVersion;
		
		//追踪版本号
		private long _VersionNumber;
		
		// 标识符
		private string _Identifier;
		
		// 详细描述
		private string _Description;
		
		// 包路径
		private string _PackagePath;
		
		// 应用图标URL
		private string _AppIconUrl;
		
		// 附属信息
		private string _AppleId;
		/// <summary>
		/// Starts empty, and the getter turns a later null assignment back into an empty string.
		/// </summary>
		private string _acctHashId;//itunes包中取得
		private string _ArtistName;
		private string _ArtistId;
		private string _Genre;
		private string _GenreId;
		private string _SoftwareType;
		private string _ItemId;
		private string _Price;
		/// <summary>
		/// Raw byte count. The FileSize setter keeps _FileSizeDisplay in step with it.
		/// </summary>
		private long _FileSize;
		/// <summary>
		/// Formatted text of _FileSize. It stays empty until FileSize is set to a value other than
		/// 0, because the setter only reformats on a change.
		/// </summary>
		private string _FileSizeDisplay;
		private string _MinimumOSVersion;
		private PackageType _PackageType;
		
		/// <summary>
		/// Sort key supplied by callers. It is stored as given and never derived here.
		/// </summary>
		private string _PinyinSort;
		
		// 设备类型
		private UIDeviceFamily _UIDeviceFamily;
		
		// 购买日期
		private DateTime _PurchaseDate;
		
		// 最后修改日期
		private DateTime _LastModifyDate;
		
		// 越狱状态
		private CrakedInfo _CrackedInfo;
		
		// 应用程序类型
		private ApplicationType _ApplicationType;
		
		// 可执行文件名
		private string _ExecutableName;
		
		// URLScheme 
		private string _Urlschemes;
		/// <summary>
		/// The constructor sets this to FileNotExist.
		/// </summary>
		private SoftWatchState _SoftWatchState;
		
		/// <summary>
		/// Read by IsTui, which treats four of its values as marking a Tui package.
		/// </summary>
		private tbTuiType _TuiType;
		
		/// <summary>
		/// Raw flag behind IsVip. The getter only honours it for Tui packages.
		/// </summary>
		private bool _IsVip;
		
		/// <summary>
		/// 是否是我的世界轻量版
		/// </summary>
		private bool _IsMyWorldBox;
		
		private bool _IsRingtoneApp;
		
		/// <summary>
		/// The backing field is declared further down and set to the construction time by the
		/// constructor, so an unset value reads as the moment the object was made.
		/// </summary>
		public DateTime ReleaseDate
		{
			get{
				return _ReleaseDate;
			}
			set{
				_ReleaseDate = value;
			}
		}
		
		public string CFBundleVersion
		{
			get{
				return _CFBundleVersion;
			}
			set{
				_CFBundleVersion = value;
			}
		}
		public tbTuiType TuiType
		{
			get{
				return _TuiType;
			}
			set{
				_TuiType = value;
			}
		}
		public bool IsMyWorldBox
		{
			get{
				return _IsMyWorldBox;
			}
			set{
				_IsMyWorldBox = value;
			}
		}
		public bool IsRingtoneApp
		{
			get{
				return _IsRingtoneApp;
			}
			set{
				_IsRingtoneApp = value;
			}
		}
		/// <summary>
		/// True when TuiType is Tui, TuiHD, TuiStore or TuiStoreHD, or when Utility.CheckIsTui
		/// accepts the identifier. The enum checks come first, so the helper runs only when none of
		/// them match.
		/// </summary>
		public bool IsTui
		{
			get{
				return ((this._TuiType == tbTuiType.Tui) || (this._TuiType == tbTuiType.TuiHD) || (this._TuiType == tbTuiType.TuiStore) || (this._TuiType == tbTuiType.TuiStoreHD) || Utility.CheckIsTui(this.Identifier));
			}
		}
		/// <summary>
		/// For a package that is not Tui this is always false, whatever was assigned. For a Tui
		/// package it is true when the identifier contains the case-sensitive text HD or the stored
		/// flag is set. For example, identifier com.x.gameHD gives true even with the flag off.
		/// </summary>
		public bool IsVip
		{
			get{
				bool _return = false;
				if(IsTui)
				{
					if ((this.Identifier.Contains("HD")) || (_IsVip))
					{
						_return = true;
					}
					// Writes an entry through Utility.LogException on every read of IsVip for a
					// Tui package, so frequent reads add log lines.
					Utility.LogException(string.Format("IsVip.return:{0},_IsVip:{1}.", this.Identifier, _IsVip), "Package.IsVip");
				}
				return _return;
			}
			set{
				_IsVip = value;
			}
		}
		private tbIconMarkStyle _IconMarkStyle;
		public tbIconMarkStyle IconMarkStyle
		{
			get{
				return _IconMarkStyle;
			}
			set{
				_IconMarkStyle = value;
			}
		}
		private bool _OnlyInstallRecord = false;
		public bool OnlyInstallRecord
		{
			get{
				return _OnlyInstallRecord;
			}
			set{
				_OnlyInstallRecord = value;
			}
		}
		private string _DisplayName;
		public string DisplayName
		{
			get{
				return _DisplayName;
			}
			set{
				_DisplayName = value;
			}
		}
		#endregion
		
		#region 应用图标
		
		//应用图标大小
		private static CGSize _AppLocalIconSize = new CGSize(40f, 40f);
		
		/// <summary>
		/// Static, so one size is shared by every instance, and changing it affects later InitImage
		/// calls on all packages. The default is 40 by 40.
		/// </summary>
		public static CGSize AppLocalIconSize
		{
			get{
				return _AppLocalIconSize;
			}
			set{
				_AppLocalIconSize = value;
			}
		}
		/// <summary>
		/// Shared size used instead of AppLocalIconSize when InitImage gets isDeivceSize true. The
		/// default is 44 by 44.
		/// </summary>
		private static CGSize _AppIconDeviceSize = new CGSize(44f, 44f);
		public static CGSize AppIconDeviceSize
		{
			get{
				return _AppIconDeviceSize;
			}
			set{
				_AppIconDeviceSize = value;
			}
		}
		private CGSize AppIconDownloadSize;
		// 应用图标
		private NSImage _AppIcon;
		// 原始应用图标
		private NSImage _AppIconOriginal;
		
		/// <summary>
		/// 加载应用图标
		/// </summary>
		public void LoadImage()
		{
			LoadImage(false);
		}
		/// <summary>
		/// Loads both icon fields from the file at _AppIconUrl only while the original icon is
		/// still null, the path is non-empty and the file exists. Once loaded, later calls do
		/// nothing, so changing AppIconUrl afterwards does not reload. Each field gets its own
		/// NSImage from the same file, so disposing one leaves the other usable.
		/// </summary>
		public void LoadImage(bool isDeivceSize)
		{
			if ((this._AppIconOriginal == null) && (this._AppIconUrl.Length > 0) && File.Exists(_AppIconUrl))
			{
				this._AppIconOriginal = new NSImage(_AppIconUrl);
				this._AppIcon = new NSImage(_AppIconUrl);
			}
		}
		
		/// <summary>
		/// 附上应用图标
		/// </summary>
		/// <param name='img'>
		/// Image.
		/// </param>
		public void InitImage(NSImage img)
		{
			InitImage(img,false);
		}
		public void InitImage(NSImage img,bool isDeivceSize)
		{
			// Keeps the current icon so it can be disposed after the field points to its
			// replacement. Disposing it first would leave the field holding a released image for a
			// moment.
			var originaliconimage = _AppIcon;
			if (img != null)
			{
                // Picks the shared 40 by 40 local size by default, or the 44 by 44 device size.
                CGSize size = AppLocalIconSize;
                if (isDeivceSize)
                {
                    size = AppIconDeviceSize;
                }
                this._AppIcon = Utility.GetThumbnail(img, size, false, false, false, null);

                this._AppIcon = img;

                this.LoadApplePath();

            }
            else
            {
				// A null image clears the icon, and the old one is still disposed below.
				this._AppIcon = null;
			}
			// The replaced icon belongs to this object, so it is disposed here. InitImage never
			// touches _AppIconOriginal.
			if(originaliconimage != null)
			{
				originaliconimage.Dispose();
				originaliconimage = null;
			}
		}
		
		private void LoadApplePath()
		{
		}

        #endregion

        #region 基本属性

        /// <summary>
        /// The setter stores an empty string for null or empty input, so Name is never null after
        /// an assignment.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    value = string.Empty;
                }
                _Name = value;
            }
        }

        public string NameEN
        {
            get { return _NameEN; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    value = string.Empty;
                }
                _NameEN = value;
            }
        }

        /// <summary>
        /// The getter writes an empty string back into the field when it is null or empty, so every
        /// read is non-null. Equals relies on this when it reads Version.Length.
        /// </summary>
        public string Version
        {
            get
            {
                if (string.IsNullOrEmpty(_Version))
                {
                    _Version = string.Empty;
                }
                return _Version;
            }
            set { _Version = value; }
        }

        public long VersionNumber
        {
            get { return _VersionNumber; }
            set { _VersionNumber = value; }
        }

        /// <summary>
        /// Follows the same null-to-empty rule as Version. Equals and IsVip call string methods on
        /// Identifier and depend on it.
        /// </summary>
        public string Identifier
        {
            get
            {
                if (string.IsNullOrEmpty(_Identifier))
                {
                    _Identifier = string.Empty;
                }
                return _Identifier;
            }
            set { _Identifier = value; }
        }

        public string Description
        {
            get
            {
                if (string.IsNullOrEmpty(_Description))
                {
                    _Description = string.Empty;
                }
                return _Description;
            }
            set { _Description = value; }
        }

        public string PackagePath
        {
            get
            {
                if (string.IsNullOrEmpty(_PackagePath))
                {
                    _PackagePath = string.Empty;
                }
                return _PackagePath;
            }
            set { _PackagePath = value; }
        }

        /// <summary>
        /// LoadImage reads this as a local file path and checks it with File.Exists before loading.
        /// </summary>
        public string AppIconUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_AppIconUrl))
                {
                    _AppIconUrl = string.Empty;
                }
                return _AppIconUrl;
            }
            set { _AppIconUrl = value; }
        }

        /// <summary>
        /// Reading calls LoadImage first, so the first read may load from disk. Assigning skips
        /// that and does not dispose the previous image.
        /// </summary>
        public NSImage AppIcon
        {
            get
            {
                LoadImage();
                return _AppIcon;
            }
            set { _AppIcon = value; }
        }

        /// <summary>
        /// Also loads on the first read. This is the unscaled copy that InitImage never replaces.
        /// </summary>
        public NSImage AppIconOriginal
        {
            get
            {
                LoadImage();
                return _AppIconOriginal;
            }
            set { _AppIconOriginal = value; }
        }

        public string AppleId
        {
            get
            {
                if (string.IsNullOrEmpty(_AppleId))
                {
                    _AppleId = string.Empty;
                }
                return _AppleId;
            }
            // Stored lowercased, so setting ABC keeps abc. ToLower is called on the value, so
            // passing null throws.
            set { _AppleId = value.ToLower(); }
        }

        public string acctHashId
        {
            get
            {
                if (string.IsNullOrEmpty(_acctHashId))
                {
                    _acctHashId = string.Empty;
                }
                return _acctHashId;
            }
            set { _acctHashId = value; }
        }

        /// <summary>
        /// 从包中解压出的 iTunesArtwork 图标
        /// </summary>
        public NSImage iTunesArtwork
        {
            get
            {
                NSImage artwork = null;
                // Per-package cache folder built from the cache root, a fixed subfolder name, the
                // package file name and a trailing separator. Each package file gets its own
                // folder, and later reads reuse the extracted file.
                string folder = string.Format("<artwork-folder-format>", Folder.CacheFolder, "<artwork-subfolder>", Path.GetFileName(PackagePath), Path.DirectorySeparatorChar.ToString());
                string artworkPath = folder + "<artwork-file>";
                // Extracts only when the artwork file is not cached yet, so the archive is opened
                // only until an extraction succeeds.
                if (!File.Exists(artworkPath))
                {
                    List<string> files = new List<string>();
                    Dictionary<string, bool> entries = new Dictionary<string, bool>();
                    // A one-entry map names the single archive entry to extract. Its bool value
                    // and the remaining arguments go to Utility.unzip as given.
                    entries.Add("<artwork-file>", false);
                    Utility.unzip(PackagePath, folder, entries, files, true, false, false, null);
                }
                // Checked again because extraction may not produce the file, and then the getter
                // returns null. Each successful read creates a new NSImage that the caller owns,
                // unlike AppIcon.
                if (File.Exists(artworkPath))
                {
                    artwork = new NSImage(artworkPath);
                }
                return artwork;
            }
        }

        public string ArtistName
        {
            get
            {
                if (string.IsNullOrEmpty(_ArtistName))
                {
                    _ArtistName = string.Empty;
                }
                return _ArtistName;
            }
            set { _ArtistName = value; }
        }

        public string ArtistId
        {
            get
            {
                if (string.IsNullOrEmpty(_ArtistId))
                {
                    _ArtistId = string.Empty;
                }
                return _ArtistId;
            }
            set { _ArtistId = value; }
        }

        public string Genre
        {
            get
            {
                if (string.IsNullOrEmpty(_Genre))
                {
                    _Genre = string.Empty;
                }
                return _Genre;
            }
            set { _Genre = value; }
        }

        public string GenreId
        {
            get
            {
                if (string.IsNullOrEmpty(_GenreId))
                {
                    _GenreId = string.Empty;
                }
                return _GenreId;
            }
            set { _GenreId = value; }
        }

        public string SoftwareType
        {
            get
            {
                if (string.IsNullOrEmpty(_SoftwareType))
                {
                    _SoftwareType = string.Empty;
                }
                return _SoftwareType;
            }
            set { _SoftwareType = value; }
        }

        public string ItemId
        {
            get
            {
                if (string.IsNullOrEmpty(_ItemId))
                {
                    _ItemId = string.Empty;
                }
                return _ItemId;
            }
            set { _ItemId = value; }
        }

        public string Price
        {
            get
            {
                if (string.IsNullOrEmpty(_Price))
                {
                    _Price = string.Empty;
                }
                return _Price;
            }
            set { _Price = value; }
        }

        /// <summary>
        /// 是否免费
        /// </summary>
        public bool IsFree
        {
            get
            {
                // Free when no price is stored or the price equals the fixed free-price text. A
                // fresh object, whose Price the constructor leaves empty, reads as free.
                if (_Price.Length == 0 || _Price == "<free-price>")
                {
                    return true;
                }
                return false;
            }
        }

        public long FileSize
        {
            get { return _FileSize; }
            set
            {
                // Only a changed value reformats the display text. Because _FileSize starts at 0
                // and _FileSizeDisplay starts empty, setting 0 on a new object leaves
                // FileSizeDisplay empty, while setting 1024 formats it through
                // FileHelper.FormatFileSize.
                if (_FileSize != value)
                {
                    _FileSize = value;
                    _FileSizeDisplay = GarroVik.FileHelper.FormatFileSize(value);
                }
            }
        }

        /// <summary>
        /// Read-only. It changes only through the FileSize setter.
        /// </summary>
        public string FileSizeDisplay
        {
            get { return _FileSizeDisplay; }
        }

        public string MinimumOSVersion
        {
            get
            {
                if (string.IsNullOrEmpty(_MinimumOSVersion))
                {
                    _MinimumOSVersion = string.Empty;
                }
                return _MinimumOSVersion;
            }
            set { _MinimumOSVersion = value; }
        }

        public PackageType PackageType
        {
            get { return _PackageType; }
            set
            {
                _PackageType = value;
                this.LoadApplePath();
            }
        }

        public string PinyinSort
        {
            get { return _PinyinSort; }
            set { _PinyinSort = value; }
        }

        public UIDeviceFamily UIDeviceFamily
        {
            get { return _UIDeviceFamily; }
            set { _UIDeviceFamily = value; }
        }

        public DateTime PurchaseDate
        {
            get { return _PurchaseDate; }
            set { _PurchaseDate = value; }
        }

        public DateTime LastModifyDate
        {
            get { return _LastModifyDate; }
            set { _LastModifyDate = value; }
        }

        /// <summary>
        /// 显示日期：未破解的取购买日期，其余取最后修改日期
        /// </summary>
        public DateTime DateDisplay
        {
            get
            {
                // The constructor sets CrackedInfo to Unknow, so a fresh object shows
                // LastModifyDate, which starts at the constructor's fixed default.
                if (CrackedInfo == CrakedInfo.UnCraked || CrackedInfo == CrakedInfo.UnCrakedWelmero)
                {
                    return PurchaseDate;
                }
                return LastModifyDate;
            }
        }

        public CrakedInfo CrackedInfo
        {
            get { return _CrackedInfo; }
            set { _CrackedInfo = value; }
        }

        public ApplicationType ApplicationType
        {
            get { return _ApplicationType; }
            set { _ApplicationType = value; }
        }

        public string ExecutableName
        {
            get { return _ExecutableName; }
            set { _ExecutableName = value; }
        }

        public string UrlSchemes
        {
            get { return _Urlschemes; }
            set { _Urlschemes = value; }
        }

        public SoftWatchState SoftWatchState
        {
            get { return _SoftWatchState; }
            set { _SoftWatchState = value; }
        }

        #endregion

        #region 属性

        private UpdateType _UpdateType;
        /// <summary>
        /// 文件链接来源
        /// </summary>
        public UpdateType UpdateType
        {
            get { return _UpdateType; }
            set { _UpdateType = value; }
        }

        //商店Id (外部URL需要)
        private string _StoreId;
        public string StoreId
        {
            get { return _StoreId; }
            set { _StoreId = value; }
        }

        /// <summary>
        /// 文稿里的PackageVersion
        /// </summary>
        private long _VersionId = 0;
        /// <summary>
        /// Zero means unset. Equals only compares VersionId when this object's value is above 0.
        /// </summary>
        public long VersionId
        {
            get { return _VersionId; }
            set { _VersionId = value; }
        }

        private string _DeviceId;
        public string DeviceId
        {
            get { return _DeviceId; }
            set { _DeviceId = value; }
        }
        private bool _IsUpdate;
        public bool IsUpdate
        {
            get { return _IsUpdate; }
            set { _IsUpdate = value; }
        }

        private bool _UIFileSharingEnabled = false;
        public bool UIFileSharingEnabled
        {
            get { return _UIFileSharingEnabled; }
            set { _UIFileSharingEnabled = value; }
        }

        /// <summary>
        /// Holds caller data that this class never reads.
        /// </summary>
        private object _Tag;
        public object Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }

        private string _LoginAppleId;
        public string LoginAppleId
        {
            get { return _LoginAppleId; }
            // Lowercased on set like AppleId, and a null value throws from ToLower.
            set { _LoginAppleId = value.ToLower(); }
        }

        /// <summary>
        /// The constructor sets this to true, unlike the other flags.
        /// </summary>
        private bool _IsDownFromCacheFirst;
        public bool IsDownFromCacheFirst
        {
            get { return _IsDownFromCacheFirst; }
            set { _IsDownFromCacheFirst = value; }
        }

        private bool _IsRepair = false;
        public bool IsRepair
        {
            get { return _IsRepair; }
            set { _IsRepair = value; }
        }

        private string _CosignedName;
        public string CosignedName
        {
            get { return _CosignedName; }
            set { _CosignedName = value; }
        }

        /// <summary>
        /// 转换xxx(签名名称)成(签名名称)
        /// </summary>
        public string CosignedNameFormat
        {
            // Removes every occurrence of two localized text fragments from the stored name, and a
            // name without them comes back unchanged. The constructor starts the name empty, so
            // the result is non-null unless null was assigned.
            get { return _CosignedName.Replace(Lang.Package_ManageChinese, "").Replace(Lang.Package_ManageChineseBracket, ""); }
        }

        /// <summary>
        /// 授权设备udid
        /// </summary>
        private List<string> _ProvisionedDevices;
        /// <summary>
        /// Starts as an empty list. The setter stores the caller's own list object, so later
        /// changes to that list show here.
        /// </summary>
        public List<string> ProvisionedDevices
        {
            get { return _ProvisionedDevices; }
            set { _ProvisionedDevices = value; }
        }

        /// <summary>
        /// 授权文件到期时间
        /// </summary>
        private DateTime _ProvisionedExpirationDate;
        /// <summary>
        /// Defaults to DateTime.MaxValue, which compares later than any real expiry date.
        /// </summary>
        public DateTime ProvisionedExpirationDate
        {
            get { return _ProvisionedExpirationDate; }
            set { _ProvisionedExpirationDate = value; }
        }

        /// <summary>
        /// 是否基于Unity3D引擎
        /// </summary>
        private bool _IsUnity3D = false;
        public bool IsUnity3D
        {
            get { return _IsUnity3D; }
            set { _IsUnity3D = value; }
        }

        /// <summary>
        /// 是否包含SDK
        /// </summary>
        private bool _HasSDK = false;
        public bool HasSDK
        {
            get { return _HasSDK; }
            set { _HasSDK = value; }
        }


        /// <summary>
        /// 是否小包
        /// </summary>
        private bool _IsMiniSDK = false;
        public bool IsMiniSDK
        {
            get { return _IsMiniSDK; }
            set { _IsMiniSDK = value; }
        }

        /// <summary>
        /// SDK 版本
        /// </summary>
        private string _SDKVersion;
        public string SDKVersion
        {
            get { return _SDKVersion; }
            set { _SDKVersion = value; }
        }

        /// <summary>
        /// SDK 内部版本
        /// </summary>
        private string _SDKInnerVersion;
        public string SDKInnerVersion
        {
            get { return _SDKInnerVersion; }
            set { _SDKInnerVersion = value; }
        }

        /// <summary>
        /// 发布时间
        /// </summary>
        private DateTime _ReleaseDate;


        #endregion

        #region 扩展
        /// <summary>
        /// Public fields with no normalization. The constructor starts all four empty.
        /// </summary>
        public string TuiChannelContent;
        public string GameChannelContent;
        public string TuiChannelContentEncrypt;
        public string GameChannelContentEncrypt;

        /// <summary>
        /// 登录ID
        /// </summary>
        private string _ApplicationDSID;
        public string ApplicationDSID
        {
            get{ 
                return _ApplicationDSID;
            }
            set{
                _ApplicationDSID = value;
            }
        }

        /// <summary>
        /// 苹果商店的当前Package版本（需要外部赋值）
        /// </summary>
        private string _AppleVersion;
        public string AppleVersion
        {
            get { return _AppleVersion; }
            set { _AppleVersion = value; }
        }

        /// <summary>
        /// 本地批量时需要的局部最新版本（需要外部赋值）
        /// </summary>
        private string _LocalHighestVersion;
        public string LocalHighestVersion
        {
            get { return _LocalHighestVersion; }
            set { _LocalHighestVersion = value; }
        }

        /// <summary>
        /// 应用授权的权限
        /// </summary>
        private List<string> _Permissions;
        /// <summary>
        /// Starts empty. Like ProvisionedDevices, the setter keeps the caller's list object.
        /// </summary>
        public List<string> Permissions
        {
            get { return _Permissions; }
            set { _Permissions = value; }
        }

        private DateTime _InstallDate;
        /// <summary>
        /// 安装时间
        /// </summary>
        public DateTime InstallDate
        {
            // Defaults to the construction time, like ReleaseDate.
            get { return _InstallDate; }
            set { _InstallDate = value; }
        }

        /// <summary>
        /// Size text kept as a string, apart from FileSize and FileSizeDisplay. The setter does no
        /// formatting.
        /// </summary>
        private string _Size;
        /// <summary>
        /// 文件大小
        /// </summary>
        public string Size
        {
            get { return _Size; }
            set { _Size = value; }
        }

        /// <summary>
        /// 是否安装到SDCard
        /// </summary>
        private bool _InSDCard = false;
        public bool InSDCard
        {
            get { return _InSDCard; }
            set { _InSDCard = value; }
        }

        /// <summary>
        /// 是否国外应用
        /// </summary>
        private bool _IsAbroad = false;
        public bool IsAbroad
        {
            get { return _IsAbroad; }
            set { _IsAbroad = value; }
        }
        #endregion
        
        /// <summary>
        /// Equality keys on Identifier when this object has one and on PackagePath otherwise, both
        /// compared ignoring case.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool _return = false;
            if (obj == null)
            {
                return false;
            }


            if (obj == this)
            {
                return true;
            }


            // The exact runtime type must match, so a PackageInfo never equals a
            // FileSharingPackageInfo built from it.
            if (this.GetType() != obj.GetType())
            {
                return false;
            }


            PackageInfo info = (PackageInfo)obj;
            if (info == null)
            {
                _return = false;
            }
            else if (this.Identifier.Length > 0)
            {
                // The identifiers must match. Then either this Version is non-empty and equal
                // ignoring case, or VersionId is above 0 and equal. Since && binds tighter than
                // ||, those two pairs are alternatives. Example: com.a.app 1.0 against COM.A.APP
                // 1.0 is equal. Both versions empty with VersionId 7 on each is also equal. The
                // same identifier with 1.0 and 1.1 and VersionId 0 is not equal.
                if ((string.Compare(this.Identifier, info.Identifier, true) == 0) && ((this.Version.Length > 0) && (string.Compare(this.Version, info.Version, true) == 0) || (this.VersionId > 0L) && (this.VersionId == info.VersionId)))
                {
                    _return = true;
                }
            }
            else if (string.Compare(this.PackagePath, info.PackagePath, true) == 0)
            {
                _return = true;
            }


            return _return;

        }
        #region 构造函数及析构

        /// <summary>
        /// Gives every string field an empty value, list fields new empty lists, and enums and
        /// dates fixed defaults. That way getters that skip normalization still return non-null
        /// values on a fresh object.
        /// </summary>
        public PackageInfo()
        {
            _Name = string.Empty;
            _NameEN = string.Empty;
            _Version = string.Empty;
            _CFBundleVersion = string.Empty;
            _Identifier = string.Empty;
            _Description = string.Empty;
            _PackagePath = string.Empty;
            _AppIconUrl = string.Empty;
            _MinimumOSVersion = string.Empty;
            _AppleId = string.Empty;
            _acctHashId = string.Empty;
            _ArtistName = string.Empty;
            _ArtistId = string.Empty;
            _Genre = string.Empty;
            _GenreId = string.Empty;
            _SoftwareType = string.Empty;
            _ItemId = string.Empty;
            _Price = string.Empty;
            _FileSizeDisplay = string.Empty;
            _PackageType = quameVik.CoreFoundation.PackageType.UnKnown;
            // Purchase and modify dates start at a fixed value that Convert.ToDateTime parses
            // under the current culture.
            _PurchaseDate = Convert.ToDateTime("1970/1/1 0:00:00");
            _LastModifyDate = Convert.ToDateTime("1970/1/1 0:00:00");
            _UIDeviceFamily = quameVik.CoreFoundation.UIDeviceFamily.iPhone;
            _CrackedInfo = CrakedInfo.Unknow;
            _ApplicationType = quameVik.CoreFoundation.ApplicationType.User;
            _PinyinSort = string.Empty;
            _ExecutableName = string.Empty;
            _Urlschemes = string.Empty;
            _SoftWatchState = quameVik.CoreFoundation.SoftWatchState.FileNotExist;
            AppIconDownloadSize = new CGSize(75f, 75f);
            _StoreId = string.Empty;
            _DeviceId = string.Empty;
            _IsDownFromCacheFirst = true;
            _CosignedName = string.Empty;
            _ProvisionedDevices = new List<string>();
            _ProvisionedExpirationDate = DateTime.MaxValue;
            _SDKVersion = string.Empty;
            _SDKInnerVersion = string.Empty;
            _DisplayName = string.Empty;
            // Release and install dates start at the construction time, not at the fixed value
            // above.
            _ReleaseDate = DateTime.Now;
            _UpdateType = quameVik.CoreFoundation.UpdateType.CrackUrl;
            TuiChannelContent = string.Empty;
            GameChannelContent = string.Empty;
            TuiChannelContentEncrypt = string.Empty;
            GameChannelContentEncrypt = string.Empty;

            _LoginAppleId = string.Empty;
            _ApplicationDSID = "";
            _AppleVersion = string.Empty;
            _LocalHighestVersion = string.Empty;
            _Permissions = new List<string>();
            _InstallDate = DateTime.Now;
            _Size = string.Empty;
        }

        /// <summary>
        /// Runs only when Dispose was not called, since Dispose suppresses finalization. It
        /// releases the two icon images this object owns.
        /// </summary>
        ~PackageInfo()
        {
            if (_AppIcon != null)
            {
                _AppIcon.Dispose();
                _AppIcon = null;
            }

            if (_AppIconOriginal != null)
            {
                _AppIconOriginal.Dispose();
                _AppIconOriginal = null;
            }

        }

        /// <summary>
        /// Disposes both icons and clears their fields. Any exception is swallowed so
        /// GC.SuppressFinalize still runs and the finalizer does not dispose them a second time.
        /// After this, reading AppIcon loads again from AppIconUrl, because LoadImage sees a null
        /// original.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_AppIcon != null)
                {
                    _AppIcon.Dispose();
                    _AppIcon = null;
                }
                if (_AppIconOriginal != null)
                {
                    _AppIconOriginal.Dispose();
                    _AppIconOriginal = null;
                }
            }
            catch (Exception)
            {
            }
            GC.SuppressFinalize(this);
        }
        #endregion
        
        #region 共有方法

        /// <summary>
        /// 包里是否包含 iTunesArtwork
        /// </summary>
        public bool ContainerExist()
        {
            bool _return = false;
            // Opens the archive at PackagePath on every call and looks for a top-level
            // iTunesArtwork entry. The result is not cached.
            if (Utility.zipContains(PackagePath, "iTunesArtwork"))
            {

                _return = true;

            }

            return _return;

        }

        /// <summary>
        /// 检查SDK游戏   检查Container中是否存在SC_Info文件
        /// </summary>
        /// <returns>
        /// The game SD.
        /// </returns>
        public bool CheckSDKGame()
        {
            bool _return = false;
            // Looks for the manifest entry under SC_Info. Like ContainerExist, it rereads the
            // archive on each call.
            if (Utility.zipContains(PackagePath, "SC_Info/manifest.plist"))
            {
                _return = true;
            }
            return _return;
        }
        
        #endregion
    }
    
	/// <summary>
	/// the iTunes-FileSharing info
	/// </summary>
	public class FileSharingPackageInfo: PackageInfo
	{
		private string _ContainerPath;
		
		public string ContainerPath
		{
			get{
				return _ContainerPath;
			}
			set{
				_ContainerPath = value;
			}
		}
		/// <summary>
		/// Native-sized integer stored for callers. This class does not use it.
		/// </summary>
		private nint _HAfc;
		public nint HAfc
		{
			get{
				return _HAfc;
			}
			set{
				_HAfc = value;
			}
		}
		private long _AppDiskUsage;
		/// <summary>
		/// Unlike FileSize, this setter reformats the display text on every assignment, including
		/// 0.
		/// </summary>
		public long AppDiskUsage
		{
			get{
				return _AppDiskUsage;
			}
			set{
				_AppDiskUsage = value;
				_AppDiskUsageDisplay = GarroVik.FileHelper.FormatFileSize(value);
			}
		}
		
		//大小
		private string _AppDiskUsageDisplay;
		/// <summary>
		/// Shows -- until AppDiskUsage is first set.
		/// </summary>
		public string AppDiskUsageDisplay
		{
			get{
				return _AppDiskUsageDisplay;
			}
		}
		private long _AppDocomentDiskUsage;
		
		/// <summary>
		/// Same pattern for the documents size, with its own -- default.
		/// </summary>
		public long AppDocomentDiskUsage
		{
			get{
				return _AppDocomentDiskUsage;
			}
			set{
				_AppDocomentDiskUsage = value;
				_AppDocomentDiskUsageDisplay = GarroVik.FileHelper.FormatFileSize(value);
			}
		}
		//大小
		private string _AppDocomentDiskUsageDisplay;
		public string AppDocomentDiskUsageDisplay
		{
			get{
				return _AppDocomentDiskUsageDisplay;
			}
		}
		private string _ApplicationPath;
		public string ApplicationPath
		{
			get{
				return _ApplicationPath;
			}
			set{
				_ApplicationPath = value;
			}
		}
		/// <summary>
		/// Plain flag that callers set and read. Nothing here loads any metadata.
		/// </summary>
		private bool _HasLoadiTunesMetadata = false;
		public bool HasLoadiTunesMetadata
		{
			get{
				return _HasLoadiTunesMetadata;
			}
			set{
				_HasLoadiTunesMetadata = value;
			}
		}
		
		/// <summary>
		/// Runs the base constructor first, then sets the subclass defaults.
		/// </summary>
		public FileSharingPackageInfo():base()
		{
			_ContainerPath = string.Empty;
			_AppDiskUsageDisplay = "--";
			_AppDocomentDiskUsageDisplay = "--";
			_ApplicationPath = string.Empty;
		}
		
		/// <summary>
		/// Copies part of the source's properties through the setters, so setter logic runs again:
		/// AppleId is lowercased, FileSize formats its text when non-zero, and the PackageType
		/// setter runs. Unlisted fields such as NameEN, CFBundleVersion, VersionId, TuiType, the
		/// icons and the signing data keep constructor defaults. pinfo must not be null.
		/// </summary>
		public FileSharingPackageInfo(quameVik.CoreFoundation.PackageInfo pinfo):base()
		{
			_ContainerPath = string.Empty;
			_AppDiskUsageDisplay = "--";
			_AppDocomentDiskUsageDisplay = "--";
			_ApplicationPath = string.Empty;
			quameVik.CoreFoundation.PackageInfo r  = pinfo;
			//定义本地变量
			Name = r.Name;
			Version =r.Version;
			Identifier =r.Identifier;
			Description =r.Description;
			PackagePath =r.PackagePath;
			AppIconUrl =r.AppIconUrl;
			AppleId =r.AppleId;
			ArtistName =r.ArtistName;
			ArtistId =r.ArtistId;
			Genre =r.Genre;
			GenreId =r.GenreId;
			ItemId =r.ItemId;
			Price =r.Price;
			// The FileSize setter recomputes FileSizeDisplay here instead of copying it.
			FileSize =r.FileSize;
			MinimumOSVersion =r.MinimumOSVersion;
			PackageType =r.PackageType;
			PinyinSort =r.PinyinSort;
			UIDeviceFamily =r.UIDeviceFamily;
			PurchaseDate =r.PurchaseDate;
			LastModifyDate =r.LastModifyDate;
			CrackedInfo =r.CrackedInfo;
			ApplicationType =r.ApplicationType;
			ApplicationDSID =r.ApplicationDSID;
		}
	}
}
