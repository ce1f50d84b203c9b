/*
 * Holds plain data models for a device tool: a repair package record, software-update parameters,
 * firmware descriptors, a device-connection event payload, restore-related enums, and a small
 * hierarchy of list items. The data classes are filled through property setters and carry no logic
 * beyond the defaults their constructors set, and most string fields start as empty strings. The
 * item hierarchy runs SubItem, BaseItem, LabelItem, BackupItem, and ContactGroup also derives from
 * BaseItem. Each SubItem gets a fresh GUID key at construction. BaseItem keeps an attached
 * NSView's Identifier in step with that key whenever the key changes.
 */
namespace quameVik.CoreFoundation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Describes one package entry. Most of its string properties normalize on read, so they never
    /// hand back null even after a caller assigns null. Price is the exception. Dispose only
    /// records that disposal happened and releases nothing held by this class.
    /// </summary>
    public class RepairPackageInfo : IDisposable
    {
        private string mIdentifier;
        private string mName;
        private string mIconUrl;
        private string mLoadId;
        private string mUrl;
        private string mVersion;
        private long mSize;
        private RepairDownlaodAddress mHasDownload;
        private DateTime mUpdateTime;
        private RepairType mType;
        private string mItemid;
        private string mSign;
        /// <summary>
        /// Starts at 1 in the constructor rather than at the int default of 0.
        /// </summary>
        private int mDeviceId;
        private string mITunesUrl;
        private string mNewVersionDes;
        private string mPrice;
        private bool mIsAbroad;
        private bool mIsRepair;
        private bool mShowLogingAppleId;
        private string mPackageIdentifier;
        /// <summary>
        /// Set once by Dispose(bool) and checked on entry, so the disposal body runs at most once
        /// per instance.
        /// </summary>
        private bool mDisposed;

        public string Identifier
        {
            // A null or empty backing field is replaced with string.Empty and written back, so a
            // read after assigning null returns and stores an empty string. The same pattern
            // repeats in Name, IconUrl, LoadId, Url, Version, Itemid, Sign, iTunesUrl,
            // NewVersionDes and PackageIdentifier.
            get
            {
                if (string.IsNullOrEmpty(this.mIdentifier))
                {
                    this.mIdentifier = string.Empty;
                }
                return this.mIdentifier;
            }
            set
            {
                this.mIdentifier = value;
            }
        }

        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(this.mName))
                {
                    this.mName = string.Empty;
                }
                return this.mName;
            }
            set
            {
                this.mName = value;
            }
        }

        public string IconUrl
        {
            get
            {
                if (string.IsNullOrEmpty(this.mIconUrl))
                {
                    this.mIconUrl = string.Empty;
                }
                return this.mIconUrl;
            }
            set
            {
                this.mIconUrl = value;
            }
        }

        public string LoadId
        {
            get
            {
                if (string.IsNullOrEmpty(this.mLoadId))
                {
                    this.mLoadId = string.Empty;
                }
                return this.mLoadId;
            }
            set
            {
                this.mLoadId = value;
            }
        }

        public string Url
        {
            get
            {
                if (string.IsNullOrEmpty(this.mUrl))
                {
                    this.mUrl = string.Empty;
                }
                return this.mUrl;
            }
            set
            {
                this.mUrl = value;
            }
        }

        public string Version
        {
            get
            {
                if (string.IsNullOrEmpty(this.mVersion))
                {
                    this.mVersion = string.Empty;
                }
                return this.mVersion;
            }
            set
            {
                this.mVersion = value;
            }
        }

        public long Size
        {
            get
            {
                return this.mSize;
            }
            set
            {
                // Writes only when the value differs; since the write has no other effect, the
                // outcome matches a plain assignment.
                if (this.mSize != value)
                {
                    this.mSize = value;
                }
            }
        }

        /// <summary>
        /// The property holds a RepairDownlaodAddress value, not a bool, and returns exactly what
        /// was last assigned.
        /// </summary>
        public RepairDownlaodAddress HasDownload
        {
            get
            {
                return this.mHasDownload;
            }
            set
            {
                this.mHasDownload = value;
            }
        }

        /// <summary>
        /// Starts at DateTime.MinValue from the constructor until a caller assigns a time.
        /// </summary>
        public DateTime UpdateTime
        {
            get
            {
                return this.mUpdateTime;
            }
            set
            {
                this.mUpdateTime = value;
            }
        }

        /// <summary>
        /// Holds the enum's zero value until assigned, because the constructor does not set it.
        /// </summary>
        public RepairType Type
        {
            get
            {
                return this.mType;
            }
            set
            {
                this.mType = value;
            }
        }

        public string Itemid
        {
            get
            {
                if (string.IsNullOrEmpty(this.mItemid))
                {
                    this.mItemid = string.Empty;
                }
                return this.mItemid;
            }
            set
            {
                this.mItemid = value;
            }
        }

        public string Sign
        {
            get
            {
                if (string.IsNullOrEmpty(this.mSign))
                {
                    this.mSign = string.Empty;
                }
                return this.mSign;
            }
            set
            {
                this.mSign = value;
            }
        }

        public int DeviceId
        {
            get
            {
                return this.mDeviceId;
            }
            set
            {
                this.mDeviceId = value;
            }
        }

        public string iTunesUrl
        {
            get
            {
                if (string.IsNullOrEmpty(this.mITunesUrl))
                {
                    this.mITunesUrl = string.Empty;
                }
                return this.mITunesUrl;
            }
            set
            {
                this.mITunesUrl = value;
            }
        }

        public string NewVersionDes
        {
            get
            {
                if (string.IsNullOrEmpty(this.mNewVersionDes))
                {
                    this.mNewVersionDes = string.Empty;
                }
                return this.mNewVersionDes;
            }
            set
            {
                this.mNewVersionDes = value;
            }
        }

        public string Price
        {
            // Unlike the normalizing string getters above, this returns the stored value
            // untouched, so it yields null if null was assigned. The constructor starts it at an
            // empty string.
            get
            {
                return this.mPrice;
            }
            set
            {
                this.mPrice = value;
            }
        }

        public bool IsAbroad
        {
            get
            {
                return this.mIsAbroad;
            }
            set
            {
                this.mIsAbroad = value;
            }
        }

        public bool ShowLogingAppleId
        {
            get
            {
                return this.mShowLogingAppleId;
            }
            set
            {
                this.mShowLogingAppleId = value;
            }
        }

        public bool IsRepair
        {
            get
            {
                return this.mIsRepair;
            }
            set
            {
                this.mIsRepair = value;
            }
        }

        /// <summary>
        /// Normalizes on read like Identifier, so the empty string from the constructor and a later
        /// null assignment both read back as string.Empty.
        /// </summary>
        public string PackageIdentifier
        {
            get
            {
                if (string.IsNullOrEmpty(this.mPackageIdentifier))
                {
                    this.mPackageIdentifier = string.Empty;
                }
                return this.mPackageIdentifier;
            }
            set
            {
                this.mPackageIdentifier = value;
            }
        }

        /// <summary>
        /// The disposing flag is not consulted; the method only marks the instance disposed, and
        /// the early return makes repeated calls do nothing. mDisposed is private, so an override
        /// cannot read it and must keep its own flag if it needs one.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.mDisposed)
            {
                return;
            }

            this.mDisposed = true;
        }

        /// <summary>
        /// Public entry of the standard dispose pattern: it runs Dispose(true), then tells the
        /// garbage collector to skip finalization for this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Seeds every string field with an empty string, UpdateTime with DateTime.MinValue and
        /// DeviceId with 1. Size, HasDownload, Type and the three bool flags keep their type
        /// defaults.
        /// </summary>
        public RepairPackageInfo()
        {
            this.mIdentifier = string.Empty;
            this.mName = string.Empty;
            this.mIconUrl = string.Empty;
            this.mLoadId = string.Empty;
            this.mUrl = string.Empty;
            this.mVersion = string.Empty;
            this.mUpdateTime = DateTime.MinValue;
            this.mItemid = string.Empty;
            this.mSign = string.Empty;
            this.mDeviceId = 1;
            this.mITunesUrl = string.Empty;
            this.mNewVersionDes = string.Empty;
            this.mPrice = "";
            this.mPackageIdentifier = "";
        }

    }
}
namespace quameVik.CoreFoundation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Parameter bag for a software update. Its getters return fields as stored with no
    /// empty-string fallback, so a null passed to a setter or to the seven-argument constructor
    /// reads back as null.
    /// </summary>
    public class SoftUpdatePara
    {
        private string mIconUrl;
        private string mSoftUpdateUrl;
        private string mWelmeroVersion;
        private string mAppStoreVersion;
        private long mFileSize;
        private CrakedInfo mCrackedInfo;
        private bool mIsChannel;
        private bool mIsChinaNet;
        private string mShortHand;
        private string mSoftId;
        private bool mIsBackInfo;
        private bool mIsComeFromSeller;
        /// <summary>
        /// Defaults to "app" in the constructor; the setter accepts any string, including null.
        /// </summary>
        private string mType;
        private string mTypeText;
        private string mPrice;
        private bool mIsAbroad;
        private string mPackageIdentify;

        public string IconUrl
        {
            get
            {
                return this.mIconUrl;
            }
            set
            {
                this.mIconUrl = value;
            }
        }

        public string SoftUpdateUrl
        {
            get
            {
                return this.mSoftUpdateUrl;
            }
            set
            {
                this.mSoftUpdateUrl = value;
            }
        }

        public string WelmeroVersion
        {
            get
            {
                return this.mWelmeroVersion;
            }
            set
            {
                this.mWelmeroVersion = value;
            }
        }

        public string AppStoreVersion
        {
            get
            {
                return this.mAppStoreVersion;
            }
            set
            {
                this.mAppStoreVersion = value;
            }
        }

        public long FileSize
        {
            get
            {
                return this.mFileSize;
            }
            set
            {
                // Writes only when the value differs, which behaves the same as a plain assignment
                // here.
                if (this.mFileSize != value)
                {
                    this.mFileSize = value;
                }
            }
        }

        /// <summary>
        /// The property name uses a different spelling from its CrakedInfo type; the constructor
        /// starts it at CrakedInfo.Unknow.
        /// </summary>
        public CrakedInfo CrackedInfo
        {
            get
            {
                return this.mCrackedInfo;
            }
            set
            {
                this.mCrackedInfo = value;
            }
        }

        public bool IsChannel
        {
            get
            {
                return this.mIsChannel;
            }
            set
            {
                this.mIsChannel = value;
            }
        }

        public bool IsChinaNet
        {
            get
            {
                return this.mIsChinaNet;
            }
            set
            {
                this.mIsChinaNet = value;
            }
        }

        public string ShortHand
        {
            get
            {
                return this.mShortHand;
            }
            set
            {
                this.mShortHand = value;
            }
        }

        public string SoftId
        {
            get
            {
                return this.mSoftId;
            }
            set
            {
                this.mSoftId = value;
            }
        }

        public bool IsBackInfo
        {
            get
            {
                return this.mIsBackInfo;
            }
            set
            {
                this.mIsBackInfo = value;
            }
        }

        public bool IsComeFromSeller
        {
            get
            {
                return this.mIsComeFromSeller;
            }
            set
            {
                this.mIsComeFromSeller = value;
            }
        }

        public string Type
        {
            get
            {
                return this.mType;
            }
            set
            {
                this.mType = value;
            }
        }

        public string TypeText
        {
            get
            {
                return this.mTypeText;
            }
            set
            {
                this.mTypeText = value;
            }
        }

        public string Price
        {
            get
            {
                return this.mPrice;
            }
            set
            {
                this.mPrice = value;
            }
        }

        public bool IsAbroad
        {
            get
            {
                return this.mIsAbroad;
            }
            set
            {
                this.mIsAbroad = value;
            }
        }

        public string PackageIdentify
        {
            get
            {
                return this.mPackageIdentify;
            }
            set
            {
                this.mPackageIdentify = value;
            }
        }

        /// <summary>
        /// Gives every string field an empty string except Type, which becomes "app", and sets
        /// CrackedInfo to the Unknow member. FileSize stays 0 and all five flags stay false.
        /// </summary>
        public SoftUpdatePara()
        {
            this.mIconUrl = "";
            this.mSoftUpdateUrl = "";
            this.mWelmeroVersion = "";
            this.mAppStoreVersion = "";
            this.mCrackedInfo = CrakedInfo.Unknow;
            this.mShortHand = "";
            this.mSoftId = "";
            this.mType = "app";
            this.mTypeText = "";
            this.mPrice = "";
            this.mPackageIdentify = "";
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so defaults such as Type = "app" are in
        /// place before the seven arguments are assigned through the property setters.
        /// WelmeroVersion, AppStoreVersion, FileSize, CrackedInfo, IsChannel, Type, TypeText,
        /// Price, IsAbroad and PackageIdentify keep their defaults. Example: passing null for
        /// softId leaves SoftId null, because the setter stores it as is.
        /// </summary>
        public SoftUpdatePara(string iconUrl, string softUpdateUrl, bool isChinaNet, string softId, bool isBackInfo, bool isComeFromSeller, string shortHand) : this()
        {
            this.IconUrl = iconUrl;
            this.SoftUpdateUrl = softUpdateUrl;
            this.IsChinaNet = isChinaNet;
            this.SoftId = softId;
            this.IsBackInfo = isBackInfo;
            this.IsComeFromSeller = isComeFromSeller;
            this.ShortHand = shortHand;
        }
    }
}
namespace quameVik.CoreFoundation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Describes one firmware image with its identity strings, size, local path, download location,
    /// checksums, supported product types and a download status. Values are stored and returned as
    /// given, with no validation. Size and SizeDescription are set separately, and neither is
    /// derived from the other.
    /// </summary>
    public class FirmwareInfo
    {
        private string mVersion;
        private string m_Name;
        private long mSize;
        private string mSizeDescription;
        private string mFirmwarePath;
        /// <summary>
        /// Each instance gets its own list from the constructor. The setter swaps the reference, so
        /// assigning a shared list or null makes later reads see that list or null.
        /// </summary>
        private List<string> mSupportedProductTypes;
        private string mProductVersion;
        private string mProductBuildVersion;
        private FirmwareStatus mStatus;
        private string mDowmloadUrl;
        private string mProductType;
        private bool mIsBata;
        private string mMd5;
        private string mSha1;
        private bool mDefaultSelect;
        private string mCategory;
        private string mDeviceName;
        private bool mCanRestore;
        private bool mCanJailbreak;
        private string mBuildVersion;

        public string BuildVersion
        {
            get
            {
                return this.mBuildVersion;
            }
            set
            {
                this.mBuildVersion = value;
            }
        }

        public string Version
        {
            get
            {
                return this.mVersion;
            }
            set
            {
                this.mVersion = value;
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
                this.m_Name = value;
            }
        }

        public long Size
        {
            get
            {
                return this.mSize;
            }
            set
            {
                this.mSize = value;
            }
        }

        public string SizeDescription
        {
            get
            {
                return this.mSizeDescription;
            }
            set
            {
                this.mSizeDescription = value;
            }
        }

        public string FirmwarePath
        {
            get
            {
                return this.mFirmwarePath;
            }
            set
            {
                this.mFirmwarePath = value;
            }
        }

        public List<string> SupportedProductTypes
        {
            get
            {
                // Returns the live list rather than a copy, so a caller that adds product types
                // through this getter changes this object's state directly.
                return this.mSupportedProductTypes;
            }
            set
            {
                this.mSupportedProductTypes = value;
            }
        }

        public string ProductVersion
        {
            get
            {
                return this.mProductVersion;
            }
            set
            {
                this.mProductVersion = value;
            }
        }

        public string ProductBuildVersion
        {
            get
            {
                return this.mProductBuildVersion;
            }
            set
            {
                this.mProductBuildVersion = value;
            }
        }

        /// <summary>
        /// Starts at FirmwareStatus.UnDownload; the setter accepts any value without checking a
        /// transition order.
        /// </summary>
        public FirmwareStatus Status
        {
            get
            {
                return this.mStatus;
            }
            set
            {
                this.mStatus = value;
            }
        }

        public string DowmloadUrl
        {
            get
            {
                return this.mDowmloadUrl;
            }
            set
            {
                this.mDowmloadUrl = value;
            }
        }

        public string ProductType
        {
            get
            {
                return this.mProductType;
            }
            set
            {
                this.mProductType = value;
            }
        }

        public bool IsBata
        {
            get
            {
                return this.mIsBata;
            }
            set
            {
                this.mIsBata = value;
            }
        }

        public string Md5
        {
            get
            {
                return this.mMd5;
            }
            set
            {
                this.mMd5 = value;
            }
        }

        public string Sha1
        {
            get
            {
                return this.mSha1;
            }
            set
            {
                this.mSha1 = value;
            }
        }

        public bool DefaultSelect
        {
            get
            {
                return this.mDefaultSelect;
            }
            set
            {
                this.mDefaultSelect = value;
            }
        }

        public string Category
        {
            get
            {
                return this.mCategory;
            }
            set
            {
                this.mCategory = value;
            }
        }

        public string DeviceName
        {
            get
            {
                return this.mDeviceName;
            }
            set
            {
                this.mDeviceName = value;
            }
        }

        public bool CanRestore
        {
            get
            {
                return this.mCanRestore;
            }
            set
            {
                this.mCanRestore = value;
            }
        }

        public bool CanJailbreak
        {
            get
            {
                return this.mCanJailbreak;
            }
            set
            {
                this.mCanJailbreak = value;
            }
        }

        /// <summary>
        /// Every string field starts empty, Status starts at FirmwareStatus.UnDownload, Size starts
        /// at 0, and the four bool flags start false.
        /// </summary>
        public FirmwareInfo()
        {
            this.mVersion = "";
            this.m_Name = "";
            this.mSizeDescription = "";
            this.mFirmwarePath = "";
            this.mSupportedProductTypes = new List<string>();
            this.mProductVersion = "";
            this.mProductBuildVersion = "";
            this.mStatus = FirmwareStatus.UnDownload;
            this.mDowmloadUrl = "";
            this.mProductType = "";
            this.mMd5 = "";
            this.mSha1 = "";
            this.mCategory = "";
            this.mDeviceName = "";
            this.mBuildVersion = "";
        }
    }
}
namespace quameVik.CoreFoundation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Pairs a device type with a list of version strings, plus a display name and category. The
    /// list is created per instance and exposed by reference, so callers fill it in place.
    /// </summary>
    public class FirmwareInfoExpand
    {
        private string mDeviceType;
        private List<string> mLstVersion;
        private string mDeviceName;
        private string mCategory;

        public string DeviceType
        {
            get
            {
                return this.mDeviceType;
            }
            set
            {
                this.mDeviceType = value;
            }
        }

        public List<string> LstVersion
        {
            get
            {
                return this.mLstVersion;
            }
            set
            {
                this.mLstVersion = value;
            }
        }

        public string DeviceName
        {
            get
            {
                return this.mDeviceName;
            }
            set
            {
                this.mDeviceName = value;
            }
        }

        public string Category
        {
            get
            {
                return this.mCategory;
            }
            set
            {
                this.mCategory = value;
            }
        }

        /// <summary>
        /// Strings start empty and the version list starts as a fresh empty list, so readers see no
        /// nulls until a caller assigns one.
        /// </summary>
        public FirmwareInfoExpand()
        {
            this.mDeviceType = "";
            this.mLstVersion = new List<string>();
            this.mDeviceName = "";
            this.mCategory = "";
        }
    }
}
namespace quameVik.CoreFoundation
{
    using System;

    /// <summary>
    /// Event payload for a device connection. Device is typed as object, so handlers must cast it
    /// to the concrete device type before use. Device stays null unless set, and DeviceType and
    /// ConnectionType hold their enum's zero value until assigned.
    /// </summary>
    public class DeviceConnectArgs : EventArgs
    {
        private DeviceType mDeviceType;
        private ConnectionType mConnectionType;
        private object mDevice;

        public DeviceType DeviceType
        {
            get
            {
                return this.mDeviceType;
            }
            set
            {
                this.mDeviceType = value;
            }
        }

        public ConnectionType ConnectionType
        {
            get
            {
                return this.mConnectionType;
            }
            set
            {
                this.mConnectionType = value;
            }
        }

        public object Device
        {
            get
            {
                return this.mDevice;
            }
            set
            {
                this.mDevice = value;
            }
        }
    }
}
namespace quameVik.CoreFoundation
{
    using System;

    /// <summary>
    /// Holds no state and only scopes the three enums below; callers reach them as
    /// FlashInfo.FlashRestoreErrorCode, FlashInfo.JsonType and FlashInfo.RestoreProgressStatus.
    /// </summary>
    public class FlashInfo
    {
        /// <summary>
        /// Zero means success and every failure code is negative, so a test of result &lt; 0
        /// catches any failure. Each member has an explicit value, so reordering the members does
        /// not change their numbers.
        /// </summary>
        public enum FlashRestoreErrorCode
        {
            E_SUCCESS = 0,
            E_CLIENTNEW_FAILTURE = -1,
            E_IPSW_ERROR = -2,
            E_DEVMODE_ERROR = -3,
            E_DEVICETYPE_ERROR = -4,
            E_BUILDMANIFEST_ERROR = -5,
            E_COMPATIBILITY_ERROR = -6,
            E_BUILD_IDENTITY_ERROR = -7,
            E_ECID_ERROR = -8,
            E_SHSH_ERROR = -9,
            E_TSS_ERROR = -10,
            E_FILE_COMPONET_ERROR = -11,
            E_NORMAL_RECOVERY_ERROR = -12,
            E_DFU_RECOVERY_ERROR = -13,
            E_IBEC_ERROR = -14,
            E_NONCE_ERROR = -15,
            E_SRNM_ERROR = -16,
            E_ERS_ERROR = -17,
            E_IMG4TAG_ERROR = -18,
            E_IMG3TAG_ERROR = -19,
            E_INVALID_BB_REQUEST = -20,
            E_INVALID_BB_DATA = -21,
            E_INVALID_REQUEST_BUILD = -22,
            E_SERVER_REQUEST_MALFORMED = -23,
            E_INTERNAL_REQUEST_MALFORMED = -24,
            E_TSS_RESPONSE_MALLFORMED = -25,
            E_PLISTFILE_NOTEXISTS = -26,
            /// <summary>
            /// This value sits apart from the consecutive run from -1 to -26, so a range check
            /// written against that run would not match it.
            /// </summary>
            E_NETWORK_UNREACHABLE = -443
        }

        public enum JsonType
        {
            Restore = 0,
            Active = 1,
            ActionCollect = 2
        }

        /// <summary>
        /// Declaration order does not match numeric order. Done is 26 and ActivateWaiting through
        /// ActivateSucceed are 29 to 31, while RestoreError and ActiveError are declared after them
        /// yet hold 27 and 28. Comparisons with &lt; or &gt; follow the numbers, not this listing;
        /// for example ActivateSucceed (31) &gt; RestoreError (27) is true.
        /// </summary>
        public enum RestoreProgressStatus
        {
            None = 0,
            CheckingDevice = 1,
            InNormalMode = 2,
            CheckingRestoreMode = 3,
            ExtractingBuildManifest = 4,
            RetrieveSHSH = 5,
            ExtractedFilesystem = 6,
            EnteringRecoveryMode = 7,
            LoadTheIBEC = 8,
            SendIBECFinised = 9,
            EnteringRestoreMode = 10,
            FinallyInRestoreMode = 11,
            ConnectedToCom = 12,
            FDRListenerThread = 13,
            TheRestoreProcess = 14,
            SendNORData = 15,
            SendRootTicket = 16,
            PartitionNANDDevice = 17,
            StorageDevice = 18,
            CheckingFilesystems = 19,
            WaitingForNAND = 20,
            SendFilesystem = 21,
            ConnectedToASR = 22,
            SendingFilesystem = 23,
            RestoringImage = 24,
            SendKernelCache = 25,
            Done = 26,
            ActivateWaiting = 29,
            Activateing = 30,
            ActivateSucceed = 31,
            RestoreError = 27,
            ActiveError = 28,
            RestoreException = 32,
            ActivateLogin = 33,
            ActivateSIM = 34,
            ActivateCancel = 35,
            ActivateAppleIDError = 36
        }

        public FlashInfo()
        {
        }
    }
}
namespace quameVik.CoreFoundation
{
    using System;

    /// <summary>
    /// Base of the list-item hierarchy. Each instance carries an ID, a Key that is a fresh GUID
    /// string unless replaced, and a ChangeType. Key is virtual so BaseItem can add a side effect
    /// when it changes.
    /// </summary>
    public class SubItem
    {
        private string mID;
        /// <summary>
        /// Protected so BaseItem's Key override can read and write the same storage without going
        /// through this class's setter.
        /// </summary>
        protected string mKey;
        private ChangeType mChangeType;

        public string ID
        {
            get
            {
                return this.mID;
            }
            // Ignores null and values equal to the current one, so this property can never set ID
            // to null. The comparison goes through the ID getter, which simply returns mID.
            set
            {
                if (value != null && value != this.ID)
                {
                    this.mID = value;
                }
            }
        }

        public virtual string Key
        {
            get
            {
                return this.mKey;
            }
            // Writes only when the new key differs; in this base class a change has no other
            // effect.
            set
            {
                if (this.mKey != value)
                {
                    this.mKey = value;
                }
            }
        }

        /// <summary>
        /// mKey is first set to empty and then overwritten by a new GUID string, so every item
        /// starts with its own key. Fields are written directly here rather than through Key, so
        /// BaseItem's override plays no part during construction. ID starts as the string "0".
        /// </summary>
        public SubItem()
        {
            this.mID = "0";
            this.mKey = string.Empty;
            this.ChangeType = ChangeType.None;
            this.mKey = SubItem.NewGuidString();
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the GUID key already exists, then stores
        /// strID straight into mID. This bypasses the ID setter's null check, so passing null
        /// leaves ID null.
        /// </summary>
        public SubItem(string strID) : this()
        {
            this.mID = strID;
        }

        /// <summary>
        /// Formats a new GUID with the "N" specifier, which gives 32 hexadecimal digits without
        /// hyphens or braces, then uppercases the letters, so every key uses only 0-9 and A-F.
        /// </summary>
        public static string NewGuidString()
        {
            return Guid.NewGuid().ToString("N").ToUpper();
        }

        public ChangeType ChangeType
        {
            get
            {
                return this.mChangeType;
            }
            set
            {
                this.mChangeType = value;
            }
        }
    }
}
namespace quameVik.CoreFoundation
{
    using System;
    using System.Collections.Generic;
    using AppKit;

    /// <summary>
    /// Adds a display label and an optional AppKit NSView to a SubItem. The Key override keeps the
    /// view's Identifier tied to the item's key when the two matched before the change.
    /// </summary>
    public class BaseItem : SubItem
    {
        private string mLabel;
        private NSView mControl;

        public override string Key
        {
            get
            {
                return this.mKey;
            }
            // The control's Identifier is renamed only when it currently equals the old key; a
            // control with another identifier, or no control at all, is left alone. The check must
            // run before mKey is overwritten, because it compares against the old key. Example:
            // with key "A" and control.Identifier "A", setting Key to "B" makes both "B"; if
            // control.Identifier were "X", only the key would change.
            set
            {
                if (this.mKey != value)
                {
                    if (this.mControl != null && this.mControl.Identifier == this.mKey)
                    {
                        this.mControl.Identifier = value;
                    }

                    this.mKey = value;
                }
            }
        }

        public string Label
        {
            get
            {
                return this.mLabel;
            }
            set
            {
                this.mLabel = value;
            }
        }

        public NSView Control
        {
            get
            {
                return this.mControl;
            }
            // Assigning a control does not copy the current Key into its Identifier, so the Key
            // setter keeps the two linked only if the caller made them equal first.
            set
            {
                this.mControl = value;
            }
        }

        /// <summary>
        /// Compares two keys by the integer after their first dot and returns a negative, zero or
        /// positive int, as a Comparison delegate expects. If either key starts with a dot, the
        /// parse is skipped. A key with no dot has IndexOf -1, so Substring(0) parses the whole
        /// key. Example: "row.3" against "row.10" gives 3 - 10 = -7. A null key throws
        /// NullReferenceException at IndexOf.
        /// </summary>
        public static int Compare(string xKey, string yKey)
        {
            Int32 result = 0;
            Int32 m = xKey.IndexOf(".");
            Int32 n = yKey.IndexOf(".");
            if (m == 0 || n == 0)
            {
                if (m == n)
                {
                    result = 0;
                }
                else
                {
                    // Two dot-first keys compare equal; otherwise the dot positions are
                    // subtracted. Example: ".x" against "a.2" gives m = 0 and n = 1, so the result
                    // is 1 and the dot-first key sorts after. Against a key with no dot, n = -1,
                    // so the result is -1 and the dot-first key sorts first.
                    result = n - m;
                }
            }
            else
            {
                Int32 a = 0;
                Int32 b = 0;
                // TryParse sets its out value to 0 on failure, so "row.abc" compares like "row.0".
                // Text after the number also fails the parse: "row.1.2" passes "1.2" and yields 0.
                Int32.TryParse(xKey.Substring(m + 1), out a);
                Int32.TryParse(yKey.Substring(n + 1), out b);
                result = a - b;
            }
            return result;
        }

        /// <summary>
        /// The base constructor runs first and creates the GUID key. Label then starts empty, and
        /// Control stays null until a caller assigns a view.
        /// </summary>
        public BaseItem()
        {
            this.mLabel = string.Empty;
        }
    }
}
namespace quameVik.CoreFoundation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Adds a LabelType to BaseItem; the constructor starts it at LabelType.None, and the setter
    /// accepts any value.
    /// </summary>
    public class LabelItem : BaseItem
    {
        private LabelType mLabelType;

        public LabelType LabelType
        {
            get
            {
                return this.mLabelType;
            }
            set
            {
                this.mLabelType = value;
            }
        }

        public LabelItem()
        {
            this.mLabelType = LabelType.None;
        }
    }
}
namespace quameVik.CoreFoundation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Adds KeyBackup, a second string that starts empty and refuses null. Assigning null leaves
    /// the previous value in place, so reads never return null.
    /// </summary>
    public class BackupItem : LabelItem
    {
        private string mKeyBackup;

        public string KeyBackup
        {
            get
            {
                return this.mKeyBackup;
            }
            set
            {
                if (value != null)
                {
                    this.mKeyBackup = value;
                }
            }
        }

        public BackupItem()
        {
            this.mKeyBackup = "";
        }
    }
}
namespace quameVik.CoreFoundation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A group of contact entries held in Members by string key. Count and HasLoad are plain stored
    /// values; Count is not computed from Members, so the two can differ. Enabled starts true.
    /// </summary>
    public class ContactGroup : BaseItem
    {
        private bool mEnabled;
        private bool mHasLoad;
        private int mCount;
        private string mName;
        /// <summary>
        /// Holds SubItem values, so any derived item type fits. Dictionary.Add throws on a
        /// duplicate key, while the indexer overwrites the existing entry.
        /// </summary>
        private Dictionary<string, SubItem> mMembers;
        private string mAcctName;
        private string mAcctType;

        public bool Enabled
        {
            get
            {
                return this.mEnabled;
            }
            set
            {
                this.mEnabled = value;
            }
        }

        public bool HasLoad
        {
            get
            {
                return this.mHasLoad;
            }
            set
            {
                this.mHasLoad = value;
            }
        }

        public int Count
        {
            get
            {
                return this.mCount;
            }
            set
            {
                this.mCount = value;
            }
        }

        public string Name
        {
            get
            {
                return this.mName;
            }
            set
            {
                this.mName = value;
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers add and remove members in place. The setter
        /// replaces the reference and accepts null.
        /// </summary>
        public Dictionary<string, SubItem> Members
        {
            get
            {
                return this.mMembers;
            }
            set
            {
                this.mMembers = value;
            }
        }

        public string AcctName
        {
            get
            {
                return this.mAcctName;
            }
            set
            {
                this.mAcctName = value;
            }
        }

        public string AcctType
        {
            get
            {
                return this.mAcctType;
            }
            set
            {
                this.mAcctType = value;
            }
        }

        /// <summary>
        /// Enabled defaults to true, while HasLoad and Count start at false and 0. Name, AcctName
        /// and AcctType start empty, and each group gets its own empty Members dictionary.
        /// </summary>
        public ContactGroup()
        {
            this.mEnabled = true;
            this.mName = string.Empty;
            this.mMembers = new Dictionary<string, SubItem>();
            this.mAcctName = "";
            this.mAcctType = "";
        }
    }
}
