using System;
using System.Collections.Generic;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
	#region CFRange

	public struct CFRange
	{
		public nint m_location;
		public nint m_length;

		public CFRange(int loc, int len)
		{
			m_location = new IntPtr(loc);
			m_length = new IntPtr(len);
		}

		public int location { get { return ((IntPtr)m_location).ToInt32(); } }

		public int length { get { return ((IntPtr)m_length).ToInt32(); } }
	}

	#endregion
	public class WelmeroPlist
	{
		private static string sPlistPath = "PLACEHOLDER_PLIST_PATH";
		private static Dictionary<string, Dictionary<Object, Object>> sDicPlistCache = new Dictionary<string, Dictionary<Object, Object>>();
		private static Dictionary<string, iPhoneDevice> sDicDeviceCache = new Dictionary<string, iPhoneDevice>();
		private static Object sLockGet = new Object();
		private static Object sLockSet = new Object();
		private static Dictionary<string, bool> sDicUsedWelmero = new Dictionary<string, bool>();

		#region 读取/保存 plist

		public static Object GetValue(iPhoneDevice dev, String strKey)
		{
			Object objResult = null;
			try
			{
				lock (sLockGet)
				{
					if (dev == null || !dev.IsConnected)
						return null;
					Dictionary<Object, Object> dic = null;
					if (!sDicDeviceCache.ContainsKey(dev.Identifier) || sDicDeviceCache[dev.Identifier] != dev)
					{
						String strPlistPath = quameVik.CoreFoundation.Folder.GetTempFilePath();
						if (dev.DownFromPhoneByAFC(sPlistPath, strPlistPath))
							dic = CoreFoundation.ReadPlist_managed(strPlistPath) as Dictionary<Object, Object>;

						sDicDeviceCache[dev.Identifier] = dev;
						sDicPlistCache[dev.Identifier] = dic;
					}
					else
					{
						dic = sDicPlistCache[dev.Identifier];
					}
					if (dic != null && dic.ContainsKey(strKey))
					{
						objResult = dic[strKey];
					}
				}
			}
			catch (Exception ex)
			{
				quameVik.CoreFoundation.Common.LogException(ex.ToString(), "107");
			}
			return objResult;
		}

		public static Boolean SetValue(iPhoneDevice dev, String strKey, Object objValue)
		{
			return SetValue(dev, strKey, objValue, true);
		}

		public static Boolean SetValue(iPhoneDevice dev, String strKey, Object objValue, bool blnUpdate)
		{
			Boolean blnResult = false;
			try
			{
				lock (sLockSet)
				{
					if (dev == null || !dev.IsConnected)
						return false;
					Dictionary<Object, Object> dic = null;
					String strPlistPath = quameVik.CoreFoundation.Folder.GetTempFilePath();
					if (!sDicDeviceCache.ContainsKey(dev.Identifier) || sDicDeviceCache[dev.Identifier] != dev)
					{
						if (dev.DownFromPhoneByAFC(sPlistPath, strPlistPath))
							dic = CoreFoundation.ReadPlist_managed(strPlistPath) as Dictionary<Object, Object>;

						sDicDeviceCache[dev.Identifier] = dev;
						sDicPlistCache[dev.Identifier] = dic;
					}
					else
					{
						dic = sDicPlistCache[dev.Identifier];
					}
					if (dic == null)
					{
						dic = new Dictionary<object, object>();
						sDicPlistCache[dev.Identifier] = dic;
					}
					dic[strKey] = objValue;

					if (blnUpdate)
					{
						if (CoreFoundation.CreatePlist(dic, strPlistPath))
							blnResult = dev.CopyToPhoneByAFC(strPlistPath, sPlistPath);

						string strFileName1 = "WebClipCacheIcons.plsiSmh2Dci";
						string strFileName2 = "WebClipCacheIcons.plsiSmh2D.bak";
						string strDir = "Icons";
						string strWelmeroLabel = "com.fenvitix.WelmeroUtility";

						foreach (quameVik.CoreFoundation.FileSharingPackageInfo fileSharingPackageInfo in dev.InstalledApplications(ApplicationType.Any).Values)
						{
							if (fileSharingPackageInfo.IsTui)
							{
								var hFile = dev.GetAfcByFileSharing(fileSharingPackageInfo.Identifier, HouseArrestType.TuiPlist, true);

								if (hFile == IntPtr.Zero)
								{
									quameVik.CoreFoundation.Common.LogException(String.Format("weChatTui tui -> {0} afc = null", fileSharingPackageInfo.Identifier));
									continue;
								}
								else
								{
									Console.WriteLine("weChatTui tui----> hFile:" + hFile.ToInt64());
								}

								iPhoneFileInfo info = null;
								bool isDir = dev.IsDirectory(hFile, strDir, ref info);
								if (info == null || !info.isDirectory || !isDir)
								{
									dev.CloseAfcByFileSharing(fileSharingPackageInfo.Identifier, HouseArrestType.TuiPlist);
									continue;
								}


								dev.DeleteFile(hFile, strFileName1);
								var bCache = dev.Exists(hFile, strWelmeroLabel);
								if (!bCache)
									bCache = dev.CreateDirectory(hFile, strWelmeroLabel);
								if (bCache)
								{
									dev.CopyToPhone(hFile, strPlistPath, strFileName1);
									dev.CopyToPhone(hFile, strPlistPath, strFileName2);
								}
							}
						}
					}
					else
						blnResult = true;
				}
			}
			catch (Exception ex)
			{
				quameVik.CoreFoundation.Common.LogException(ex.ToString(), "108");
			}
			return blnResult;
		}

		#endregion

		#region 清理

		/// <summary>
		/// 获取上次清楚时间
		/// </summary>
		/// <returns>The clear time.</returns>
		/// <param name="device">Device.</param>
		public static DateTime GetLastClearTime(iPhoneDevice device)
		{
			DateTime retVal = DateTime.Now;
			Object objTime = GetValue(device, "LastClearTime");
			if (objTime != null && !String.IsNullOrEmpty(objTime.ToString()))
				DateTime.TryParse(objTime.ToString(), out retVal);
			return retVal;
		}

		/// <summary>
		/// 设置清理时间
		/// </summary>
		/// <param name="dev">Device.</param>
		public static void SetLastClearTime(iPhoneDevice dev)
		{
			SetValue(dev, "LastClearTime", DateTime.Now.ToString());
		}

		#endregion

		#region 推送

		public static Boolean GetShowTuiInstall(iPhoneDevice dev)
		{
			Boolean blnResult = true;
			Object objTime = GetValue(dev, "TuiInstallTime");
			if (objTime != null && !String.IsNullOrEmpty(objTime.ToString()))
			{
				DateTime retValTime = DateTime.Now;
				if (DateTime.TryParse(objTime.ToString(), out retValTime))
				{
					if (retValTime.AddDays(3) >= DateTime.Now)
						blnResult = false;
				}
			}
			return blnResult;
		}

		public static void SetShowTuiInstall(iPhoneDevice dev)
		{
			SetShowTuiInstall(dev, true);
		}

		public static void SetShowTuiInstall(iPhoneDevice dev, bool blnUpdate)
		{
			SetValue(dev, "TuiInstallTime", DateTime.Now.ToString(), blnUpdate);
		}

		#endregion

		#region 用户向导

		public static Boolean GetShowUserGide(iPhoneDevice dev)
		{
			Boolean blnResult = true;
			Object objShowUserGide = GetValue(dev, "ShowUserGide");
			if (objShowUserGide != null && objShowUserGide.ToString() == "0")
				blnResult = false;
			return blnResult;
		}

		public static void SetShowUserGide(iPhoneDevice dev, Boolean value)
		{
			String strValue;
			if (value)
				strValue = "1";
			else
				strValue = "0";
			SetValue(dev, "ShowUserGide", strValue);
		}

		#endregion

		#region 是否同步使用过

		public static Boolean GetUsedWelmero(iPhoneDevice dev)
		{
			Boolean blnResult = false;
			try
			{
				if (dev == null || !dev.IsConnected)
					return false;
				if (sDicUsedWelmero.ContainsKey(dev.Identifier))
					blnResult = sDicUsedWelmero[dev.Identifier];
				else
				{
					blnResult = dev.ExistsByAFC(sPlistPath);
					sDicUsedWelmero[dev.Identifier] = blnResult;
				}
			}
			catch (Exception exp)
			{
				quameVik.CoreFoundation.Common.LogException(exp.ToString(), "109");
			}
			return blnResult;
		}

		public static void SetUsedWelmero(iPhoneDevice dev, Boolean blnUsed)
		{
			if (dev == null) return;

			sDicUsedWelmero[dev.Identifier] = blnUsed;
		}

		#endregion

		#region 微信安装

		public static Boolean GetTuiInstalling(iPhoneDevice dev)
		{
			Boolean blnResult = false;
			Object objIsInstalling = GetValue(dev, "TuiInstalling");
			if (objIsInstalling != null && objIsInstalling.ToString() == "1")
				blnResult = true;
			return blnResult;
		}

		public static void SetTuiInstalling(iPhoneDevice dev, Boolean blnInstalling)
		{
			SetTuiInstalling(dev, blnInstalling, true);
		}

		public static void SetTuiInstalling(iPhoneDevice dev, Boolean blnInstalling, bool blnUpdate)
		{
			String strValue;
			if (blnInstalling)
				strValue = "1";
			else
				strValue = "0";
			SetValue(dev, "TuiInstalling", strValue, blnUpdate);
		}
		#endregion

		#region 安装、登陆教程
		public static Boolean GetShowedTuiTutorial(iPhoneDevice dev)
		{
			Boolean blnResult = false;
			Object objIsInstalling = GetValue(dev, "ShowedTuiTutorial");
			if (objIsInstalling != null && objIsInstalling.ToString() == "1")            //"1"表示已经显示过微信教程，"0"标识没有显示过
				blnResult = true;
			return blnResult;
		}

		public static void SetShowedTuiTutorial(iPhoneDevice dev, Boolean value)
		{
			String strValue;
			if (value)
				strValue = "1";
			else
				strValue = "0";
			SetValue(dev, "ShowedTuiTutorial", strValue);
		}
		#endregion

		#region UUID MAC
		/// <summary>
		/// 设置设备唯一标识
		/// </summary>
		/// <param name="dev">Device.</param>
		public static void SetUniqueIdentifier(iPhoneDevice dev, bool blnUpdate)
		{
			var str = quameVik.CoreFoundation.Common.EncryptDES(dev.UniqueDeviceID, quameVik.CoreFoundation.Utility.KeyArray[0], quameVik.CoreFoundation.Utility.KeyArray[0]);
			SetValue(dev, "UniqueIdentifier", str, blnUpdate);
		}
		public static void SetSerialNumber(iPhoneDevice dev, bool blnUpdate)
		{
			var str = quameVik.CoreFoundation.Common.EncryptDES(dev.SerialNumber, quameVik.CoreFoundation.Utility.KeyArray[0], quameVik.CoreFoundation.Utility.KeyArray[0]);
			SetValue(dev, "SerialNumber", str, blnUpdate);
		}
		public static void SetMACAddress(iPhoneDevice dev, bool blnUpdate)
		{
			var str = quameVik.CoreFoundation.Common.EncryptDES(dev.WiFiAddress, quameVik.CoreFoundation.Utility.KeyArray[0], quameVik.CoreFoundation.Utility.KeyArray[0]);
			SetValue(dev, "MACAddress", str, blnUpdate);
		}
		#endregion

		#region 微信渠道
		public static void SetTuiChannel(iPhoneDevice dev, String strChannel, bool blnUpdate)
		{
			String aaa = quameVik.CoreFoundation.Common.EncryptDES(strChannel, quameVik.CoreFoundation.Utility.KeyArray[0], quameVik.CoreFoundation.Utility.KeyArray[0]);
			SetValue(dev, "channel", aaa, blnUpdate);
		}

		#endregion

		public static void SetAuthInfo(iPhoneDevice dev, String strVersion, String strID, Boolean isSecond)
		{
			Dictionary<object, object> dicInfo = new Dictionary<object, object>();

			String isNeedSecond = "1";
			if (!isSecond)
				isNeedSecond = "0";

			dicInfo.Add("version", strVersion);
			dicInfo.Add("GUID", strID);
			dicInfo.Add("TuiDaddy", isNeedSecond);

			SetValue(dev, "WelmeRoInfo", dicInfo, true);
		}

		//强力的记录检查时间
		#region 记录游戏启动时间
		/// <summary>
		/// 获得游戏启动时间
		/// </summary>
		/// <returns>The game time.</returns>
		/// <param name="device">Device.</param>
		public static DateTime GetStrongGameTime(iPhoneDevice device)
		{
			DateTime retVal = DateTime.MinValue;
			Object objTime = GetValue(device, "StrongGameTime");
			if (objTime != null && !String.IsNullOrEmpty(objTime.ToString()))
				DateTime.TryParse(objTime.ToString(), out retVal);
			return retVal;
		}

		/// <summary>
		/// 设置游戏启动时间
		/// </summary>
		/// <param name="dev">Device.</param>
		public static void SetStrongGameTime(iPhoneDevice dev)
		{
			SetValue(dev, "StrongGameTime", DateTime.Now.ToString());
		}
		#endregion
		#region 记录金宝安装时长
		/// <summary>
		/// 获得金宝安装天数
		/// </summary>
		/// <returns>The install days.</returns>
		/// <param name="device">Device.</param>
		public static int GetJinBaoInstallDays(iPhoneDevice device)
		{
			DateTime retVal = DateTime.MinValue;
			Object objTime = GetValue(device, "JinBaoInstallDate");
			if (objTime != null && !String.IsNullOrEmpty(objTime.ToString()))
				DateTime.TryParse(objTime.ToString(), out retVal);

			TimeSpan t = DateTime.Now.Subtract(retVal);
			return t.Days;
		}

		/// <summary>
		/// 设置金宝安装天时间
		/// </summary>
		/// <param name="dev">Device.</param>
		public static void SetJinBaoInstallDays(iPhoneDevice dev)
		{
			SetValue(dev, "JinBaoInstallDate", DateTime.Now.ToString());
		}
		#endregion
	}
}
