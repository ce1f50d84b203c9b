using System;
using System.IO;
using System.Reflection;
using AppKit;
using Foundation;
using Serilog;

namespace GarroVik
{
    public sealed class Folder
    {
        public const string ScreenshotKey = "Screenshot";
        public const string ReceivedFileKey = "ReceivedFile";

        private static string ResourceFolder = string.Empty;
        private static string DefaultDocumentFolder = string.Empty;
        private static string LanguageFolder = string.Empty;
        private static string langNameString = string.Empty;
        private static string m_ConfigFile = string.Empty;
        private static string DefaultTempFolder = string.Empty;
        private static string DefaultLogFolder = string.Empty;
        private static string commonFolder = string.Empty;
        private static string documentFolderEx = string.Empty;
        private static string normalUserFolder = string.Empty;
        private static string tempFolderEx = string.Empty;
        private static bool _isDefaultPath = false;
        private static RunType _runType = RunType.GarroVik;
        private static string appName = _runType.ToString();
        private static string logFolderEx = "";
        private static string exceptionFolderEx = "";

        private Folder()
        {
        }

        public static string AirCloudFolder
        {
            get
            {
                var strPath = Path.Combine(NSSearchPath.GetDirectories(NSSearchPathDirectory.DocumentDirectory, NSSearchPathDomain.User, true)[0], "AirCloud");
                CreateFolder(strPath);
                return strPath;
            }
        }

        public static string AppFolder
        {
            get
            {
                var strAppFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Drops the last folder of the assembly directory, e.g. ".../Contents/MonoBundle"
                // gives ".../Contents".
                strAppFolder = strAppFolder.Substring(0, strAppFolder.LastIndexOf("/"));
                return strAppFolder;
            }
        }

        public static string ScreenShotFolder
        {
            get
            {
                return DocumentFolder + Path.DirectorySeparatorChar + "ScreenShot" + Path.DirectorySeparatorChar;
            }
        }

        public static string ExtendResourceFolder
        {
            get
            {
                var newExRes = $"{DocumentFolder}/ExtendResources";
                var old1ExRes = $"{DocumentFolder}/Resources";

                // Moves the "Resource" folder that older versions unzipped into "Resources" to
                // "ExtendResources" on each read, leaving the resource and image caches that
                // "Resources" now holds; if the move fails the old folder stays in use.
                CreateFolder(newExRes);
                var result = MoveFolder($"{old1ExRes}/Resource", $"{newExRes}/Resource");
                if (!result)
                    newExRes = old1ExRes;

                CreateFolder(newExRes);

                return newExRes;
            }
        }

        public static string CacheFolder
        {
            get
            {
                var strPath = $"{DocumentFolder}/Cache";

                CreateFolder(strPath);

                return strPath;
            }
        }

        public static string GetCacheFolder(string subPath)
        {
            var strPath = $"{CacheFolder}/{subPath}";

            CreateFolder(strPath);

            return strPath;
        }

        public static string ResourceCacheFolder
        {
            get
            {
                var strPath = $"{DocumentFolder}/Resources";
                var old1resPath = $"{DocumentFolder}/Cache/Resource";

                // "Resources" may still hold an older "Resource" folder of extended resources,
                // which ExtendResourceFolder moves out; the caches here stay.
                var result = MoveFolder(old1resPath, strPath);
                if (!result)
                    strPath = old1resPath;

                CreateFolder(strPath);

                return strPath;
            }
        }

        public static string CacheScreenShot
        {
            get
            {
                var path = $"{DocumentFolder}/Cache/Images/ScreenShot";
                CreateFolder(path);
                return path;
            }
        }

        //App Icon Cache
        public static string AppImageCacheFolder
        {
            get
            {
                var newPath = $"{DocumentFolder}/Resources/Images/AppImageCache";
                var oldPath = $"{DocumentFolder}/Cache/Images/AppImageCache";

                var result = MoveFolder(oldPath, newPath);
                if (!result)
                    newPath = oldPath;

                CreateFolder(newPath);
                return newPath;
            }
        }

        public static string DeviceImageCacheFolder
        {
            get
            {
                var newPath = $"{DocumentFolder}/Resources/Images/DeviceImageCache";
                var oldPath = $"{DocumentFolder}/Cache/Images/DeviceImageCache";

                var result = MoveFolder(oldPath, newPath);
                if (!result)
                    newPath = oldPath;

                CreateFolder(newPath);
                return newPath;
            }
        }

        public static string ImageCacheFolder
        {
            get
            {
                var newPath = $"{DocumentFolder}/Resources/Images";
                var oldPath = $"{DocumentFolder}/Cache/Images";

                // Moving the whole Images folder also carries its subfolders, so the per-type
                // image properties below then find no old source and return their new paths.
                var result = MoveFolder(oldPath, newPath);
                if (!result)
                    newPath = oldPath;

                CreateFolder(newPath);
                return newPath;
            }
        }

        /// <summary>
        /// Returns true when the source does not exist, so callers keep the new path and create it
        /// empty; returns false only when Directory.Move throws, for example when the target
        /// already exists, and callers then keep using the old path.
        /// </summary>
        public static bool MoveFolder(string sourceFolder, string newFolder)
        {
            var result = true;

            if (!Directory.Exists(sourceFolder))
                return result;

            try
            {
                Directory.Move(sourceFolder, newFolder);
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        //多媒体文件缩略图缓存目录
        public static string PhotoThumbnailCacheFolder
        {
            get
            {
                var newPath = $"{DocumentFolder}/Resources/Images/ThumbnailCache";
                var oldPath = $"{DocumentFolder}/Cache/Images/ThumbnailCache";

                var result = MoveFolder(oldPath, newPath);
                if (!result)
                    newPath = oldPath;

                CreateFolder(newPath);
                return newPath;
            }
        }

        //图片预览缓存目录
        public static string PhotoPrevViewCacheFolder
        {
            get
            {
                var newPath = $"{DocumentFolder}/Resources/Images/PreViewCache";
                var oldPath = $"{DocumentFolder}/Cache/Images/PreViewCache";

                var result = MoveFolder(oldPath, newPath);
                if (!result)
                    newPath = oldPath;

                CreateFolder(newPath);
                return newPath;
            }
        }

        public static string PersonImageCacheFolder
        {
            get
            {
                var newPath = $"{DocumentFolder}/Resources/Images/headers";
                var oldPath = $"{DocumentFolder}/Cache/Images/headers";

                var result = MoveFolder(oldPath, newPath);
                if (!result)
                    newPath = oldPath;

                CreateFolder(newPath);
                return newPath;
            }
        }

        /// <summary>
        /// 多媒体文件等资源缓存目录
        /// </summary>
        public static string CacheResourceFolder
        {
            get
            {
                var strPath = $"{DocumentFolder}/Cache/Resource";

                CreateFolder(strPath);

                return strPath;
            }
        }

        public static string TempFolder
        {
            get
            {
                // GetTempPath already ends with a separator, so this yields a double slash, which
                // macOS treats as a single one.
                var strPath = $"{Path.GetTempPath()}/{Common.App_Name.Replace("°", "-")}";

                CreateFolder(strPath);

                return strPath;
            }
        }

        //Log
        public static string LogsFolder
        {
            get
            {
                var fullPath = Path.Combine(DocumentFolder, LogsFolderName);
                CreateFolder(fullPath);
                return fullPath;
            }
        }

        public static string LogsFolderName => "Logs";

        public static string GetUserHomeDirectory()
        {
            try
            {
                var user = DocumentFolder;
                // Keeps the first two path parts, e.g. "/Users/name/Library/..." gives
                // "/Users/name/"; a path with only one part makes Join throw and the catch returns
                // "/".
                var uarray = user.Split("/", StringSplitOptions.RemoveEmptyEntries);
                if (uarray.Length == 0)
                {
                    user = "/";
                }
                else
                {
                    // string.Join with a start index and count needs at least two elements.
                    user = $"/{string.Join("/", uarray, 0, 2)}/";               
                }
                return user;
            }
            catch (Exception)
            {
                return "/";
            }
        }

        public static string DocumentFolder
        {
            get
            {
            
                // The result has no trailing separator, so callers join with "/" or Path.Combine;
                // Path.Combine and string paths here create a new folder on every read if it is
                // missing.
                var strPath = Path.Combine(NSSearchPath.GetDirectories(NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.User, true)[0], Common.App_Name);
                CreateFolder(strPath);
                return strPath;

            }
        }

        public static string UpdateFolder
        {
            get
            {
                var strPath = Path.Combine(DocumentFolder, "Updates");
                CreateFolder(strPath);
                return strPath;
            }
        }

        public static string DBFolder
        {
            get
            {
                var strPath = Path.Combine(DocumentFolder, "DB");
                CreateFolder(strPath);
                return strPath;
            }
        }

        public static string DesktopFolder
        {
            get
            {
                return NSSearchPath.GetDirectories(NSSearchPathDirectory.DesktopDirectory, NSSearchPathDomain.User, true)[0];
            }
        }

        public static string BackupFolder
        {
            get
            {
                var strPath = $"{DocumentFolder}/Backup/";
                CreateFolder(strPath);
                return strPath;
            }
        }

        public static string ContactFolder
        {
            get
            {
                var newPath = $"{CacheFolder}/contacts";
                var oldPath = $"{CacheFolder}/contact";
                var result = MoveFolder(oldPath, newPath);
                if (!result)
                    newPath = oldPath;

                CreateFolder(newPath);
                return newPath;
            }
        }

        public static string DownloadFolder
        {
            get
            {
                var strPath = $"{DocumentFolder}/download/";
                CreateFolder(strPath);
                return strPath;
            }
        }

        public static string DocFolder
        {
            get
            {
                var strPath = $"{DocumentFolder}/doc/";
                CreateFolder(strPath);
                return strPath;
            }
        }

        public static string UELogFolder
        {
            get
            {
                var strPath = $"{DocumentFolder}/log/";
                CreateFolder(strPath);
                return strPath;
            }
        }

        public static string UserDownloadFolder
        {
            get
            {                               
                var strPath = NSSearchPath.GetDirectories(NSSearchPathDirectory.DownloadsDirectory, NSSearchPathDomain.User, true)[0] +  "/" + Common.App_Name.Replace("°", "-");                              
                CreateFolder(strPath);

                return strPath;
            }
        }

        public static string SystemDownloadFolder
        {
            get
            {
                var strPath = NSSearchPath.GetDirectories(NSSearchPathDirectory.DownloadsDirectory, NSSearchPathDomain.User, true)[0];
                CreateFolder(strPath);

                return strPath;
            }
        }

        public static string SystemDocumentFolder
        {
            get
            {
                var strPath = NSSearchPath.GetDirectories(NSSearchPathDirectory.DocumentDirectory, NSSearchPathDomain.User, true)[0] ;
                CreateFolder(strPath);

                return strPath;
            }
        }


        public static string SystemPictureFolder
        {
            get
            {
                var strPath = NSSearchPath.GetDirectories(NSSearchPathDirectory.PicturesDirectory, NSSearchPathDomain.User, true)[0];
                CreateFolder(strPath);

                return strPath;
            }
        }

        public static string GetChildFolder(string parentPath, string childPath)
        {
            var strPath = $"{parentPath}/{childPath}";
            CheckFolder(strPath);

            return strPath;
        }

        public static bool CheckFolder(string path)
        {
            var result = false;

            try
            {
                if (!Directory.Exists(path))
                {
                    // Rebuilds the path one level at a time and creates each missing level, e.g.
                    // "/a/b/c" checks "/a", "/a/b", "/a/b/c".
                    var pathArray = path.Replace("\\", "/").Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
                    for (var i = 1; i <= pathArray.Length; i++)
                    {
                        var tmpPath = string.Join("/", pathArray, 0, i);

                        // Parts lose their leading slash in the split, so one is added back unless
                        // the path carries a file URL prefix.
                        if (!tmpPath.StartsWith("file:////", StringComparison.OrdinalIgnoreCase)
                            && !tmpPath.StartsWith("/", StringComparison.OrdinalIgnoreCase))
                            tmpPath = "/" + tmpPath;
                            
                        if (!string.IsNullOrEmpty(tmpPath) &&
                            tmpPath != "file:////" &&
                            !Directory.Exists(tmpPath))
                        {
                            CreateFolder(tmpPath);
                        }
                    }

                    // Success is judged by the folder existing at the end, not by each
                    // CreateFolder result.
                    result = Directory.Exists(path);
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Utility_CheckFolder Exception>>>" + ex);
            }

            return result;
        }

        //准备文件目录（如果目录不存在，则将其建立）
        public static bool CreateFolder(string folderPath)
        {
            var isSuccess = false;

            try
            {
                // An existing folder counts as success; failures are only written to the console
                // and return false.
                isSuccess = Directory.Exists(folderPath);
                if (!isSuccess)
                {
                    Directory.CreateDirectory(folderPath);
                    isSuccess = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return isSuccess;
        }

        /// <summary>
        /// Deletes the contents but keeps the folder itself; any failure stops midway, leaving some
        /// items removed, and returns false.
        /// </summary>
        public static bool ClearFolder(string path)
        {
            try
            {
                var files = Directory.GetFiles(path);
                foreach (var tmpFile in files)
                {
                    File.Delete(tmpFile);
                }

                var dirs = Directory.GetDirectories(path);
                foreach (var tmpDir in dirs)
                {
                    Directory.Delete(tmpDir, true);
                }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        #region 配置文件和资源文件以及语言文件路径的初始化

        /// <summary>
        /// The static constructor runs before any member of Folder is first used, so ResourceFolder
        /// is set before Init reads it through GetLanguageName; Init is called with checkFolder
        /// false so no log or exception folders are created at type load.
        /// </summary>
        static Folder()
        {
            // The replace maps a path inside "StartApp.app" to a sibling "StartApp" folder; any
            // other bundle path passes through unchanged.
            var strFullPath = NSBundle.MainBundle.ResourcePath.Replace("StartApp.app/Contents/Resources", "StartApp/Contents/Resources");  //应用目录
            ResourceFolder = strFullPath + Path.DirectorySeparatorChar;
            _isDefaultPath = ResourceFolder.Contains("file:///");

            Init(GetDefaultRunType(), false);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="runType">运行类型</param>
        public static void Init(RunType runType, bool checkFolder = true)
        {
            // Init can be called again later to switch edition; every derived path below is
            // rebuilt from appName, so they must stay after the switch.
            _runType = runType;

            switch (runType)
            {
                case RunType.GarroVik:
                    appName = "GarroVik";
                    break;
                case RunType.GarroVikBusiness:
                    appName = "GarroVik for Business";
                    break;
                case RunType.GarroVikCast:
                    appName = "GarroVik Cast";
                    break;
            }

            // normalUserFolder lives under ~/Documents, while commonFolder below lives under
            // ~/Library/Application Support; the two are separate trees for the same appName.
            normalUserFolder = Path.Combine(NSSearchPath.GetDirectories(NSSearchPathDirectory.DocumentDirectory, NSSearchPathDomain.User, true)[0], appName) + Path.DirectorySeparatorChar;
            DefaultDocumentFolder = normalUserFolder;
            _runType = runType;

            // GetLanguageName reads ResourceFolder, which the static constructor assigns before
            // calling Init.
            langNameString = GetLanguageName();
            DefaultTempFolder = DefaultDocumentFolder;
            DefaultLogFolder = DefaultDocumentFolder;

            var strCommonFolder = Path.Combine(NSSearchPath.GetDirectories(NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.User, true)[0], appName) ;

            commonFolder = strCommonFolder + Path.DirectorySeparatorChar;
            documentFolderEx = commonFolder;
            // Each of these ends with a separator, so callers may append a file name directly,
            // e.g. logFolderEx + "a.log".
            tempFolderEx = documentFolderEx + "Temp" + Path.DirectorySeparatorChar;
            logFolderEx = documentFolderEx + LogsFolderName + Path.DirectorySeparatorChar;
            exceptionFolderEx = documentFolderEx + "Exceptions" + Path.DirectorySeparatorChar;
           
            // Only explicit calls to Init create these folders; the static constructor skips this
            // step.
            if (checkFolder)
            {
                CheckFolder(logFolderEx);
                CheckFolder(exceptionFolderEx);
            }
        }

        /// <summary>
        /// 获取配置文件路径
        /// </summary>
        public static string ConfigIniFile => Path.Combine(documentFolderEx, "config.ini");

        public static string ExecutablePath => NSBundle.MainBundle.BundlePath;

        public static RunType GetRunTypeFromExe(RunType defaultType)
        {
            RunType result = defaultType;
            try
            {
                var bundleName = string.Empty;
                bundleName = NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString("CFBundleName")).ToString();

                // Any bundle name other than the two listed maps to the business edition,
                // including an unexpected or renamed bundle; defaultType is returned only when
                // reading the key throws.
                switch (bundleName)
                {
                    case "GarroVik":
                        result = RunType.GarroVik;
                        break;
                    case "GarroVik Cast":
                        result = RunType.GarroVikCast;
                        break;
                    default:
                        result = RunType.GarroVikBusiness;
                        break;
                }
            }
            catch (Exception e)
            {
                Utility.LogException(e.ToString(), "GetRunTypeFromExe Exception");
            }

            return result;
        }

        private static RunType GetDefaultRunType()
        {
            return GetRunTypeFromExe(RunType.GarroVik);
        }

        private static string GetLanguageName()
        {
            var r = "";

            try
            {
                var localizations = NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString("CFBundleLocalizations"));
                if (localizations != null)
                {
                    r = localizations.ToString();
                }
            }
            catch (Exception e)
            {
                Utility.LogException(e.ToString(), "CFBundleLocalizations error");
            }

            //当获取不到系统语言时，使用目前已经存在的语言文件名作为语言
            if (string.IsNullOrEmpty(r))
            {
                var localesFolder = Path.Combine(ResourceFolder, "Locales");
                if (Directory.Exists(localesFolder))
                    foreach (var tmpName in Directory.GetFiles(localesFolder, "*.ini"))
                    {
                        r = Path.GetFileNameWithoutExtension(tmpName);
                        if (r == "zh-cn") break; //优先使用zh-cn
                    }

                if (string.IsNullOrEmpty(r))
                    r = "zh-cn";
            }

            return r;
        }

        /// <summary>
        /// 获取应用程序类型的名称
        /// </summary>
        public static string AppName => appName;

        /// <summary>
        /// 获取语言
        /// </summary>
        public static string LangName => langNameString;

        public static LanguageType LangType
        {
            get
            {
                var r = LanguageType.zh_CN;
                try
                {
                    // "zh-cn" becomes "zh_cn" before parsing; Enum.Parse is case-sensitive here,
                    // so a value that does not match a member name exactly logs and falls back to
                    // zh_CN.
                    r = (LanguageType) Enum.Parse(typeof(LanguageType), LangName.Replace("-", "_"));
                }
                catch (Exception e)
                {
                    Utility.LogException(e.ToString(), "get_langType Exception");
                }

                return r;
            }
        }

        public static RunType AppType => _runType;

        public static string GetMainSoftVersion()
        {
            var versionString = string.Empty;
            try
            {
                versionString = NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString("CFBundleShortVersionString")).ToString();
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "MainSoftVersion Exception");
            }

            return versionString;
        }

        public static bool IsDebug => _isDefaultPath;

        public static string LogFolder => logFolderEx;
        public static string ExceptionFolder => exceptionFolderEx;
        public static string DocumentFolderEx => documentFolderEx;
        public static bool IsGarroVik => AppType.ToString().Contains("GarroVik");
        public static bool IsGarroVikPersonal => AppType == RunType.GarroVik;
        public static bool IsGarroVikBusiness => AppType == RunType.GarroVikBusiness;
        public static bool IsGarroVikCast => AppType == RunType.GarroVikCast;

        public static bool IsNotGarroVikBusiness => !(AppType == RunType.GarroVikBusiness);

        #endregion
    }
}
