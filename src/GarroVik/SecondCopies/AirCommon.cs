/*
 * Groups shared helpers: a flag stored as whether a marker file exists in the document folder,
 * getters that pass two keys and a key string through from Common, a random numeric id generator,
 * and a device identifier with a fallback.
 */
using System;

namespace GarroVik
{
    public static class AirCommon
    {
        /// <summary>
        /// Only whether the file exists matters; its contents are never read. Any exception while
        /// reading yields false, and any exception while writing is swallowed, so a failed set
        /// leaves the flag as it was without notice.
        /// </summary>
        public static bool IsUseStream
        {
            get
            {
                bool result = false;
                try
                {
                    string path = System.IO.Path.Combine(Folder.DocumentFolder, "usestream.dll");
                    result = System.IO.File.Exists(path);
                }
                catch { }
                return result;
            }
            set
            {
                try
                {
                    string path = System.IO.Path.Combine(Folder.DocumentFolder, "usestream.dll");
                    if (value)
                    {
                        if (!System.IO.File.Exists(path))
                        {
                            // Close releases the stream that Create returns, so the empty file is
                            // not left open.
                            System.IO.File.Create(path).Close();
                        }
                    }
                    else
                    {
                        if (System.IO.File.Exists(path))
                        {
                            System.IO.File.Delete(path);
                        }
                    }
                }
                catch { }
            }
        }

        public static byte[] Get_Business_Key
        {
            get
            {
                return Common.Get_Business_Key;
            }
        }

        public static byte[] Get_Personal_Key
        {
            get
            {
                return Common.Get_Personal_Key;
            }
        }

        public static string RgbKeyString
        {
            get
            {
                return Common.BusinessRgbKeyString;
            }
        }

        /// <summary>
        /// Parses the first 8 hex digits of a new GUID as base 16, so the result is a decimal
        /// string from 0 to 4294967295. For example, the prefix "000000ff" gives "255".
        /// </summary>
        public static string CreatePid()
        {
            return Convert.ToInt64(Guid.NewGuid().ToString("N").Substring(0, 8), 16).ToString();
        }

        public static string GetMacAddress()
        {
            string mac = Common.GetMacAddress();
            // When Common yields no MAC address, the configured device id is returned instead.
            if (mac.IsEmpty())
            {
                mac = AirConfig.ShareInstance.Unique_Device_ID;
            }
            return mac;
        }
    }
}
