namespace GarroVik
{
	/// <summary>
	/// Garrovik file attribute enum.
	/// </summary>
	public enum GarroVikFileAttributeEnum
	{
		/// <summary>
		/// All equals ReadOnly | WriteOnly (1 | 2 = 3), so the values can be combined as bits.
		/// </summary>
		None = 0,
		ReadOnly = 1,
		WriteOnly = 2,
		All = 3
	}
}
