/*
 * Wraps a native handle for a device in recovery mode. It reads serial number, IMEI, location,
 * product, version and ECID through native calls, caching the serial number, IMEI, product type
 * and derived device ID after the first non-empty read. CoreFoundation values are converted with
 * ManagedTypeFromCFType. ExitRecoveryMode turns on auto-boot and, only if that returns zero,
 * reboots the device.
 */
using quameVik.CoreFoundation;
using System;
namespace quameVik.Device
{
	public class iPhoneRecoveryDevice: IDevice,IUSB
	{
		private IntPtr RecoveryEventID;
		private string serialNumber;
		private string udid;
		private string productType;
		private string _deviceID;
		internal iPhoneRecoveryDevice(IntPtr device)
		{
			RecoveryEventID = IntPtr.Zero;
			serialNumber = string.Empty;
			udid = string.Empty;
			productType = string.Empty;
			_deviceID = string.Empty;
			this.RecoveryEventID = device;
		}

		public IntPtr RecoveryDevicePtr
		{
			get
			{
				return this.RecoveryEventID;
			}
		}

		/// <summary>
		/// Returns null when the native call gives no options or throws; the exception is logged,
		/// not rethrown.
		/// </summary>
		public object AuthlnstallPreflightOptions
		{
			get
			{
				object result = null;
				try
				{
					IntPtr intPtr = CoreFoundation.NativeMethods.AMRecoveryModeDeviceCopyAuthInstallPreflightOptions(this.RecoveryEventID, IntPtr.Zero, IntPtr.Zero);
					if (intPtr != IntPtr.Zero)
					{
						result = CoreFoundation.ManagedTypeFromCFType(intPtr);
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.Print(ex.Message);
					Common.LogException(ex.ToString(),"iPhoneRecoveryDevice.AuthlnstallPreflightOptions");
				}
				return result;
			}
		}

		/// <summary>
		/// 获取设备序列号。
		/// </summary>
		/// <value></value>
		public string SerialNumber
		{
			get
			{
				// An empty serial number counts as not yet loaded, so a failed or empty read is
				// retried on each access.
				if (this.serialNumber.Length == 0)
				{
					IntPtr intPtr = IntPtr.Zero;
					try
					{
						intPtr = CoreFoundation.NativeMethods.AMRecoveryModeDeviceCopySerialNumber(this.RecoveryEventID);
					}
					catch (Exception ex)
					{
						System.Diagnostics.Debug.Print(ex.Message);
						Common.LogException(ex.ToString(),"iPhoneRecoveryDevice.SerialNumber");
					}
					finally
					{
						// This runs in finally, so a thrown native call still leaves the field
						// set, to "" because the pointer stays zero.
						if (intPtr != IntPtr.Zero)
						{
							this.serialNumber = CoreFoundation.ManagedTypeFromCFType(intPtr).ToString();
						}
						else
						{
							this.serialNumber = "";
						}
					}
				}
				return this.serialNumber;
			}
		}

		/// <summary>
		/// 获取设备IMEI
		/// </summary>
		/// <value></value>
		public string IMEI
		{
			get
			{
				// The IMEI is cached in the udid field, and an empty value triggers a new native
				// read each time.
				if (this.udid.Length == 0)
				{
					IntPtr intPtr = IntPtr.Zero;
					try
					{
						intPtr = CoreFoundation.NativeMethods.AMRecoveryModeDeviceCopyIMEI(this.RecoveryEventID);
					}
					catch (Exception ex)
					{
						System.Diagnostics.Debug.Print(ex.Message);
						Common.LogException(ex.ToString(),"iPhoneRecoveryDevice.IMEI");
					}
					finally
					{
						if (intPtr != IntPtr.Zero)
						{
							this.udid = CoreFoundation.ManagedTypeFromCFType(intPtr).ToString();
						}
						else
						{
							this.udid = "";
						}
					}
				}
				return this.udid;
			}
		}

		/// <summary>
		/// 获取设备物理端口号。
		/// </summary>
		/// <value></value>
		public string LocationID
		{
			get
			{
				return CoreFoundation.NativeMethods.AMRecoveryModeDeviceGetLocationID(this.RecoveryEventID).ToString();
			}
		}

		/// <summary>
		/// 获取设备产品 ID。
		/// </summary>
		/// <value></value>
		public string ProductID
		{
			get
			{
				return CoreFoundation.NativeMethods.AMRecoveryModeDeviceGetProductID(this.RecoveryEventID).ToString();
			}
		}

		/// <summary>
		/// 获取设备产品类型。
		/// </summary>
		/// <value></value>
		public string ProductType
		{
			get
			{
				if (this.productType.Length > 0)
				{
					return this.productType;
				}
				// The raw code is padded to eight hex digits before mapping, as in the DFU
				// wrapper.
				string text = CoreFoundation.NativeMethods.AMRecoveryModeDeviceGetProductType(this.RecoveryEventID).ToString("X").PadLeft(8, '0');
				if (!string.IsNullOrEmpty(text))
                {
                    this.productType = quameVik.Device.SummaryInfo.GetDeviceType(text);
				}
				return this.productType;
			}
		}

		/// <summary>
		/// 获取设备TypeID。
		/// </summary>
		/// <value></value>
		public string TypeID
		{
			get
			{
				return CoreFoundation.NativeMethods.AMRecoveryModeDeviceGetTypeID(this.RecoveryEventID).ToString();
			}
		}

		/// <summary>
		/// 获取设备系统版本。
		/// </summary>
		/// <value></value>
		public string Version
		{
			get
			{
				return CoreFoundation.NativeMethods.AMRecoveryModeDeviceGetVersion(this.RecoveryEventID).ToString();
			}
		}

		/// <summary>
		/// 获取设备ECID。
		/// </summary>
		/// <value></value>
		public string ECID
		{
			get
			{
				return CoreFoundation.NativeMethods.AMRecoveryModeDeviceGetECID(this.RecoveryEventID).ToString("X");
			}
		}

		/// <summary>
		/// 退出恢复模式。
		/// </summary>
		/// <returns></returns>
		public bool ExitRecoveryMode()
		{
			// The device is rebooted only after auto-boot is set successfully. Otherwise it stays
			// in recovery and false is returned.
			if (SetAutoBoot(true) == 0)
			{
				Reboot();
				return true;
			}
			return false;
		}

		public void Reboot()
		{
			CoreFoundation.NativeMethods.AMRecoveryModeDeviceReboot(this.RecoveryEventID);
		}

		public kAMDError SetAutoBoot(bool value)
		{
			// Convert.ToByte maps true to 1 and false to 0 for the native call.
			return (kAMDError)CoreFoundation.NativeMethods.DoSetAutoBoot(this.RecoveryEventID, Convert.ToByte(value));
		}


		public string DeviceID
		{
			get
			{

				// The result is cached only when non-empty, so an empty serial number leads to a
				// new lookup next time.
				if (string.IsNullOrEmpty(_deviceID))
				{
					// Looks in the serial number for word characters that directly follow a fixed
					// label. If the label is absent, the serial number itself becomes the ID.
					System.Text.RegularExpressions.Match match = new System.Text.RegularExpressions.Regex(@"(?<=商订号：)\w+", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace)
						.Match(this.SerialNumber);
					if (match.Success)
					{
						_deviceID = match.Groups["DeveceID"].Value ?? "";
					}
					else
					{
						_deviceID = this.SerialNumber;
					}
				}

				return _deviceID;
			}
		}

		public string DeviceName
		{
			get
			{
				return "Apple iPhone";
			}
			// Assignments are ignored.
			set
			{

			}
		}

		public DeviceType DeviceType => DeviceType.iOS;

		/// <summary>
		/// Recovery devices give null for both application queries.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType)
		{
			return null;
		}

		public System.Collections.Generic.Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType, bool isRefresh)
		{
			return null;
		}

        public bool IsConnected => true;
    }
}
