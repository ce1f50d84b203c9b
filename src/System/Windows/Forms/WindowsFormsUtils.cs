/*
 * ORs the value shifted left by nBits mod 32 with the value shifted right by the remaining bits.
 */
namespace System.Windows.Forms 
{
	public class WindowsFormsUtils {
		public static int RotateLeft(int value, int nBits) {
			nBits = nBits % 32;
			return (value << nBits) | (value >> (32 - nBits));
		}
	}
}
