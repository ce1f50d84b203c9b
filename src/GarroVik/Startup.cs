/*
 * Controls whether the app starts at login, in two ways. One edits the session login-items shared
 * file list: EnableLogInItem appends the bundle URL and DisenableLoginItem removes entries
 * matching the app name. The other calls SMLoginItemSetEnabled with the helper bundle identifier.
 * The static constructor resolves the two list constants from ApplicationServices, and the list
 * calls below depend on them.
 */
using System;
using System.Runtime.InteropServices;
using Foundation;
using Newtonsoft.Json.Linq;
using CoreFoundation;
using ObjCRuntime;

namespace GarroVik
{
	public static class Startup
	{
		const string DllName = "/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices";
		/// <summary>
		/// Dlfcn.GetIntPtr reads the pointer stored at each exported symbol, so these hold the
		/// constant CFString references themselves.
		/// </summary>
		static IntPtr kLSSharedFileListSessionLoginItems;
		static IntPtr kLSSharedFileListItemLast;

		static Startup()
		{
			// The library handle is never closed, so the resolved constants stay valid for the
			// whole process.
			IntPtr LaunchServices = Dlfcn.dlopen(DllName, 0);

			kLSSharedFileListSessionLoginItems = Dlfcn.GetIntPtr(LaunchServices, "kLSSharedFileListSessionLoginItems");
			kLSSharedFileListItemLast = Dlfcn.GetIntPtr(LaunchServices, "kLSSharedFileListItemLast");
		}

		[DllImport(Startup.DllName, EntryPoint = "LSSharedFileListCreate")]
		static public extern IntPtr LSSharedFileListCreate(IntPtr inAllocator, IntPtr inListType, IntPtr listOptions);

		[DllImport(Startup.DllName, EntryPoint = "CFRelease", CharSet = CharSet.Unicode)]
		static public extern void CFRelease(IntPtr cf);

		[DllImport(Startup.DllName, EntryPoint = "LSSharedFileListInsertItemURL")]
		static public extern IntPtr LSSharedFileListInsertItemURL(IntPtr inList, IntPtr insertAfterThisItem, IntPtr inDisplayName, IntPtr inIconRef, IntPtr inURL, IntPtr inPropertiesToSet, IntPtr inPropertiesToClear);

		[DllImport(Startup.DllName, EntryPoint = "LSSharedFileListItemRemove")]
		static public extern IntPtr LSSharedFileListItemRemove(IntPtr inList, IntPtr inItem);

		[DllImport(Startup.DllName, EntryPoint = "LSSharedFileListItemResolve")]
		static public extern IntPtr LSSharedFileListItemResolve(IntPtr inItem, IntPtr inFlags, IntPtr outUrl, IntPtr outRef);

		[DllImport(Startup.DllName, EntryPoint = "LSSharedFileListCopySnapshot")]
		static public extern IntPtr LSSharedFileListCopySnapshot(IntPtr inList, IntPtr seed);

		[DllImport("/System/Library/Frameworks/ServiceManagement.framework/ServiceManagement", EntryPoint = "SMLoginItemSetEnabled")]
		static public extern Boolean SMLoginItemSetEnabled(IntPtr aId, Boolean aEnabled);

		public static void EnableLogInItem()
		{
			IntPtr loginItems = IntPtr.Zero; IntPtr url = IntPtr.Zero;

			try
			{

				loginItems = LSSharedFileListCreate(IntPtr.Zero, kLSSharedFileListSessionLoginItems, IntPtr.Zero);
                // NSURL is toll-free bridged to CFURL, so the bundle URL's handle can be passed
                // directly where a CFURLRef is expected.
                url = NSBundle.MainBundle.BundleUrl.Handle;
                // Appends to the end of the list. The display name and icon are null, and the
                // returned item reference is ignored.
                LSSharedFileListInsertItemURL(loginItems, kLSSharedFileListItemLast, IntPtr.Zero, IntPtr.Zero, url, IntPtr.Zero, IntPtr.Zero);

			}
			catch (Exception ex)
			{
                Log.Warning(ex, "EnableLogInItem");
			}
		}

		public static bool DisenableLoginItem()
		{

			bool res = false;
			IntPtr loginItems = IntPtr.Zero; IntPtr url = IntPtr.Zero;

			try
			{
				loginItems = LSSharedFileListCreate(IntPtr.Zero, kLSSharedFileListSessionLoginItems, IntPtr.Zero);

                NSObject[] loginItemsArray = NSArray.ArrayFromHandle<NSObject>(
					LSSharedFileListCopySnapshot(loginItems, IntPtr.Zero));

				// The loop keeps going after a match, so duplicate entries are all removed. res is
				// true if at least one entry was removed.
				for (uint i = 0; i < loginItemsArray.Length; i++)
				{
					NSObject item = loginItemsArray[i];
                    // Entries are matched by a substring of their description, so any entry whose
                    // text contains Common.App_Name is removed.
                    if (item.Description.Contains(Common.App_Name))
                    {
						LSSharedFileListItemRemove(loginItems, item.Handle);
						res = true;
					}
				}
			}
			catch (Exception ex)
			{
                Log.Warning(ex, "DisenableLoginItem");
			}

			return res;
		}

		public static bool SMLoginItemSetEnabledHelper(bool aEnabled)
		{
			bool res = false;
			try
			{
                // Returns the system's result. If an exception is thrown, it is logged and false
                // is returned.
                res = SMLoginItemSetEnabled(new CFString(Common.App_Helper_BundleIdentifier).Handle, aEnabled);
				Log.Information("SMLoginItemSetEnabledHelper->aEnabled={0},res={1}", aEnabled, res);
			}
			catch (Exception ex)
			{
                Log.Warning(ex, "SMLoginItemSetEnabledHelper");
			}
			return res;
		}

	}
}
