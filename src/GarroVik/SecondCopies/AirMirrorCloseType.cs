namespace GarroVik
{
	/// <summary>
	/// Air mirror close type.
	/// </summary>
	public enum AirMirrorCloseType
	{
		/// <summary>
		/// The unknow.
		/// </summary>
		Unknow = -1, 
		/// <summary>
		/// The ask every time.
		/// </summary>
		AskEveryTime, 
		/// <summary>
		/// The close.
		/// </summary>
		Close 
	}
}
