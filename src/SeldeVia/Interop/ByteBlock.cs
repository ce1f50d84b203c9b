/*
 * Byte-packed interop struct whose only field is a by-value byte array.
 */
using System.Runtime.InteropServices;

namespace SeldeVia.Interop
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct ByteBlock
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 0)]
		private byte[] data;
	}
}
