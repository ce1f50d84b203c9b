/*
 * Product codes one to six after None, plus one code at 31.
 */
namespace quameVik.Android;

public enum RTCProduct
{
	None = 0,
	Personal = 1,
	PersonalRS = 2,
	Cast = 3,
	Kid = 4,
	Biz = 5,
	BizRS = 6,
	FlashGetCast = 31
}
