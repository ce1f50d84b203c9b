namespace GarroVik
{
	/// <summary>
	/// Air file download handler.
	/// </summary>
	public delegate void AirFileDownloadHandler(AirFileOperateArgs e);
}
