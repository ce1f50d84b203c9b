/*
 * Holds server connection settings read from a JSON object: an address, several ports and a Wi-Fi
 * flag. Keys missing from the object leave the defaults, which are an empty address, ports of 0
 * and FilePort 8765.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// 服务器的相关设置
    /// </summary>
    public class AirNetOption
    {
        #region properties
        public string IPAddress = string.Empty;
        public int Port;
        public int WsPort;
        /// <summary>
        /// SocketPort is another name for WsPort; writing either one changes both.
        /// </summary>
        public int SocketPort { get => WsPort; set => WsPort = value; }
        public int SslPort;
        public int FilePort = 8765;
        /// <summary>
        /// Convert does not read WssPort, so it keeps 0 unless set elsewhere.
        /// </summary>
        public int WssPort;

        bool useWiFi = false;
        public bool UseWiFi
        {
            get => useWiFi;
            set => useWiFi = value;
        }
        public bool IsLocal => !IPAddress.IsEmpty() && IPAddress.IndexOf("127.0.0.1") >= 0;
        public bool IsEmpty => IPAddress.IsEmpty();
        #endregion

        public override string ToString()
        {
            // Shows the plain Port, not the websocket or SSL port.
            return $"{IPAddress}:{Port}";
        }

        public static AirNetOption Convert(JsonObject dict)
        {
            // Returns null for a null dict; on an exception, logs a warning and returns the fields
            // read before it.
            AirNetOption option = null;
            try
            {
                if (dict != null)
                {
                    option = new AirNetOption();
                    if (dict.ContainsKey("ip"))
                    {
                        option.IPAddress = dict.GetString("ip");
                    }
                    if (dict.ContainsKey("file_port"))
                    {
                        option.FilePort = dict.GetInt("file_port");
                    }
                    if (dict.ContainsKey("port"))
                    {
                        option.Port = dict.GetInt("port");
                    }
                    if (dict.ContainsKey("ws_port"))
                    {
                        option.WsPort = dict.GetInt("ws_port");
                    }
                    if (dict.ContainsKey("ssl_port"))
                    {
                        option.SslPort = dict.GetInt("ssl_port");
                    }
                    if (dict.ContainsKey("use_wifi"))
                    {
                        option.UseWiFi = dict.GetBool("use_wifi");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Convert net option failed");
            }
            return option;
        }
    }
}
