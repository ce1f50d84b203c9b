/*
 * Flags enum where each button is one bit and None is zero, so buttons combine.
 */
namespace System.Windows.Forms;

[Flags]
[System.Runtime.InteropServices.ComVisible(true)]
public enum MouseButtons
{
	Left = 0x100000,
	Middle = 0x400000,
	None = 0x0,
	Right = 0x200000,
	XButton1 = 0x800000,
	XButton2 = 0x1000000
}
