/*
 * Default button choice; Button1 is zero, and later buttons step by 256.
 */
namespace System.Windows.Forms;

public enum MessageBoxDefaultButton
{
	Button1 = 0,
	Button2 = 256,
	Button3 = 512
}
