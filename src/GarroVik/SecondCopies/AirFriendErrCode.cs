namespace GarroVik
{
	/// <summary>
	/// Air friend error code.
	/// </summary>
	public enum AirFriendErrCode
	{
		/// <summary>
		/// The unknow.
		/// </summary>
		Unknow = 0, 
		/// <summary>
		/// Success is 1; the named failure codes start at 100.
		/// </summary>
		Success = 1, 
		/// <summary>
		/// 不是air droid用户
		/// </summary>
		NotGarroVikUser = 100, 
		/// <summary>
		/// 存在
		/// </summary>
		Exists = 101
	}
}
