/*
 * Reads metadata for .ipa, .pxl and .deb app packages on the PC by extracting selected entries
 * into a cache folder and parsing the plist and provisioning files found there into a
 * FileSharingPackageInfo. Every GetPackageInfo overload ends in the five-argument version. That
 * version claims the path in an in-memory list, and re-extracts only when asked to or when the
 * file length differs from the marker file SaveNewLength left. It then fills the info through
 * GetDisplayName, ReadPackageInfo, ReadEmbededMobileProvision and AnalyseIcon. All state is static
 * and shared: the reading list guarded by _readPackage, the lazily filled icon name lists and the
 * time zone offset set by the constructor.
 */
using quameVik.CoreFoundation;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;


namespace quameVik.Device
{
    /// <summary>
    /// All members are static, so every caller shares the same lock list, icon lists and time zone
    /// offset.
    /// </summary>
    public class PackageInfoReader
    {
        /// <summary>
        /// Whole hours of the local UTC offset, added to plist DateTime purchase dates in
        /// ReadPackageInfo. It stays 0 until some PackageInfoReader is constructed. Minutes are
        /// dropped, so an offset of +5:30 gives 5.
        /// </summary>
        private static int localTimeZoneOffsetHour = 0;
        /// <summary>
        /// Fixed icon file names tried when a plist names no icon. ReadUnzipStringsPackage fills
        /// this list once, and unzipDirs then holds the same names prefixed with "Payload/" as
        /// archive entry paths, in the same order.
        /// </summary>
        private static List<string> unzipStrings = new List<string>();
        private static List<string> unzipDirs = new List<string>();
        /// <summary>
        /// Lower-cased, trimmed package paths currently being read. Only LockFileName touches it,
        /// always inside lock(_readPackage).
        /// </summary>
        private static List<string> _readingPkgList = new List<string>();
        private static object _readPackage = new object();

        /// <summary>
        /// The constructor only refreshes the shared static offset; nothing else needs an instance.
        /// </summary>
        public PackageInfoReader()
        {
            // The offset is taken for the current moment, so the daylight-saving state at
            // construction time applies to every later date conversion.
            localTimeZoneOffsetHour = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
        }

        /// <summary>
        /// Builds Folder.CachePackagesFolder + file name + separator, plus strFamily + separator
        /// when strFamily is non-empty, creating each level that is missing. For example, "Foo.ipa"
        /// with "iPad" gives &lt;cache&gt;Foo.ipa\iPad\. Creation errors are only logged, and the
        /// path is returned whether or not the folder exists.
        /// </summary>
        public static string GetPackageInfoCacheFolder(string fileOnPC, string strFamily)
        {
            string strDir = Folder.CachePackagesFolder;
            string strName = Path.GetFileName(fileOnPC);
            // The name keeps its extension, so this folder is not the extraction folder
            // GetPackageInfo uses, which is built from the name without its extension.
            string packageFolder = strDir + strName + Path.DirectorySeparatorChar;
            if (!Directory.Exists(packageFolder))
            {
                try
                {
                    Directory.CreateDirectory(packageFolder);
                }
                catch (Exception ex)
                {
                    // After a failure the method goes on and may try to create the family
                    // subfolder below it.
                    Common.LogException(packageFolder + "  Exception:" + ex.ToString(), "GetPackageInfoCacheFolder-1");
                }
            }

            if (!string.IsNullOrEmpty(strFamily))
            {
                packageFolder = packageFolder + strFamily + Path.DirectorySeparatorChar;
                if (!Directory.Exists(packageFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(packageFolder);
                    }
                    catch (Exception ex)
                    {
                        Common.LogException(packageFolder + "  Exception:" + ex.ToString(), "GetPackageInfoCacheFolder-2");
                    }
                }
            }
            // The returned path always ends with a directory separator.
            return packageFolder;
        }


        /// <summary>
        /// Same as passing readNew = false: a cached extraction is reused when the file length has
        /// not changed.
        /// </summary>
        public static FileSharingPackageInfo
            GetPackageInfo(string fileOnPC)
        {
            return GetPackageInfo(fileOnPC, false);
        }


        /// <summary>
        /// Passes isCheckCrack = false and moves down the overload chain.
        /// </summary>
        public static FileSharingPackageInfo
                GetPackageInfo(string fileOnPC, bool readNew)
        {
            return GetPackageInfo(fileOnPC, readNew, false);
        }


        /// <summary>
        /// Passes isDeleteAfterRead = false, so the extracted cache folder is kept for later calls.
        /// </summary>
        public static FileSharingPackageInfo
            GetPackageInfo(string fileOnPC, bool readNew, bool isCheckCrack)
        {
            return GetPackageInfo(fileOnPC, readNew, isCheckCrack, false);
        }


        /// <summary>
        /// 读取软件包的信息
        /// </summary>
        /// <param name="fileOnPC"> 软件包路径 </param>
        /// <param name="readNew">强制解包读取软件信息</param>
        /// <param name="isCheckCrack">校验点击右键"信任"</param>
        /// <param name="isDeleteAfterRead">读取完成后，是否删除中间文件夹</param>
        /// <returns></returns>
        public static FileSharingPackageInfo
            GetPackageInfo(string fileOnPC, bool readNew, bool isCheckCrack,
            bool isDeleteAfterRead)
        {
            // Passes readGameSDK = false, so the SDK folders and version files are neither
            // extracted nor read.
            return GetPackageInfo(fileOnPC, readNew, isCheckCrack, isDeleteAfterRead, false);
        }



        /// <summary>
        /// Main reader. It waits for and claims the path, records size and date, unpacks the needed
        /// entries when the cache is stale, then fills names, store metadata, provisioning data,
        /// SDK and channel data and the icon, and finally runs the crack check. It always returns
        /// an info object, possibly only partly filled, and releases the claim on every path after
        /// the claim.
        /// </summary>
        public static FileSharingPackageInfo
            GetPackageInfo(string fileOnPC, bool readNew, bool isCheckCrack,
            bool isDeleteAfterRead, bool readGameSDK)
        {
            // Returned as-is when the file is missing, so callers get an object with default field
            // values rather than null.
            FileSharingPackageInfo info = new FileSharingPackageInfo();
            // This returns before the lock is taken, so there is nothing to release.
            if (!File.Exists(fileOnPC))//文件不存在，返回
            {
                return info;
            }
            try
            {
                //避免2进程同时读取一个包，
                DateTime dtLockWaitStart = DateTime.Now;
                // LockFileName(false) both tests and claims: it returns true while another caller
                // holds this path and adds the path when it is free. The loop polls every 0.5 s,
                // and after more than 25 s of waiting it stops waiting and reads anyway.
                while (LockFileName(fileOnPC, false))
                {
                    Utility.WaitSeconds(0.5);
                    if (DateTime.Now.Subtract(dtLockWaitStart).TotalSeconds > 25)
                        break;
                }

                // FileSize is also the value compared with the cached marker to decide whether to
                // re-extract.
                FileInfo fileNameInfo = new FileInfo(fileOnPC);
                {
                    info.PackagePath = fileOnPC;
                    info.FileSize = fileNameInfo.Length;
                    info.LastModifyDate = fileNameInfo.LastWriteTime;
                    info.ApplicationType = ApplicationType.User;

                    // Lower-casing makes ".IPA" match too. Other extensions leave PackageType
                    // unset, skip all reading and return only path, size, date and
                    // ApplicationType.
                    string extension = Path.GetExtension(fileOnPC).ToLower();
                    // Extraction folder: cache root + file name without extension. For example,
                    // "D:\apps\Foo.ipa" extracts into <cache>Foo.
                    string extWithPath = Folder.CachePackagesFolder + Path.GetFileNameWithoutExtension(fileOnPC);

                    // Becomes true only when extraction happened during this call; it then forces
                    // a fresh crack check later.
                    bool forceValidateCrack = false;
                    if (extension == ".ipa")
                        info.PackageType = PackageType.iPA;
                    else if (extension == ".pxl")
                        info.PackageType = PackageType.PXL;
                    else if (extension == ".deb")
                        info.PackageType = PackageType.Deb;

                    if (extension == ".pxl" || extension == ".ipa" || extension == ".deb")
                    {
                        // An empty packageFolder means the Payload layout. Only the .pxl "system/"
                        // fallback fills it earlier, and that is how the Payload lookup further
                        // down is skipped.
                        string packageFolder = string.Empty;
                        string appFolder = string.Empty;
                        string packageName = string.Empty;
                        //解压IPA 包
                        if (readNew
                            || LengthChanged(extWithPath, fileNameInfo.Length))
                        {
                            //文件夹已经存在删除
                            try
                            {
                                // The old extraction is removed so entries missing from the new
                                // package do not linger. Delete failures are ignored, so locked
                                // files can leave old content behind.
                                if (Directory.Exists(extWithPath))
                                    Directory.Delete(extWithPath, true);
                            }
                            catch { }

                            // Directories extracted whole. Only the readGameSDK branch adds to
                            // this list.
                            List<string> unzipDirList = new List<string>();

                            //解包,对需要的文件进行解包
                            List<UnzipInfo> unzipInfoList = new List<UnzipInfo>();
                            //Payload/
                            unzipInfoList.Add(new UnzipInfo("Payload/", false, false));
                            //Payload/META-INF/*.*//代表目录中的所有文件 NOTE:WinRar解压多加了一层目录，解压到cache\\META-INF\\，而非cache\\Payload\\META-INF\\
                            unzipInfoList.Add(new UnzipInfo("Payload/META-INF/", false, false, true, true));
                            //Payload/Media/*.*
                            unzipInfoList.Add(new UnzipInfo("Payload/Media/", false, false, true, true));
                            //Payload/iTunesArtwork.plist
                            unzipInfoList.Add(new UnzipInfo("Payload/iTunesArtwork.plist", true, false, true));
                            //Payload/iTunesArtwork
                            unzipInfoList.Add(new UnzipInfo("Payload/iTunesArtwork", true, false, true));
                            //Payload/iTunesMetadata.plist
                            unzipInfoList.Add(new UnzipInfo("Payload/iTunesMetadata.plist", false, false, true, true));
                            //Payload/Resources/GameChannel.plist
                            unzipInfoList.Add(new UnzipInfo("Payload/Resources/GameChannel.plist", false, false, true, true));
                            //Payload/Resources/Configurations.plist
                            unzipInfoList.Add(new UnzipInfo("Payload/Resources/Configurations.plist", false, false, true, true));
                            //Payload/Resources/tui.plist
                            unzipInfoList.Add(new UnzipInfo("Payload/Resources/tui.plist", false, true, true, true));
                            //Payload/Resources/data.plist
                            unzipInfoList.Add(new UnzipInfo("Payload/Resources/data.plist", false, true, true, true));
                            // The SDK folders and their version files are requested only when the
                            // caller wants SDK data, which keeps ordinary extraction small.
                            if (readGameSDK)
                            {
                                unzipDirList.Add("Payload/Resources/gamesdk/");
                                unzipDirList.Add("Payload/Resources/gamehelper/");
                                unzipDirList.Add("Payload/Resources/gamehelper.pxl/");
                                unzipInfoList.Add(new UnzipInfo("Payload/Resources/gamesdk/isMiniVersion.txt", false, true, true, true));
                                unzipInfoList.Add(new UnzipInfo("Payload/Resources/gamesdk/version.txt", false, true, true, true));
                            }

                            //执行解包操作
                            var endCode = Utility.unzip(fileOnPC, extWithPath, unzipInfoList, unzipDirList);
                            //解包失败（pxl文件尝试读取system 文件夹）
                            if (endCode <= 0)
                            {
                                // An endCode of zero or less means the Payload extraction failed.
                                // Only .pxl packages get a second try with the "system/" layout;
                                // any other package releases its lock and returns the partial
                                // info.
                                if (extension.EndsWith(".pxl", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Both lists are emptied so the second extraction asks only
                                    // for the "system/" entries.
                                    unzipDirList.Clear();
                                    unzipInfoList.Clear();
                                    unzipInfoList.Add(new UnzipInfo("system/", true, false));
                                    unzipInfoList.Add(new UnzipInfo("system/Overlay/META-INF/", true, true));
                                    unzipInfoList.Add(new UnzipInfo("system/Overlay/Media/", true, true));
                                    endCode = Utility.unzip(fileOnPC, extWithPath, unzipInfoList, unzipDirList);
                                    if (endCode <= 0)
                                    {
                                        // The early return skips the unlock after the try block,
                                        // so the lock has to be released here.
                                        LockFileName(fileOnPC, true);
                                        return info;
                                    }

                                    // In the "system/" layout the app folder is the first *.app
                                    // directory directly under the extraction folder. A separator
                                    // is then appended, and the plist paths are built from it.
                                    packageFolder = GetSubFolder(extWithPath);
                                    packageFolder = string.Format("{0}{1}", packageFolder.TrimEnd('/'), Path.DirectorySeparatorChar);
                                    packageName = string.Format("{0}{1}info.plist", packageFolder, Path.DirectorySeparatorChar);
                                    appFolder = string.Format("{0}{1}container.plist", packageFolder, Path.DirectorySeparatorChar);
                                }
                                else
                                {
                                    LockFileName(fileOnPC, true);
                                    return info;
                                }
                            }
                            // Clearing the lists here is housekeeping after a successful
                            // extraction; they are not used again.
                            unzipDirList.Clear();
                            unzipInfoList.Clear();
                            forceValidateCrack = true;
                            // Records the package length as the marker file, so the next call with
                            // an unchanged file reuses this extraction instead of unpacking again.
                            SaveNewLength(extWithPath, fileNameInfo.Length);
                        }//end of new or not exists



                        // Reached with an empty folder after a Payload extraction or when the
                        // cache was reused. The .app directory is then found by scanning Payload,
                        // so the app's folder name never has to be known.
                        if (string.IsNullOrEmpty(packageFolder))
                        {
                            packageFolder = GetSubFolder(Path.Combine(extWithPath, "Payload"));
                            // Paths look like "<cache>Foo\Payload\Foo.app\info.plist".
                            // GetSubFolder returns a full path, so these are absolute.
                            packageName = string.Format("{0}{1}info.plist", packageFolder, Path.DirectorySeparatorChar);
                            appFolder = string.Format("{0}{1}container.plist", packageFolder, Path.DirectorySeparatorChar);
                        }


                        {
                            // GetDisplayName reads only the bundleDisplayName entry, and returns
                            // "" when the file or the entry is missing. info.plist feeds Name and
                            // container.plist feeds NameEN; Name falls back to NameEN when empty.
                            info.Name = GetDisplayName(packageName);
                            info.NameEN = GetDisplayName(appFolder);

                            if (string.IsNullOrEmpty(info.Name) && !string.IsNullOrEmpty(info.NameEN))
                                info.Name = info.NameEN;

                            //PackageInfo-iTunesMetadata.plist
                            string itunesMetaDataFile = extWithPath + Path.DirectorySeparatorChar + "Payload"
                                + Path.DirectorySeparatorChar + "iTunesMetadata.plist";
                            // Read with onlyOne true. Fields that ReadPackageInfo fills only when
                            // empty (AppleId, Name, Version) keep these values. Fields it always
                            // overwrites can be replaced by the iTunesArtwork.plist read further
                            // down.
                            if (File.Exists(itunesMetaDataFile))
                            {
                                ReadPackageInfo(info, itunesMetaDataFile, true);
                            }
                            string embededFile = extWithPath + Path.DirectorySeparatorChar + "Payload"
                                + Path.DirectorySeparatorChar + "embedded.mobileprovision";
                            // Called even when the file may be absent, because the method returns
                            // early itself. When the file exists it sets CrackedInfo, which
                            // decides whether the crack check below runs.
                            ReadEmbededMobileProvision(info, embededFile);

                            //是否读取SDK
                            if (readGameSDK)
                            {
                                //PackageInfo-isUnity3D
                                string sdk = extWithPath + Path.DirectorySeparatorChar + "Payload"
                                    + Path.DirectorySeparatorChar + "UnityPlayer.nib";
                                {
                                    // Unity detection is only the presence of a UnityPlayer.nib
                                    // directory at the Payload root.
                                    info.IsUnity3D = Directory.Exists(sdk);
                                }
                                //是否有SDK
                                string sdkfile1 = extWithPath + Path.DirectorySeparatorChar + "Payload"
                                    + Path.DirectorySeparatorChar + "Resources" + Path.DirectorySeparatorChar
                                    + "gamehelper";
                                string sdkfile2 = extWithPath + Path.DirectorySeparatorChar + "Payload"
                                    + Path.DirectorySeparatorChar + "Resources" + Path.DirectorySeparatorChar
                                    + "gamehelper.pxl";
                                {
                                    // Either gamehelper directory under Payload/Resources counts
                                    // as having the SDK.
                                    info.HasSDK = Directory.Exists(sdkfile1) || Directory.Exists(sdkfile2);
                                }

                                //读取SDK的版本信息并判断是否迷你sdk
                                string sdkVersionFile = string.Format("{0}{1}Resources{1}gamesdk{1}version.txt", packageFolder, Path.DirectorySeparatorChar);
                                // The version file is looked up under the .app folder. The
                                // gamehelper path is used only when the gamesdk file is missing,
                                // and IsMiniSDK is set only in that branch: true when the
                                // gamehelper version file exists.
                                if (!File.Exists(sdkVersionFile))
                                {
                                    sdkVersionFile = string.Format("{0}{1}Resources{1}gamehelper{1}version.txt", packageFolder, Path.DirectorySeparatorChar);
                                    info.IsMiniSDK = File.Exists(sdkVersionFile);
                                }

                                if (File.Exists(sdkVersionFile))
                                {
                                    // The version file's text goes through Utility.DecryptDES with
                                    // a key and IV pair, and the result is stored as SDKVersion.
                                    info.SDKVersion = Utility.DecryptDES(File.ReadAllText(sdkVersionFile, Encoding.UTF8), "SDK_DES_KEY_PLACEHOLDER", "SDK_DES_KEY_PLACEHOLDER");
                                }
                            }

                            //读取游戏渠道
                            string gameChannel = extWithPath + Path.DirectorySeparatorChar + "Payload"
                                + Path.DirectorySeparatorChar + "Resources"
                                + Path.DirectorySeparatorChar + "GameChannel.plist";
                            if (File.Exists(gameChannel))
                            {
                                // Both the raw encrypted text and its decrypted form are kept on
                                // the info.
                                info.GameChannelContentEncrypt = File.ReadAllText(gameChannel, Encoding.UTF8);
                                info.GameChannelContent = Utility.DecryptDES(info.GameChannelContentEncrypt, "SDK_DES_KEY_PLACEHOLDER", "SDK_DES_KEY_PLACEHOLDER");
                            }

                            //读取推推渠道
                            string tuiChannel = extWithPath + Path.DirectorySeparatorChar + "Payload"
                                + Path.DirectorySeparatorChar + "Resources"
                                + Path.DirectorySeparatorChar + "tui.plist";
                            if (File.Exists(tuiChannel))
                            {
                                info.TuiChannelContentEncrypt = File.ReadAllText(tuiChannel, Encoding.UTF8);
                                // tui.plist is decrypted with a key and IV pair that differs from
                                // the one used for GameChannel.plist.
                                info.TuiChannelContent = Utility.DecryptDES(info.TuiChannelContentEncrypt, "TUI_DES_KEY_PLACEHOLDER", "TUI_DES_IV_PLACEHOLDER");
                            }


                            //PackageInfo-iTunesArtwork.plist
                            string itunesArtworkFile = extWithPath + Path.DirectorySeparatorChar + "Payload"
                                + Path.DirectorySeparatorChar + "iTunesArtwork.plist";
                            //-----------解析iTunesArtwork
                            bool onlyonce = true;
                            // Runs at most twice. The first pass asks for one preferred icon per
                            // plist key. If AnalyseIcon reports no icon file, the second pass
                            // gathers every candidate name, and the loop ends after that pass
                            // whatever the result. A missing artwork plist gives an empty list,
                            // and AnalyseIcon then falls back to the fixed iTunesArtwork names.
                            while (true)
                            {
                                var icons = new List<string>();
                                if (File.Exists(itunesArtworkFile))
                                {
                                    // Each pass parses the artwork plist again, so its field
                                    // assignments in ReadPackageInfo run once per pass.
                                    icons = ReadPackageInfo(info, itunesArtworkFile, onlyonce);
                                }

                                if (AnalyseIcon(info, fileOnPC, readNew, extWithPath, icons) || !onlyonce)
                                    break;
                                else
                                    onlyonce = false;
                            }
                            //-----------解析iTunesArtwork end

                            //检查是否破解
                            if (forceValidateCrack || info.CrackedInfo == CrakedInfo.Unknow)
                            {
                                // After a fresh extraction the check is always run, with the
                                // second argument false. With a reused cache it runs only when the
                                // provisioning read left CrackedInfo as Unknow, and the argument
                                // is true.
                                info.CrackedInfo = Utility.CheckIPAFileIsCracked(info, !forceValidateCrack);
                            }

                            //导入文件后后无需判断的是否执行内容校验
                            if (isDeleteAfterRead && Directory.Exists(extWithPath))
                            {
                                // Removing the folder means the next call finds no marker, so
                                // LengthChanged reports a change and the package is unpacked
                                // again.
                                Directory.Delete(extWithPath, true);
                            }

                            // Last fallback for the name: the package file name without its
                            // extension, so "Foo.ipa" gives "Foo".
                            if (info.Name.Length == 0)
                                info.Name = Path.GetFileNameWithoutExtension(info.PackagePath);

                        }//end of unzip

                    }//end of ipa
                }//end of file exists
            }
            catch (Exception ex)
            {
                // Any exception is logged and the partly filled info is still returned; the unlock
                // below runs in this case too.
                Common.LogException(ex.ToString(), "GetPackageInfo");
            }
            //避免2进程同时读取一个包，解除锁定
            LockFileName(fileOnPC, true);

            return info;
        }//end GetPackageInfo


        /// <summary>
        /// Maps marker keys in a parsed plist onto flags of the info. Values are lower-cased before
        /// they are compared with Common.GetTuiMark(false) and GetTuiMark(true). Each flag is
        /// touched only when its key is present, so earlier values survive plists that lack the
        /// key.
        /// </summary>
        public static void InitTuiType(PackageInfo info, Dictionary<object, object> dict)
        {
            if (dict.ContainsKey("cydiaInjectable"))
            {
                string tuiModel = dict["cydiaInjectable"].ToString().ToLower();
                if (tuiModel == Common.GetTuiMark(false))
                {
                    info.TuiType = tbTuiType.Tui;
                }
                else if (tuiModel == Common.GetTuiMark(true))
                {
                    info.TuiType = tbTuiType.TuiHD;
                }
            }

            // Checked after cydiaInjectable, so a TuiStore or TuiStoreHD match overrides a Tui or
            // TuiHD result from the same plist.
            if (dict.ContainsKey("CFBundleVersion1"))
            {
                string tuiModel = dict["CFBundleVersion1"].ToString().ToLower();
                if (tuiModel == Common.GetTuiMark(false))
                {
                    info.TuiType = tbTuiType.TuiStore;
                }
                else if (tuiModel == Common.GetTuiMark(true))
                {
                    info.TuiType = tbTuiType.TuiStoreHD;
                }
            }

            if (dict.ContainsKey("mwReleaseId"))
            {
                // Any non-empty value sets the flag and an empty one clears it; lower-casing does
                // not change which case applies.
                if (!string.IsNullOrEmpty(dict["mwReleaseId"].ToString().ToLower()))
                {
                    info.IsMyWorldBox = true;
                }
                else
                {
                    info.IsMyWorldBox = false;
                }
            }

            if (dict.ContainsKey("ringtoneReleaseId"))
            {
                if (!string.IsNullOrEmpty(dict["ringtoneReleaseId"].ToString().ToLower()))
                {
                    info.IsRingtoneApp = true;
                }
                else
                {
                    info.IsRingtoneApp = false;
                }
            }


            if (dict.ContainsKey("client_source"))
            {
                // Only "channel_vip", in any letter case, sets IsVip. Any other value present
                // clears it.
                var clientSource = dict["client_source"].ToString().ToLower().ToLower();
                if (clientSource == "channel_vip")
                {
                    info.IsVip = true;
                }
                else
                {
                    info.IsVip = false;
                }
            }
        }

        /// <summary>
        /// Shorthand that asks for one preferred icon name per plist key.
        /// </summary>
        public static List<string> ReadPackageInfo(PackageInfo pkgInfo, string file)
        {
            return ReadPackageInfo(pkgInfo, file, true);
        }

        /// <summary>
        /// Parses one plist into a dictionary and copies known keys onto the info. AppleId,
        /// acctHashId, Name and Version are filled only when still empty, so the first plist read
        /// wins for those. Most other fields are overwritten by any later plist that has the key.
        /// It returns the icon candidate names produced by GetIconNameFromPlist.
        /// </summary>
        public static List<string> ReadPackageInfo(PackageInfo info, string file, bool onlyOne)
        {
            List<string> strs = new List<string>();
            // Returns an empty list, and skips the AppleId cleanup at the end, when the file is
            // missing or info is null.
            if (!File.Exists(file) || info == null)
            {
                return strs;
            }
            // A root that is not a dictionary makes the cast throw; in GetPackageInfo that lands
            // in the outer catch and is logged.
            Dictionary<object, object> dict =
                (Dictionary<object, object>)CoreFoundation.ManagedPropertyListFromXMLData(file);
            if (dict != null)
            {
                InitTuiType(info, dict);

                if (dict.ContainsKey("bundleDisplayName"))
                {
                    info.DisplayName = dict["bundleDisplayName"].ToString();
                }

                if (info.AppleId == null || info.AppleId.Length == 0)
                {
                    if (dict.ContainsKey("appleId"))
                    {
                        info.AppleId = dict["appleId"].ToString();
                    }
                }

                if (string.IsNullOrEmpty(info.acctHashId) && dict.ContainsKey("acctHashId"))
                {
                    info.acctHashId = dict["acctHashId"].ToString();
                }

                // A DateTime value is shifted by the offset hours. For example, 08:00 with an
                // offset of 8 becomes 16:00. A string is converted as-is. Any conversion failure
                // stores the 2011-1-1 value, which the buyParams branch treats as "no date yet".
                if (dict.ContainsKey("purchaseDate"))
                {
                    try
                    {
                        if (dict["purchaseDate"] is DateTime)
                        {
                            info.PurchaseDate = Convert.ToDateTime(dict["purchaseDate"]).AddHours(localTimeZoneOffsetHour);
                        }
                        else
                        {
                            info.PurchaseDate = Convert.ToDateTime(dict["purchaseDate"]);
                        }
                    }
                    catch (Exception ex)
                    {
                        info.PurchaseDate = DateTime.Parse("2011-1-1");
                    }
                }

                Dictionary<object, object> dictBuyParams = null;
                if (dict.ContainsKey("buyParams"))
                {
                    // The "as" cast leaves this null when buyParams is not a dictionary, which
                    // skips the whole buyParams block.
                    dictBuyParams = dict["buyParams"] as Dictionary<object, object>;
                }

                if (dictBuyParams != null)
                {
                    if (info.AppleId == null || info.AppleId.Length == 0)
                    {
                        // The Apple ID is taken from buyParams' attributes/apple-id only when
                        // neither earlier plists nor the top-level appleId key supplied one.
                        if (dictBuyParams.ContainsKey("attributes") && ((Dictionary<object, object>)dictBuyParams["attributes"]).ContainsKey("apple-id"))
                        {
                            info.AppleId = ((Dictionary<object, object>)dictBuyParams["attributes"])["apple-id"].ToString();
                        }
                    }

                    // The buyParams date is used only when PurchaseDate equals the 2011-1-1
                    // fallback, that is, after the top-level date failed to convert. A plist with
                    // no top-level purchaseDate leaves PurchaseDate at whatever it held before.
                    if (System.DateTime.Equals(info.PurchaseDate, System.DateTime.Parse("2011-1-1")) && dictBuyParams.ContainsKey("purchaseDate"))
                    {
                        try
                        {
                            if (dictBuyParams["purchaseDate"] is DateTime)
                            {
                                info.PurchaseDate = Convert.ToDateTime(dictBuyParams["purchaseDate"]).AddHours(localTimeZoneOffsetHour);
                            }
                            else
                            {
                                info.PurchaseDate = Convert.ToDateTime(dictBuyParams["purchaseDate"]);
                            }
                        }
                        catch (Exception ex)
                        {
                            info.PurchaseDate = DateTime.Parse("2011-1-1");
                        }
                    }
                }

                // Name fallback order: bundleDisplayName, then softwareVersionExternalIdentifiers
                // when it is not an array, then bundleName, then itemName. Only the first key
                // found is used.
                if (info.Name.Length == 0)
                {
                    if (dict.ContainsKey("bundleDisplayName"))
                    {
                        info.Name = dict["bundleDisplayName"].ToString();
                    }
                    else if (dict.ContainsKey("softwareVersionExternalIdentifiers") && !(dict["softwareVersionExternalIdentifiers"] is Array))
                    {
                        info.Name = dict["softwareVersionExternalIdentifiers"].ToString();
                    }
                    else if ((dict.ContainsKey("bundleDisplayName")))
                    {
                        info.Name = dict["bundleDisplayName"].ToString();
                    }
                    else if ((dict.ContainsKey("bundleName")))
                    {
                        info.Name = dict["bundleName"].ToString();
                    }
                    else if ((dict.ContainsKey("itemName")))
                    {
                        info.Name = dict["itemName"].ToString();
                    }
                }

                // Version is filled only once. When bundleShortVersionString is present but not a
                // string, the else-if chain stops there and bundleShortVersion and bundleVersion
                // are not tried. CFBundleVersion is also set only inside this block, that is, only
                // while Version was still empty.
                if (string.IsNullOrEmpty(info.Version))
                {
                    //info.Version
                    if (dict.ContainsKey("bundleShortVersionString"))
                    {
                        var objectVersionValue = dict["bundleShortVersionString"];
                        if (objectVersionValue != null && objectVersionValue.GetType() == typeof(string))
                        {
                            info.Version = objectVersionValue.ToString();
                        }
                    }
                    else if (dict.ContainsKey("bundleShortVersion"))
                    {
                        info.Version = dict["bundleShortVersion"].ToString();
                    }
                    else if (dict.ContainsKey("bundleVersion"))
                    {
                        info.Version = dict["bundleVersion"].ToString();
                    }

                    if (dict.ContainsKey("bundleShortVersion"))
                    {
                        info.CFBundleVersion = dict["bundleShortVersion"].ToString();
                    }
                }

                // Identifier and the fields after it are overwritten by every plist that has the
                // key.
                if (dict.ContainsKey("softwareVersionBundleId"))
                {
                    info.Identifier = dict["softwareVersionBundleId"].ToString();
                }
                if (dict.ContainsKey("artistName"))
                {
                    info.ArtistName = dict["artistName"].ToString();
                }
                if (dict.ContainsKey("artistId"))
                {
                    info.ArtistId = dict["artistId"].ToString();
                }
                if (dict.ContainsKey("genre"))
                {
                    info.Genre = dict["genre"].ToString();
                }
                if (dict.ContainsKey("genreId"))
                {
                    info.GenreId = dict["genreId"].ToString();
                }
                if (dict.ContainsKey("softwareType"))
                {
                    info.SoftwareType = dict["softwareType"].ToString();
                }
                // itemId takes priority. Otherwise the string form of the download-info entry is
                // stored.
                if (dict.ContainsKey("itemId"))
                {
                    info.ItemId = dict["itemId"].ToString();
                }
                else if (dict.ContainsKey("com.apple.iTunesStore.downloadInfo"))
                {
                    info.ItemId = dict["com.apple.iTunesStore.downloadInfo"].ToString();
                }
                if (dict.ContainsKey("priceOverride"))
                {
                    info.Price = dict["priceOverride"].ToString();
                }

                if (dict.ContainsKey("sorftwareVersionExternalIdentifiers"))
                {
                    info.MinimumOSVersion = dict["sorftwareVersionExternalIdentifiers"].ToString();
                }

                // The first candidate becomes AppIconUrl only while AppIconUrl is empty or holds
                // "Unknow...". AnalyseIcon later replaces it with the path of the file it finds.
                strs = GetIconNameFromPlist(dict, onlyOne);

                if (info.AppIconUrl.Length == 0 || info.AppIconUrl == "Unknow...")
                {
                    if (strs.Count > 0)
                    {
                        info.AppIconUrl = strs[0];
                    }
                }

                // Two entries give iPhoneAndiPad. A single entry equal to 2 gives iPad. Anything
                // else, including a single 1 or three entries, gives iPhone.
                if (dict.ContainsKey("deviceFamily"))
                {
                    Array deviceFamilies = dict["deviceFamily"] as Array;
                    if (deviceFamilies.Length == 2)
                    {
                        info.UIDeviceFamily = UIDeviceFamily.iPhoneAndiPad;
                    }
                    else if (deviceFamilies.Length == 1 && System.Convert.ToInt32(deviceFamilies.GetValue(0)) == 2)
                    {
                        info.UIDeviceFamily = UIDeviceFamily.iPad;
                    }
                    else
                    {
                        info.UIDeviceFamily = UIDeviceFamily.iPhone;
                    }
                }

                // A bool is used directly. A string counts as true for "true" or "yes" in any
                // case. Other value types leave the field unchanged.
                if (dict.ContainsKey("UIFileSharingEnabled"))
                {
                    var enableFill = dict["UIFileSharingEnabled"];
                    if (enableFill is bool)
                    {
                        info.UIFileSharingEnabled = System.Convert.ToBoolean(enableFill);
                    }
                    else if (enableFill is string)
                    {
                        info.UIFileSharingEnabled = (string.Compare(enableFill.ToString(), "true", true) == 0 || string.Compare(enableFill.ToString(), "yes", true) == 0);
                    }
                }

                if (dict.ContainsKey("CFBundleExecutable"))
                {
                    info.ExecutableName = dict["CFBundleExecutable"].ToString();
                }

                // Collects CFBundleURLSchemes from each entry, whether it is an array or a single
                // string, and joins them with newlines. For example, ["a","b"] and "c" give
                // "a\nb\nc". A non-dictionary entry or a non-string scheme throws, is printed to
                // debug output, and leaves UrlSchemes as it was.
                if (dict.ContainsKey("CFBundleURLTypes"))
                {
                    try
                    {
                        List<string> strUrlSchemeList = new List<string>();
                        System.Collections.IEnumerable urlArraysObj = (System.Collections.IEnumerable)dict["CFBundleURLTypes"];
                        foreach (Dictionary<object, object> urlDict in urlArraysObj)
                        {
                            if (urlDict != null && urlDict.ContainsKey("CFBundleURLSchemes"))
                            {
                                if (urlDict["CFBundleURLSchemes"] is Array)
                                {
                                    Array strUrlScheme = (System.Array)urlDict["CFBundleURLSchemes"];
                                    foreach (string str in strUrlScheme)
                                    {
                                        strUrlSchemeList.Add(str);
                                    }
                                }
                                else if (urlDict["CFBundleURLSchemes"] is string)
                                {
                                    strUrlSchemeList.Add(urlDict["CFBundleURLSchemes"].ToString());
                                }
                            }
                        }
                        info.UrlSchemes = string.Join(Environment.NewLine, strUrlSchemeList.ToArray());
                    }
                    catch (Exception ex)
                    {
                        Debug.Print(ex.ToString());
                    }
                }

                if (dict.ContainsKey("storeItemId"))
                {
                    info.StoreId = dict["storeItemId"].ToString();
                }

                if (dict.ContainsKey("bundleVersion"))
                {
                    long versionId;
                    // Set only when bundleVersion parses as a whole number, such as "1234";
                    // "1.2.3" leaves VersionId unchanged.
                    if (long.TryParse(dict["bundleVersion"].ToString(), out versionId))
                        info.VersionId = versionId;
                }
            }

            // Runs even when the plist did not parse. Any AppleId without "@", or one containing
            // "itunes.apple.com", is cleared, so only values shaped like an account name remain.
            if (!info.AppleId.Contains("@") || info.AppleId.Contains("itunes.apple.com"))
            {
                info.AppleId = "";
            }

            return strs;
        }//end of Read PackageInfo



        /// <summary>
        /// 获取所有可能的图标名称
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="onlyOne"></param>
        /// <returns></returns>
        public static List<string> GetIconNameFromPlist(Dictionary<object, object> dict, bool onlyOne)
        {
            // Gathers icon names from several keys in a fixed order: CFBundleIcons primary icon,
            // Icon, CFBundleIconFiles, softwareIconNeedsShine, softwareIcon512x512. With onlyOne,
            // later keys are used only while nothing has been found. Every name gets ".png" unless
            // it already has a common image extension, and exact duplicates are dropped. Any
            // failure is logged and the names gathered so far are returned.
            List<string> strs = new List<string>();
            try
            {
                List<string> tempIcons = new List<string>();
                if (dict.ContainsKey("CFBundleIcons"))
                {
                    if (tempIcons.Count == 0 || !onlyOne)
                    {
                        try
                        {
                            // A cast failure here is swallowed by the inner catch, so a malformed
                            // CFBundleIcons entry does not stop the later keys from being read.
                            Dictionary<object, object> arrayIcons = (Dictionary<object, object>)dict["CFBundleIcons"];
                            if (arrayIcons != null && arrayIcons.ContainsKey("CFBundlePrimaryIcon"))
                            {
                                Dictionary<object, object> dictPrimaryIcon = arrayIcons["CFBundlePrimaryIcon"] as Dictionary<object, object>;
                                if (dictPrimaryIcon.ContainsKey("CFBundleIconFiles"))
                                {
                                    foreach (string str in GetPackageInfoList(dictPrimaryIcon, "CFBundleIconFiles", onlyOne))
                                    {
                                        //遍历出来的图标如果是不带@2x的则加上
                                        if (!str.ToLower().Contains("@2x") && !str.EndsWith(".png"))
                                        {
                                            tempIcons.Add(str + "@2x");
                                            tempIcons.Add(str);
                                        }
                                        else
                                            tempIcons.Add(str);
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }

                // This key appears in iTunesMetadata.plist; the keys further down cover
                // iTunesArtwork.plist.
                if (dict.ContainsKey("Icon")) //iTunesMetadata.plist
                {
                    if (tempIcons.Count == 0 || !onlyOne)
                        tempIcons.AddRange(GetPackageInfoList(dict, "Icon", onlyOne));
                }
                if (dict.ContainsKey("CFBundleIconFiles"))
                {
                    if (tempIcons.Count == 0 || !onlyOne)
                        tempIcons.AddRange(GetPackageInfoList(dict, "CFBundleIconFiles", onlyOne));
                }
                if (dict.ContainsKey("softwareIconNeedsShine")) //iTunesArtwork.plist
                {
                    if (tempIcons.Count == 0 || !onlyOne)
                        tempIcons.AddRange(GetPackageInfoList(dict, "softwareIconNeedsShine", onlyOne));
                }
                if (dict.ContainsKey("softwareIcon512x512"))
                {
                    if (tempIcons.Count == 0 || !onlyOne)
                    {
                        try
                        {
                            Dictionary<object, object> arrayIcons = (Dictionary<object, object>)dict["softwareIcon512x512"];
                            if (arrayIcons != null && arrayIcons.ContainsKey("CFBundlePrimaryIcon"))
                            {
                                Dictionary<object, object> dictPrimaryIcon = arrayIcons["CFBundlePrimaryIcon"] as Dictionary<object, object>;
                                if (dictPrimaryIcon.ContainsKey("CFBundleIconFiles"))
                                {
                                    tempIcons.AddRange(GetPackageInfoList(dictPrimaryIcon, "CFBundleIconFiles", onlyOne));
                                }
                            }
                        }
                        catch { }
                    }
                }



                foreach (string str in tempIcons)
                {
                    string icon = str;

                    if (!icon.ToLower().EndsWith(".png") && !icon.ToLower().EndsWith(".jpeg") && !icon.ToLower().EndsWith(".jpg") && !icon.ToLower().EndsWith(".bmp") && !icon.ToLower().EndsWith(".ico") && !icon.ToLower().EndsWith(".gif"))
                    {
                        icon = icon + ".png";
                    }

                    // The duplicate check is case-sensitive, so "Icon.png" and "icon.png" are both
                    // kept.
                    if (!strs.Contains(icon))
                        strs.Add(icon);
                }//end of each item

            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "ReadPackageInfo-2");
            }
            return strs;
        }

        /// <summary>
        /// A string value becomes a one-item list. For an array, names containing "76x76", "57x57",
        /// "29x29" or "thumbnail.png" are skipped, and with onlyOne the loop stops at the first
        /// name kept. Other value types or non-string elements throw; the error is logged and the
        /// list built so far is returned.
        /// </summary>
        private static List<string> GetPackageInfoList(Dictionary<object, object> dict, string key, bool onlyOne)
        {
            List<string> strs = new List<string>();
            try
            {
                if (dict[key] is string)
                {
                    strs.Add(dict[key].ToString());
                }
                else
                {
                    Array iconFiles = (System.Array)dict[key];
                    if (iconFiles.Length > 0)
                    {
                        foreach (string strItem in iconFiles)
                        {
                            if (!strItem.Contains("76x76") && !strItem.Contains("57x57") && !strItem.Contains("29x29") && !strItem.Contains("thumbnail.png"))
                            {
                                strs.Add(strItem);
                                if (onlyOne)
                                    break;
                            }

                        }
                        // When every name was filtered out, the first element is used anyway, so a
                        // non-empty array always yields a name. For example, ["A-29x29","A-76x76"]
                        // gives ["A-29x29"].
                        if (strs.Count == 0)
                            strs.Add(iconFiles.GetValue(0).ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "GetPackageInfoList");
            }
            return strs;
        }

        /// <summary>
        /// Returns the full path of the first immediate subdirectory whose name ends in ".app" in
        /// any case, in the order Directory.GetDirectories returns them. It returns "" when the
        /// path is missing or no subdirectory matches.
        /// </summary>
        private static string GetSubFolder(string path)
        {
            if (Directory.Exists(path))
            {
                var folderList = Directory.GetDirectories(path);
                foreach (var f in folderList)
                {
                    if (f.EndsWith(".app", StringComparison.OrdinalIgnoreCase))
                    {
                        return f;
                    }
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// 获取plist文件的DisplyName属性
        /// </summary>
        /// <param name="strInfoPlist"></param>
        /// <returns></returns>
        public static string GetDisplayName(string strInfoPlist)
        {
            string displayName = string.Empty;
            try
            {
                // Errors from parsing or from a root that is not a dictionary are caught and
                // logged, and "" is returned.
                if (File.Exists(strInfoPlist))
                {
                    Dictionary<object, object> dict =
                                   (Dictionary<object, object>)CoreFoundation.ManagedPropertyListFromXMLData(strInfoPlist);
                    if (dict != null && dict.ContainsKey("bundleDisplayName"))
                    {
                        displayName = dict["bundleDisplayName"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(strInfoPlist + "  Exception:" + ex.ToString(), "getDisplayName");
            }
            return displayName;
        }


        /// <summary>
        /// 读取embedded.mobileprovision文件
        /// </summary>
        /// <param name="info"></param>
        /// <param name="fileEmbedded"></param>
        public static void ReadEmbededMobileProvision(PackageInfo info, string fileEmbedded)
        {
            try
            {
                // The profile is read as UTF-8 text and searched by key with the Utility helpers,
                // so the XML embedded in the file is found without parsing the file's outer
                // structure.
                if (!File.Exists(fileEmbedded))
                {
                    return;
                }
                var xmlString = File.ReadAllText(fileEmbedded, Encoding.UTF8);
                info.ProvisionedDevices = Utility.SearchXmlByKeyAsArray(xmlString, "ProvisionedDevices", "dict");
                // CrackedInfo is taken from the profile text here, before GetPackageInfo decides
                // whether to run its own crack check.
                info.CrackedInfo = Utility.ReadCrakedInfo(xmlString);

                var expiratonDate = Utility.SearchXmlByKeyAsString(xmlString, "ExpirationDate", "date");
                // Expiry, cosigner and certificate dates are read only when an ExpirationDate
                // value is found. DateTime.Parse throws on an unparsable value, and that is logged
                // by the catch below.
                if (!string.IsNullOrEmpty(expiratonDate))
                {
                    info.ProvisionedExpirationDate = DateTime.Parse(expiratonDate);
                    info.CosignedName = Utility.SearchXmlByKeyAsString(xmlString, "ApplicationIdentifierPrefix");
                    // The application identifier prefix is HTML-decoded, so entities such as
                    // "&amp;" become their characters.
                    info.CosignedName = HttpUtility.HtmlDecode(info.CosignedName);
                    //读取证书的实际有效期
                    var keyDataCers = Utility.SearchXmlByKeyAsArray(xmlString, "DeveloperCertificates", "array");
                    if (keyDataCers.Count > 0)
                    {
                        var realProvisionedExpirationDate = GetProvisionedExpirationDate(keyDataCers);
                        // The profile's expiry is lowered to the certificate date when the
                        // certificate ends sooner. For example, a profile valid 12 more months
                        // with a certificate valid 3 more months keeps the 3-month date. MinValue
                        // means no certificate date could be parsed.
                        if (realProvisionedExpirationDate != DateTime.MinValue && realProvisionedExpirationDate < info.ProvisionedExpirationDate)
                        {
                            info.ProvisionedExpirationDate = realProvisionedExpirationDate;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "ReadEmbededMobileProvision");
            }
        }


        /// <summary>
        /// Decodes each Base64 DER certificate and returns the latest expiry among them, or
        /// MinValue when the list is empty or no date parses. Invalid Base64 throws, and the
        /// exception reaches ReadEmbededMobileProvision's catch.
        /// </summary>
        private static DateTime GetProvisionedExpirationDate(List<string> base64CerList)
        {
            DateTime firstExpirationDate = DateTime.MinValue;
            foreach (var base64 in base64CerList)
            {
                DateTime dtExpirationDate = DateTime.Today;
                X509Certificate cer = new X509Certificate(
                    Convert.FromBase64String(base64));
                // GetExpirationDateString returns a culture-formatted local time string, which
                // TryParse reads back using the current culture.
                if (DateTime.TryParse(cer.GetExpirationDateString(), out dtExpirationDate))
                {
                    if (dtExpirationDate > firstExpirationDate)
                    {
                        firstExpirationDate = dtExpirationDate;
                    }
                }
            }
            return firstExpirationDate;
        }

        static void ReadUnzipStringsPackage()
        {
            // The lists are filled only on the first call. The "@2x" names come first, so the
            // larger artwork wins when several exist.
            if (unzipStrings.Count == 0)
            {
                //加入常见icon图标
                unzipStrings.Add("iTunesArtwork@2x");
                unzipStrings.Add("iTunesArtwork@2");
                unzipStrings.Add("iTunesArtwork");
                unzipStrings.Add("iTunesArtwork.png");
                foreach (string s in unzipStrings)
                {
                    unzipDirs.Add(string.Format("Payload/{0}", s));
                }
            }
        }

        /// <summary>
        /// 检索所有图片的NoCompress状态，取得
        /// </summary>
        /// <param name="listIcon"></param>
        /// <returns></returns>
        public static List<string> CheckIconList(List<string> listIcon)
        {
            List<string> listCheckNoCompress = new List<string>();
            foreach (string s in listIcon)
            {
                string icon = Path.GetFileNameWithoutExtension(s);
                string iconExt = Path.GetExtension(s);
                string nocompressIcon = string.Empty;
                if (!icon.EndsWith("~nocompress"))
                {
                    if (icon.ToLower().Contains("@2x"))
                    {
                        // For "@2x" names the marker is swapped in place, so the variant keeps the
                        // original extension.
                        nocompressIcon = s.Replace("@2x", "~nocompress");
                    }
                    else
                    {
                        nocompressIcon = icon + "~nocompress" + iconExt;
                    }
                }

                string sIcon = s;
                if (!listCheckNoCompress.Contains(sIcon))
                {
                    listCheckNoCompress.Add(sIcon);
                }

                if (!sIcon.Contains("@2x"))
                {
                    sIcon = sIcon.Replace("@2x", string.Empty);
                    if (!listCheckNoCompress.Contains(sIcon))
                    {
                        listCheckNoCompress.Add(sIcon);
                    }
                }

                if (!string.IsNullOrEmpty(nocompressIcon))
                {
                    sIcon = nocompressIcon;
                    if (!listCheckNoCompress.Contains(sIcon))
                    {
                        listCheckNoCompress.Add(sIcon);
                    }
                    if (sIcon.Contains("~nocompress"))
                    {
                        // The "~normal" variant is derived from the "~nocompress" one, so both are
                        // tried for the same base name.
                        sIcon = sIcon.Replace("~nocompress", "~normal");
                        if (!listCheckNoCompress.Contains(sIcon))
                        {
                            listCheckNoCompress.Add(sIcon);
                        }
                    }
                }
            }

            return listCheckNoCompress;
        }

        /// <summary>
        /// Finds an icon file for the package and stores its path in AppIconUrl. Given candidate
        /// names, it builds file paths inside outPackageInfoPath plus "~nocompress" and "~normal"
        /// variants, and uses the first that exists. Failing that, or when readNew is set, it
        /// extracts those names from the archive and looks again. With no candidates it falls back
        /// to the fixed iTunesArtwork names. The return value tells GetPackageInfo whether to try
        /// again with the full candidate list.
        /// </summary>
        public static bool AnalyseIcon(FileSharingPackageInfo pkgInfo, string fileOnPC, bool readNew, string outPackageInfoPath, List<string> listIcon)
        {
            bool foundIcon = false;
            string payLoadFolder = string.Empty;

            //存在包装图片说明，从文件中检出特定文件
            if (listIcon.Count > 0)
            {
                string nocompressIcon = string.Empty;
                List<string> listPossibleIcons = new List<string>();

                //遍历所有的包装图片，判断是否在文件夹中存在
                foreach (var icon in listIcon)
                {
                    // After the loop, payLoadFolder holds the directory of the last candidate,
                    // with a trailing "/" when non-empty. That single folder is used for every
                    // archive entry extracted below.
                    payLoadFolder = Path.GetDirectoryName(icon);
                    if (payLoadFolder.Length > 0)
                    {
                        payLoadFolder = payLoadFolder.TrimEnd(("/").ToCharArray()) + "/";
                    }

                    string icontemp = Path.GetFileNameWithoutExtension(icon);
                    string iconextemp = Path.GetExtension(icon);
                    string tempNocompressIcon = string.Empty;
                    if (!icontemp.Contains("~nocompress"))
                    {
                        if (icontemp.ToLower().Contains("@2x"))
                        {
                            tempNocompressIcon = pkgInfo.AppIconUrl.Replace("@2x", "~nocompress");
                        }
                        else
                        {
                            tempNocompressIcon = icontemp + "~nocompress" + iconextemp;
                        }
                    }

                    // Only the file name is kept, so each candidate is looked for directly in
                    // outPackageInfoPath whatever folder the plist named.
                    string poppibleIcon = Path.Combine(outPackageInfoPath, Path.GetFileName(icon));
                    if (!listPossibleIcons.Contains(poppibleIcon))
                    {
                        listPossibleIcons.Add(poppibleIcon);
                    }

                    if (!poppibleIcon.Contains("@2x"))
                    {
                        poppibleIcon = poppibleIcon.Replace("@2x", string.Empty);
                        if (!listPossibleIcons.Contains(poppibleIcon))
                        {
                            listPossibleIcons.Add(poppibleIcon);
                        }
                    }

                    if (!string.IsNullOrEmpty(tempNocompressIcon))
                    {
                        poppibleIcon = Path.Combine(outPackageInfoPath, tempNocompressIcon);
                        if (!listPossibleIcons.Contains(poppibleIcon))
                        {
                            listPossibleIcons.Add(poppibleIcon);
                        }
                        if (poppibleIcon.Contains("~nocompress"))
                        {
                            poppibleIcon = poppibleIcon.Replace("~nocompress", "~normal");
                            if (!listPossibleIcons.Contains(poppibleIcon))
                            {
                                listPossibleIcons.Add(poppibleIcon);
                            }
                        }
                    }
                }


                //如果文件夹中存在图片则直接加载，不从压缩包中加载
                foreach (var poppobleIcon in listPossibleIcons)
                {
                    // The first existing path in list order wins, so names from the plist come
                    // before their "~nocompress" and "~normal" variants.
                    if (File.Exists(poppobleIcon))
                    {
                        nocompressIcon = poppobleIcon;
                        foundIcon = true;
                        break;
                    }
                }

                //没有从文件中找到，那么从压缩包指出来
                if (string.IsNullOrEmpty(nocompressIcon) || readNew)
                {
                    List<string> lisIcons = new List<string>();
                    foreach (var posIcon in listPossibleIcons)
                    {
                        lisIcons.Add("Payload/" + payLoadFolder + Path.GetFileName(posIcon));
                    }

                    Utility.unzip(fileOnPC, outPackageInfoPath, lisIcons.ToArray());

                    //再次遍历文件夹，找到文件
                    {
                        nocompressIcon = string.Empty;
                        foundIcon = false;
                        foreach (var poppobleIcon in listPossibleIcons)
                        {
                            if (File.Exists(poppobleIcon))
                            {
                                nocompressIcon = poppobleIcon;
                                foundIcon = true;
                                break;
                            }
                        }
                    }
                }

                // Set even when nothing was found, which replaces the plist name stored earlier
                // with "".
                pkgInfo.AppIconUrl = nocompressIcon;
            }
            else
            {
                //没有指定包装内图片，那么从包里检索出常用的图片名即可
                ReadUnzipStringsPackage();
                // AppIconUrl is not reset in this branch, and the fixed names are tried in the
                // order ReadUnzipStringsPackage added them.
                foreach (var iconUnzip in unzipStrings)
                {
                    // outPackageInfoPath has no trailing separator here, so the file name is
                    // joined to the folder path with a separator.
                    string icon = Path.Combine(outPackageInfoPath, iconUnzip);
                    if (File.Exists(icon))
                    {
                        pkgInfo.AppIconUrl = icon;
                        break;
                    }
                }

                if (pkgInfo.AppIconUrl.Length <= 0)
                {
                    // The archive is opened only when none of the fixed names already exists in
                    // the cache folder.
                    Utility.unzip(fileOnPC, outPackageInfoPath, unzipDirs.ToArray());
                    foreach (var iconUnzip in unzipStrings)
                    {
                        string icon = Path.Combine(outPackageInfoPath, iconUnzip);
                        if (File.Exists(icon))
                        {
                            pkgInfo.AppIconUrl = icon;
                            foundIcon = true;
                            break;
                        }
                    }
                }
            }

            return foundIcon;

        }

        /// <summary>
        /// 记录软件包长度，供下次比较是否变化
        /// </summary>
        /// <param name="destStrWithoutExtension">带路径字符，不带.ipa后缀</param>
        /// <param name="fileLenth">软件包长度</param>
        static void SaveNewLength(string destStrWithoutExtension, long fileLenth)
        {
            try
            {
                if (!Directory.Exists(destStrWithoutExtension))
                    Directory.CreateDirectory(destStrWithoutExtension);

                //存储已经存在的文本文件
                foreach (string f in Directory.GetFiles(destStrWithoutExtension, "*.txt"))
                {
                    try
                    {
                        File.Delete(f);
                    }
                    catch { }
                }

                string fileName = string.Format(@"{0}/{1}.txt", destStrWithoutExtension, fileLenth);
                {
                    var fs = new FileStream(fileName, FileMode.Create);
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                Debug.Print(ex.ToString());
            }
        }

        /// <summary>
        /// 比较长度，如果长度不相同，返回true
        /// </summary>
        /// <param name="destStrWithoutExtension">带路径字符，不带.ipa后缀</param>
        /// <param name="fileLenth">前后长度比较</param>
        /// <returns></returns>
        static bool LengthChanged(string destStrWithoutExtension, long fileLenth)
        {
            bool changed = false;
            long previousLen = -1;
            try
            {
                if (Directory.Exists(destStrWithoutExtension))
                {
                    string[] files = Directory.GetFiles(destStrWithoutExtension, "*.txt");
                    int i = 0;
                    while (i < files.Length)
                    {
                        // Only the first .txt file returned is read: Common.GetDigit takes the
                        // digits from its name without extension and the loop exits at once.
                        previousLen = Convert.ToInt32(quameVik.CoreFoundation.Common.GetDigit(Path.GetFileNameWithoutExtension(files[i])));
                        break;
                    }
                    // An unchanged -1 means no marker was found, which counts as a change and
                    // forces extraction.
                    if (previousLen == -1 || previousLen != fileLenth)
                    {
                        changed = true;
                    }
                }
                else
                {
                    changed = true;
                }
            }
            catch (Exception ex)
            {
                Debug.Print(ex.ToString());
            }
            return changed;
        }


        /// <summary>
        /// 锁定文件，防止异步操作相同文件解压导致失败
        /// </summary>
        /// <param name="file"></param>
        /// <param name="action">false:判断是否锁定，true:解除锁定</param>
        static bool LockFileName(string file, bool action)
        {
            bool isReading = false;
            lock (_readPackage)
            {
                // Lower-casing and trimming make differently cased spellings of one path share one
                // entry.
                file = file.ToLower().Trim();
                if (action)
                {
                    if (_readingPkgList.Contains(file))
                    {
                        _readingPkgList.Remove(file);
                    }
                }
                else
                {
                    if (_readingPkgList.Contains(file))
                    {
                        isReading = true;
                    }
                    else
                    {
                        _readingPkgList.Add(file);
                    }
                }
            }

            return isReading;
        }


    }
}
