/*
 * Hides and restores the macOS desktop wallpaper through NSWorkspace, and offers session helpers
 * that only log. HasWallpapers(true) saves each screen's current desktop image URL in the static
 * wallPapers list, then sets the system default image on every screen. HasWallpapers(false) puts
 * the saved URLs back and empties the list. Hiding must come before restoring: a restore with an
 * empty list changes nothing and returns true. Hiding twice before a restore replaces the saved
 * URLs with the ones then on screen.
 */
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace quameVik.Android
{
	public class MyProcesss
	{
		/// <summary>
		/// Pairs a screen with the desktop image URL it showed before hiding, so a restore can put
		/// it back on the same screen.
		/// </summary>
		public class Workspace
		{
			public NSScreen Screen
			{
				get;
				set;
			}

			public NSUrl Url
			{
				get;
				set;
			}
		}

		[DllImport("libSystemProcess.dll", EntryPoint = "System_GetSpecificSession", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeGetSpecificSession(int p0);

		[DllImport("libSystemProcess.dll", EntryPoint = "System_GetCurrentSession", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeGetCurrentSession(bool p0);

		[DllImport("libSystemProcess.dll", EntryPoint = "System_LaunchProcessWin", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool NativeLaunchProcessWin(string p0, int p1, bool p2, int p3 = -1);

		[DllImport("libSystemProcess.dll", EntryPoint = "System_RunAsSystem", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool NativeRunAsSystem(string p0, string p1);

		[DllImport("libSystemProcess.dll", EntryPoint = "System_PrepareInput", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool NativePrepareInput(bool p0);

		[DllImport("libSystemProcess.dll", EntryPoint = "System_SetWallpaper", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool NativeSetWallpaper(bool p0);

		[DllImport("libSystemProcess.dll", EntryPoint = "System_HasWallpaper", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool NativeHasWallpaper();

		[DllImport("libSystemProcess.dll", EntryPoint = "System_InitLog", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeInitLog(string p0);

		/// <summary>
		/// HideWallpapaers fills this list and HasWallpapers empties it on restore. Being static,
		/// it keeps the saved state between calls.
		/// </summary>
		private static List<Workspace> wallPapers = new List<Workspace>();

		public static bool System_LaunchProcessWin(string exePath, int flag, bool showWindows, bool showInRichTextBox = true, int sessionId = -1)
		{
			return true;
		}

		/// <summary>
		/// Logs and returns the given id unchanged, so 3 gives 3.
		/// </summary>
		public static int System_GetSpecificSession(int sessionId)
		{
			MyLog.WriteLine("Start System_GetCurrentSession", "MyProcesss", showInRichTextBox: false);
			MyLog.WriteLine(string.Format("result:{0}", sessionId), "MyProcesss", showInRichTextBox: false);
			return sessionId;
		}

		/// <summary>
		/// The arguments are ignored, and the method returns 0.
		/// </summary>
		public static int System_GetCurrentSession(bool getSessionByCurrent = false, bool showInRichTextBox = true)
		{
			int sessionId = 0;
			MyLog.WriteLine("Start System_GetCurrentSession", "MyProcesss", showInRichTextBox: false);
			MyLog.WriteLine($"Result: {sessionId}", "MyProcesss", showInRichTextBox: false);
			return sessionId;
		}

		public static bool System_PrepareInput(bool blnRefresh, bool showInRichTextBox = true)
		{
			bool result = false;
			blnRefresh = true;
			return result;
		}

		/// <summary>
		/// The hideWallpaper flag is passed on as it is: true hides and false restores.
		/// </summary>
		public static bool System_SetWallpaper(bool hideWallpaper, bool showInRichTextBox = true)
		{
			bool result = true;
			MyLog.WriteLine($"System_SetWallpaper:{hideWallpaper}", "MyProcesss", showInRichTextBox: false);
			result = HasWallpapers(hideWallpaper);
			MyLog.WriteLine($"Result:{result}", "MyProcesss", showInRichTextBox: false);
			return result;
		}

		/// <summary>
		/// Only logs; the result is true.
		/// </summary>
		public static bool System_HasWallpaper()
		{
			bool result = true;
			MyLog.WriteLine("System_HasWallpaper", "MyProcesss", showInRichTextBox: false);
			MyLog.WriteLine($"Result:{result}", "MyProcesss", showInRichTextBox: false);
			return result;
		}

		private static bool HideWallpapaers()
		{
			bool result = true;
			try
			{
				// Cleared first so the list holds only the screens seen in this pass.
				wallPapers.Clear();
				NSScreen[] screens = NSScreen.Screens;
				NSWorkspace sharedWorkspace = NSWorkspace.SharedWorkspace;
				foreach (NSScreen nSScreen in screens)
				{
					// The current URL is saved before HideWallpaper changes it; otherwise a
					// restore would have nothing to return to.
					Workspace item = new Workspace
					{
						Screen = nSScreen,
						Url = sharedWorkspace.DesktopImageUrl(nSScreen)
					};
					wallPapers.Add(item);
					result = HideWallpaper(new NSUrl("/System/Library/CoreServices/DefaultDesktop.jpg", isDirectory: false), nSScreen);
				}
			}
			catch (Exception ex)
			{
				MyLog.LogException(ex);
				result = false;
			}
			return result;
		}

		public static bool HasWallpapers(bool isHide)
		{
			bool result = true;
			try
			{
				_ = NSWorkspace.SharedWorkspace;
				if (!isHide)
				{
					// Each saved screen gets its saved URL back; the result reflects the last
					// screen handled.
					foreach (Workspace wallPaper in wallPapers)
					{
						result = HideWallpaper(wallPaper.Url, wallPaper.Screen);
					}
					// Emptied after restoring, so a second restore does nothing.
					wallPapers.Clear();
				}
				else
				{
					result = HideWallpapaers();
				}
			}
			catch (Exception ex)
			{
				MyLog.LogException(ex);
				result = false;
			}
			return result;
		}

		private static bool HideWallpaper(NSUrl url, NSScreen screen)
		{
			bool result = true;
			try
			{
				// Exceptions here are logged and turned into a false return, so callers see
				// failure as a bool rather than an exception.
				NSWorkspace.SharedWorkspace.SetDesktopImageUrl(url, screen, new NSDictionary(), new NSError());
			}
			catch (Exception ex)
			{
				MyLog.LogException(ex);
				result = false;
			}
			return result;
		}
	}
}
