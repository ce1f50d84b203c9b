/*
 * Error codes: None at zero plus two explicit nonzero codes.
 */
namespace quameVik.Android;

public enum ptErrorCode
{
	None = 0,
	kETIMEDOUT = 60,
	kECONNREFUSED = 61
}
