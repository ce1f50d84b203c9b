/*
 * Maps a server JSON response onto the socket and web addresses this client uses, with isSOS
 * choosing between two key layouts. The SOS layout supplies only ws, wss and https entries. The
 * usual layout adds code, msg and separate backup socket addresses. After either layout, an empty
 * backup address falls back to its primary, so in SOS mode the backups equal the primaries.
 */
using System;
using System.Text;

namespace GarroVik
{
	public class AirLBSData
	{
		public string Code = string.Empty;
		public string Msg = string.Empty;
		public string WebUrl = string.Empty;
		public string WssUrl = string.Empty;
		public string WsUrl = string.Empty;
		public string RealDataUrl = string.Empty;
        public string Ws_Back_Url = string.Empty;
        public string Wss_Back_Url = string.Empty;
        public static AirLBSData Convert(JsonObject dict,bool isSOS = false)
		{
            // Null input gives null. An exception is logged and whatever was filled in so far is
            // returned.
            AirLBSData data = null;

			try
			{
				if (dict != null)
				{
					data = new AirLBSData();

                    if (isSOS)
                    {
                        if (dict.ContainsKey("ws"))
                        {
                            data.WsUrl = dict.GetString("ws"); ;
                        }
                        if (dict.ContainsKey("wss"))
                        {
                            data.WssUrl = dict.GetString("wss"); ;
                        }

                        if (dict.ContainsKey("https"))
                        {
                            data.WebUrl = dict.GetString("https");
                        }

                    }
                    else
                    {
                        // Missing keys keep the empty-string defaults set on the fields.
                        if (dict.ContainsKey("code"))
                        {
                            data.Code = dict.GetString("code"); ;
                        }

                        if (dict.ContainsKey("msg"))
                        {
                            data.Msg = dict.GetString("msg"); ;
                        }

                        if (dict.ContainsKey("weburl"))
                        {
                            data.WebUrl = dict.GetString("weburl");
                        }

                        if (dict.ContainsKey("wssurl"))
                        {
                            data.WssUrl = dict.GetString("wssurl"); ;
                        }

                        if (dict.ContainsKey("wsurl"))
                        {
                            data.WsUrl = dict.GetString("wsurl"); ;
                        }

                        if (dict.ContainsKey("wsurl_bak"))
                        {
                            data.Ws_Back_Url = dict.GetString("wsurl_bak");
                        }


                        if (dict.ContainsKey("wssurl_bak"))
                        {
                            data.Wss_Back_Url = dict.GetString("wssurl_bak");
                        }
                    }

                    if (data.Ws_Back_Url.IsEmpty())
                    {
                        data.Ws_Back_Url = data.WsUrl;
                    }

                    if (data.Wss_Back_Url.IsEmpty())
                    {
                        data.Wss_Back_Url = data.WssUrl;
                    }
                }
            }
			catch (Exception ex)
			{
                Log.Warning(ex,"AirLBSData.Convert");
			}

			return data;
		}
	}
}
