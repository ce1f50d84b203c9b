/*
 * Turns a server JSON response into the addresses this client connects to, reading one of two key
 * layouts chosen by isSos. The usual layout copies code, msg and four address fields straight
 * across. The SOS layout takes a web address and a combined address, strips its scheme and splits
 * it into host and port. Absent keys leave the fields as empty strings.
 */
using System;

namespace GarroVik
{
    public class AirLBSBitData
    {
        public string Code = string.Empty;
        public string Msg = string.Empty;
        public string DsUrl = string.Empty;
        public string DsPort = string.Empty;
        public string BdsUrl = string.Empty;
        public string WebUrl = string.Empty;
        public static AirLBSBitData Convert(JsonObject dict, bool isSos = false)
        {
            // A null dictionary gives null. An exception after creation is logged, and the partly
            // filled object is still returned.
            AirLBSBitData data = null;

            try
            {
                if (dict != null)
                {
                    data = new AirLBSBitData();
                    if (isSos)
                    {
                        if (dict.ContainsKey("https"))
                        {
                          data.WebUrl = dict["https"].ToString();
                        }
                        if (dict.ContainsKey("fhttps"))
                        {
                            data.DsUrl = dict["fhttps"].ToString();
                        }
                        if (data.DsUrl.IsNotEmpty()) 
                        {
                            string url = data.DsUrl;
                            if (url.StartsWith("http://",StringComparison.OrdinalIgnoreCase))
                            {
                                url = url.Replace("http://", "");
                            }
                            else if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) 
                            {
                                url = url.Replace("https://", "");
                            }
                            string[] urls = url.Split(':');
                            // With no colon the split yields one part, and DsUrl keeps the full
                            // value it was given, scheme included.
                            if (urls.Length > 1) 
                            {
                                data.DsUrl = urls[0];
                                data.DsPort = urls[1];
                            }
                        }
                    }
                    else
                    {
                        // In this layout the port arrives as its own dsport field rather than
                        // inside the address.
                        if (dict.ContainsKey("code"))
                        {
                            data.Code = dict["code"].ToString();
                        }

                        if (dict.ContainsKey("msg"))
                        {
                            data.Msg = dict["msg"].ToString();
                        }

                        if (dict.ContainsKey("weburl"))
                        {
                            data.WebUrl = dict["weburl"].ToString();
                        }

                        if (dict.ContainsKey("dsurl"))
                        {
                            data.DsUrl = dict["dsurl"].ToString();
                        }

                        if (dict.ContainsKey("bdsurl"))
                        {
                            data.BdsUrl = dict["bdsurl"].ToString();
                        }

                        if (dict.ContainsKey("dsport"))
                        {
                            data.DsPort = dict["dsport"].ToString();
                        }
                    }
                   
                   
                  
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex,"AirLBSBitData.Convert");
            }

            return data;
        }
    }
}
