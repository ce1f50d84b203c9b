/*
 * Holds one login's access and refresh tokens, their expiry values and timestamps, for a single
 * mode type. Parse fills it from a server reply, JObject writes the tokens and expiries back out
 * under the same keys, and Clear returns it to the constructor's defaults. RereshTokenUrl and
 * Device_Type choose values by matching Mode_Type against the Biz and RS mode types.
 */
using System;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    public class TokenInfo
    {
        public object Locker;

        public string Mode_Type { get; set; }
        
        public string Token { get; set; }
        
        public LoginStateEnum LoginState { get; set; }
        
        public long TokenExpired { get; set; }
        
        public string RefreshToken { get; set; }
        
        public long RefreshTokenExpired { get; set; }
        
        public long LastTokenTime { get; set; }
        
        public long LastRefreshTime { get; set; }
        
        public bool NeedVerify2fa { get; set; }
        
        public string DeviceID { get; set; }

        /// <summary>
        /// Tokens start as empty strings rather than null, so IsValid and the string helpers can be
        /// called right away; 7200 and 604800 are the same defaults Clear restores.
        /// </summary>
        public TokenInfo(string mode_Type)
        {
            Locker = new object();
            TokenExpired = 7200;
            RefreshTokenExpired = 604800;
            Mode_Type = mode_Type;
            Token = "";
            RefreshToken = "";
        }

        /// <summary>
        /// Writes last_time, which Parse does not read back, and leaves out NeedVerify2fa and
        /// DeviceID, so parsing this output restores tokens and expiries but stamps a new time.
        /// </summary>
        public JObject JObject
        {
            get
            {
                JObject json = new JObject();
                json.Add("x-atoken", Token);
                json.Add("x-rtoken", RefreshToken);
                json.Add("x-type", Mode_Type);
                json.Add("expires_in", TokenExpired);
                json.Add("refresh_expires_in", RefreshTokenExpired);
                json.Add("last_time", LastTokenTime);
                
                return json;
            }
        }
        
        public string RereshTokenUrl
        {
            get
            {
                // Any mode type other than Biz or RS yields an empty string.
                if (Mode_Type.Compare(AirHelper.Biz_Mode_Type))
                {
                    return AirSetting.UrlOfRefreshUToken;
                }
                else if (Mode_Type.Compare(AirHelper.RS_Mode_Type))
                {
                    return AirRSUrls.UrlRefreshRSToken;
                }
                return "";
            }
        }
        public string Device_Type
        {
            get
            {
                if (Mode_Type.Compare(AirHelper.Biz_Mode_Type))
                {
                    return AirHelper.Biz_Device_Type;
                }
                else if (Mode_Type.Compare(AirHelper.RS_Mode_Type))
                {
                    return AirHelper.RS_Device_Type;
                }
                return "";
            }
        }
        
        /// <summary>
        /// Only keys that are present overwrite fields, so a reply carrying just x-atoken keeps the
        /// previous refresh token and expiries. If a read throws, fields set before it stay changed
        /// and the timestamps are not updated.
        /// </summary>
        public void Parse(JsonObject dict)
        {
            try
            {
                if (dict.ContainsKey("x-atoken"))
                {
                    Token = dict.GetString("x-atoken");
                }
                if (dict.ContainsKey("expires_in"))
                {
                    TokenExpired = dict.GetLong("expires_in");
                }
                if (dict.ContainsKey("x-rtoken"))
                {
                    RefreshToken = dict.GetString("x-rtoken");
                }
                if (dict.ContainsKey("refresh_expires_in"))
                {
                    RefreshTokenExpired = dict.GetLong("refresh_expires_in");
                }
                if (dict.ContainsKey("verifyNeed"))
                {
                    NeedVerify2fa = dict.GetBool("verifyNeed");
                }
                if (dict.ContainsKey("device_id"))
                {
                    DeviceID = dict.GetString("device_id");
                }
                // Both timestamps are set to now whenever parsing completes, even if none of the
                // keys were present.
                LastTokenTime = DateTimeHelper.CurrentUnixSeconds;
                LastRefreshTime = DateTimeHelper.CurrentUnixSeconds;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Exception for Parse");
            }
        }

        /// <summary>
        /// Mode_Type, DeviceID and LastRefreshTime are kept as they are.
        /// </summary>
        public void Clear()
        {
            Token = "";
            RefreshToken = "";
            NeedVerify2fa = false;
            TokenExpired = 7200;
            RefreshTokenExpired = 604800;
            LastTokenTime = 0;
            LoginState = LoginStateEnum.None;
        }

        public bool IsValid => Token.IsNotEmpty() && RefreshToken.IsNotEmpty();
    }
}
