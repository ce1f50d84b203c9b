/*
 * Gives static access to the Remote Support endpoint URLs by reading each one from the shared
 * AirUrl instance on every get, so a property returns that instance's current value. TokenInfo
 * works differently: TokenManager.Item is called once, when the class is initialized, and the same
 * object is returned afterwards.
 */
namespace GarroVik
{
    public static class AirRSUrls
    {
        public static string UrlGetSOSUploadAuth
        {
            get { return AirUrl.ShareInstance.UrlGetSOSUploadAuth; }
        }

        public static string UrlS3PartRSComplete
        {
            get { return AirUrl.ShareInstance.UrlS3PartRSComplete; }
        }

        public static string UrlRSUseLog
        {
            get { return AirUrl.ShareInstance.UrlRSUseLog; }
        }

        public static string UrlGetRSContact
        {
            get { return AirUrl.ShareInstance.UrlGetRSContact; }
        }

        public static string UrlGetSOSShare
        {
            get { return AirUrl.ShareInstance.UrlGetSOSShare; }
        }

        public static string UrlRefreshRSToken
        {
            get { return AirUrl.ShareInstance.UrlOfRefreshRSUToken; }
        }

        public static string UrlRSLogin
        {
            get { return AirUrl.ShareInstance.UrlRSLogin; }
        }

        public static TokenInfo TokenInfo { get; } = TokenManager.Item(AirHelper.RS_Mode_Type);
    }
}
