namespace GarroVik
{
	/// <summary>
	///  Air device status.
	/// </summary>
	public enum AirDeviceStatus
	{
		/// <summary>
		/// Default is 100 while Lan starts at 1, so Wan is 2 and OffLine 3; zero is not a named
		/// status.
		/// </summary>
		Default = 100,
		Lan = 1,
		Wan,
		OffLine
	}
}
