namespace GarroVik
{
	/// <summary>
	/// Garrovik state enum.
	/// </summary>
	public enum GarroVikStateEnum
	{
		/// <summary>
		/// The none.
		/// </summary>
		None, 
		/// <summary>
		/// The connected.
		/// </summary>
		Connected, 
		/// <summary>
		/// The knockout.
		/// </summary>
		Knockout, 
		/// <summary>
		/// The terminate.
		/// </summary>
		Terminate, 
		/// <summary>
		/// The sign out.
		/// </summary>
		SignOut
	}
}
