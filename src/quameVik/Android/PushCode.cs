/*
 * Push result codes: Success is zero and the rest are large explicit values.
 */
namespace quameVik.Android;

public enum PushCode
{
	Success = 0,
	ParaError = 65534,
	ServiceError = 65535,
	PubKeyFailed = 65536,
	SessionExpire = 65538,
	SesionError = 65539
}
