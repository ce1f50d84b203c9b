/*
 * Parses a location-service reply into websocket and web addresses, for either an SOS reply or a
 * normal one. Both shapes end by filling empty backup URLs from the primary ws and wss values. A
 * caller can therefore fall back to Ws_Back_Url or Wss_Back_Url without first checking them for
 * emptiness. IsEmpty reports a reply that has neither websocket address.
 */
using System;
using System.Text;
using Foundation;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// LBS数据模型
    /// </summary>
    public class AirLBSData
    {
        public string Code, Msg;
        public string WebUrl;
        public string WssUrl;
        public string WsUrl;
        public string RealDataUrl;
        public string Ws_Back_Url;
        public string Wss_Back_Url;

        /// <summary>
        /// True only when both wss and ws are empty; WebUrl and the backups play no part.
        /// </summary>
        public bool IsEmpty => WssUrl.IsEmpty() && WsUrl.IsEmpty();

        public AirLBSData()
        {
            Code = string.Empty;
            Msg = string.Empty;
            WebUrl = string.Empty;
            WssUrl = string.Empty;
            WsUrl = string.Empty;
            RealDataUrl = string.Empty;
            Ws_Back_Url = string.Empty;
            Wss_Back_Url = string.Empty;
        }

        /// <summary>
        /// Returns null for a null dict; after an exception a warning is logged and the object read
        /// so far is returned, possibly without the backup fallback applied.
        /// </summary>
        public static AirLBSData Convert(JsonObject dict, bool isSOS = false)
        {
            AirLBSData LBSData = null;
            try
            {
                if (dict != null)
                {
                    LBSData = new AirLBSData();
                    // The SOS shape reads no code, msg or backup keys, so its backups always come
                    // from the fallback below.
                    if (isSOS) //返回的是SOS的信息
                    {
                        if (dict.ContainsKey("ws"))
                            LBSData.WsUrl = dict.GetString("ws");
                        if (dict.ContainsKey("wss"))
                            LBSData.WssUrl = dict.GetString("wss");
                        if (dict.ContainsKey("web_url"))
                            LBSData.WebUrl = dict.GetString("web_url");
                    }
                    else
                    {
                        if (dict.ContainsKey("code"))
                            LBSData.Code = dict.GetString("code");
                        if (dict.ContainsKey("msg"))
                            LBSData.Msg = dict.GetString("msg");
                        if (dict.ContainsKey("web_url"))
                            LBSData.WebUrl = dict.GetString("web_url");
                        if (dict.ContainsKey("wss"))
                            LBSData.WssUrl = dict.GetString("wss");
                        if (dict.ContainsKey("ws"))
                            LBSData.WsUrl = dict.GetString("ws");
                        // The "wss_back" key is stored in Wss_Back_Url and "ws_back" in
                        // Ws_Back_Url, so each backup field holds its own scheme's value.
                        if (dict.ContainsKey("wss_back"))
                            LBSData.Wss_Back_Url = dict.GetString("wss_back");
                        if (dict.ContainsKey("ws_back"))
                            LBSData.Ws_Back_Url = dict.GetString("ws_back");
                    }

                    // Runs for both shapes: with "ws":"a" and no "ws_back", Ws_Back_Url becomes
                    // "a"; if ws is also absent, both stay empty.
                    if (LBSData.Ws_Back_Url.IsEmpty())
                        LBSData.Ws_Back_Url = LBSData.WsUrl;
                    if (LBSData.Wss_Back_Url.IsEmpty())
                        LBSData.Wss_Back_Url = LBSData.WssUrl;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Convert LBS data failed");
            }
            return LBSData;
        }

    }
}
