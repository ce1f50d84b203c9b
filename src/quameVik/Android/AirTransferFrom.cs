/*
 * Sources a transfer can start from, explicitly numbered zero to seven.
 */
namespace quameVik.Android;

public enum AirTransferFrom
{
	Transfer = 0,
	Nearby = 1,
	Friend = 2,
	Notification = 3,
	Email = 4,
	LogFile = 5,
	Home = 6,
	Feedback = 7
}
