namespace GarroVik
{
	/// <summary>
	/// Air login state.
	/// </summary>
	public enum AirLoginState
	{
		/// <summary>
		/// The unknow.
		/// </summary>
		Unknow = -1, 
		/// <summary>
		/// The failed.
		/// </summary>
		Failed = 0, 
		/// <summary>
		/// The success.
		/// </summary>
		Success = 1
	}
}
