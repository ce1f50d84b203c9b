/*
 * Audio source choice: Default at zero, then Microphone and SystemSound.
 */
namespace quameVik.Android;

public enum RTCAudioType
{
	Default = 0,
	Microphone = 1,
	SystemSound = 2
}
