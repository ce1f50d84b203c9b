/*
 * Static getters and setters for entries in the configuration INI file. Each one reads or writes a
 * single key through IniClass, always in Folder.ConfigIniFile. Language and close behaviour use
 * the "Window" section, and the login flags use "Windows". Booleans written with bool.ToString()
 * are stored as "True" or "False" and read back without regard to case. Two close settings use an
 * inverted "0"/"1" encoding, and the auto-login account and password are stored together as one
 * DES-encrypted string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroVik;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// 类功能：用于读写配置文件中相关的配置信息；如语言、登录账户信息等
    /// </summary>
    public class IniSetting
    {
        /// <summary>
        /// 获取语言标识
        /// </summary>
        /// <returns></returns>
        public static string GetLanguage()
        {
            return IniClass.GetIniSectionKey("Window", "language", Folder.ConfigIniFile, 0);
        }

        /// <summary>
        /// 设置语言标志
        /// </summary>
        /// <param name="strLangKey"></param>
        public static void SetLanguage(string strLangKey)
        {
            IniClass.SetIniSectionKey("Window", "language", strLangKey, Folder.ConfigIniFile);
        }

        public static void SetKeepPassword(bool isValue) {
            IniClass.SetIniSectionKey("Windows", "KeepPassword", isValue.ToString(), Folder.ConfigIniFile);
        }

        public static Boolean GetKeepPassword() {
            string isvalue = IniClass.GetIniSectionKey("Windows", "KeepPassword", Folder.ConfigIniFile, 0);
            // bool.ToString() writes "True", so the value is lowercased before comparing. A
            // missing key or any other text reads as false.
            if (!string.IsNullOrEmpty(isvalue) && isvalue.ToLower() == "true") {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 设置自动登录
        /// </summary>
        /// <param name="isValue"></param>
        public static void SetAutoLogin(bool isValue)
        {
            IniClass.SetIniSectionKey("Windows", "vSDEGnEZR13fAgin", isValue.ToString(), Folder.ConfigIniFile);
        }

        /// <summary>
        /// 获取自动登录
        /// </summary>
        /// <returns></returns>
        public static bool GetAutoLogin()
        {
            string isValue = IniClass.GetIniSectionKey("Windows", "vSDEGnEZR13fAgin", Folder.ConfigIniFile, 0);
            // Same rule as GetKeepPassword: only a case-insensitive "true" gives true, and
            // anything else, including a missing key, gives false.
            if (!string.IsNullOrEmpty(isValue) && isValue.ToLower() == "true")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 设置自动登录的账户及加密密码
        /// </summary>
        /// <param name="strAccount"></param>
        /// <param name="strPwd"></param>
        public static void SetAutoLoginInfo(string strAccount, string strPwd)
        {
            // Account and password are joined with the '﹁' character before encryption, and
            // GetAutoLoginInfo splits on the same character. An account or password that contains
            // it would split into extra list elements.
            string strValue = Utility.EncryptDES(string.Format("{0}﹁{1}", strAccount, strPwd), "<DES_KEY_PLACEHOLDER>", "<DES_IV>");
            IniClass.SetIniSectionKey("Windows", "vSBKdaDcRuCkB", strValue, Folder.ConfigIniFile);
        }

        /// <summary>
        /// 获取自动登录信息
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAutoLoginInfo()
        {
            List<string> lst = new List<string>();
            string strInfo = Utility.DecryptDES(IniClass.GetIniSectionKey("Windows", "vSBKdaDcRuCkB", Folder.ConfigIniFile, 0), "<DES_KEY_PLACEHOLDER>", "<DES_IV>");
            // If nothing decrypts, the result is an empty list. Otherwise it is normally [account,
            // password].
            if (!string.IsNullOrEmpty(strInfo))
            {
                lst = strInfo.Split('﹁').ToList();
            }
            return lst;
        }

        /// <summary>
        /// 获取挂机掉线的值
        /// </summary>
        /// <returns></returns>
        public static bool GetHangUpTheDrops()
        {
            string isValue = IniClass.GetIniSectionKey("Windows", "KpFoaJMiSINGUp", Folder.ConfigIniFile, 0);
            // Defaults to true: only an explicit "false" (any case) disables it, so a missing key
            // counts as enabled.
            if (!string.IsNullOrEmpty(isValue) && isValue.ToLower() == "false")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 设置挂机掉线的值
        /// </summary>
        /// <param name="ischecked"></param>
        public static void SetHangUpTheDrops(bool ischecked)
        { 
            IniClass.SetIniSectionKey("Windows", "KpFoaJMiSINGUp", ischecked.ToString(), Folder.ConfigIniFile);
        }

        public static bool GetRememberOnClose() {
            // Inverted encoding: "0" means remember and "1" means don't. A missing or empty key
            // reads as false.
            return string.Compare(IniClass.GetIniSectionKey("Window", "UByykHorNJOZF", Folder.ConfigIniFile,0), "0", true)==0;
        }

        public static void SetRememberOnClose(bool rememberOnClose) {
            IniClass.SetIniSectionKey("Window", "UByykHorNJOZF",rememberOnClose?"0":"1",Folder.ConfigIniFile);
        }

        public static bool GetMinizedOnClose() {
            // Here only "1" gives false, so a missing key reads as true. The setter writes "0" for
            // true.
            return IniClass.GetIniSectionKey("Window", "MinimizedOnClose", Folder.ConfigIniFile, 0) != "1";
        }

        public static void SetMinizedOnClose(bool minizedOnClose) {
            IniClass.SetIniSectionKey("Window", "MinimizedOnClose", minizedOnClose? "0":"1", Folder.ConfigIniFile);
        }
    }

}
