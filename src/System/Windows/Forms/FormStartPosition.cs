/*
 * Where a form first appears; Manual is zero, the default value.
 */
namespace System.Windows.Forms;

public enum FormStartPosition
{
	Manual,
	CenterScreen,
	WindowsDefaultLocation,
	WindowsDefaultBounds,
	CenterParent
}
