/*
 * Cause of a tree view event, with Unknown as zero.
 */
namespace System.Windows.Forms;

public enum TreeViewAction
{
	Unknown,
	ByKeyboard,
	ByMouse,
	Collapse,
	Expand
}
