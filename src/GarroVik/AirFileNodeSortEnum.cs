namespace GarroVik
{
	/// <summary>
	/// Air file node sort enum.
	/// </summary>
	public enum AirFileNodeSortEnum
	{
		/// <summary>
		/// Date is 1, Size 2, ModifiedDate 3 by implicit increment from Name = 0.
		/// </summary>
		Name=0,
		Date,
		Size,
		ModifiedDate
	}
}
