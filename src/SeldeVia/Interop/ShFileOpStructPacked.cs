/*
 * Same fields as ShFileOpStruct, but Pack = 1 removes all padding, so the nint fields may sit
 * unaligned.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldeVia.Interop
{
	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
	internal struct ShFileOpStructPacked
	{
		internal nint Hwnd;

		internal uint Func;

		[MarshalAs(UnmanagedType.LPTStr)]
		internal string From;

		[MarshalAs(UnmanagedType.LPTStr)]
		internal string To;

		internal ushort Flags;

		/// <summary>
		/// No gap follows Flags here, unlike in the default-aligned struct.
		/// </summary>
		internal bool AnyOperationsAborted;

		internal nint NameMappings;

		[MarshalAs(UnmanagedType.LPTStr)]
		internal string ProgressTitle;
	}
}
