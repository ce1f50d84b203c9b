namespace GarroVik
{
	/// <summary>
	/// Air device op stat enum.
	/// </summary>
	public enum AirDeviceOpStatEnum
	{
		/// <summary>
		/// Values are explicit and sparse: SMS is 2 and Mail 3 by increment, then SoftUpdate jumps
		/// to 5 and AirIME to 8, so 4, 6 and 7 are unused.
		/// </summary>
		AirMirror = 1,
		SMS,
		Mail,
		SoftUpdate = 5,
		AirIME = 8,
		/// <summary>
		/// VirtualDisplay is 9 and Camera 10, following implicitly from AirIME = 8.
		/// </summary>
		VirtualDisplay,
		Camera
	}
}
