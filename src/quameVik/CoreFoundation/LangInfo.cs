/*
 * Loads a .lang language pack of key=value lines into a dictionary with lowercased keys and looks
 * up display strings by key. The constructors first settle on a file. If the requested language
 * has no file, they fall back to zh-cn.lang and then zh-hk.lang. The language name is taken from
 * the chosen file name, and the display name comes from CultureInfo. Load raises the cancellable
 * LanguageChanging event, parses the file and then raises LanguageChanged. GetString parses the
 * file on first use if Load was never called.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using Utility = GarroVik.Utility;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// 语言包(格式:ini)
    /// </summary>
    public class LangInfo
    {
        /// <summary>
        /// 语言包名称
        /// </summary>
        private string m_strLangName;
        /// <summary>
        /// 语言包显示名称
        /// </summary>
        private string m_strLangDisplayName;
        /// <summary>
        /// 源语言包的文件
        /// </summary>
        private string m_strLangFile;
        /// <summary>
        /// 语言包内容
        /// </summary>
        private Dictionary<string, string> m_oDictLang;
        /// <summary>
        /// 语言改变中事件
        /// </summary>
        public event LanguageChangingEventHandler LanguageChanging;

        /// <summary>
        /// 语言改变事件
        /// </summary>
        public event LanguageChangedEventHandler LanguageChanged;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="LangFolder">语言包目录</param>
        /// <param name="LanguageName">语言包名称</param>
        public LangInfo(string LangFolder, string LanguageName)
        {
            m_strLangName = "";
            m_strLangDisplayName = "";
            m_strLangFile = "";

            // A null or empty name defaults to "zh-CN".
            if (string.IsNullOrEmpty(LanguageName))
            {
                LanguageName = "zh-CN";
            }
            string strFile = LanguageName + ".lang";
            // For example, "en-US" with no en-US.lang goes to zh-cn.lang. If that file is also
            // absent, the name becomes zh-hk.lang without checking that it exists, and parsing
            // then leaves the dictionary empty.
            if (!File.Exists(Path.Combine(LangFolder, strFile)))
            {//如果文件不存在，则设置为默认文件
                if (LanguageName.ToLower() == "zh-cn" || LanguageName.ToLower() == "zh-chs")
                {//简体中文
                    strFile = "zh-cn.lang";
                }
                else if (LanguageName.ToLower() == "zh-hk")
                {//繁体中文
                    strFile = "zh-hk.lang";
                }
                else
                {
                    strFile = "zh-cn.lang";
                }

                if (!File.Exists(Path.Combine(LangFolder, strFile)))
                {
                    strFile = "zh-hk.lang";
                }
            }

            m_strLangFile = Path.Combine(LangFolder, strFile);
            // The name comes from the chosen file, so a fallback reports "zh-cn" even when "en-US"
            // was requested.
            m_strLangName = Path.GetFileNameWithoutExtension(strFile);
            try
            {
                // GetCultureInfo throws for names it doesn't recognise. The catch then uses the
                // requested LanguageName as the display name.
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.GetCultureInfo(m_strLangName);
                if (ci != null)
                {
                    if (m_strLangName.ToLower() == "zh-cn")
                    {//简体中文
                        m_strLangDisplayName = "简体中文";
                    }
                    else if (m_strLangName.ToLower() == "zh-tw")
                    {//繁体中文
                        m_strLangDisplayName = "繁體中文";
                    }
                    else
                    {
                        m_strLangDisplayName = ci.NativeName;
                    }
                }
            }
            catch (Exception ex)
            {
                // The culture name is appended after a NUL separator in the logged text.
                Utility.LogException(ex.ToString() + "\0" + m_strLangName, "LagInfo()");
                m_strLangDisplayName = LanguageName;
            }
        }

        /// <summary>
        /// 构造方法: the language of the culture, by its name (e.g. "zh-CN").
        /// </summary>
        public LangInfo(string LangFolder, System.Globalization.CultureInfo Language)
            : this(LangFolder, Language == null ? null : Language.Name)
        {
        }

        /// <summary>
        /// 构造方法: the language pack in the .lang file LangFile.
        /// </summary>
        public LangInfo(string LangFile)
            : this(Path.GetDirectoryName(LangFile), Path.GetFileNameWithoutExtension(LangFile))
        {
        }

        /// <summary>
        /// 语言名称
        /// </summary>
        public string LangName
        {
            get { return m_strLangName; }
        }

        /// <summary>
        /// 语言显示名称
        /// </summary>
        public string LangDisplayName
        {
            get { return m_strLangDisplayName; }
        }

        /// <summary>
        /// 语言文件
        /// </summary>
        public string LangFile
        {
            get { return m_strLangFile; }
        }

        /// <summary>
        /// 加载语言
        /// </summary>
        public void Load()
        {
            System.ComponentModel.CancelEventArgs e = new CancelEventArgs();
            // Handlers may set e.Cancel, which skips parsing and keeps the current dictionary.
            if (LanguageChanging != null)
            {
                LanguageChanging(e);
            }
            if (e.Cancel == false)
            {
                //读取语言包信息
                ExtractLangInfo(m_strLangFile);
                // Raised after any parse attempt, whether or not it succeeded, because the result
                // of ExtractLangInfo is ignored. Handlers receive the file path.
                if (LanguageChanged != null)
                {
                    LanguageChanged(this.LangFile);
                }
            }
        }

        public delegate void LanguageChangedEventHandler(string LanguageFile);

        /// <summary>
        /// 语言包改变中委托
        /// </summary>
        /// <param name="e"></param>
        public delegate void LanguageChangingEventHandler(CancelEventArgs e);

        /// <summary>
        /// 根据键查找字符串
        /// </summary>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public string GetString(string strKey)
        {
            string strReturn = "";
            try
            {
                // Lazy load, so lookups work even if Load was never called.
                if (m_oDictLang == null)
                {
                    ExtractLangInfo(m_strLangFile);
                }
                // Keys are stored lowercased, so the lookup is case-insensitive. A null strKey
                // throws here and is caught, returning "".
                string strLowerKey = strKey.ToLower();
                if (m_oDictLang.ContainsKey(strLowerKey) == true)
                {
                    strReturn = m_oDictLang[strLowerKey];
                }
                else
                {
                    // A missing key falls back to its last dot-separated segment in the original
                    // case. "Menu.File.Open" returns "Open", and a key without dots returns
                    // itself.
                    string[] keys = strKey.Split('.');
                    strReturn = keys[keys.Length - 1];
                }
            }
            catch
            {
                // Any failure yields an empty string rather than an exception.
                strReturn = "";
            }
            return strReturn;
        }

        
        public bool Contains(string Key)
        {
            // Unlike GetString, this neither lowercases the key nor loads the file. A mixed-case
            // key never matches, and calling it before any load throws NullReferenceException.
            return m_oDictLang.ContainsKey(Key);
        }

        /// <summary>
        /// 从语言包提取信息
        /// </summary>
        /// <param name="strLangFile">语言包</param>
        /// <returns></returns>
        private bool ExtractLangInfo(string strLangFile)
        {
            // Wraps the two-argument overload and discards its Key output.
            return ExtractLangInfo(strLangFile, out string Key);
        }

        private bool ExtractLangInfo(string strLangFile, out string Key)
        {
            bool blnOk = false;
            Key = string.Empty;
            try
            {

                string strLine = null;
                string k = "";
                string v = "";
                int intWz = 0;

                // A fresh dictionary replaces the previous contents on every call, even when the
                // file turns out to be missing.
                m_oDictLang = new Dictionary<string, string>();
                if (File.Exists(LangFile))
                {
                    // The reader's encoding comes from Utility.CheckFileEncoding on the same file.
                    using (StreamReader sReader = new StreamReader(strLangFile, Utility.CheckFileEncoding(strLangFile)))
                    {
                        do
                        {
                            strLine = sReader.ReadLine();
                            if (strLine != null)
                            {
                                // Surrounding whitespace and embedded NUL characters are removed
                                // before the line is examined.
                                strLine = strLine.Trim().Replace("\0", "");
                                if (!string.IsNullOrEmpty(strLine))
                                {
                                    // Lines starting with ', ; or / are comments. Here continue
                                    // jumps to the do-while condition, so reading goes on with the
                                    // next line.
                                    switch (strLine[0])
                                    {
                                        case '\'': continue;
                                        case ';': continue;
                                        case '/': continue;
                                    }
                                    intWz = strLine.IndexOf("=");
                                    // Requires a non-empty key, so lines without '=' or starting
                                    // with '=' are ignored. For "Menu.Open = Open file" the key is
                                    // "menu.open" and the value is " Open file", because the value
                                    // is not trimmed.
                                    if (intWz > 0)
                                    {
                                        k = strLine.Substring(0, intWz).ToLower().Trim();
                                        v = strLine.Substring(intWz + 1);
                                        // The literal escapes \n, \r and \t all become
                                        // Environment.NewLine.
                                        v = v.Replace(@"\n", Environment.NewLine);
                                        v = v.Replace(@"\r", Environment.NewLine);
                                        v = v.Replace(@"\t", Environment.NewLine);
                                        // For duplicate keys the first definition in the file
                                        // wins.
                                        if (!m_oDictLang.ContainsKey(k))
                                        {
                                            m_oDictLang.Add(k, v);
                                        }
                                    }
                                }
                            }
                        }
                        while (strLine != null);

                    }
                    // Reports success only when the file exists and was read to the end without
                    // throwing.
                    blnOk = true;
                }
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "ExtractLangInfo()");
                blnOk = false;
            }
            return blnOk;
        }
    }
}
