/*
 * Byte-packed frame holding width, height and a raw pixel byte array.
 */
using System.Runtime.InteropServices;

namespace quameVik.Android;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ImageFrame
{
	public uint wWidth;

	public uint wHeight;

	public byte[] aRawPixelData;
}
