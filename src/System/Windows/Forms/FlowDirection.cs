/*
 * Four layout flow directions, implicitly numbered zero to three.
 */
namespace System.Windows.Forms;

public enum FlowDirection
{
	LeftToRight,
	TopDown,
	RightToLeft,
	BottomUp
}
