namespace GarroVik
{
	/// <summary>
	/// Air link mode.
	/// </summary>
	public enum AirLinkMode
	{
		/// <summary>
		/// The wan.
		/// </summary>
		WAN,
		/// <summary>
		/// The lan.
		/// </summary>
		LAN
	}
}
