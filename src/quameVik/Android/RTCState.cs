/*
 * Session states from Init at zero through Starting and Pause to Stop at three.
 */
namespace quameVik.Android;

public enum RTCState
{
	Init = 0,
	Starting = 1,
	Pause = 2,
	Stop = 3
}
