/*
 * Operations bounded by LiveOperate_START and LiveOperate_END, set out in live, video and audio
 * triples.
 */
namespace quameVik.Android;

public enum RTCControlOperate
{
	LiveOperate_START = 0,
	Live_Starting = 1,
	Live_Pause = 2,
	Live_Stop = 3,
	Video_Starting = 4,
	Video_Pause = 5,
	Video_Stop = 6,
	Audio_Starting = 7,
	Audio_Pause = 8,
	Audio_Stop = 9,
	LiveOperate_END = 10
}
