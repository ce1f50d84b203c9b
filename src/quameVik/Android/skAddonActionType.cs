/*
 * Action codes starting at Back as one; members without a value take the previous value plus one.
 */
namespace quameVik.Android;

public enum skAddonActionType
{
	Back = 1,
	Home,
	TaskList,
	SlideUp,
	SlideDown,
	Unlock = 9,
	Lock,
	CenterUp = 10,
	CenterDown,
	CenterLeft,
	CenterRight
}
