/*
 * Caches one iPhoneIcon per device identifier in a static dictionary, with every lookup and change
 * made under one static lock. Instance returns the cached entry and loads it from the device on
 * first use. If the cached icon's device is no longer connected, that entry is disposed and
 * replaced by a fresh one built from the passed device. CheckTuiH5Installed goes through Instance,
 * then scans each page's top-level items and the items inside lists for a web clip with the given
 * display name.
 */
using System;
using System.Collections.Generic;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
	public class IconHelper
	{
		private static object _lock;

		private static Dictionary<string, iPhoneIcon> dicDeviceIcons;

		static IconHelper()
		{
			_lock = new object();
			dicDeviceIcons = new Dictionary<string, iPhoneIcon>();
		}

		public static iPhoneIcon Instance(iPhoneDevice device)
		{
			return Instance(device, blnReload: false);
		}

		public static iPhoneIcon Instance(iPhoneDevice device, bool blnReload)
		{
			string identifier = device.Identifier;
			lock (_lock)
			{
				if (dicDeviceIcons.ContainsKey(identifier))
				{
					iPhoneIcon cachedIcon = dicDeviceIcons[identifier];
					// The check uses the device held by the cached icon, not the argument, so a
					// reconnected device with the same identifier gets a new icon.
					if (!cachedIcon.Device.IsConnected)
					{
						dicDeviceIcons.Remove(identifier);
						cachedIcon.Dispose();
						iPhoneIcon replacementIcon = new iPhoneIcon(device);
						dicDeviceIcons.Add(identifier, replacementIcon);
						replacementIcon.LoadFromDevice(blnReload);
					}
					else if (blnReload)
					{
						// A connected cached icon is reloaded only when blnReload is set;
						// otherwise it is returned as is.
						cachedIcon.LoadFromDevice(blnReload);
					}
				}
				else
				{
					iPhoneIcon newIcon = new iPhoneIcon(device);
					dicDeviceIcons.Add(identifier, newIcon);
					newIcon.LoadFromDevice(blnReload);
				}
				return dicDeviceIcons[identifier];
			}
		}

		public static bool CheckTuiH5Installed(iPhoneDevice device, string strContainDisplayName)
		{
			return CheckTuiH5Installed(device, strContainDisplayName, blnReload: false);
		}

		public static bool CheckTuiH5Installed(iPhoneDevice device, string strContainDisplayName, bool blnReload)
		{
			bool result = false;
			try
			{
				iPhoneIcon deviceIcon = Instance(device, blnReload);
				if (deviceIcon != null && deviceIcon.ListPages != null && deviceIcon.ListPages.Count > 0)
				{
					foreach (IconPage listPage in deviceIcon.ListPages)
					{
						if (listPage != null && listPage.ListIcons != null && listPage.ListIcons.Count > 0)
						{
							result = PageContainsWebClip(listPage, strContainDisplayName);
							if (result)
							{
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including one raised while loading icons, is logged and reported as
				// not installed.
				Common.LogException(ex.ToString(), "CheckTuiH5Installed");
			}
			return result;
		}

		private static bool PageContainsWebClip(IconPage iconPage, string strContainDisplayName)
		{
			bool result = false;
			foreach (IconBase listIcon in iconPage.ListIcons)
			{
				// Exact type comparison means subclasses of IconList or IconItem are skipped.
				if (listIcon.GetType() == typeof(IconList))
				{
					IconList iconList = (IconList)listIcon;
					foreach (IconItem item in iconList.Items)
					{
						if (IsMatchingWebClip(item, strContainDisplayName))
						{
							result = true;
							break;
						}
					}
				}
				else if (listIcon.GetType() == typeof(IconItem) && IsMatchingWebClip((IconItem)listIcon, strContainDisplayName))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		private static bool IsMatchingWebClip(IconItem tmpitem, string strContainDisplayName)
		{
			bool result = false;
			if (tmpitem == null)
			{
				return result;
			}
			// This is exact, case-sensitive equality, not a substring test.
			if (tmpitem.IsWebClip && tmpitem.DisplayName == strContainDisplayName)
			{
				result = true;
			}
			return result;
		}
	}
}
