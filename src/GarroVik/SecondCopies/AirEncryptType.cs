namespace GarroVik
{
	/// <summary>
	/// Air encrypt type.
	/// </summary>
	public enum AirEncryptType
	{
		/// <summary>
		/// The none.
		/// </summary>
		None,

		/// <summary>
		/// The DES.
		/// </summary>
		DES,

		/// <summary>
		/// The RSA.
		/// </summary>
		RSA,

		/// <summary>
		/// The AES.
		/// </summary>
		AES = 3
	}
}
