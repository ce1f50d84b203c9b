/*
 * Computes an MD5 digest through the MD5Init, MD5Update and MD5Final exports of cryptdll.dll,
 * keeping one native context per instance. The constructor initialises the context, MD5Update may
 * be called repeatedly with more data, and MD5Final returns the 16-byte Digest array taken from
 * the context.
 */
using System;
using System.Runtime.InteropServices;

namespace quameVik.CoreFoundation;

public class MyMD5
{
	/// <summary>
	/// Field order and fixed array sizes must match the native context layout, because the struct
	/// is marshalled by reference into each call.
	/// </summary>
	internal struct MD5Context
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.U4)]
		public uint[] Count;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.U4)]
		public uint[] State;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
		public byte[] Buffer;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] Digest;
	}

	private MD5Context _context;

	[DllImport("cryptdll.dll", EntryPoint = "MD5Init")]
	private static extern void NativeMD5Init(ref MD5Context context);

	[DllImport("cryptdll.dll", EntryPoint = "MD5Update")]
	private static extern void NativeMD5Update(ref MD5Context context, byte[] data, int length);

	[DllImport("cryptdll.dll", EntryPoint = "MD5Final")]
	private static extern void NativeMD5Final(ref MD5Context context);

	public MyMD5()
	{
		NativeMD5Init(ref _context);
	}

	public void MD5Update(byte[] arrData)
	{
		// A null array throws NullReferenceException before the native call is made.
		NativeMD5Update(ref _context, arrData, arrData.Length);
	}

	public byte[] MD5Final()
	{
		NativeMD5Final(ref _context);
		return _context.Digest;
	}
}
