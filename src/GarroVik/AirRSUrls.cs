/*
 * Exposes a fixed set of share endpoint addresses and the token record for the RS mode under one
 * static class. Each URL property forwards to AirUrl.Shares on every read, so it returns whatever
 * that object holds at the moment of the call.
 */
namespace GarroVik
{
	public static class AirRSUrls
	{
		private readonly static TokenInfo _tokenInfo;
		public static TokenInfo TokenInfo => _tokenInfo;
		public static string UrlGetRSPhoneInfo => AirUrl.Shares.UrlGetRSPhoneInfo;
		public static string UrlRSSetting => AirUrl.Shares.UrlRSSetting;
		public static string UrlShareDeploy => AirUrl.Shares.UrlShareDeploy;
		public static string UrlGetRSUserAuthinfo => AirUrl.Shares.UrlGetRSUserAuthinfo;
		public static string UrlRSGetDevices => AirUrl.Shares.UrlRSGetDevices;
		public static string UrlGetRSDeviceInfo => AirUrl.Shares.UrlGetRSDeviceInfo;
		public static string UrlUpdateRSDeviceInfo => AirUrl.Shares.UrlUpdateRSDeviceInfo;
		public static string UrlRSUndeploy => AirUrl.Shares.UrlRSUndeploy;
		public static string UrlGetRSGroup => AirUrl.Shares.UrlGetRSGroup;
		public static string UrlStreamingRSLog => AirUrl.Shares.UrlStreamingRSLog;
		public static string DownloadRSApkUrl => AirUrl.Shares.DownloadRSApkUrl;
		public static string CopyRSUrl => AirUrl.Shares.CopyRSUrl;
		public static string UrlGetSOSUploadAuth => AirUrl.Shares.UrlGetSOSUploadAuth;
		public static string UrlS3PartRSComplete => AirUrl.Shares.UrlS3PartRSComplete;
		public static string UrlRSUseLog => AirUrl.Shares.UrlRSUseLog;
		public static string UrlGetRSContact => AirUrl.Shares.UrlGetRSContact;
		public static string UrlGetSOSShare => AirUrl.Shares.UrlGetSOSShare;
		/// <summary>
		/// Reads a differently named source property, UrlOfRefreshRSUToken.
		/// </summary>
		public static string UrlRefreshRSToken => AirUrl.Shares.UrlOfRefreshRSUToken;
		public static string UrlRSLogin => AirUrl.Shares.UrlRSLogin;
		/// <summary>
		/// Runs once, before the first use of any member, so TokenInfo is looked up a single time
		/// and the same object is returned afterwards.
		/// </summary>
		static AirRSUrls()
		{
			_tokenInfo = TokenManager.Item(AirHelper.RS_Mode_Type);
		}
	}
}
