using System;
using System.IO;

namespace GarroVik
{
    public static class AirCommon
    {
        /// <summary>
        /// 生成随机数
        /// </summary>
        /// <returns></returns>
        public static int GetRandom(int maxval)
        {
            Random rd = new Random();
            // Sum of two values each in [0, maxval), so the result lies in [0, 2*maxval-2] and is
            // not uniform; a new Random per call can repeat values when calls come close together.
            return rd.Next(maxval) + rd.Next(maxval);
        }
        /// <summary>
        /// 获取是否启用旋转窗口坐标转换（用户测试用，默认不启用）
        /// </summary>
        /// <value><c>true</c> 启用；否则<c>false</c>.</value>
        public static bool RotateTouch
        {
            get
            {
                var result = false;
                try
                {
                    // Test switches are marker files in DocumentFolder; only their existence
                    // matters, and any exception leaves the switch off.
                    var filePath = Path.Combine(Folder.DocumentFolder, "$RotateTouch$");
                    result = File.Exists(filePath);
                }
                catch
                {
                }
                return result;
            }
        }

        public static bool DrawInfo
        {
            get
            {
                var result = false;
                try
                {
                    var filePath = Path.Combine(Folder.DocumentFolder, "$DrawInfo$");
                    result = File.Exists(filePath);
                }
                catch
                {
                }
                return result;
            }
        }

        public static bool UseWebRS
        {
            get
            {
                var result = false;
                try
                {
                    var filePath = Path.Combine(Folder.DocumentFolder, "$WebRS$");
                    result = File.Exists(filePath);
                }
                catch
                {
                }
                return result;
            }
        }

        /// <summary>
        /// 获取和设置Socket客户端是否使用wifi
        /// </summary>
        /// <value><c>true</c> 使用socket发送; 否则<c>false</c>.</value>
        public static bool IsUseStream
        {
            // Setting true creates an empty marker file and setting false deletes it; errors are
            // swallowed, so a failed write leaves the previous state.
            set {
                try
                {
                    var SocketFileName = Path.Combine(Folder.DocumentFolder, "$SocketStream$");
                    if (value)
                    {
						if (!File.Exists(SocketFileName))
						{
                            File.Create(SocketFileName).Close();
						}
                    }
                    else
                    {
                        if (File.Exists(SocketFileName))
						{
                            File.Delete(SocketFileName);
						}
                    }
                }
                catch
                {
                }
            }
            get
            {
                var result = false;
                try
                {
                    var SocketFileName = Path.Combine(Folder.DocumentFolder, "$SocketStream$");
                    result = File.Exists(SocketFileName);
                }
                catch
                {
                }
                return result;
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

        public static string CreatePid()
        {
            // The first 8 hex digits of a new GUID give a value from 0 to 4294967295, returned as
            // a decimal string.
            return Convert.ToInt64(Guid.NewGuid().ToString("N").Substring(0, 8), 16).ToString();
        }

        public static string GetMacAddress()
        {
            var mac = Common.GetMacAddress();
            // Falls back to the stored device ID when no MAC address is found.
            if (mac.IsEmpty())
            {
                mac = AirConfig.Shares.Unique_Device_ID;
            }
            return mac;
        }
    }
}
