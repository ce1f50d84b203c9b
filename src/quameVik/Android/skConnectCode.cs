/*
 * Connect replies: None is -1, Refuse zero, and the others one to five.
 */
namespace quameVik.Android;

public enum skConnectCode
{
	None = -1,
	Refuse = 0,
	Accept = 1,
	Occupied = 2,
	Timeout = 3,
	LocalOnly = 4,
	MaxConcurrent = 5
}
