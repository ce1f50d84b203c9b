/*
 * Keeps the display awake using the IOKit power-management assertion calls, and tracks the held
 * assertion in a static ID where -1 means none is held. DisableScreenSleep creates an assertion
 * only while the ID is -1, and otherwise reports success. EnableScreenSleep releases the assertion
 * and resets the ID to -1 only when the release returns 0.
 */
using System.Runtime.InteropServices;
using CoreFoundation;
using System;

namespace GarroVik
{
	public class IOKit
	{
		[DllImport ("/System/Library/Frameworks/IOKit.framework/IOKit")]
		public extern static int IOPMAssertionCreateWithName (IntPtr assertionType,
		                                                      int assertionLevel, IntPtr assertionName, out int assertionID);

		[DllImport ("/System/Library/Frameworks/IOKit.framework/IOKit")]
		public extern static int IOPMAssertionRelease (int assertionID);

		static int _assertionID = -1;

		public static bool DisableScreenSleep (string reason = "Unkonwn reason")
		{
			if (_assertionID == -1) {
				var type = new CFString ("NoDisplaySleepAssertion");
				var name = new CFString (reason);
				int res = IOPMAssertionCreateWithName (type.Handle, 255, name.Handle, out _assertionID);
				return res == 0;
			} else
				return true;
		}

		public static bool EnableScreenSleep ()
		{
			int res = 0;
			if (_assertionID != -1) {
				res = IOPMAssertionRelease (_assertionID);
				if (res == 0)
					_assertionID = -1;
			}
			// With no assertion held, res stays 0, so enabling sleep again still reports true.
			return res == 0;
		}
	}
}
