/*
 * Parses a location-service reply into server addresses, for two reply shapes. The SOS shape gives
 * web_url and ds_url, and the data server URL is split into host and port. The normal shape gives
 * code, msg, web, ds, bds and ds_port as separate keys. Its domain values pass through
 * ConvertDomainToIP, which returns them unchanged. Fields that a shape does not set stay empty
 * strings.
 */
using System;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// LBS数据模型
    /// </summary>
    public class AirLBSBitData
    {
        public string Code, Msg;
        public string DsUrl;
        public string DsPort;
        public string BdsUrl;
        public string WebUrl;

        public AirLBSBitData()
        {
            Code = string.Empty;
            Msg = string.Empty;
            DsUrl = string.Empty;
            DsPort = string.Empty;
            BdsUrl = string.Empty;
            WebUrl = string.Empty;
        }

        /// <summary>
        /// Returns null only for a null dict; if reading a key throws, a warning is logged and the
        /// partly filled object is still returned.
        /// </summary>
        public static AirLBSBitData Convert(JsonObject dict, bool isSos = false)
        {
            AirLBSBitData data = null;
            try
            {
                if (dict != null)
                {
                    data = new AirLBSBitData();
                    if (isSos) //返回的是SOS的信息
                    {
                        if (dict.ContainsKey("web_url"))
                            data.WebUrl = dict["web_url"].ToString();
                        if (dict.ContainsKey("ds_url"))
                            data.DsUrl = dict["ds_url"].ToString();
                        if (data.DsUrl.IsNotEmpty())
                        {
                            string sDSUrl = data.DsUrl;
                            if (sDSUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                            {
                                sDSUrl = sDSUrl.Replace("http://", "");
                            }
                            else if (sDSUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                            {
                                sDSUrl = sDSUrl.Replace("https://", "");
                            }
                            var sarrValues = sDSUrl.Split(':');
                            // Without a colon, DsUrl keeps the value as received, scheme included,
                            // and DsPort stays empty.
                            if (sarrValues.Length > 1)
                            {
                                data.DsUrl = sarrValues[0];
                                data.DsPort = sarrValues[1];
                            }
                        }
                    }
                    else
                    {
                        // In the normal shape the port comes from its own ds_port key rather than
                        // from the ds value.
                        if (dict.ContainsKey("code"))
                            data.Code = dict["code"].ToString();
                        if (dict.ContainsKey("msg"))
                            data.Msg = dict["msg"].ToString();
                        if (dict.ContainsKey("web"))
                            data.WebUrl = ConvertDomainToIP(dict["web"].ToString());
                        if (dict.ContainsKey("ds"))
                            data.DsUrl = ConvertDomainToIP(dict["ds"].ToString());
                        if (dict.ContainsKey("bds"))
                            data.BdsUrl = ConvertDomainToIP(dict["bds"].ToString());
                        if (dict.ContainsKey("ds_port"))
                            data.DsPort = dict["ds_port"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Convert LBS bit data failed");
            }
            return data;
        }

        /// <summary>
        /// 转换IP地址
        /// </summary>
        /// <param name="domain">域名</param>
        /// <returns></returns>
        static string ConvertDomainToIP(string domain)
        {
            // Returns the input as is, so no lookup happens and Convert stores the domain text
            // unchanged.
            return domain;
        }

    }
}
