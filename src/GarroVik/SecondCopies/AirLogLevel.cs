namespace GarroVik
{
	/// <summary>
	/// Air log level.
	/// </summary>
	public enum AirLogLevel
	{
		/// <summary>
		/// The fatal.
		/// </summary>
		Fatal = 0, 
		/// <summary>
		/// The error.
		/// </summary>
		Error = 1, 
		/// <summary>
		/// The debug.
		/// </summary>
		Debug = 2
	}
}
