/*
 * Interop struct with default alignment; under CharSet.Auto its LPTStr strings marshal as the
 * platform's native character pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldeVia.Interop
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct ShFileOpStruct
	{
		internal nint Hwnd;

		internal uint Func;

		[MarshalAs(UnmanagedType.LPTStr)]
		internal string From;

		[MarshalAs(UnmanagedType.LPTStr)]
		internal string To;

		internal ushort Flags;

		/// <summary>
		/// A bool field marshals as four bytes by default.
		/// </summary>
		internal bool AnyOperationsAborted;

		internal nint NameMappings;

		[MarshalAs(UnmanagedType.LPTStr)]
		internal string ProgressTitle;
	}
}
