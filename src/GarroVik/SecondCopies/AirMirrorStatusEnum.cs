namespace GarroVik
{
	/// <summary>
	/// Air mirror status enum.
	/// </summary>
	public enum AirMirrorStatusEnum
	{
		/// <summary>
		/// Values are explicit, so reordering the members does not change them.
		/// </summary>
		None = 0,
		Connect = 1,
		Fail = 2,
		Display = 3
	}
}
