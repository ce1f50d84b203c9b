/*
 * Channel modes where SendAndReceive equals OnlySend plus OnlyReceive numerically.
 */
namespace quameVik.Android;

public enum RTCDataChannelMode
{
	NotOpen = 0,
	OnlySend = 1,
	OnlyReceive = 2,
	SendAndReceive = 3
}
