using quameVik.Device;

namespace quameVik.Android
{
    public class skUserInfo
    {
        /// <summary>
        /// An empty account_id means the user has not logged in for in-app purchase.
        /// </summary>
        public string account_id = string.Empty; //用户ID,如果为空表示没有登陆应用内购
        public string nickname = string.Empty; //昵称 
        public string avatar = string.Empty;   //头像
        public string mail = string.Empty;     //登陆的邮箱
        public int isvip;       //是否是VIP
        public int isfreeVip;   //是否是免费VIP
        public skFeatureType feature_type;//VIP类型
        public string token = string.Empty;    //vip调用AD接口取得的Token,用于表明是哪个用户 
    }
    public class skCompanyInfo
    {
        public string id = string.Empty; //公司ID
        public string name = string.Empty; //公司名称

    }

    /// <summary>
    /// Push server addresses from a lookup reply; each ws, wss and tcp address also has a _bak
    /// backup.
    /// </summary>
    public class skLbsInfo
    {
        public int code;
        public int error_code;
        public string msg = string.Empty;
        public string push_ws_sub_url = string.Empty;
        public string push_wss_sub_url = string.Empty;
        public string push_tcp_sub_url = string.Empty;
        public string push_ws_sub_url_bak = string.Empty;
        public string push_wss_sub_url_bak = string.Empty;
        public string push_tcp_sub_url_bak = string.Empty;
        public string push_pub_url = string.Empty;
    }
}
