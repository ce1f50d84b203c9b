/*
 * USB enrollment states: negative members are failures, None is zero, and positive members name
 * stages, with 6 left out.
 */
namespace GarroVik
{
	public enum UsbEnrollmentStateEnum
	{
		InstallDaemonFail = -5,
		SetDeviceOwnerFail = -4,
		Failure = -2,
		NotOpenUSBDebug = -1,
		None = 0,
		Initital = 1,
		InDeployment = 2,
		SetDeviceOwnerSuccess = 3,
		SelectPolicy = 4,
		WriteProvisoningSuccess = 5,
		DownloadDaemon = 7,
		InstallDaemon = 8,
		InstallDaemonSuccess = 9
	}
}
