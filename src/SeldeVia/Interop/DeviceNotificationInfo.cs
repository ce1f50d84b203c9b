/*
 * Byte-packed interop struct holding a native device handle, a ConnectNotificationMessage value
 * and a reserved uint.
 */
using System;
using System.Runtime.InteropServices;
using quameVik.Device;

namespace SeldeVia.Interop
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct DeviceNotificationInfo
	{
		internal nint DeviceHandle;

		public ConnectNotificationMessage Message;

		public uint Reserved;
	}
}
