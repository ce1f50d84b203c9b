/*
 * Resolves the bundle, document, application-support, temp, cache and log paths the program uses
 * on macOS, from the main NSBundle and the user-domain search directories, and creates folders
 * when asked. The static constructor reads the bundle name to choose a RunType. It then calls Init
 * to fill the path fields and CheckFolder to create the temp, document, exception and log folders.
 * Most properties below append a fixed name to DocumentFolder, CacheFolder or TempFolder, so they
 * reflect whatever Init last set. The backup-folder and helper-file properties cache their first
 * result in a field, and a later Init does not clear those fields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Foundation;
using System.Globalization;
using GarroVik;


namespace quameVik.CoreFoundation
{
    public static class Folder
    {
        #region -- Fields --

        /// <summary>
        /// Bundle root, taken from ResourcePath with "Contents/Resources" removed plus a separator.
        /// It is set only in the static constructor, so every AppFolder-based path stays fixed for
        /// the process.
        /// </summary>
        static string _AppFolder;

        // appdata directory
        static string _LangDir;
        /// <summary>
        /// Equal to _ApplicationDataDirCommon after Init; it is the base for the Data, Logs,
        /// Exception, LogTest and FlashLog folders and for the non-system Temp fallback.
        /// </summary>
        static string _ApplicationDataDir;

        static string _ApplicationDataDirCommon;

        // documents目录
        static string _DocumentDir;
        /// <summary>
        /// Init sets _DocumentEx, _DocumentDirCommon and _UserDocumentDir to the same
        /// Documents/&lt;AppName&gt;/ path. DocumentFolderEx copies _DocumentEx back into
        /// _DocumentDir when _DocumentDir is empty and IsNewApp is true.
        /// </summary>
        static string _DocumentEx;
        static string _DocumentDirCommon;
        static string _UserDocumentDir;

        // 缓存的iTunes Documents目录
        static string _iTunesMobileApplications;

        // Cache 目录 
        static string _TempDir;

        /// <summary>
        /// Folder name appended under Documents and Application Support. Init only sets it for the
        /// three RunType cases in its switch; any other value keeps the previous name, which is
        /// empty on the first run.
        /// </summary>
        static string _strAppName;

        /// <summary>
        /// Set in the static constructor when the bundle root path contains "App.app".
        /// </summary>
        static bool _bIsBundle;

        /// <summary>
        /// Current run type. A numeric value of 1000 or more makes IsNewApp true, which changes how
        /// ConfigIniFile and the other ini paths pick their folder.
        /// </summary>
        static RunType _RunType;

        // 是否需要在iTongDocument目录种创建文件
        static bool _DirectoryStand = true;

        /// <summary>
        /// Chooses between the system temp directory and ApplicationData/Temp for TempFolder.
        /// CheckFolder sets it to false when the system location cannot be created, and nothing
        /// here sets it back to true.
        /// </summary>
        static bool _bUseSysPathTemp = true;

        /// <summary>
        /// Empty means not computed yet: ExtractWeChatDB fills it on first read and returns the
        /// cached value afterwards. _WeChatAud2Wav works the same way.
        /// </summary>
        static string _WeChatExtractDB = "";

        static string _WeChatAud2Wav = "";

        /// <summary>
        /// Init fills this field and the three log folder fields below, each as a subfolder of
        /// _ApplicationDataDir ending in a separator.
        /// </summary>
        static string _ExceptionLogFolder = "";

        static string _LogFolder = "";

        /// <summary>日志文件夹</summary>
        static string _FlashLogFolder = "";

        static string _LogTestFolder = "";

        /// <summary>
        /// This field and the backup-folder fields below are computed on first read from
        /// DocumentFolder or QuickBackupFolder and then kept. A later Init with another RunType
        /// leaves them pointing at the old Documents folder.
        /// </summary>
        static string _WeChatPayMigrationBackupsFolder = "";

        static string _QuickBackupFolder = "";

        static string _AloneWeChatSpareBackupsFolder = "";

        static string _AloneWeChatVIPSpareBackupsFolder = "";

        static string _AloneSMSBackupsFolder = "";

        static string _AloneWeChatBackupsFolder = "";

        static string _PersonSignatureLogFolder = "";

        #endregion

        #region -- structors --

        /// <summary>
        /// Runs once, before the first use of any Folder member. Every field is reset to empty
        /// first, so a failure inside the try leaves empty paths rather than nulls, except
        /// _AppFolder. CheckFolder sits outside the try, so folder creation is still attempted
        /// after a failed bundle lookup.
        /// </summary>
        static Folder()
        {
            _strAppName = string.Empty;		// 程序名
            _DocumentDir = string.Empty;	//Documents目录
            _TempDir = string.Empty;		// 临时文件目录

            _LangDir = string.Empty;
            _DocumentEx = string.Empty;
            _DocumentDirCommon = string.Empty;
            _UserDocumentDir = string.Empty;
            _ApplicationDataDir = string.Empty;
            _ApplicationDataDirCommon = string.Empty;

            _iTunesMobileApplications = string.Empty;

            _bIsBundle = false;
            _RunType = RunType.GarroVik;

            try
            {
                // Example: a ResourcePath of "/Applications/X.app/Contents/Resources" becomes
                // "/Applications/X.app/", and adding the separator gives "/Applications/X.app//".
                string strResoucesPath = NSBundle.MainBundle.ResourcePath.Replace("Contents/Resources", "");
                _AppFolder = strResoucesPath + Path.DirectorySeparatorChar;

                _RunType = GetRunTypeFromExe();
                // GetLangName must run after _AppFolder is set, because its fallback scans the
                // Langs folder under _AppFolder.
                _LangDir = GetLangName();

                string strAppFile = NSBundle.MainBundle.ResourcePath.Replace("Contents/Resources", "");
                _AppFolder = strAppFile + Path.DirectorySeparatorChar;
                _bIsBundle = _AppFolder.Contains("App.app");

                // checkFolder is false here because the parameterless CheckFolder call after the
                // try does the creation whether or not this block succeeds.
                Init(GetRunTypeFromExe(), false);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a static-constructor failure never
                // surfaces to callers; the affected paths are simply left empty.
                Utility.LogException(ex.ToString(), "Folder纯静态构造函数");
            }

            CheckFolder();
        }

        /// <summary>
        /// Decided by the enum's numeric value, not by its name. Values of 1000 and above send
        /// ConfigIniFile, AccountIniFile, WixDeviceIniFile and GameAppTxtFile straight to
        /// DocumentFolder.
        /// </summary>
        public static bool IsNewApp
        {
            get
            {
                return (int)_RunType >= 1000;
            }
        }

        /// <summary>
        /// Example for RunType.GarroVik with Documents at "/Users/u/Documents": _DocumentDir
        /// becomes "/Users/u/Documents/GarroVik/". _ApplicationDataDir becomes
        /// "/Users/u/Library/Application Support/GarroVik/", and the log folders are subfolders of
        /// that.
        /// </summary>
        public static void Init(RunType runType, bool checkFolder = true)
        {
            switch (runType)
            {
                case RunType.GarroVikCast:
                    {
                        _strAppName = "GarroVikCast";
                        break;
                    }
                case RunType.GarroVikBusiness:
                    {
                        _strAppName = "GarroVikBusiness";
                        break;
                    }
                case RunType.GarroVik:
                    {
                        _strAppName = "GarroVik";
                        break;
                    }
            }

            // Takes the first user-domain entry. An empty result would throw here; from the static
            // constructor that exception is logged, but from a direct Init call it reaches the
            // caller.
            _UserDocumentDir = Path.Combine(NSSearchPath.GetDirectories(NSSearchPathDirectory.DocumentDirectory, NSSearchPathDomain.User, true)[0], _strAppName) + Path.DirectorySeparatorChar;
            _DocumentDir = _UserDocumentDir;
            _RunType = runType;
            _LangDir = GetLangName();

            _DocumentDirCommon = _DocumentDir;
            _DocumentEx = _DocumentDir;

            _ApplicationDataDirCommon = Path.Combine(NSSearchPath.GetDirectories(NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.User, true)[0], _strAppName) + Path.DirectorySeparatorChar;
            _ApplicationDataDir = _ApplicationDataDirCommon;

            _TempDir = _ApplicationDataDir + "Data" + Path.DirectorySeparatorChar;
            // These fields are fixed at Init time and returned by LogFolder, ExceptionFolder,
            // LogTestFolder and FlashLogFolder; ExceptionLogFolder recomputes the same path on
            // every read instead.
            _LogFolder = _ApplicationDataDir + "Logs" + Path.DirectorySeparatorChar;
            _ExceptionLogFolder = _ApplicationDataDir + "Exception" + Path.DirectorySeparatorChar;
            _LogTestFolder = _ApplicationDataDir + "LogTest" + Path.DirectorySeparatorChar;
            _FlashLogFolder = _ApplicationDataDir + "FlashLog" + Path.DirectorySeparatorChar;

            // Moves a config.ini from the bundle root to ConfigIniFile only when the destination
            // does not exist yet, so an existing user config is never overwritten. For old run
            // types ConfigIniFile goes through DocumentFolderEx, which returns _DocumentDir
            // unchanged because it was just set.
            string strOldConfigFile = AppFolder + "config.ini";
            if (File.Exists(strOldConfigFile) && !File.Exists(ConfigIniFile))
                File.Move(strOldConfigFile, ConfigIniFile);

            // Creation comes last so that it uses the paths built above.
            if (checkFolder)
                CheckFolder();
        }

        /// <summary>
        /// Maps the bundle's CFBundleName to a RunType. Any other name, or an exception, yields
        /// defaultType. A missing key gives null, and calling ToString on it throws, which is
        /// caught here and also yields defaultType. Example: "GarroVikCast" returns
        /// RunType.GarroVikCast, while "Other" returns the default.
        /// </summary>
        public static RunType GetRunTypeFromExe(RunType defaultType)
        {
            var Ret = defaultType;
            try
            {
                var strExeName = NSBundle.MainBundle.InfoDictionary.ValueForKey((NSString)"CFBundleName").ToString();
                if (strExeName == "GarroVik")
                {
                    Ret = RunType.GarroVik;
                }
                else if (strExeName == "GarroVikCast")
                {
                    Ret = RunType.GarroVikCast;
                }
                else if (strExeName == "GarroVikBusiness")
                {
                    Ret = RunType.GarroVikBusiness;
                }
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "GetRunTypeFromExe");
            }
            return Ret;
        }

        private static RunType GetRunTypeFromExe()
        {
            return GetRunTypeFromExe(RunType.GarroVik);
        }

        /// <summary>
        /// Checked in order: an AppLanguage entry in the bundle's info dictionary, then the current
        /// culture name, then a .lang file found under the bundle's Langs folder, and finally
        /// "zh-CN".
        /// </summary>
        private static string GetLangName()
        {
            string strLang = "";
            try
            {
                NSObject objLang = NSBundle.MainBundle.InfoDictionary.ValueForKey((NSString)"AppLanguage");
                if (objLang != null)
                    strLang = objLang.ToString();
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "GetLangName");
            }

            if (string.IsNullOrEmpty(strLang))
            {
                // This looks under the bundle root, not under LangFolder, which is built from
                // ResourcePath.
                string strLangFolder = Path.Combine(_AppFolder, "Langs");
                strLang = CultureInfo.CurrentCulture.Name;

                // Scans only when the culture's file is missing and the folder exists. It stops at
                // zh-CN if present; otherwise it keeps the last name GetFiles returned. Example:
                // culture "en-US" with ja.lang and zh-CN.lang present yields "zh-CN". A folder
                // with no .lang files keeps "en-US", and so does a missing Langs folder.
                if (!File.Exists(Path.Combine(strLangFolder, string.Format("{0}.lang", strLang))) && Directory.Exists(strLangFolder))
                {
                    foreach (string strFile in Directory.GetFiles(strLangFolder, "*.lang"))
                    {
                        strLang = Path.GetFileNameWithoutExtension(strFile);
                        if (strLang == "zh-CN")
                            break;
                    }
                }

                // Reached only when the culture name is empty and no .lang file replaced it, for
                // example under the invariant culture.
                if (string.IsNullOrEmpty(strLang))
                    strLang = "zh-CN";
            }

            return strLang;
        }
        #endregion

        #region -- property --

        /// <summary>
        /// App当前运行类型
        /// </summary>
        public static RunType AppType
        {
            get
            {
                return _RunType;
            }
        }

        public static bool IsGarroVik
        {
            get
            {
                // Tests the enum's name text rather than its value, so any RunType whose name
                // contains "GarroVik" counts, including all three named in Init.
                return AppType.ToString().Contains("GarroVik");
            }

        }

        public static bool IsGarroVikPersonal
        {
            get
            {
                return AppType == RunType.GarroVik;
            }

        }

        public static bool IsGarroVikBusiness
        {
            get { return AppType == RunType.GarroVikBusiness; }
        }

        public static bool IsGarroVikCast
        {
            get { return AppType == RunType.GarroVikCast; }
        }

        public static bool IsNotGarroVikBusiness
        {
            get { return AppType != RunType.GarroVikBusiness; }
        }

        /// <summary>
        /// App名称
        /// </summary>
        public static string AppName
        {
            get { return _strAppName; }
        }

        /// <summary>
        /// Recomputed from ApplicationDataFolder on each read. After Init it matches
        /// ExceptionFolder and DefaultExceptionLogFolder.
        /// </summary>
        public static string ExceptionLogFolder
        {
            get
            {
                return ApplicationDataFolder + "Exception" + Path.DirectorySeparatorChar;
            }
        }

        public static string DefaultExceptionLogFolder
        {
            get
            {
                return ApplicationDataFolder + "Exception" + Path.DirectorySeparatorChar;
            }
        }

        public static string DefaultLogFolder
        {
            get
            {
                return ApplicationDataFolder + "Logs" + Path.DirectorySeparatorChar;
            }
        }
        /// <summary>
        /// 程序路径
        /// </summary>
        public static string ExecutablePath
        {
            get { return NSBundle.MainBundle.BundlePath; }
        }

        /// <summary>
        /// Returns an empty string when CFBundleVersion is missing, because ToString on the null
        /// lookup result throws and the exception is caught.
        /// </summary>
        public static string GetMainSoftVersion()
        {
            string strVersion = string.Empty;

            try
            {
                strVersion = NSBundle.MainBundle.InfoDictionary.ValueForKey((NSString)"CFBundleVersion").ToString();
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "GetMainSoftVersion GetDeskSoftName");
            }

            return strVersion;
        }

        public static string LangName
        {
            get { return _LangDir; }
        }

        /// <summary>
        /// Turns the culture-style name into an enum member name by replacing hyphens with
        /// underscores, so "zh-CN" parses as LanguageType.zh_CN. A name with no matching member, an
        /// empty name or a null name is logged and falls back to zh_CN.
        /// </summary>
        public static LanguageType LangType
        {
            get
            {
                LanguageType langType = LanguageType.zh_CN;
                try
                {
                    langType = (LanguageType)Enum.Parse(typeof(LanguageType), LangName.Replace("-", "_"));
                }
                catch (Exception ex)
                {
                    Utility.LogException(ex.ToString(), "LangType");
                }
                return langType;
            }
        }

        public static bool IsRunFromPkgInstaller()
        {
            return IsRunFrom("PkgInstaller");
        }

        public static bool IsRunFromtbMobileService()
        {
            return IsRunFrom("tbMobileService");
        }

        public static bool IsRunFrom(string strExeName)
        {
            return false;
        }

        /// <summary>
        /// Documents路径【包含最后一个反斜杠`\`】（一般说来是指向个人说创建的一个文件夹）
        /// </summary>
        static public string DocumentFolder
        {
            get
            {
                return _DocumentDir;
            }
        }

        /// <summary>
        /// Rebuilds _DocumentDir only when it is empty; after a normal Init it returns the stored
        /// value unchanged. Example of a rebuild for an old run type: Personal "/Users/u", AppName
        /// "GarroVik" and no ini override give "/Users/u/GarroVik/". Writing _DocumentDir here also
        /// changes what DocumentFolder returns.
        /// </summary>
        public static string DocumentFolderEx
        {
            get
            {
                if (string.IsNullOrEmpty(_DocumentDir))
                {
                    // 调整目录
                    if (IsNewApp)
                    {
                        _DocumentDir = _DocumentEx;
                    }
                    else
                    {
                        string strRootDir = "";

                        // _DirectoryStand is cleared by CheckFolder when a required folder could
                        // not be created; in that case the root moves from the user's Personal
                        // folder to the bundle root.
                        if (_DirectoryStand)
                        {
                            strRootDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        }
                        else
                        {
                            strRootDir = AppFolder;
                        }

                        _DocumentDir = Path.Combine(strRootDir, AppName);
                        // A non-empty "doc" value under [fix] in the bundle's sysdata.ini replaces
                        // AppName as the folder name. MaxDrives writes that key, but into
                        // ConfigIniFile.
                        string strDir = IniClass.GetIniSectionKey("fix", "doc", Path.Combine(AppFolder, "sysdata.ini"), 0);
                        if (!string.IsNullOrEmpty(strDir))
                        {
                            _DocumentDir = Path.Combine(strRootDir, strDir);
                        }
                    }

                    // Normalizes to forward slashes and exactly one trailing slash, so the file
                    // names appended by other properties land inside the folder.
                    _DocumentDir = PathFormat(_DocumentDir);
                }

                return _DocumentDir;
            }
        }

        /// <summary>
        /// Picks the fixed, non-exFAT drive with the most free space as a fallback. It prefers the
        /// roomiest drive whose name is not "e:\" and which has more than 50 GiB free. The chosen
        /// root is combined with the app name, normalized with PathFormat and stored as the
        /// documents override. The result stays empty if an exception occurs before it is assigned.
        /// </summary>
        public static string MaxDrives()
        {
            string sRet = string.Empty;
            try
            {
                string sDir = string.Empty;
                string strDir2 = string.Empty;
                long longfirstFreeSpace = 0;
                long longsecFreeSpace = 0;
                // 50 GiB = 53,687,091,200 bytes. The leading long literal keeps the whole product
                // in 64-bit arithmetic.
                long minSpaceRequired = 50l * 1024 * 1024 * 1024;
                foreach (DriveInfo di in DriveInfo.GetDrives())
                {
                    try
                    {
                        // Each drive is probed inside its own try, so a drive whose format or free
                        // space cannot be read is skipped without affecting the others.
                        if (di.DriveType != DriveType.Fixed || di.DriveFormat == "exFAT")
                            continue;

                        if (longfirstFreeSpace < di.TotalFreeSpace)
                        {
                            sDir = di.RootDirectory.ToString();
                            longfirstFreeSpace = di.TotalFreeSpace;
                        }
                        // Example: drives with 80 GiB and 120 GiB free both pass the 50 GiB limit,
                        // so the 120 GiB drive wins. If every drive is under 50 GiB, strDir2 stays
                        // empty and the largest drive overall is used.
                        if (longsecFreeSpace < di.TotalFreeSpace && di.Name.ToLower() != "e:\\" && di.TotalFreeSpace > minSpaceRequired)
                        {
                            strDir2 = di.RootDirectory.ToString();
                            longsecFreeSpace = di.TotalFreeSpace;
                        }
                    }
                    catch
                    { }
                }

                if (!string.IsNullOrEmpty(strDir2))
                {
                    sDir = strDir2;
                    longfirstFreeSpace = longsecFreeSpace;
                }
                // When no drive qualifies, sDir is empty, and Path.Combine with PathFormat yields
                // the relative "GarroVik/" for that run type.
                sRet = Path.Combine(sDir, _strAppName);
                sRet = PathFormat(sRet);

                SetConfigFileValue(sRet);
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "MaxDrives");
            }
            return sRet;
        }

        /// <summary>
        /// Creates the documents folder first so that writing to ConfigIniFile, which lives in that
        /// folder, has a directory to write into.
        /// </summary>
        private static void SetConfigFileValue(string strValue)
        {
            Folder.CheckFolder(DocumentFolderEx);
            IniClass.SetIniSectionKey("fix", "doc", strValue, ConfigIniFile);
        }

        public static string iTunesPlugin
        {
            get
            {
                // Like most folder properties in this class, this only builds the path string and
                // adds a trailing separator; the folder is not created here.
                return DocumentFolder + "iTunesPlugin" + Path.DirectorySeparatorChar;
            }
        }

        public static string SCInfo
        {
            get
            {
                return DocumentFolder + "SCInfo" + Path.DirectorySeparatorChar;
            }
        }

        public static string tbTui
        {
            get
            {
                return DocumentFolder + "tbTui" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// 应用程序路径（【不】包含最后一个反斜杠`\`）
        /// 针对防火墙对执行文件另一个目录的访问限制
        /// </summary>
        public static string AppFolder
        {
            get { return _AppFolder; }
        }

        public static string ApplicationDataFolder
        {
            get { return _ApplicationDataDir; }
        }

        public static string AppDataFolderCommon
        {
            get { return _ApplicationDataDirCommon; }
        }

        public static string AppFile
        {
            get
            {
                return NSBundle.MainBundle.ExecutablePath;
            }
        }

        public static string ResourceDllsFolder
        {
            get
            {
                return Path.Combine(ResourceFolder, "Dylibs");
            }
        }

        public static string ResourceFolder
        {
            get
            {
                return NSBundle.MainBundle.ResourcePath;
            }
        }

        public static string ApplicationSupportFolder
        {
            get
            {
                // Uses Common.GetApplicationName() rather than AppName, and creates the folder on
                // every read. The result has no trailing separator.
                string strFolder = Path.Combine(NSSearchPath.GetDirectories(NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.User, true)[0], Common.GetApplicationName());
                CheckFolder(strFolder);
                return strFolder;
            }
        }

        public static string UpdateFolder
        {
            get
            {
                // Creates the folder on each read. Path.Combine adds no trailing separator, unlike
                // the concatenating properties around it.
                string strFolder = Path.Combine(DocumentFolder, "update");
                CheckFolder(strFolder);
                return strFolder;
            }
        }

        public static string Plugins
        {
            get
            {
                return DocumentFolder + "Plugins" + Path.DirectorySeparatorChar;
            }
        }

        public static string Emoticon
        {
            get
            {
                return DocumentFolder + "emoticon" + Path.DirectorySeparatorChar;
            }
        }

        public static string Deb
        {
            get
            {
                return DocumentFolder + "deb" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// 临时文件夹（【包含】最后一个反斜杠`\`）
        /// </summary>
        public static string TempFolder
        {
            // Path.GetTempPath gives the per-user system temp directory. After CheckFolder has
            // switched _bUseSysPathTemp off, this property permanently returns
            // ApplicationData/Temp instead. Path.Combine adds no trailing separator.
            get
            {
                string strTemp = string.Empty;

                if (_bUseSysPathTemp)
                    strTemp = Path.Combine(Path.GetTempPath(), AppName);
                else
                    strTemp = Path.Combine(_ApplicationDataDir, "Temp");

                return strTemp;
            }
        }

        /// <summary>
        /// [已知文件夹][配置文件]
        /// </summary>
        public static string ConfigIniFile
        {
            get
            {
                // Old run types go through DocumentFolderEx, which can rebuild the documents path
                // when it is empty; new run types read DocumentFolder directly. Both forms end in
                // a separator, so the file name is appended directly.
                string strFolder = ((IsNewApp == false) ? DocumentFolderEx : DocumentFolder);
                return strFolder + "config.ini";
            }
        }

        /// <summary>
        /// [已知文件夹][供应商账户配置文件]
        /// </summary>
        public static string AccountIniFile
        {
            get
            {
                string strFolder = ((IsNewApp == false) ? DocumentFolderEx : DocumentFolder);
                return strFolder + "Account.ini";
            }
        }

        /// <summary>
        /// [已知文件夹][我的设备配置文件]
        /// </summary>
        public static string WixDeviceIniFile
        {
            get
            {
                string strFolder = ((IsNewApp == false) ? DocumentFolderEx : DocumentFolder);
                return strFolder + "WixDevice.ini";
            }
        }


        /// <summary>
        /// [已知文件夹][我的设备配置文件]
        /// </summary>
        public static string MobileSyncBackupIniFile
        {
            get
            {
                // Always uses DocumentFolder regardless of IsNewApp, so this file is unaffected by
                // the DocumentFolderEx rebuild.
                return DocumentFolder + "MobileSyncBackup.ini";
            }
        }

        /// <summary>
        /// [已知文件夹][一键备份用户备份微信配置文件]
        /// </summary>
        public static string AloneBackupWeChatIniFile
        {
            get
            {
                return DocumentFolder + "AloneBackupWeChat.ini";
            }
        }

        /// <summary>
        /// [已知文件夹][一键备份微信备用配置文件]
        /// </summary>
        public static string AloneBackupWeChatSpareIniFile
        {
            get
            {
                return DocumentFolder + "AloneBackupWeChatSpare.ini";
            }
        }

        /// <summary>
        /// [已知文件夹][一键备份微信VIP备用配置文件]
        /// </summary>
        public static string AloneBackupWeChatVIPSpareIniFile
        {
            get
            {
                return DocumentFolder + "AloneBackupWeChatVIPSpare.ini";
            }
        }


        /// <summary>
        /// [已知文件夹][增值功能Ini]
        /// </summary>
        public static string PremiumFeatureIniFile
        {
            get
            {
                string strFolder = DocumentFolder + "PremiumFeature.ini";
                return strFolder;
            }
        }

        /// <summary>
        /// [已知文件夹][微信支付备份配置文件]
        /// </summary>
        public static string MigrationWeChatSpareIniFile
        {
            get
            {
                return DocumentFolder + "MigrationWeChatSpare.ini";
            }
        }

        /// <summary>
        /// [已知文件夹][iTunes Game ID列表]
        /// </summary>
        public static string GameAppTxtFile
        {
            get
            {
                string strFolder = ((IsNewApp == false) ? DocumentFolderEx : DocumentFolder);
                return strFolder + "game_app_id.txt";
            }
        }

        /// <summary>
        /// [已知文件夹][固件配置]
        /// </summary>
        public static string ConfigFirmwarePlistServerFile
        {
            get
            {
                // The "Folder." qualifier is redundant inside the class; this is the same as
                // DocumentFolder.
                return Folder.DocumentFolder + "firmware.plist";
            }
        }

        /// <summary>
        /// [已知文件夹][服务器配置文件]
        /// </summary>
        public static string ConfigServerIniFile
        {
            get
            {
                return Folder.DocumentFolder + "ServerTest.ini";
            }
        }

        /// <summary>
        /// [已知文件夹][语言文件目录]
        /// </summary>
        public static string LangFolder
        {
            get
            {
                return Path.Combine(ResourceFolder, "Langs");
            }
        }

        /// <summary>
        /// Old文件路由
        /// </summary>
        public static string PublicStaging
        {
            get
            {
                return TempFolder + "PublicStaging" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// 下载文件夹
        /// </summary>
        public static string DownloadFolder
        {
            get
            {
                return DocumentFolder + "PublicStaging" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// 当前设备的crashlog(PC设备信息)
        /// </summary>
        public static string CrashLogPCInfo
        {
            get
            {
                // CacheFolder already ends with a separator, so the file name is appended
                // directly; reading it also creates the Application Support folder.
                return CacheFolder + "PCInfo.plist";
            }
        }

        /// <summary>
        /// 当前设备的crashlog(DeviceInfo)
        /// </summary>
        public static string CrashLogDeviceInfo
        {
            get
            {
                return CacheFolder + "DeviceInfo.plist";
            }
        }

        /// <summary>
        /// 当前设备的crashlog(DeviceInstalledSoft)
        /// </summary>
        public static string CrashLogDeviceInstalledSoft
        {
            get
            {
                return CacheFolder + "DeviceInstalledSoft.plist";
            }
        }

        /// <summary>
        /// 当前设备的crashlog(AndroidDeviceInfo)
        /// </summary>
        public static string CrashLogAndroidDeviceInfo
        {
            get
            {
                return CacheFolder + "AndroidDeviceInfo.plist";
            }
        }

        public static string AlbumThumbsFolder
        {
            get
            {
                return CacheFolder + "Thumbs" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// [已知文件夹][歌词目录]
        /// </summary>
        public static string LyricsFolder
        {
            get
            {
                return DocumentFolder + "Lyrics" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// [已知文件夹][音乐目录]
        /// </summary>
        public static string MusicFolder
        {
            get
            {
                return DocumentFolder + "Music" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// [已知文件夹][铃声目录]
        /// </summary>
        public static string RingtoneFolder
        {
            get
            {
                return DocumentFolder + "Ringtone" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// 游戏Game-M4r :[已知文件夹][铃声目录]
        /// </summary>
        public static string M4rFolder
        {
            get
            {
                return DocumentFolder + "M4r" + Path.DirectorySeparatorChar;
            }
        }


        /// <summary>
        /// 游戏Game-Mp4 :[已知文件夹][视频目录]
        /// </summary>
        public static string Mp4Folder
        {
            get
            {
                return DocumentFolder + "Mp4" + Path.DirectorySeparatorChar;
            }
        }
        /// <summary>
        /// [已知文件夹][壁纸目录]
        /// </summary>
        public static string WallPaperFolder
        {
            get
            {
                return DocumentFolder + "Wallpaper" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// [已知文件夹][视频目录]
        /// </summary>
        public static string VideoFolder
        {
            get
            {
                return DocumentFolder + "Video" + Path.DirectorySeparatorChar;
            }
        }

        public static string DownloadNewAreaFolder
        {
            get
            {
                // Nested under DownloadFolder, so it moves with DocumentFolder.
                return DownloadFolder + "NewArea" + Path.DirectorySeparatorChar;
            }
        }

        public static string FirmwareFolder
        {
            get
            {
                return (DocumentFolder + "firmware" + Path.DirectorySeparatorChar);
            }
        }

        public static string BackupFolder
        {
            get
            {
                return (DocumentFolder + "backup" + Path.DirectorySeparatorChar);
            }
        }

        public static string DefaultExportFolder
        {
            get
            {
                return DocumentFolder + "export" + Path.DirectorySeparatorChar;
            }
        }


        public static string CacheFirmwareFolder
        {
            get
            {
                return CacheFolder + "firmware" + Path.DirectorySeparatorChar;
            }
        }

        public static string CacheEmoticonFolder
        {
            get
            {
                return CacheFolder + "emoticon" + Path.DirectorySeparatorChar;
            }
        }

        public static string CacheAppInfo
        {
            get
            {
                return CacheFolder + "AppInfo" + Path.DirectorySeparatorChar;
            }
        }

        public static string BackupAppRecordFolder
        {
            get
            {
                // Built on BackupFolder, so it sits at Documents/<AppName>/backup/AppRecords/.
                return BackupFolder + "AppRecords" + Path.DirectorySeparatorChar;
            }
        }

        public static string ErrorImage
        {
            get
            {
                return CacheFolder + "ErrorImage.png";
            }
        }

        public static string CrashLogWebOperateInfo
        {
            get
            {
                return CacheFolder + "WebOperateInfo.txt";
            }
        }

        public static string CrashLogWebOperateInfo_TimeSpan
        {
            get
            {
                return CacheFolder + "WebOperateInfo-TimeSpanMS.txt";
            }
        }

        public static string CrashLogWebOperateInfo_tbMobileService
        {
            get
            {
                return CacheFolder + "tbMobileServiceInfo.txt";
            }
        }

        public static string CrashLogWebOperateInfo_Helper
        {
            get
            {
                return CacheFolder + "tbWebPageHelperInfo.txt";
            }
        }

        public static string iTunesMobileApplications
        {
            get
            {
                // The cache starts empty, so the first read always computes the path.
                string strFolder = _iTunesMobileApplications;

                try
                {
                    // Recomputes when the cached path is empty or no longer exists on disk. The
                    // path is returned even when the folder does not exist, because nothing here
                    // creates it.
                    if ((strFolder.Length == 0) || (!Directory.Exists(strFolder)))
                    {
                        strFolder = Path.Combine(NSSearchPath.GetDirectories(NSSearchPathDirectory.MusicDirectory, NSSearchPathDomain.User, true)[0], "iTunes/Mobile Applications/");
                        _iTunesMobileApplications = strFolder;
                    }
                }
                catch (Exception ex)
                {
                    Utility.LogException(ex.ToString(), "Foldr.soft");
                }
                return strFolder;
            }
        }

        /// <summary>
        /// 终端插件 待处理插件 路径
        /// </summary>
        public static List<string> PxlPackageFolder
        {
            get
            {
                // A new empty list is built on every read, so items a caller adds are not kept
                // between reads.
                return new List<string>();
            }
        }

        /// <summary>
        /// [已知文件夹][缓存目录] 
        /// </summary>
        public static string CacheFolder
        {
            get
            {
                // Goes through ApplicationSupportFolder, so every cache path read creates the
                // Application Support folder but not Data itself.
                return Path.Combine(ApplicationSupportFolder, "Data") + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// [已知文件夹][安装包文件夹]
        /// </summary>
        public static string CachePackagesFolder
        {
            get
            {
                return Path.Combine(CacheFolder, "Packages") + Path.DirectorySeparatorChar;
            }
        }


        /// <summary>
        /// [已知文件夹][日志目录]
        /// </summary>
        public static string LogFolder
        {
            get
            {
                // Set by Init from _ApplicationDataDir; empty if Init never completed.
                return _LogFolder;
            }
        }

        public static string ExceptionFolder
        {
            get
            {
                return _ExceptionLogFolder;
            }
        }


        /// <summary>
        /// [已知文件夹][刷机日志目录]
        /// </summary>
        public static string FlashLogFolder
        {
            get
            {
                return _FlashLogFolder;
            }
        }

        /// <summary>
        /// 测试日志文件夹
        /// </summary>
        public static string LogTestFolder
        {
            get
            {
                return _LogTestFolder;
            }
        }

        /// <summary>
        /// 获取应用程序图标保存文件夹
        /// </summary>
        public static string CacheAppIconFolder
        {
            get
            {
                return CacheFolder + "AppIcon" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// 获取设备图标保存文件夹
        /// </summary>
        public static string CacheDeviceIconFolder
        {
            get
            {
                return CacheFolder + "DeviceIcon" + Path.DirectorySeparatorChar;
            }
        }

        public static string CacheWebFolder
        {
            get
            {
                return CacheFolder + "Web" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// 获取联系人缓存文件夹
        /// </summary>
        public static string CacheContact
        {
            get
            {
                return CacheFolder + "Contact" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// 截屏目录
        /// </summary>
        public static string ScreenShotFolder
        {
            get
            {
                return DocumentFolder + "ScreenShot" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// * 读取微信 文件
        /// </summary>
        public static string ExtractWeChatDB
        {
            get
            {
                // The first read fixes the path under AppFolder; later reads return the cached
                // string.
                if (_WeChatExtractDB.Length > 0)
                {
                    return _WeChatExtractDB;
                }

                _WeChatExtractDB = Path.Combine(AppFolder, "EnMicroMsg.stg");

                return _WeChatExtractDB;
            }
        }

        /// <summary>
        /// * 转微信语音 slk 到wav
        /// </summary>
        public static string WeChatAud2Wav
        {
            get
            {
                if (_WeChatAud2Wav.Length > 0)
                {
                    return _WeChatAud2Wav;
                }

                _WeChatAud2Wav = Path.Combine(AppFolder, "silk_v3_decoder");

                return _WeChatAud2Wav;
            }
        }

        /// <summary>
        /// 微信支付备份数据所在的文件夹
        /// </summary>
        public static string WeChatPayMigrationBackupsFolder
        {
            get
            {
                // The first read fixes the path from the DocumentFolder value at that moment.
                if (_WeChatPayMigrationBackupsFolder.Length <= 0)
                {
                    _WeChatPayMigrationBackupsFolder = Path.Combine(DocumentFolder, "WeChatPayMigration");
                }
                return _WeChatPayMigrationBackupsFolder;
            }
        }

        /// <summary>
        /// 一键备份文件所在的文件夹
        /// </summary>
        public static string QuickBackupFolder
        {
            get
            {
                if (_QuickBackupFolder.Length <= 0)
                {
                    _QuickBackupFolder = Path.Combine(DocumentFolder, "QuickBackup");
                }
                return _QuickBackupFolder;
            }
        }

        /// <summary>
        /// 一键微信Spare备份数据所在的文件夹
        /// </summary>
        public static string AloneWeChatSpareBackupsFolder
        {
            get
            {
                if (_AloneWeChatSpareBackupsFolder.Length <= 0)
                {
                    // Built on QuickBackupFolder, so the Spare, VIPSpare, SMS and WeChat backup
                    // folders all share its root and its first-read timing.
                    _AloneWeChatSpareBackupsFolder = Path.Combine(QuickBackupFolder, "Spare");
                }
                return _AloneWeChatSpareBackupsFolder;
            }
        }

        /// <summary>
        /// 一键微信VIPSpare备份数据所在的文件夹
        /// </summary>
        public static string AloneWeChatVIPSpareBackupsFolder
        {
            get
            {
                if (_AloneWeChatVIPSpareBackupsFolder.Length <= 0)
                {
                    _AloneWeChatVIPSpareBackupsFolder = Path.Combine(QuickBackupFolder, "VIPSpare");
                }
                return _AloneWeChatVIPSpareBackupsFolder;
            }
        }

        /// <summary>
        /// 一键短信备份数据所在的文件夹
        /// </summary>
        public static string AloneSMSBackupsFolder
        {
            get
            {
                if (_AloneSMSBackupsFolder.Length <= 0)
                {
                    _AloneSMSBackupsFolder = Path.Combine(QuickBackupFolder, "SMS");
                }
                return _AloneSMSBackupsFolder;
            }
        }

        /// <summary>
        /// 一键普通微信备份数据所在的文件夹
        /// </summary>
        public static string AloneWeChatBackupsFolder
        {
            get
            {
                if (_AloneWeChatBackupsFolder.Length <= 0)
                {
                    _AloneWeChatBackupsFolder = Path.Combine(QuickBackupFolder, "WeChat");
                }
                return _AloneWeChatBackupsFolder;
            }
        }

        /// <summary>
        /// iTunes にバックアップ
        /// </summary>
        public static string MobileSyncBackupFolder
        {
            get
            {
                string strSubfolder = "";

                // The trailing slash is trimmed so the format string below does not produce a
                // double slash.
                string strHome = Environment.GetFolderPath(Environment.SpecialFolder.Personal).TrimEnd('/');

                strSubfolder = String.Format("{0}/Library/Application Support/MobileSync/Backup/", strHome);
                if (!String.IsNullOrEmpty(strSubfolder) && !Directory.Exists(strSubfolder))
                {
                    // Unlike most properties here, this one creates the folder when it is missing.
                    CheckFolder(strSubfolder);
                }

                return strSubfolder;

            }
        }

        /// <summary>
        /// iCloud にバックアップ
        /// </summary>
        public static string iCloudBackupFolder
        {
            get
            {
                // The separator is added after Path.Combine so callers can append file names
                // directly.
                return Path.Combine(DocumentFolder, "iCloudBackup") + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Ensures that the temp, documents, exception and log folders exist. Any failure is logged
        /// and swallowed, so callers never see an exception from this method.
        /// </summary>
        public static void CheckFolder()
        {
            try
            {
                string strTemp = TempFolder.Trim(Path.DirectorySeparatorChar);

                // Deletes a file found at strTemp, clearing its read-only flag first so the delete
                // can proceed. A failure here is logged, and the method goes on to create the
                // folder.
                if (File.Exists(strTemp))
                {
                    try
                    {
                        FileInfo fileinfo = new FileInfo(strTemp);
                        if (fileinfo.IsReadOnly)
                        {
                            fileinfo.IsReadOnly = false;
                        }
                        File.Delete(strTemp);
                    }
                    catch (Exception ex)
                    {
                        Utility.LogException(ex.ToString(), "CheckFolder tempfile");
                    }
                }

                // Falls back from the system temp location to ApplicationData/Temp when the first
                // cannot be created. The switch in _bUseSysPathTemp lasts for the rest of the
                // process.
                if (!CheckFolder(TempFolder))
                {
                    _bUseSysPathTemp = false;
                    CheckFolder(TempFolder);
                }

                // The loop body runs at most twice. It stops after the first pass when all three
                // folders were created; otherwise it retries once and leaves _DirectoryStand false
                // for DocumentFolderEx.
                bool _bRetryDir = false;
			    while(true)
			    {
				    StatDirectoryStand( DocumentFolder, true );
				    StatDirectoryStand( ExceptionFolder, true );
				    StatDirectoryStand( LogFolder, true );

				    if((_DirectoryStand == true) || (_bRetryDir == true))
				    {
					    break;
				    }
				
				    _bRetryDir = true;
			    }
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "CheckFolder");
            }
        }

        public static bool CheckFolder(string path)
        {
            string tmp = string.Empty;
            return CheckFolder(path, ref tmp);
        }

        /// <summary>
        /// Returns true at once when the folder exists. Otherwise it creates each missing level in
        /// turn and, on the first failure, fills errMsg, logs and returns false. Finally it reports
        /// whether the target now exists. Example: "/Users/u/Documents/GarroVik/" tries "/Users",
        /// "/Users/u", "/Users/u/Documents" and then the full path.
        /// </summary>
        public static bool CheckFolder(string path, ref string errMsg)
        {
            try
            {
                // 为了兼容mac环境下的路径
                string sPrefix = Path.DirectorySeparatorChar + "" + Path.DirectorySeparatorChar;
                // An input starting with two separators sets this flag, which skips the first
                // segment and prefixes the rest with the two separators.
                bool bIsMacPath = path.StartsWith(sPrefix);

                if (!Directory.Exists(path))
                {
                    string[] arrPathParts = PathFormat(path).Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

                    for (int i = 1; i <= arrPathParts.Length; i++)
                    {
                        string strCurPath = string.Join(Path.DirectorySeparatorChar + "", arrPathParts, 0, i);

                        if (bIsMacPath)
                        {
                            if (i == 1)
                                continue;

                            strCurPath = sPrefix + strCurPath;
                        }

                        // Every prefix gets a leading "/", so the path is always rebuilt from the
                        // filesystem root.
                        strCurPath = "/" + strCurPath;

                        if (!string.IsNullOrEmpty(strCurPath) && !Directory.Exists(strCurPath))
                        {
                            try
                            {
                                Directory.CreateDirectory(strCurPath);
                            }
                            catch (Exception ex)
                            {
                                errMsg = "recreat folder failed!" + strCurPath + ": " + ex.ToString();
                                Utility.LogException(path + ": " + ex.ToString(), "Folder.CheckFolder");
                                return false;
                            }
                        }
                    }

                    return Directory.Exists(path);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception oException)
            {
                // A null path throws at StartsWith and ends here, so the method returns false
                // instead of throwing.
                errMsg = path + ": " + oException.ToString();
                Utility.LogException(path + ": " + oException.ToString(), "CheckFolder tempfile");
                return false;
            }
        }

        /// <summary>
        /// Only ever clears _DirectoryStand, never sets it back. This is what tells CheckFolder's
        /// loop and DocumentFolderEx that a required folder could not be created.
        /// </summary>
        static void StatDirectoryStand(string strPath, bool bChangeSign)
        {
            if (!CheckFolder(strPath) && bChangeSign)
            {
                _DirectoryStand = false;
            }
        }

        public static bool ClearFolder()
        {
            return ClearFolder(TempFolder);
        }

        /// <summary>
        /// Empties the folder but keeps the folder itself, and a missing path counts as success.
        /// When a subfolder cannot be deleted as a whole, its contents are cleared recursively. The
        /// result is still false, even if the recursion removed everything.
        /// </summary>
        public static bool ClearFolder(string path)
        {
            bool bRet = true;

            if (Directory.Exists(path))
            {
                foreach (string dir in Directory.GetDirectories(path))
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch
                    {
                        ClearFolder(dir);
                        bRet = false;
                    }
                }
                foreach (string file in Directory.GetFiles(path))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        bRet = false;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// PATH格式化（以 / 结尾）
        /// </summary>
        public static string PathFormat(string srcPath)
        {
            // Example: "a\\b//" becomes "a/b/", and an empty string becomes "/". A null argument
            // throws a NullReferenceException.
            return srcPath.Replace("\\", "/").TrimEnd('/') + "/";
        }

        /// <summary>
        /// 返回临时文件夹内的无扩展的临时文件名
        /// </summary>
        public static string GetTempFolder()
        {
            // Returns a candidate name under TempFolder with no extension; nothing is created on
            // disk.
            return GetTempFilePath("");
        }

        /// <summary>
        /// 返回临时文件夹内的临时文件名
        /// </summary>
        public static string GetTempFilePath()
        {
            return GetTempFilePath(".tmp");
        }

        /// <summary>
        /// 返回临时文件夹内的临时文件名
        /// </summary>
        public static string GetTempFilePath(string ext)
        {
            // Uses the first 8 of the 32 hex digits of a new GUID in "N" format. Neither
            // uniqueness on disk nor the existence of TempFolder is checked.
            string sFile = Path.Combine(TempFolder, Guid.NewGuid().ToString("N").Substring(0, 8));

            return sFile + ext;
        }

        /// <summary>
        /// GetTempFilePathByName
        /// </summary>
        /// <returns></returns>
        public static string GetTempFilePathByName(string strName)
        {
            // Follows Path.Combine rules: a rooted strName replaces TempFolder entirely.
            string sFile = Path.Combine(TempFolder, strName);

            return sFile;
        }

        /// <summary>
        /// 获取指定应用图标路径
        /// </summary>
        public static string GetAppIconPath(string identifier, string strVersion)
        {
            // Creates the AppIcon folder and a per-identifier folder before returning a file path.
            // Example: identifier "com.x.y" and version "1.2" give
            // CacheFolder/AppIcon/com.x.y/1.2.png, assuming ReplaceWinIllegalName leaves those
            // names unchanged. An empty version uses "<identifier>.png"; a null version throws.
            string strAppIconFolder = Common.ReplaceWinIllegalName(identifier);

            string strAppIconPath = Path.Combine(CacheFolder, "AppIcon");
            if (!Directory.Exists(strAppIconPath))
                Directory.CreateDirectory(strAppIconPath);

            strAppIconPath = Path.Combine(strAppIconPath, strAppIconFolder);
            if (!Directory.Exists(strAppIconPath))
                Directory.CreateDirectory(strAppIconPath);

            if (strVersion.Length > 0)
                strAppIconPath = Path.Combine(strAppIconPath, Common.ReplaceWinIllegalName(string.Format("{0}.png", strVersion)));
            else
                strAppIconPath = Path.Combine(strAppIconPath, Common.ReplaceWinIllegalName(string.Format("{0}.png", strAppIconFolder)));

            return strAppIconPath;
        }

        /// <summary>
        /// 获取文件根目录，这个目录下的文件会自动过期，if -> TempFolder
        /// </summary>
        public static string GetPathRoot(string strPath)
        {
            return Folder.TempFolder;
        }

        /// <summary>
        /// 返回桌面的路径
        /// </summary>
        /// <param name="fileName">文件名称，只是名称</param>
        /// <returns></returns>
        public static string GetDesktopPath(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), fileName);
        }


        /// <summary>
        /// 删除过期的文件夹和文件,默认30天
        /// </summary>
        /// <param name="strFolder"></param>
        public static void ClearOldDir(string strFolder)
        {
            ClearOldDir(strFolder, 30);
        }

        /// <summary>
        /// 删除过期的文件夹和文件
        /// </summary>
        /// <param name="strFolder">文件夹路径</param>
        /// <param name="overDays">清理N天前未更改的文件夹和文件</param>
        public static void ClearOldDir(string strFolder, int overDays)
        {
            // Only direct children are checked, and the folder itself is kept. The age comes from
            // the creation time, not the last write time, and the test is strictly greater. With
            // overDays 30, an item created 30.5 days ago is deleted, while one exactly 30 days old
            // is kept.
            if (!Directory.Exists(strFolder))
                return;

            foreach (string strChildDir in Directory.GetDirectories(strFolder))
            {
                DirectoryInfo diChild = new DirectoryInfo(strChildDir);
                if (DateTime.Now.Subtract(diChild.CreationTime).TotalDays > overDays)
                {
                    Utility.DeleteDirectory(strChildDir);
                }
            }

            foreach (string strChildFile in Directory.GetFiles(strFolder))
            {
                FileInfo fiChild = new FileInfo(strChildFile);
                if (DateTime.Now.Subtract(fiChild.CreationTime).TotalDays > overDays)
                {
                    strChildFile.DeleteFile();
                }
            }
        }

        public static string PersonSignatureLogFolder
        {
            get
            {
                if (_PersonSignatureLogFolder.Length > 0)
                {
                    return _PersonSignatureLogFolder;
                }

                // Placed under the bundle root, not under ApplicationData, and cached after the
                // first read. The literal supplies the trailing slash.
                _PersonSignatureLogFolder = Path.Combine(AppFolder, @"Logs/表白小助手/");

                return _PersonSignatureLogFolder;
            }
        }

        public static string PersonSignatureConfigIniFile
        {
            get
            {
                // The date in the name comes from DateTime.Now, so each calendar day of local time
                // gets its own ini file.
                return Path.Combine(PersonSignatureLogFolder, string.Format("config_PersonSignature_{0}.ini", DateTime.Now.ToString("yyyy-MM-dd")));
            }
        }

        public static string LogsFolder
        {
            get
            {
                // Same value as LogFolder, which Init sets.
                return LogFolder;
            }
        }
        #endregion

    }
}
