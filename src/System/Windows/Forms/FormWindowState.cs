/*
 * COM-visible window states Normal, Minimized and Maximized, numbered zero to two.
 */
namespace System.Windows.Forms;

[System.Runtime.InteropServices.ComVisible(true)]
public enum FormWindowState
{
	Normal,
	Minimized,
	Maximized
}
