/*
 * Edge or fill docking choices, numbered from zero at None.
 */
namespace System.Windows.Forms;

public enum DockStyle
{
	None,
	Top,
	Bottom,
	Left,
	Right,
	Fill
}
