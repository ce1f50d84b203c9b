/*
 * Reads and writes typed settings in INI files through IniClass, converting between stored text
 * and .NET values. Each overload chain turns enum section and key names into strings and adds a
 * file path, defaulting to the Setting section and the main config file, before reaching the one
 * method that does the work. The device helpers use a separate per-device file, with the device
 * MAC as the section name. SetValue writes a CGSize as "width,height", which the matching GetValue
 * branch splits on commas to read it back.
 */
using System.Collections.Generic;
using CoreGraphics;
using System.IO;
using System;
using quameVik.CoreFoundation;

namespace quameVik.CoreModule
{
    public class IniHelper
    {

        //配置项
        private static string _IniPath = Folder.ConfigIniFile;
        //设备文件
        private static string _DeviceIniFile = string.Empty;
        //程序包文件Android程序包信息
        private static string _ProgramIniFile = string.Empty;

        /// <summary>
        /// Field initializers run before this body, so _IniPath is already set when these two paths
        /// are built.
        /// </summary>
        static IniHelper()
        {
            _DeviceIniFile = Path.Combine(Folder.DocumentFolder, "quameVikDeviceSetting_IOS.ini");
            _ProgramIniFile = Path.Combine(Folder.AppFolder, "Android.ini");
        }

        #region Static files

        public static string DeviceIniFile
        {
            get { return _DeviceIniFile; }
        }

        public static string ProgramIniFile
        {
            get { return _ProgramIniFile; }
        }

        #endregion


        #region read from ini

        /// <summary>
        /// Setting域对应的读取ini配置项
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T GetValue<T>(SettingKey key, T defaultValue)
        {
            return GetValue<T>(SessionKey.Setting, key, defaultValue);
        }
        public static T GetValue<T>(SessionKey session, SettingKey key, T defaultValue)
        {
            return GetValue<T>(session, key, defaultValue, _IniPath);
        }
        public static T GetValue<T>(SessionKey session, SettingKey key, T defaultValue, string iniPath)
        {
            return GetValue<T>(session.ToString(), key.ToString(), defaultValue, iniPath);
        }
        public static T GetValue<T>(string strSession, string strKey, T defaultValue, string iniPath)
        {
            return GetValue<T>(strSession, strKey, defaultValue, iniPath, 0);
        }
        /// <summary>
        /// Chooses a conversion by typeof(T). An empty stored value, or a DateTime or CGSize that
        /// cannot be parsed, leaves temp null, so the final ChangeType is skipped and defaultValue
        /// is returned. A null string default also leaves temp null and yields null.
        /// </summary>
        public static T GetValue<T>(string strSession, string strKey, T defaultValue, string iniPath, int lenValue)
        {
            T kResult = defaultValue;
            object temp = null;
            string valueS = IniClass.GetIniSectionKey(strSession, strKey, iniPath, lenValue);
            Type type = typeof(T);
            //字段类型为string可以为null
            if (type == typeof(string))
            {
                temp = string.IsNullOrEmpty(valueS) ? Convert.ChangeType(defaultValue, type) : (object)valueS;
            }
            else if (type == typeof(bool))
            {
                // Only a case-insensitive match of "True" gives true. Any other non-empty text,
                // such as "yes" or "1", gives false rather than the default.
                temp = string.IsNullOrEmpty(valueS) ? Convert.ChangeType(defaultValue, type) : (object)(string.Compare(valueS, true.ToString(), StringComparison.OrdinalIgnoreCase) == 0);
            }
            else if (type == typeof(DateTime))
            {
                DateTime date = DateTime.MinValue;
                // Unlike most other branches, empty or unparsable text leaves temp null and the
                // default is returned.
                if (DateTime.TryParse(valueS, out date))
                {
                    temp = date;
                }
            }
            else if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                temp = string.IsNullOrEmpty(valueS) ? Convert.ChangeType(defaultValue, type) : (object)Common.GetDigit(valueS);
            }
            else if (type == typeof(CGSize))
            {
                // Needs exactly two comma-separated parts, as SetValue writes them. "800,600"
                // gives CGSize(800, 600), while "800" or "1,2,3" fall back to the default.
                string [] sz = valueS.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (sz.Length == 2)
                {
                    temp = new CGSize(Common.GetInteger(sz[0]), Common.GetInteger(sz[1]));
                }                
            }
            else
            {
                // All remaining types, such as int or long, go through Common.GetLong and are then
                // converted to T below.
                temp = string.IsNullOrEmpty(valueS) ? Convert.ChangeType(defaultValue, type) : (object)Common.GetLong(valueS);
            }
            if (temp != null)
            {
                kResult = (T)Convert.ChangeType(temp, type);
            }
            return kResult;
        }
        #endregion

        #region write to ini
        /// <summary>
        /// Setting域对应的写入ini配置项
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetValue(SettingKey key, object value)
        {
            SetValue(SessionKey.Setting, key, value);
        }
        public static void SetValue(SessionKey session, SettingKey key, object value)
        {
            SetValue(session, key, value, _IniPath);
        }
        public static void SetValue(SessionKey session, SettingKey key, object value, string iniPath)
        {
            SetValue(session.ToString(), key.ToString(), value, iniPath);
        }
        /// <summary>
        /// A null value is stored as an empty string, which GetValue treats as missing and answers
        /// with its default.
        /// </summary>
        public static void SetValue(string strSession, string strKey, object value, string iniPath)
        {
            string szValue = string.Empty;
            if (value != null)
            {
                if (value is CGSize)
                {
                    CGSize size = (CGSize)value;
                    szValue = string.Format("{0},{1}", size.Width, size.Height);
                }
                else
                {
                    szValue = value.ToString();
                }
            }
            IniClass.SetIniSectionKey(strSession, strKey, szValue, iniPath);
        }
        #endregion

        #region other
        /// <summary>
        /// Splits on commas and semicolons and drops empty pieces before trimming, so
        /// whitespace-only pieces become empty strings when isTrimEmpty is true: "a, ;b" gives "a",
        /// "", "b". Null or empty input gives an empty list.
        /// </summary>
        public static List<string> GetValueAsArray(string strValue, bool isTrimEmpty)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(strValue) == false)
            {
                foreach (var x in strValue.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    result.Add(isTrimEmpty ? x.Trim():x);
                }
            }
            return result;
        }
        #endregion

        #region iOS蓝牙配置文件

        /// <summary>
        /// In the per-device file each device MAC is a section and the setting key is the entry
        /// name.
        /// </summary>
        public static bool GetValueFormDevice(string deviceMac, SettingKey key, bool defaultValue = false)
        {
            return GetValue<bool>(deviceMac, key.ToString(), defaultValue, _DeviceIniFile);
        }
        public static void SetValueToDevice(string deviceMac, SettingKey key, object value)
        {
            SetValue(deviceMac, key.ToString(), value, _DeviceIniFile);
        }

        #endregion
    }
}
