/*
 * Button sets as distinct powers of two, with None as zero.
 */
namespace System.Windows.Forms;

public enum MessageBoxButtons
{
	None = 0,
	OK = 1,
	OKCancel = 2,
	AbortRetryIgnore = 4,
	YesNoCancel = 8,
	YesNo = 16,
	RetryCancel = 32,
	Button1 = 64,
	Button2 = 128,
	Button3 = 256,
	Button4 = 512,
	Button5 = 1024
}
