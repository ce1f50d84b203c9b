namespace GarroVik
{
	/// <summary>
	/// Air file operate enum.
	/// </summary>
	public enum AirFileOperateEnum
	{
		/// <summary>
		/// The none.
		/// </summary>
		None = 0, 
		/// <summary>
		/// The download.
		/// </summary>
		Download = 1, 
		/// <summary>
		/// The upload.
		/// </summary>
		Upload = 2, 
		/// <summary>
		/// The rename.
		/// </summary>
		Rename = 3, 
		/// <summary>
		/// Delete File.
		/// </summary>
		DeleteFile = 4, 
		/// <summary>
		/// Move File To.
		/// </summary>
		MoveTo = 5, 
		/// <summary>
		/// Members after CreateDirectory count on from 6, so Refresh is 7 and ReConnectDevice ends
		/// at 15; appending keeps earlier values.
		/// </summary>
		CreateDirectory = 6,
		/// <summary>
		/// The refresh.
		/// </summary>
		Refresh, 
		/// <summary>
		/// The search.
		/// </summary>
		Search,
		/// <summary>
		/// Refresh Node.
		/// </summary>
		RefreshNode,
		/// <summary>
		/// Refreshes the menu.
		/// </summary>
		RefreshMenu,
		/// <summary>
		/// Downloads the photo.
		/// </summary>
		DownloadPhoto,
		/// <summary>
		/// Downloads the thumbnail.
		/// </summary>
		DownloadThumbnail,
		/// <summary>
		/// Orientation changed.
		/// </summary>
		OrientationChanged,
		/// <summary>
		/// Reconnection.
		/// </summary>
		ReConnectDevice
	}
}
