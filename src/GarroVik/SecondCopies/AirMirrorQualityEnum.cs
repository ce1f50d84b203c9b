namespace GarroVik
{
	/// <summary>
	/// Air mirror quality enum.
	/// </summary>
	public enum AirMirrorQualityEnum
	{
        
		/// <summary>
		/// SD, HD and LD are 3, 4 and 5, so LD is numerically above HD; the D_ values are a
		/// separate set (15, 35, 70) that grows with quality.
		/// </summary>
		SD = 3,
		HD = 4,
		LD = 5,
		D_LD = 15,
		D_SD = 35,
		D_HD = 70
	}
}
