namespace GarroVik
{
	/// <summary>
	/// Air mirror tool tag.
	/// </summary>
	public enum AirMirrorToolTag
	{
		/// <summary>
		/// Values are explicit starting at 0, in tool order.
		/// </summary>
		Screenshot = 0,
		Record = 1,
		Resolution = 2,
		TurnLeft = 3
	}
}
