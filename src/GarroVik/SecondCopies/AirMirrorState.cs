/*
 * Gives Air Mirror states fixed integer codes: OK is 0, Unknow is -1, and the other states take
 * negative or positive codes.
 */
namespace GarroVik
{
	/// <summary>
	/// Air mirror state.
	/// </summary>
	public enum AirMirrorState
	{
		InitTimeOutToNoRoot	= -6,
		USBConnectFailure   = -5, 	
		InitTimeoutButUnlinked = -4,
		InitTimeoutButLinked = -3,
		GetUrlFailed         = -2,	
		Unknow				= -1,
		OK					= 0,
		Unsupport			= 1,
		VersionUnsupport	= 2,
		RootTimeout			= 3,
		RootDeny			= 4,
		NotRoot			    = 5,
		PluginNotInstalled	= 6,
		KillFailure			= 7,
		StartFailure		= 8,
		NotRootFailure      = 9,
		/// <summary>
		/// Codes 10 and 11 are not used, so ServiceExists is 12.
		/// </summary>
		ServiceExists       = 12,
        InvalidMqtt        = 13,
		RtcGetConfigFail 		= 14
	}
}
