/*
 * Reads typed settings from two INI files through IniClass.GetIniSectionKey: auth, restore and
 * package-path options come from Folder.ConfigIniFile, and server-side preferences and per-device
 * lookup tables come from Folder.ConfigServerIniFile. Most flags are true only when the stored
 * text equals "1" ignoring case. Missing, empty or other values therefore read as false unless a
 * method supplies its own default. Two flags are cached in static fields after their first read,
 * and every other getter rereads the file on each call. The device lookups catch and log
 * exceptions through Common.LogException and return a fallback instead of throwing.
 */
using System;
using CoreGraphics;
using quameVik.CoreFoundation;


namespace quameVik.Device
{
    public class DeviceIni
    {
		public static bool GetAuthBySelf()
		{
			string iniSectionKey = IniClass.GetIniSectionKey("Auth", "BySelf", Folder.ConfigIniFile, 0);
			// The comparison ignores case, and a null or empty value compares unequal to "1", so
			// an absent key gives false.
			return string.Compare(iniSectionKey, "1", true) == 0;
		}

		public static bool GetAuthByPC()
		{
			string iniSectionKey = IniClass.GetIniSectionKey("Auth", "ByPC", Folder.ConfigIniFile, 0);
			return string.Compare(iniSectionKey, "1", true) == 0;
		}

		public static string GetAuthUrl()
		{
			// Returned as read, with no default applied here.
			return IniClass.GetIniSectionKey("Auth", "AuthUrl", Folder.ConfigIniFile, 0);
		}

		public static bool GetAuthSync()
		{
			string iniSectionKey = IniClass.GetIniSectionKey("Auth", "AuthSync", Folder.ConfigIniFile, 0);
			return string.Compare(iniSectionKey, "1", true) == 0;
		}

		public static bool GetTestSyncByServer()
		{
			string iniSectionKey = IniClass.GetIniSectionKey("AuthSync", "TestSyncByServer", Folder.ConfigIniFile, 0);
			return string.Compare(iniSectionKey, "1", true) == 0;
		}

		public static bool GetRestoreSystemFiles()
		{
			string setting = "";
			bool result;
			// The setting starts empty, so the key is always read. An absent or empty key falls
			// back to "0", so this flag is off unless set to 1.
			if (string.IsNullOrEmpty(setting))
			{
				string iniSectionKey = IniClass.GetIniSectionKey("Restore", "RestoreSystemFiles", Folder.ConfigIniFile, 0);
				if (string.IsNullOrEmpty(iniSectionKey))
				{
					setting = "0";
				}
				else
				{
					setting = iniSectionKey;
				}
			}
			result = (string.Compare(setting, "1", true) == 0);
			return result;
		}

		public static bool GetRestoreDontCopyBackup()
		{
			string setting = "";
			bool result;
			// Unlike RestoreSystemFiles, an absent or empty key falls back to "1", so this flag is
			// on unless the file sets another value.
			if (string.IsNullOrEmpty(setting))
			{
				string iniSectionKey = IniClass.GetIniSectionKey("Restore", "RestoreDontCopyBackup", Folder.ConfigIniFile, 0);
				if (string.IsNullOrEmpty(iniSectionKey))
				{
					setting = "1";
				}
				else
				{
					setting = iniSectionKey;
				}
			}
			result = (string.Compare(setting, "1", true) == 0);
			return result;
		}

		public static bool GetRestorePreserveSettings()
		{
			string setting = "";
			bool result;
			if (string.IsNullOrEmpty(setting))
			{
				string iniSectionKey = IniClass.GetIniSectionKey("Restore", "RestorePreserveSettings", Folder.ConfigIniFile, 0);
				if (string.IsNullOrEmpty(iniSectionKey))
				{
					setting = "1";
				}
				else
				{
					setting = iniSectionKey;
				}
			}
			result = (string.Compare(setting, "1", true) == 0);
			return result;
		}

		public static bool GetRestoreShouldReboot()
		{
			string setting = "";
			bool result;
			if (string.IsNullOrEmpty(setting))
			{
				string iniSectionKey = IniClass.GetIniSectionKey("Restore", "RestoreShouldReboot", Folder.ConfigIniFile, 0);
				if (string.IsNullOrEmpty(iniSectionKey))
				{
					setting = "1";
				}
				else
				{
					setting = iniSectionKey;
				}
			}
			result = (string.Compare(setting, "1", true) == 0);
			return result;
		}

		public static bool GetRemoveItemsNotRestored()
		{
			string setting = "";
			bool result;
			if (string.IsNullOrEmpty(setting))
			{
				string iniSectionKey = IniClass.GetIniSectionKey("Restore", "RemoveItemsNotRestored", Folder.ConfigIniFile, 0);
				if (string.IsNullOrEmpty(iniSectionKey))
				{
					// Defaults to "0", so items are kept unless the key is explicitly "1".
					setting = "0";
				}
				else
				{
					setting = iniSectionKey;
				}
			}
			result = (string.Compare(setting, "1", true) == 0);
			return result;
		}

		public static string GetTuiKEPackagePath()
		{
			return IniClass.GetIniSectionKey("Tui", "TuiKEPackagePath", Folder.ConfigIniFile, 0);
		}

		public static void SetTuiKEPackagePath(string strTuiKEPackagePath)
		{
			// Null or empty paths are ignored, so this setter cannot clear an existing value.
			if (string.IsNullOrEmpty(strTuiKEPackagePath))
			{
				return;
			}
			IniClass.SetIniSectionKey("Tui", "TuiKEPackagePath", strTuiKEPackagePath, Folder.ConfigIniFile);
		}

		public static string GetMbsVersion()
		{
			string mbsVersion = IniClass.GetIniSectionKey("WebServer", "MbsVersion", Folder.ConfigServerIniFile, 0);
			if (string.IsNullOrEmpty(mbsVersion))
			{
				// An absent or empty version falls back to "v4".
				mbsVersion = "v4";
			}
			return mbsVersion;
		}

		public static string GetMbsUrl()
		{
			return IniClass.GetIniSectionKey("WebServer", "MbsUrl", Folder.ConfigServerIniFile, 0);
		}

		public static string GetAuthVersion()
		{
			string iniSectionKey = IniClass.GetIniSectionKey("Pref", "AuthVersion", Folder.ConfigServerIniFile, 0);
			// Length is read directly, so this relies on the lookup returning a non-null string.
			// An empty value falls back to "3.3.6".
			if (iniSectionKey.Length == 0)
			{
				iniSectionKey = "3.3.6";
			}
			return iniSectionKey;
		}

		public static bool GetAuthReset()
		{
			string iniSectionKey = IniClass.GetIniSectionKey("Pref", "AuthReset", Folder.ConfigServerIniFile, 0);
			return string.Compare(iniSectionKey, "1", true) == 0;
		}

		public static string GetiTunesVersion()
		{
			return IniClass.GetIniSectionKey("Pref", "iTunesVersion", Folder.ConfigServerIniFile, 0);
		}

		public static string GetAuthUserAgent()
		{
			string iniSectionKey = IniClass.GetIniSectionKey("Pref", "AuthUserAgent", Folder.ConfigServerIniFile, 0);
			if (iniSectionKey.Length == 0)
			{
				// Fixed fallback agent string used when the key is empty.
				iniSectionKey = "GarroVik/1.9.1.2 Sony/Xperia Corporation";
			}
			return iniSectionKey;
		}

		public static bool GetAuthorizeSecond()
		{
			// The first call reads and caches the flag, so later edits to the file are not seen
			// while the process runs.
			if (!DeviceIni.GetAuthorizeSecondSet)
			{
				DeviceIni.GetAuthorizeSecondValue = (string.Compare(IniClass.GetIniSectionKey("Pref", "AuthorizeSecond", Folder.ConfigServerIniFile, 0), "1", true) == 0);
				DeviceIni.GetAuthorizeSecondSet = true;
			}
			return DeviceIni.GetAuthorizeSecondValue;
		}

		public static int GetAuthWaiting()
		{
			string iniSectionKey = IniClass.GetIniSectionKey("Pref", "AuthWaiting", Folder.ConfigServerIniFile, 0);
			// An empty value keeps the 1000 default. Otherwise the digits picked out by
			// Common.GetDigit are converted.
			int result = 1000;
			if (iniSectionKey.Length > 0)
			{
                result = Convert.ToInt32(Common.GetDigit(iniSectionKey));
			}
			return result;
		}

		public static bool GetCheckBackupTmpSucceed()
		{
			string iniSectionKey = IniClass.GetIniSectionKey("Pref", "CheckBackupTmpSucceed", Folder.ConfigServerIniFile, 0);
			return string.Compare(iniSectionKey, "1", true) == 0;
		}

		/// <summary>
		/// The value is read once while the cache is empty and then cached; an absent or empty
		/// key is cached as "1".
		/// </summary>
		public static bool GetCheckDeviceCpuArchitecture()
		{
			// When the key is present, its configured value is cached and compared below.
			if (string.IsNullOrEmpty(DeviceIni.GetCheckDeviceCpuArchitectureValue))
			{
				DeviceIni.GetCheckDeviceCpuArchitectureValue = IniClass.GetIniSectionKey("Pref", "CheckDeviceCpuArchitecture", Folder.ConfigServerIniFile, 0);
				if (string.IsNullOrEmpty(DeviceIni.GetCheckDeviceCpuArchitectureValue))
				{
					DeviceIni.GetCheckDeviceCpuArchitectureValue = "1";
				}
			}
			return string.Compare(DeviceIni.GetCheckDeviceCpuArchitectureValue, "1", true) == 0;
		}

		public static string GetDeviceName(string strDeviceType)
		{
			CGSize screenSize = CGSize.Empty;
			return DeviceIni.GetDeviceName(strDeviceType, ref screenSize);
		}

		public static string GetDeviceName(string strDeviceType, ref CGSize screenSize)
		{
			string result = strDeviceType;
			try
			{
				// The entry is expected as "name;width,height". For example, "Model A;375,812"
				// yields the name "Model A" and a screenSize of 375 by 812.
				string iniSectionKey = IniClass.GetIniSectionKey("DeviceName", strDeviceType, Folder.ConfigServerIniFile, 0);
				if (!string.IsNullOrEmpty(iniSectionKey))
				{
					string[] nameAndSize = iniSectionKey.Split(new char[]
					{
						';'
					}, StringSplitOptions.RemoveEmptyEntries);
					// Any other number of parts leaves the result as the device type itself and
					// screenSize untouched. Empty pieces are dropped first, so "A;;1,2" still
					// splits into two parts.
					if (nameAndSize.Length == 2)
					{
						result = nameAndSize[0];
                        string[] sizeParts = nameAndSize[1].Split(new char[]
                        {
                            ','
                        }, StringSplitOptions.RemoveEmptyEntries);
                        // A malformed size part leaves screenSize unchanged while the name is
                        // still returned.
                        if (sizeParts.Length == 2)
						{
							screenSize = new CGSize((float)Common.GetInteger(sizeParts[0]), (float)Common.GetInteger(sizeParts[1]));
						}
					}
				}
			}
			catch (Exception ex)
			{
				// On any exception the error is logged and whatever result was set so far is
				// returned.
				Common.LogException(ex.ToString(), "GetDeviceName");
			}
			return result;
		}

		public static bool GetInstallTuiZB(iPhoneDevice dev)
		{
			// A null device is treated as allowing installation.
			bool result = true;
			if (dev == null)
			{
				return result;
			}
			try
			{
				// For versions of 1000 and above, installation is allowed unless the key reads
				// "false" ignoring case. Below 1000 it is refused unless InstallPhoneZB is "1".
				if (dev.VersionNumber >= 1000)
				{
					result = true;
					if (IniClass.GetIniSectionKey("Tui", "InstallTuiZB", Folder.ConfigServerIniFile, 0).ToLower() == "false")
					{
						result = false;
					}
				}
				else
				{
					result = false;
					if (IniClass.GetIniSectionKey("Tui", "InstallPhoneZB", Folder.ConfigServerIniFile, 0).ToLower() == "1")
					{
						result = true;
					}
				}
			}
			catch (Exception ex)
			{
				// If the lookup throws, the branch's default stays in result: true for 1000 and
				// above, false below.
				Common.LogException(ex.ToString(), "GetInstallTuiZB");
			}
			return result;
		}

		public static bool GetInstallTuiZBOver1030(iPhoneDevice dev)
		{
			// Devices below 1030, and a null device, return true without reading the file.
			bool result = true;
			if (dev == null)
			{
				return result;
			}
			try
			{
				// At 1030 or above the answer is false unless InstallTuiZBOver1037 is set to "1".
				if (dev.VersionNumber >= 1030)
				{
					result = false;
					if (IniClass.GetIniSectionKey("Tui", "InstallTuiZBOver1037", Folder.ConfigServerIniFile, 0).ToLower() == "1")
					{
						result = true;
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "GetInstallTuiZBOver1030");
			}
			return result;
		}

		public static string GetIconNameByDevice(string strDeviceType, string strColor)
		{
			string result = string.Empty;
			try
			{
				// Logs the inputs on every call through the exception log before the lookup.
				Common.LogException(string.Format("type:{0},color:{1}", strDeviceType, strColor), "GetIconNameByDevice");
				// Commas in the type become underscores and the color is appended. For example,
				// type "A1,2" with color "black" looks up "A1_2_black".
				string key = string.Format("{0}_{1}", strDeviceType.Replace(",", "_"), strColor);
				result = IniClass.GetIniSectionKey("DeviceIconSizeOneTag", key, Folder.ConfigServerIniFile, 0);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "GetDeviceSize");
			}
			return result;
		}

		public static int GetDeviceSize(string strDeviceType)
		{
			// Returns -1 when the key is absent, or when the value is not a valid integer, because
			// Convert.ToInt32 throws and the catch keeps -1.
			int result = -1;
			string sizeText = string.Empty;
			try
			{
				// Keys use underscores in place of commas, so "A1,2" is looked up as "A1_2".
				string key = strDeviceType.Replace(",", "_");
				sizeText = IniClass.GetIniSectionKey("DevicesDisplaySize", key, Folder.ConfigServerIniFile, 0);
				if (!string.IsNullOrEmpty(sizeText))
				{
					result = Convert.ToInt32(sizeText);
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "GetDeviceSize");
			}
			return result;
		}

		public static string GetiOSUpgradePlugin(string strVer)
		{
			string pluginPath = string.Empty;
			try
			{
				string key = "iOSUpgradeFile";
				// A version selects a specific key. For example, "12" reads "iOSUpgradeFile_12",
				// while null or empty reads the plain "iOSUpgradeFile" key.
				if (!string.IsNullOrEmpty(strVer))
				{
					key = string.Format("iOSUpgradeFile_{0}", strVer);
				}
				pluginPath = IniClass.GetIniSectionKey("Pref", key, Folder.ConfigServerIniFile, 0);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "GetDeviceSize");
			}
			return pluginPath;
		}

		#region Fields
		
		/// <summary>
		/// Marks that GetAuthorizeSecondValue has been loaded. A separate flag is needed because
		/// false is a valid cached value.
		/// </summary>
		private static bool GetAuthorizeSecondSet = false;
		
		private static bool GetAuthorizeSecondValue = false;
		
		/// <summary>
		/// Empty means not yet loaded. GetCheckDeviceCpuArchitecture stores the raw text here, and
		/// the "1" fallback keeps it from staying empty after the first call.
		/// </summary>
		private static string GetCheckDeviceCpuArchitectureValue = string.Empty;
		
		#endregion
	}
}
