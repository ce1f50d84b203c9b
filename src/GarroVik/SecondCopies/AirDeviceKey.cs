namespace GarroVik
{
	/// <summary>
	/// Air device key.
	/// </summary>
	public static class AirDeviceKey
	{
		/// <summary>
		/// The home key.
		/// </summary>
		public const string HomeKey = "fc.home";
		/// <summary>
		/// The nearby key.
		/// </summary>
		public const string NearbyKey = "fc.nearby";
		/// <summary>
		/// The friend key
		/// </summary>
		public const string FriendKey = "fc.friend";
		/// <summary>
		/// The nearest key.
		/// </summary>
		public const string NearestKey = "fc.nearest";
		/// <summary>
		/// The email key.
		/// </summary>
		public const string EmailKey = "fc.email";
		/// <summary>
		/// The sys notification key.
		/// </summary>
		public const string SysNotificationKey = "fc.notify";

		/// <summary>
		/// The no device key.
		/// </summary>
		public const string NoDeviceKey = "#devices_none#";
		/// <summary>
		/// The no nearby key.
		/// </summary>
		public const string NoNearbyKey = "#nearbys_none#";
		/// <summary>
		/// The bind device key.
		/// </summary>
		public const string BindDeviceKey = "#bind.device#";
		/// <summary>
		/// The device group key.
		/// </summary>
		public const string DeviceGroupKey = "#devices_group#";
	}
}
