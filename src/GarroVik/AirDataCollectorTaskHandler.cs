namespace GarroVik
{
	/// <summary>
	/// Air data collector task handler.
	/// </summary>
	public delegate bool AirDataCollectorTaskHandler(object objData);
}
