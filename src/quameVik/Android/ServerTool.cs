using System;
using System.IO;
using System.Net;
using System.Text;
using GarroVik;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    /// <summary>
    /// Requests to the product's servers: the data goes as JSON, DES-encrypted with the caller's
    /// key the way the program encrypts its server data (AirHelper.GetEncryptString), and the
    /// reply is decrypted the same way and read as a ServerArgs. The servers' addresses are the
    /// product's and not reachable from here; every failure is reported through LogCallbck and
    /// gives null, which the callers check.
    /// </summary>
    public static class ServerTool
    {
        /// <summary>
        /// A line for the server log and the log file to write it to ("" for the default one).
        /// </summary>
        public static event Action<string, string> LogCallbck;

        /// <summary>
        /// POSTs data to url and reads the reply; timeout is in seconds. version names the
        /// server's envelope; the key is used the same way for every version.
        /// </summary>
        public static ServerArgs<T> GetDataFromServer<T>(string url, object data, int timeout, byte[] key, DesVersion version)
        {
            try
            {
                string body = AirHelper.GetEncryptString(MyJson.ConvertToJsonString(data), key);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Timeout = timeout * 1000;
                request.ReadWriteTimeout = timeout * 1000;
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                string reply;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    reply = reader.ReadToEnd();
                }
                return MyJson.DeserializeFromJsonString<ServerArgs<T>>(AirHelper.GetDecryptString(reply, key));
            }
            catch (Exception ex)
            {
                LogCallbck?.Invoke(string.Format("GetDataFromServer {0} ({1}): {2}", url, version, ex.Message), string.Empty);
                return null;
            }
        }
    }
}
