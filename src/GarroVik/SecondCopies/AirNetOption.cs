/*
 * Holds a device's network address and ports and builds them from a JSON object. Fields missing
 * from the JSON keep their defaults: FilePort is 8765, IPAddress is empty and the rest are zero or
 * false.
 */
using System;
using System.Text;

namespace GarroVik
{
    public class AirNetOption
    {
        public string IPAddress = string.Empty;
        public int Port;
        public int FilePort = 8765;
        public int SocketPort;
        public int SSLPort;
        public bool UseWiFi;

        public bool IsLocal
        {
            get
            {
                return !IsEmpty && IPAddress.IndexOf("127.0.0.1") >= 0;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return IPAddress.IsEmpty();
            }
        }

        public override string ToString()
        {
            // Only IP and Port are shown; the other ports are left out.
            return string.Format("IP={0},Port={1}", IPAddress, Port);
        }

        public static AirNetOption Convert(JsonObject dict)
        {
            AirNetOption result = null;
            try
            {
                // A null dictionary gives null rather than an empty option.
                if (dict == null) return result;
                result = new AirNetOption();

                if (dict.ContainsKey("ip"))
                {
                    result.IPAddress = dict.GetString("ip");
                }
                if (dict.ContainsKey("file_port"))
                {
                    result.FilePort = dict.GetInt("file_port");
                }
                if (dict.ContainsKey("port"))
                {
                    result.Port = dict.GetInt("port");
                }
                if (dict.ContainsKey("socket_port"))
                {
                    result.SocketPort = dict.GetInt("socket_port");
                }
                if (dict.ContainsKey("ssl_port"))
                {
                    result.SSLPort = dict.GetInt("ssl_port");
                }
                if (dict.ContainsKey("usewifi"))
                {
                    result.UseWiFi = dict.GetBool("usewifi");
                }
            }
            catch (Exception err)
            {
                // If a read throws, the object built so far is still returned with the fields read
                // before the failure.
                Log.Warning(err, "AirNetOption.Convert");
            }
            return result;
        }
    }
}
