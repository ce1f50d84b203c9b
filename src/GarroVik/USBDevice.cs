/*
 * Mutable record describing one device, derived from NSObject. Each property reads and writes its
 * backing field directly with no validation, so null or any string can be stored. The constructor
 * sets every text field to empty and the connection error to kAMDNotFoundError, then assigns the
 * given ID.
 */
using Foundation;
using quameVik.CoreFoundation;
using quameVik.Device;

namespace GarroVik
{
	public class USBDevice : NSObject
	{
		string brand;
		string model;
		string android_version;
		string android_sdk;
		string deviceId;
		string product_type;
		string mfg;
		string device_name;
		/// <summary>
		/// The constructor does not set this field, so it holds the enum's default value until
		/// DeviceType is assigned.
		/// </summary>
		quameVik.CoreFoundation.DeviceType deviceType;

		/// <summary>
		/// Stays kAMDNotFoundError from construction until a caller sets ConnectError.
		/// </summary>
		quameVik.Device.kAMDError connectError;

		public string Brand
		{
			get
			{
				return this.brand;
			}
			set
			{
				this.brand = value;
			}
		}

		public string Model
		{
			get
			{
				return this.model;
			}
			set
			{
				this.model = value;
			}
		}

		public string Android_Version
		{
			get
			{
				return this.android_version;
			}
			set
			{
				this.android_version = value;
			}
		}

		public string Android_SDK
		{
			get
			{
				return this.android_sdk;
			}
			set
			{
				this.android_sdk = value;
			}
		}

		public string DeviceID
		{
			get
			{
				return this.deviceId;
			}
			set
			{
				this.deviceId = value;
			}
		}

		public string ProductType
		{
			get
			{
				return this.product_type;
			}
			set
			{
				this.product_type = value;
			}
		}

		public string Manufacturer
		{
			get
			{
				return this.mfg;
			}
			set
			{
				this.mfg = value;
			}
		}

		public string DeviceName
		{
			get
			{
				return this.device_name;
			}
			set
			{
				this.device_name = value;
			}
		}

		public quameVik.CoreFoundation.DeviceType DeviceType
		{
			get
			{
				return this.deviceType;
			}
			set
			{
				this.deviceType = value;
			}
		}

		public quameVik.Device.kAMDError ConnectError
		{
			get
			{
				return this.connectError;
			}
			set
			{
				this.connectError = value;
			}
		}


		public USBDevice(string deviceId)
		{
			this.brand = "";
			this.model = "";
			this.android_version = "";
			this.android_sdk = "";
			this.deviceId = "";
			this.product_type = "";
			this.mfg = "";
			this.device_name = "";
			this.connectError = quameVik.Device.kAMDError.kAMDNotFoundError;
			// Goes through the DeviceID setter and replaces the empty string written above; a null
			// argument leaves DeviceID null.
			this.DeviceID = deviceId;
		}
	}
}
