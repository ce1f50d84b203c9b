using System;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Mutable holder for the values read from one connected device. It has no validation and no
	/// thread guards, so callers own consistency between fields. SendiOSDeviceData and
	/// SendAndroidDeviceData choose which subset leaves the process.
	/// </summary>
	public class tbDeviceInfo
	{
		private string _key;

		private int _uid;

		private int _softId;

		private string _mac;

		private string _activationState;

		private string _basebandBootloaderVersion;

		private string _basebandVersion;

		private string _bluetoothAddress;

		private string _buildVersion;

		private string _deviceClass;

		private string _firmwareVersion;

		private string _modelNumber;

		private string _productType;

		private string _productVersion;

		private string _regionInfo;

		private string _uniqueDeviceId;

		private string _serialNumber;

		private string _wifiAddress;

		private string _integratedCircuitCardIdentity;

		private string _internationalMobileEquipmentIdentity;

		private string _internationalMobileSubscriberIdentity;

		private string _mobileEquipmentIdentifier;

		private string _deviceColor;

		private string _deviceColorBg;

		private string _deviceName;

		private DateTime _startTime;

		private string _uniqueChipId;

		private string _basebandGoldCertId;

		private string _basebandSerialNumber;

		private string _jailbreakStatus;

		private string _phoneNumber;

		private string _appleId;

		private bool _isJailbreak;

		private bool _isAppSyncInstalled;

		private bool _isCydiaInstalled;

		private bool _isDeviceExist;

		private AppKit.NSImage _deviceImage;

		private string _cpuArchitecture;

		private string _timeZoneOffsetFromUtc;

		private string _uses24HourClock;

		private string _passwordProtected;

		private string _mlbSerialNumber;

		private string _hardwareModel;

		private string _keyboard;

		private string _salesAreaValue;

		private SalesInfoPara _salesInfo;

		private bool _isFromAppleWeb;

		private string _identifier;

		private string _advertisingIdentifier;

		private string _identifierForVendor;

		private string _flashInfo;

		private string _productDateString;

		private string _hardwarePlatform;

		private string _basebandStatus;

		private string _fusingStatus;

		private string _simStatus;

		private string _simTrayStatus;

		private string _postponementStatus;

		private string _activationStateAcknowledged;

		private string _brickState;

		private string _postponementInfoServiceProvisioningState;

		private string _ecid;

		public string Key
		{
			get
			{
				return _key;
			}
			set
			{
				_key = value;
			}
		}

		/// <summary>
		/// Sent as the second argument in the Android report and as the first in the iOS report.
		/// </summary>
		public int uid
		{
			get
			{
				return _uid;
			}
			set
			{
				_uid = value;
			}
		}

		/// <summary>
		/// Sent as the first argument in the Android report and as the second in the iOS report.
		/// </summary>
		public int softId
		{
			get
			{
				return _softId;
			}
			set
			{
				_softId = value;
			}
		}

		public string mac
		{
			get
			{
				return _mac;
			}
			set
			{
				_mac = value;
			}
		}

		public string ActivationState
		{
			get
			{
				return _activationState;
			}
			set
			{
				_activationState = value;
			}
		}

		public string BasebandBootloaderVersion
		{
			get
			{
				return _basebandBootloaderVersion;
			}
			set
			{
				_basebandBootloaderVersion = value;
			}
		}

		public string BasebandVersion
		{
			get
			{
				return _basebandVersion;
			}
			set
			{
				_basebandVersion = value;
			}
		}

		public string BluetoothAddress
		{
			get
			{
				return _bluetoothAddress;
			}
			set
			{
				_bluetoothAddress = value;
			}
		}

		public string BuildVersion
		{
			get
			{
				return _buildVersion;
			}
			set
			{
				_buildVersion = value;
			}
		}

		public string DeviceClass
		{
			get
			{
				return _deviceClass;
			}
			set
			{
				_deviceClass = value;
			}
		}

		public string FirmwareVersion
		{
			get
			{
				return _firmwareVersion;
			}
			set
			{
				_firmwareVersion = value;
			}
		}

		public string ModelNumber
		{
			get
			{
				return _modelNumber;
			}
			set
			{
				_modelNumber = value;
			}
		}

		public string ProductType
		{
			get
			{
				return _productType;
			}
			set
			{
				_productType = value;
			}
		}

		public string ProductVersion
		{
			get
			{
				return _productVersion;
			}
			set
			{
				_productVersion = value;
			}
		}

		public string RegionInfo
		{
			get
			{
				return _regionInfo;
			}
			set
			{
				_regionInfo = value;
			}
		}

		public string UniqueDeviceID
		{
			get
			{
				return _uniqueDeviceId;
			}
			set
			{
				_uniqueDeviceId = value;
			}
		}

		public string SerialNumber
		{
			get
			{
				return _serialNumber;
			}
			set
			{
				_serialNumber = value;
			}
		}

		public string WiFiAddress
		{
			get
			{
				return _wifiAddress;
			}
			set
			{
				_wifiAddress = value;
			}
		}

		public string IntegratedCircuitCardIdentity
		{
			get
			{
				return _integratedCircuitCardIdentity;
			}
			set
			{
				_integratedCircuitCardIdentity = value;
			}
		}

		public string InternationalMobileEquipmentIdentity
		{
			get
			{
				return _internationalMobileEquipmentIdentity;
			}
			set
			{
				_internationalMobileEquipmentIdentity = value;
			}
		}

		public string InternationalMobileSubscriberIdentity
		{
			get
			{
				return _internationalMobileSubscriberIdentity;
			}
			set
			{
				_internationalMobileSubscriberIdentity = value;
			}
		}

		public string MobileEquipmentIdentifier
		{
			get
			{
				return _mobileEquipmentIdentifier;
			}
			set
			{
				_mobileEquipmentIdentifier = value;
			}
		}

		public string DeviceColor
		{
			get
			{
				return _deviceColor;
			}
			set
			{
				_deviceColor = value;
			}
		}

		public string DeviceColorBg
		{
			get
			{
				return _deviceColorBg;
			}
			set
			{
				_deviceColorBg = value;
			}
		}

		public string DeviceName
		{
			get
			{
				return _deviceName;
			}
			set
			{
				_deviceName = value;
			}
		}

		/// <summary>
		/// The iOS report sends this as a formatted string. Callers should set it before
		/// SendiOSDeviceData, or the MinValue default is what gets sent.
		/// </summary>
		public DateTime startTime
		{
			get
			{
				return _startTime;
			}
			set
			{
				_startTime = value;
			}
		}

		public string UniqueChipID
		{
			get
			{
				return _uniqueChipId;
			}
			set
			{
				_uniqueChipId = value;
			}
		}

		public string BasebandGoldCertId
		{
			get
			{
				return _basebandGoldCertId;
			}
			set
			{
				_basebandGoldCertId = value;
			}
		}

		public string BasebandSerialNumber
		{
			get
			{
				return _basebandSerialNumber;
			}
			set
			{
				_basebandSerialNumber = value;
			}
		}

		/// <summary>
		/// The string form is the one sent to the service. IsJailbreak is a separate flag, and the
		/// setters do not keep the two in sync.
		/// </summary>
		public string JailbreakStatus
		{
			get
			{
				return _jailbreakStatus;
			}
			set
			{
				_jailbreakStatus = value;
			}
		}

		public string PhoneNumber
		{
			get
			{
				return _phoneNumber;
			}
			set
			{
				_phoneNumber = value;
			}
		}

		public string AppleID
		{
			get
			{
				return _appleId;
			}
			set
			{
				_appleId = value;
			}
		}

		/// <summary>
		/// Setting this does not update JailbreakStatus, and only JailbreakStatus is uploaded.
		/// </summary>
		public bool IsJailbreak
		{
			get
			{
				return _isJailbreak;
			}
			set
			{
				_isJailbreak = value;
			}
		}

		public bool IsAppSyncInstalled
		{
			get
			{
				return _isAppSyncInstalled;
			}
			set
			{
				_isAppSyncInstalled = value;
			}
		}

		public bool IsCydiaInstalled
		{
			get
			{
				return _isCydiaInstalled;
			}
			set
			{
				_isCydiaInstalled = value;
			}
		}

		/// <summary>
		/// Defaults to false, so an instance counts as "no device" until a caller sets this flag.
		/// </summary>
		public bool IsDeviceExist
		{
			get
			{
				return _isDeviceExist;
			}
			set
			{
				_isDeviceExist = value;
			}
		}

		/// <summary>
		/// Held only for display in the UI and never included in either upload. It may be null
		/// until a caller assigns an image.
		/// </summary>
		public AppKit.NSImage DeviceImage
		{
			get
			{
				return _deviceImage;
			}
			set
			{
				_deviceImage = value;
			}
		}

		public string CPUArchitecture
		{
			get
			{
				return _cpuArchitecture;
			}
			set
			{
				_cpuArchitecture = value;
			}
		}

		public string TimeZoneOffsetFromUTC
		{
			get
			{
				return _timeZoneOffsetFromUtc;
			}
			set
			{
				_timeZoneOffsetFromUtc = value;
			}
		}

		public string Uses24HourClock
		{
			get
			{
				return _uses24HourClock;
			}
			set
			{
				_uses24HourClock = value;
			}
		}

		public string PasswordProtected
		{
			get
			{
				return _passwordProtected;
			}
			set
			{
				_passwordProtected = value;
			}
		}

		public string MLBSerialNumber
		{
			get
			{
				return _mlbSerialNumber;
			}
			set
			{
				_mlbSerialNumber = value;
			}
		}

		public string HardwareModel
		{
			get
			{
				return _hardwareModel;
			}
			set
			{
				_hardwareModel = value;
			}
		}

		public string Keyboard
		{
			get
			{
				return _keyboard;
			}
			set
			{
				_keyboard = value;
			}
		}

		public string SalesAreaValue
		{
			get
			{
				return _salesAreaValue;
			}
			set
			{
				_salesAreaValue = value;
			}
		}

		/// <summary>
		/// Left null by the constructor, unlike the string properties, so read it with a null
		/// check.
		/// </summary>
		public SalesInfoPara SalesInfo
		{
			get
			{
				return _salesInfo;
			}
			set
			{
				_salesInfo = value;
			}
		}

		public bool IsFromAppleWeb
		{
			get
			{
				return _isFromAppleWeb;
			}
			set
			{
				_isFromAppleWeb = value;
			}
		}

		public string Identifier
		{
			get
			{
				return _identifier;
			}
			set
			{
				_identifier = value;
			}
		}

		public string advertisingIdentifier
		{
			get
			{
				return _advertisingIdentifier;
			}
			set
			{
				_advertisingIdentifier = value;
			}
		}

		public string identifierForVendor
		{
			get
			{
				return _identifierForVendor;
			}
			set
			{
				_identifierForVendor = value;
			}
		}

		public string FlashInfo
		{
			get
			{
				return _flashInfo;
			}
			set
			{
				_flashInfo = value;
			}
		}

		public string ProductDateString
		{
			get
			{
				return _productDateString;
			}
			set
			{
				_productDateString = value;
			}
		}

		public string HardwarePlatform
		{
			get
			{
				return _hardwarePlatform;
			}
			set
			{
				_hardwarePlatform = value;
			}
		}

		public string BasebandStatus
		{
			get
			{
				return _basebandStatus;
			}
			set
			{
				_basebandStatus = value;
			}
		}

		public string FusingStatus
		{
			get
			{
				return _fusingStatus;
			}
			set
			{
				_fusingStatus = value;
			}
		}

		public string SIMStatus
		{
			get
			{
				return _simStatus;
			}
			set
			{
				_simStatus = value;
			}
		}

		public string SIMTrayStatus
		{
			get
			{
				return _simTrayStatus;
			}
			set
			{
				_simTrayStatus = value;
			}
		}

		public string kCTPostponementStatus
		{
			get
			{
				return _postponementStatus;
			}
			set
			{
				_postponementStatus = value;
			}
		}

		public string ActivationStateAcknowledged
		{
			get
			{
				return _activationStateAcknowledged;
			}
			set
			{
				_activationStateAcknowledged = value;
			}
		}

		public string BrickState
		{
			get
			{
				return _brickState;
			}
			set
			{
				_brickState = value;
			}
		}

		public string kCTPostponementInfoServiceProvisioningState
		{
			get
			{
				return _postponementInfoServiceProvisioningState;
			}
			set
			{
				_postponementInfoServiceProvisioningState = value;
			}
		}

		/// <summary>
		/// Returns whatever HtmlHelper reports for the upload. Empty strings set by the constructor
		/// are sent as they are for any property the caller never filled in.
		/// </summary>
		public bool SendiOSDeviceData()
		{
			// Every argument is positional, so a slot dropped or swapped shifts every later field
			// into the wrong parameter without a compile error whenever the types still match. The
			// empty string after identifierForVendor fills a slot for which this class holds no
			// value. Fields such as Key, DeviceColorBg, CPUArchitecture, Keyboard, SalesInfo and
			// ECID are never sent.
			return HtmlHelper.UploadiOSDeviceInfo(uid, softId, mac, ActivationState, BasebandBootloaderVersion, BasebandVersion, BluetoothAddress, BuildVersion, DeviceClass, FirmwareVersion, ModelNumber, ProductType, ProductVersion, RegionInfo, UniqueDeviceID, SerialNumber, WiFiAddress, IntegratedCircuitCardIdentity, InternationalMobileEquipmentIdentity, InternationalMobileSubscriberIdentity, DeviceColor, DeviceName, startTime.ToString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(404)), UniqueChipID, BasebandGoldCertId, BasebandSerialNumber, JailbreakStatus, PhoneNumber, AppleID, advertisingIdentifier, identifierForVendor, "", FlashInfo, MLBSerialNumber, HardwareModel, MobileEquipmentIdentifier, HardwarePlatform, BasebandStatus, FusingStatus, SIMStatus, SIMTrayStatus, kCTPostponementStatus, ActivationStateAcknowledged, BrickState, kCTPostponementInfoServiceProvisioningState);
		}

		/// <summary>
		/// Sends a much smaller subset than the iOS report: identity, network, build and jailbreak
		/// fields only. Carrier status, color and chip fields set on an Android device go nowhere.
		/// </summary>
		public bool SendAndroidDeviceData()
		{
			// Android upload takes softId before uid, the reverse of the iOS upload below. The
			// arguments are positional, so keep each call's order matched to its own HtmlHelper
			// signature rather than to the other call.
			return HtmlHelper.UploadAndroidDeviceInfo(softId, uid, mac, UniqueDeviceID, WiFiAddress, InternationalMobileEquipmentIdentity, InternationalMobileSubscriberIdentity, ProductType, SerialNumber, BasebandVersion, FirmwareVersion, BuildVersion, JailbreakStatus);
		}

		/// <summary>
		/// Kept apart from UniqueChipID, and not sent by either upload method, so a change here
		/// does not reach the statistics service.
		/// </summary>
		public string ECID
		{
			get
			{
				return _ecid;
			}
			set
			{
				_ecid = value;
			}
		}

		/// <summary>
		/// Sets every string field to empty so that the upload calls and callers never see null
		/// from a string property left unset. _deviceImage and _salesInfo stay null, and the bool
		/// flags stay false, so check those before use.
		/// </summary>
		public tbDeviceInfo()
		{
			_key = "";
			// A device is tagged with soft id 11 unless the caller overrides it, and both upload
			// methods send this value. _uid is left at 0 because int fields default to zero.
			_softId = 11;
			_mac = "";
			_activationState = "";
			_basebandBootloaderVersion = "";
			_basebandVersion = "";
			_bluetoothAddress = "";
			_buildVersion = "";
			_deviceClass = "";
			_firmwareVersion = "";
			_modelNumber = "";
			_productType = "";
			_productVersion = "";
			_regionInfo = "";
			_uniqueDeviceId = "";
			_serialNumber = "";
			_wifiAddress = "";
			_integratedCircuitCardIdentity = "";
			_internationalMobileEquipmentIdentity = "";
			_internationalMobileSubscriberIdentity = "";
			_mobileEquipmentIdentifier = "";
			_deviceColor = "";
			_deviceColorBg = "";
			_deviceName = "";
			// MinValue marks "not started". Unless a caller sets startTime, the iOS upload sends
			// MinValue formatted with the same pattern as a real time, so the receiver cannot tell
			// the two apart by format.
			_startTime = DateTime.MinValue;
			_uniqueChipId = "";
			_basebandGoldCertId = "";
			_basebandSerialNumber = "";
			// This is the only string field whose default is not empty. The Android and iOS
			// uploads both send it unchanged when jailbreak detection never runs.
			_jailbreakStatus = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(70770);
			_phoneNumber = "";
			_appleId = "";
			_cpuArchitecture = string.Empty;
			_timeZoneOffsetFromUtc = string.Empty;
			_uses24HourClock = string.Empty;
			_passwordProtected = string.Empty;
			_mlbSerialNumber = string.Empty;
			_hardwareModel = string.Empty;
			_keyboard = string.Empty;
			_salesAreaValue = string.Empty;
			_identifier = string.Empty;
			_advertisingIdentifier = string.Empty;
			_identifierForVendor = string.Empty;
			_flashInfo = string.Empty;
			_productDateString = string.Empty;
			_hardwarePlatform = string.Empty;
			_basebandStatus = string.Empty;
			_fusingStatus = string.Empty;
			_simStatus = string.Empty;
			_simTrayStatus = string.Empty;
			_postponementStatus = string.Empty;
			_activationStateAcknowledged = string.Empty;
			_brickState = string.Empty;
			_postponementInfoServiceProvisioningState = string.Empty;
			_ecid = "";
		}
	}
}
