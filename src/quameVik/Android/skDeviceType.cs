/*
 * Device kinds in blocks: Server at -1, None at zero, base platforms one to seven, then families
 * starting at 21, 31, 51, 61 and 91.
 */
namespace quameVik.Android;

public enum skDeviceType
{
	Server = -1,
	None = 0,
	Android = 1,
	Windows = 2,
	Mac = 3,
	Web = 4,
	IOS = 5,
	Chrome = 6,
	Friend = 7,
	BIZ_Android = 21,
	BIZ_IOS = 22,
	BIZ_Windows = 23,
	BIZ_Mac = 24,
	BizNms = 25,
	BIZ_Web = 26,
	MirAndroid = 31,
	MirIOS = 32,
	RS_Common_Android = 51,
	RS_Common_iOS = 52,
	RS_Common_Win = 53,
	RS_Common_Mac = 54,
	CastAndroid = 61,
	CastIOS = 62,
	CastWin = 63,
	CastMac = 64,
	Cast_Web = 65,
	RS_Man_Android = 91,
	RS_Man_iOS = 92,
	RS_Man_Win = 93,
	RS_Man_Mac = 94,
	RS_No_Man_Android = 95
}
