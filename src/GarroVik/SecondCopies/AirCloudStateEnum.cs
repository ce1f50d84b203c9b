namespace GarroVik
{
	/// <summary>
	/// Air cloud state enum.
	/// </summary>
	public enum AirCloudStateEnum
	{
		/// <summary>
		/// The none.
		/// </summary>
		None, 
		/// <summary>
		/// The running.
		/// </summary>
		Running, 
		/// <summary>
		/// The cancel.
		/// </summary>
		Cancel, 
		/// <summary>
		/// The completed.
		/// </summary>
		Completed, 
		/// <summary>
		/// The net work error.
		/// </summary>
		NetWorkError, 
		/// <summary>
		/// The MD 5 error.
		/// </summary>
		MD5Error, 
		/// <summary>
		/// The data flow insufficient.
		/// </summary>
		DataFlowInsufficient, 
		/// <summary>
		/// The no file error.
		/// </summary>
		NoFileError, 
		/// <summary>
		/// The no temporary file.
		/// </summary>
		NoTempFile, 
		/// <summary>
		/// The start.
		/// </summary>
		Start, 
		/// <summary>
		/// The end.
		/// </summary>
		End, 
		/// <summary>
		/// The received response.
		/// </summary>
		ReceivedResponse, 
		/// <summary>
		/// The write fail.
		/// </summary>
		WriteFail, 
		/// <summary>
		/// The fail.
		/// </summary>
		Fail, 
		/// <summary>
		/// The exists file.
		/// </summary>
		ExistsFile, 
		/// <summary>
		/// The begin.
		/// </summary>
		Begin, 
		/// <summary>
		/// The finish.
		/// </summary>
		Finish, 
		/// <summary>
		/// The close.
		/// </summary>
		Close,
		/// <summary>
		/// Members from here on take implicit values continuing after Close, so inserting a member
		/// anywhere above shifts every later value.
		/// </summary>
		DeviceOffLine,
		LinkDevice,
		DiskSpaceFail,
		DataFlowFail,
		ReplaceFail,
		MoveFail,
		NoPermission,
		DeviceOnLine,
		FileNameIsNotValid,
		LinkDeviceFail,
		SendPing,
		AddNew,
		Deleted,
        /// <summary>
        /// Pause, Stop and the rest append to the end; add new states here rather than in the
        /// middle to keep earlier numeric values stable.
        /// </summary>
        Pause,
        Stop,
        WillSkip,
        ShowNotify,
        EnumDirectory,
        CreateDirectory,
        ReConnectDevice,
        RefreshNode
	}
}
