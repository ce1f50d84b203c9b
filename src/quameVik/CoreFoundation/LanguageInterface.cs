/*
 * Holds the current language's string table and returns translated strings by key, with a lazily
 * created process-wide instance. Instance builds the object once, under a lock, from
 * Folder.LangFolder and either the given culture or the default language name. Lookups go to the
 * current LangInfo and turn any exception into an empty string or false. Switching goes through
 * LoadLang, which raises a cancellable DisplayLanguageChanging before replacing the LangInfo and
 * DisplayLanguageChanged after it. The Languages list, built once from the *.lang files, also
 * reports changes through its LangInfo entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// 语言接口
    /// </summary>
    public partial class LanguageInterface
    {
        /// <summary>
        /// 加载语言
        /// </summary>
        /// <param name="Language">语言</param>
        public LanguageInterface(string LangFolder, CultureInfo Language)
        {
            // The formatted path is kept for later LoadLang and getLangs calls, while LangInfo
            // here receives the folder argument as given.
            m_LangFolder = Folder.PathFormat(LangFolder);
            m_CurLangInfo = new LangInfo(LangFolder, Language);
        }

        /// <summary>
        /// 加载语言: the language the application is set to (Folder.LangName).
        /// </summary>
        public LanguageInterface(string LangFolder)
            : this(LangFolder, Folder.LangName)
        {
        }

        /// <summary>
        /// 加载语言
        /// </summary>
        /// <param name="LanguageName">语言名称</param>
        public LanguageInterface(string LangFolder, string LanguageName)
        {
            m_LangFolder = Folder.PathFormat(LangFolder);
            m_CurLangInfo = new LangInfo(LangFolder, LanguageName);
        }
        /// <summary>
        /// 当前语言
        /// </summary>
        public LangInfo CurrentLanguage
        {
            get { return m_CurLangInfo; }
        }
        /// <summary>
        /// 所有支持的语言
        /// </summary>
        public ReadOnlyCollection<LangInfo> Languages
        {
            // Scans the folder on the first read and reuses the cached list afterwards; see
            // getLangs.
            get { return getLangs(m_LangFolder); }
        }

        /// <summary>
        /// 显示语言将更改
        /// </summary>
        public event EventHandler<CancelEventArgs> DisplayLanguageChanging;
        /// <summary>
        /// 显示语言已更改
        /// </summary>
        public event EventHandler DisplayLanguageChanged;
        #region Instance
        /// <summary>
        /// 获取实例
        /// </summary>
        /// <returns></returns>
        public static LanguageInterface Instance()
        {
            return Instance(null);
        }

        /// <summary>
        /// 获取实例
        /// </summary>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public static LanguageInterface Instance(CultureInfo cultureInfo)
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from creating two instances.
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                        if (cultureInfo == null)
                            _instance = new LanguageInterface(Folder.LangFolder);
                        else
                            _instance = new LanguageInterface(Folder.LangFolder, cultureInfo);
                    
                }
            }
            return _instance;
        }
        #endregion

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="sKey">关键字</param>
        /// <returns></returns>
        public string GetString(string sKey)
        {
            try
            {
                // Any exception from the lookup yields an empty string, so callers cannot tell a
                // failure from an empty translation.
                return m_CurLangInfo.GetString(sKey);
            }
            catch { return ""; }
        }
        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="sKey">关键字</param>
        /// <returns></returns>
        public string GetStringTrim(string sKey)
        {
            try
            {
                // A null from GetString makes Trim throw, and the catch turns that into an empty
                // string as well.
                return m_CurLangInfo.GetString(sKey).Trim();
            }
            catch { return ""; }
        }
        /// <summary>
        /// 是否包含关键字
        /// </summary>
        /// <param name="sKey">关键字</param>
        /// <returns></returns>
        public bool Contains(string sKey)
        {
            try
            {
                return m_CurLangInfo.Contains(sKey);
            }
            catch { return false; }
        }

        /// <summary>
        /// 加载语言
        /// </summary>
        /// <param name="Language">语言</param>
        public void LoadLang(CultureInfo Language)
        {
            CancelEventArgs e = new CancelEventArgs(false);
            // Handlers get Cancel = false and can set it to true to keep the current language, in
            // which case neither the LangInfo nor DisplayLanguageChanged is touched.
            if (DisplayLanguageChanging != null) DisplayLanguageChanging(this, e);
            if (!e.Cancel)
            {
                m_CurLangInfo = new LangInfo(m_LangFolder, Language);
                if (DisplayLanguageChanged != null) DisplayLanguageChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// 加载语言
        /// </summary>
        /// <param name="LanguageName">语言名称</param>
        public void LoadLang(string LanguageName)
        {
            CancelEventArgs e = new CancelEventArgs(false);
            if (DisplayLanguageChanging != null) DisplayLanguageChanging(this, e);
            if (!e.Cancel)
            {
                m_CurLangInfo = new LangInfo(m_LangFolder, LanguageName);
                if (DisplayLanguageChanged != null) DisplayLanguageChanged(this, EventArgs.Empty);
            }

        }

        private static LanguageInterface _instance = null;
        private static object _instanceLock = new object();

        //支持语言列表
        private List<LangInfo> m_lstLangList = new List<LangInfo>();

        private ReadOnlyCollection<LangInfo> getLangs(string m_langfolder)
        {
            // The scan runs only while the cache is empty; a folder with no .lang files leaves it
            // empty, so every read scans the folder again.
            if (m_lstLangList.Count <= 0)
            {
                List<string> LangFiles = new List<string>();
                foreach (string file in Directory.GetFiles(m_langfolder, "*.lang"))
                {
                    LangFiles.Add(file);
                }
                // Sorting full paths from one folder orders by file name, e.g. de.lang before
                // en.lang.
                LangFiles.Sort();

                //取到当前语言名称
                string curLangName = m_CurLangInfo == null ? string.Empty : m_CurLangInfo.LangName.ToLower();

                foreach (string filename in LangFiles)
                {
                    LangInfo li = null;
                    string langname = Path.GetFileNameWithoutExtension(filename).ToLower();
                    // Names are compared in lowercase, so a file EN.lang matches a current
                    // language named "en" and reuses the loaded LangInfo instead of reading the
                    // file again.
                    if (curLangName == langname.ToLower())
                    {
                        li = m_CurLangInfo;
                    }
                    else
                    {
                        li = new LangInfo(filename);
                    }
                    // Every listed LangInfo, the current one included, gets this handler, so a
                    // change raised by any entry replaces the current language.
                    li.LanguageChanged += new LangInfo.LanguageChangedEventHandler(LangInfo_LanguageChanged);
                    m_lstLangList.Add(li);
                }
            }
            return new ReadOnlyCollection<LangInfo>(m_lstLangList);
        }

        private void LangInfo_LanguageChanged(string newlanguage)
        {
            // Builds a fresh LangInfo from the string the event passes and raises
            // DisplayLanguageChanged; unlike LoadLang, no DisplayLanguageChanging is raised, so
            // this switch cannot be cancelled.
            m_CurLangInfo = new LangInfo(newlanguage);
            if (DisplayLanguageChanged != null) DisplayLanguageChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// 语言文件夹
        /// </summary>
        string m_LangFolder = "";
        /// <summary>
        /// 当前语言
        /// </summary>
        LangInfo m_CurLangInfo;
    }
}
