/*
 * Reads an iOS firmware package's build metadata into a FirmwareInfo, caching the extracted
 * manifest on disk so later reads can skip extraction. For a ".ipsw" file, GetFirmwareInfo
 * extracts only BuildManifest.plist into a folder named after the package under
 * Folder.CacheFirmwareFolder. An empty "<length>.cache" marker in that folder records the package
 * byte size, and the extraction is reused while that size matches. The manifest's supported
 * product types and its product and build versions are then copied into the result, and a SHA-1 is
 * added for non-beta packages. A lock-guarded static list of normalized paths makes concurrent
 * callers for the same package wait, and GetFirmwareInfo removes its entry before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using quameVik.CoreFoundation;
using System.Xml.Linq;

namespace quameVik.Device
{
	/// <summary>
	/// All members are static except the empty constructor, so the in-progress list and the on-disk
	/// cache are shared by every caller in the process.
	/// </summary>
	public class FirmwareInfoReader
	{
		#region 静态变量

        //值为文件的完整路径
        static List<string> s_reading = new List<string>();
        /// <summary>
        /// Lock object for s_reading. beginRead is the only code that touches the list, and it does
        /// so entirely inside a lock on this object.
        /// </summary>
        static object oTobj2 = new object();

        public FirmwareInfoReader()
        {
        }

        /// <summary>
        /// Builds the cache path by appending the package file name and, when strFamily is
        /// non-empty, the family name, each followed by a backslash. For example, "D:\fw\x.ipsw"
        /// with "iPhone" gives CacheFirmwareFolder + "x.ipsw\iPhone\". Failures to create a
        /// directory are logged, and the path is still returned.
        /// </summary>
        public static string GetFirmwareInfoCacheFolder(string fileOnPC, string strFamily)
        {
            string folder = Folder.CacheFirmwareFolder + Path.GetFileName(fileOnPC) + "\\";
            if (!Directory.Exists(folder))
            {
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch (Exception error)
                {
                    Common.LogException(folder + " : " + error.ToString(), "FirmwareInfoReader.cs GetFirmwareInfoCacheFolder");
                }
            }
            if (!string.IsNullOrEmpty(strFamily))
            {
                folder = folder + strFamily + "\\";
                if (!Directory.Exists(folder))
                {
                    try
                    {
                        Directory.CreateDirectory(folder);
                    }
                    catch (Exception error)
                    {
                        Common.LogException(folder + " : " + error.ToString(), "FirmwareInfoReader.cs GetFirmwareInfoCacheFolder strFamily");
                    }
                }
            }
            return folder;
        }

        public static FirmwareInfo GetFirmwareInfo(string fileOnPC, bool IsBata)
        {
            return GetFirmwareInfo(fileOnPC, false, IsBata);
        }

        //如果ipsw有更新需要重新生成缓存的，需要设置为true
        public static FirmwareInfo GetFirmwareInfo(string fileOnPC, bool readNew, bool IsBata)
        {
            // Every early exit returns this object, so a missing or non-ipsw file yields default
            // values with FirmwarePath unset.
            FirmwareInfo fi = new FirmwareInfo();

            // Returning here skips beginRead entirely, so a missing file never registers an
            // in-progress entry.
            if (!File.Exists(fileOnPC))
            {
                return fi;
            }

            try
            {
                DateTime dt = DateTime.Now;
                // The first beginRead(false) call registers the path and returns false, so the
                // loop body never runs. While another caller holds the same path, it polls every
                // 0.5 seconds. After 25 seconds it proceeds without registering.
                while (beginRead(fileOnPC, false))
                {
                    Utility.WaitSeconds(0.5);
                    if (DateTime.Now.Subtract(dt).TotalSeconds > 25)
                    {
                        break;
                    }
                }

                FileInfo fif = new FileInfo(fileOnPC);
                // The extension is lowercased, so ".IPSW" also takes the extraction branch.
                string exOnPC = Path.GetExtension(fileOnPC).ToLower();

                // This is the same folder that GetFirmwareInfoCacheFolder returns without a
                // family. The trailing backslash lets updateCacheFile append the marker name
                // directly.
                string folder = Folder.CacheFirmwareFolder + Path.GetFileName(fileOnPC) + "\\";

                if (exOnPC == ".ipsw")
                {
                    // readNew forces re-extraction, for when a package has been replaced by one of
                    // the same size that the marker check would accept.
                    bool blnNeedUnzip = readNew;
                    if (!blnNeedUnzip)
                    {
                        blnNeedUnzip = isNeedUnzip(folder, fif.Length);
                    }

                    if (blnNeedUnzip)
                    {
                        try
                        {
                            //删除旧的缓存目录
                            if (Directory.Exists(folder))
                            {
                                // The whole cached folder is removed before extracting, so stale
                                // files from an older package cannot remain. Deletion errors are
                                // ignored, and extraction is attempted anyway.
                                Directory.Delete(folder, true);
                            }
                        }
                        catch
                        {
                        }

                        List<string> unzipFiles = new List<string>();


                        List<UnzipInfo> toUnzipList = new List<UnzipInfo>();

                        //BuildManifest.plist BuildIdentities生产固件使用
                        toUnzipList.Add(new UnzipInfo("BuildManifest.plist", false, false));

                        // Only BuildManifest.plist is requested. The returned count is treated as
                        // the number of files extracted.
                        int count = (int)Utility.unzip(fileOnPC, folder, toUnzipList, unzipFiles, true, false, true, null);
                        // If nothing was extracted, no marker is written, so isNeedUnzip reports
                        // true on the next call and extraction is retried.
                        if (count <= 0)
                        {
                            unzipFiles.Clear();
                            // Jumping to EX_READ still releases the in-progress entry. The result
                            // is returned without FirmwarePath or any manifest data.
                            goto EX_READ;
                        }

                        unzipFiles.Clear();

                        //生成新文件
                        updateCacheFile(folder, fif.Length);

                    }
                }
                else
                {
                    goto EX_READ;
                }

                //必须BuildManifest.plist这种格式
                string filePath = Path.Combine(folder, "BuildManifest.plist");

                // FirmwarePath is set before parsing, so it survives even if parsing fails and the
                // exception is logged below.
                fi.FirmwarePath = fileOnPC;
                //装载plist文件
                GetBuildInfoToFirmwareInfo(fi, filePath);

                fi.IsBata = IsBata;

                // Beta packages skip hashing, which reads the whole package file, and Sha1 keeps
                // its default.
                if (!IsBata)
                {
                    fi.Sha1 = Common.GetSha1HexFromFile(fileOnPC);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "GetFirmwareInfo");
            }

            // This is reached from the success path, from the catch block and from both gotos, so
            // the in-progress entry for this path is removed after registration however the method
            // ends.
            EX_READ:
            beginRead(fileOnPC, true);
            return fi;
        }

        //将Buildmanifest 里的信息增加到FirmwareInfo中
        private static void GetBuildInfoToFirmwareInfo(FirmwareInfo Fi, string filePath)
        {
            // Returns silently when the manifest is missing or the target is null, leaving Fi's
            // fields unchanged.
            if (!File.Exists(filePath) || Fi == null)
            {
                return;
            }

            // The cast sits outside the try, so a parse result that is not a dictionary throws to
            // GetFirmwareInfo, where it is logged.
            Dictionary<Object, Object> buildManifest = (Dictionary<Object, Object>)CoreFoundation.ManagedPropertyListFromXMLData(filePath);

            try
            {
                if (buildManifest == null)
                {
                    return;
                }

                //"SupportedProductTypes" - Array
                //"ProductVersion" - "11.2.6"
                //"BuildVersion" - "15D100"

                if (buildManifest.ContainsKey("SupportedProductTypes"))
                {
                    Object objSupportedProductTypes = buildManifest["SupportedProductTypes"];
                    // SupportedProductTypes is cleared only when the value is an array. A missing
                    // or non-array value keeps the existing list.
                    if(objSupportedProductTypes != null && objSupportedProductTypes is System.Array)
                    {
                        Fi.SupportedProductTypes.Clear();
                        // Each element is cast to string by the foreach. A non-string element
                        // throws, and the exception is logged in the catch below after any earlier
                        // elements were added.
                        foreach(string strType in (System.Array)objSupportedProductTypes) 
                        {
                            Fi.SupportedProductTypes.Add(strType);
                        }
                    }
                }

                //Product 固件版本
                if (buildManifest.ContainsKey("ProductVersion"))
                {
                    Fi.ProductVersion = buildManifest["ProductVersion"].ToString();
                }

                //Build 固件编译版本
                if (buildManifest.ContainsKey("BuildVersion"))
                {
                    Fi.BuildVersion = buildManifest["BuildVersion"].ToString();
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "GetBuildInfoToFirmwareInfo");
            }
        }

        /// <summary>
        /// Returns a single-element list for a string value. For an array, it keeps entries without
        /// the words Erase, Diags, Research or SalesFactory, optionally only the first. For
        /// example, ["Erase","Update","Diags"] gives ["Update"]. A missing key throws, which is
        /// logged, and an empty list is returned.
        /// </summary>
        private static List<string> GetListFromObject(Dictionary<Object, Object> dicContainer, string key, Boolean returnFirstFound)
        {
            List<string> retList = new List<string>();

            try
            {
                if (dicContainer[key] is string)
                {
                    retList.Add(dicContainer[key].ToString());
                }
                else
                {
                    Array arrTypes = (Array)dicContainer[key];
                    if (arrTypes.Length > 0)
                    {
                        foreach (string strInfo in arrTypes)
                        {
                            if (!strInfo.Contains("Erase") && !strInfo.Contains("Diags")
                                && !strInfo.Contains("Research") && !strInfo.Contains("SalesFactory"))
                            {
                                retList.Add(strInfo);
                                if (returnFirstFound)
                                {
                                    break;
                                }
                            }
                        }

                        // If every entry was filtered out, element 0 is returned anyway, so
                        // ["Erase"] yields ["Erase"] rather than an empty list.
                        if (retList.Count == 0)
                        {
                            retList.Add(arrTypes.GetValue(0).ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "GetListFromObject");
            }

            return retList;
        }

        /// <summary>
        /// Returns the first subdirectory in Directory.GetDirectories order whose name ends in
        /// ".tmp", ignoring case. Returns an empty string if there is none or the folder is
        /// missing.
        /// </summary>
        static string GetTempFolder(string a_work_folder)
        {
            string strTemp = string.Empty;
            if (Directory.Exists(a_work_folder))
            {
                string[] a_folders = Directory.GetDirectories(a_work_folder);
                foreach (string a_folder in a_folders)
                {
                    if (a_folder.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase))
                    {
                        return a_folder;
                    }
                }
            }
            return strTemp;
        }

        /// <summary>
        /// Returns the ProductType value from a plist file, or an empty string if the file is
        /// missing, has no such key or fails to parse.
        /// </summary>
        static string GetProductType(string a_file_info)
        {
            string strProductType = string.Empty;
            try
            {
                if (File.Exists(a_file_info))
                {
                    Dictionary<object, object> dicFileInfo = (Dictionary<object, object>)CoreFoundation.ManagedPropertyListFromXMLData(a_file_info);
                    if (dicFileInfo != null)
                    {
                        if (dicFileInfo.ContainsKey("ProductType"))
                        {
                            strProductType = dicFileInfo["ProductType"].ToString();
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Common.LogException(a_file_info + " : " + error.ToString(), "dunzip");
            }
            return strProductType;
        }

        static string GetProductVersion(string a_filename)
        {
            string strResult = string.Empty;
            if (!File.Exists(a_filename))
            {
                return strResult;
            }
            string strFileContainer = string.Empty;
            using (StreamReader sr = new StreamReader(a_filename))
            {
                strFileContainer = sr.ReadToEnd();
            }
            // ProductVersion is read only when the ProductType lookup returns true. Otherwise the
            // empty string passes through the decoding step unchanged.
            if (Utility.SearchXmlByKeyAsBoolean(strFileContainer, "ProductType"))
            {
                strResult = Utility.SearchXmlByKeyAsString(strFileContainer, "ProductVersion");
            }
            // The value is taken from raw XML text, so entities such as &amp; are decoded.
            strResult = System.Web.HttpUtility.HtmlDecode(strResult);
            return strResult;
        }

        /// <summary>
        ///     更新缓存文件
        /// </summary>
        /// <param name="a_folder">文件目录</param>
        /// <param name="filelen">文件长度</param>
        static void updateCacheFile(string a_folder, long filelen)
        {
            try
            {
                if (!Directory.Exists(a_folder))
                {
                    Directory.CreateDirectory(a_folder);
                }
                // Only top-level markers are removed, which leaves one marker per folder for
                // isNeedUnzip to read.
                string[] a_files = Directory.GetFiles(a_folder, "*.cache", SearchOption.TopDirectoryOnly);
                foreach (string a_file in a_files)
                {
                    try
                    {
                        File.Delete(a_file);
                    }
                    catch
                    {
                    }
                }
                // The marker file is empty, and its name is the byte length. For example, folder
                // "...\x.ipsw\" with length 5000 gives "...\x.ipsw\5000.cache".
                using (FileStream fs = new FileStream(string.Format("{0}{1}.cache", a_folder, filelen), FileMode.Create))
                {
                }
            }
            catch(Exception error)
            {
                Utility.LogException(error.ToString(), "FirmwareInfoReader updatecachefile");
            }
        }
        
        /// <summary>
        /// 固件是否需要解压
        /// </summary>
        /// <param name="a_folder"></param>
        /// <param name="filelen"></param>
        /// <returns></returns>
        static bool isNeedUnzip(string a_folder, long filelen)
        {
            bool blnNeedUnzip = false;
            // -1 means no marker was found. It cannot equal a real file length.
            long cacheFileLen = -1;
            try
            {
                //判断缓存文件是否存在，存在则读取文件大小
                if (Directory.Exists(a_folder))
                {
                    string[] a_files = Directory.GetFiles(a_folder, "*.cache", SearchOption.TopDirectoryOnly);
                    foreach (string a_file in a_files)
                    {
                        // Only the first marker found is read. Its name is passed through
                        // Common.GetDigit and converted to Int64, so for "5000.cache" with a
                        // 5000-byte package, no extraction is needed.
                        cacheFileLen = Convert.ToInt64(Common.GetDigit(Path.GetFileNameWithoutExtension(a_file)));            
                        break;
                    }
                    //缓存文件大小为空（不存在）或者和当前固件大小不一致
                    if (cacheFileLen == -1 || cacheFileLen != filelen)
                    {
                        blnNeedUnzip = true;
                    }
                }
                else
                {
                    //缓存文件不存在
                    blnNeedUnzip = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed number conversion, leaves the result false, so
                // the existing cache is used as is.
                Utility.LogException(ex.ToString(), " FirmwareInfoReader.cs isNeedUnzip");
            }

            return blnNeedUnzip;
        }

        /// <summary>
        /// 当固件开始装载和读取完毕的时候，将固件路径装入队列。防止同一个固件被反复装载
        /// </summary>
        /// <param name="fileOnPC">完整路径</param>
        /// <param name="reading">是否是读取完毕调用的，true为读取完毕，false为开始装载</param>
        /// <returns>如果在开始装载的时候，之前已经存在该固件则为true</returns>
        static bool beginRead(string fileOnPC, bool reading)
        {
            bool blnRetExist = false;

            lock (oTobj2)
            {
                // Paths are lowercased and trimmed before comparison, so "C:\FW\A.ipsw " and
                // "c:\fw\a.ipsw" share one entry.
                fileOnPC = fileOnPC.ToLower().Trim();
                if (reading)
                {
                    if (s_reading.Contains(fileOnPC))
                    {
                        s_reading.Remove(fileOnPC);
                    }
                }
                else // 开始解压，如果不在队列中则加入
                {
                    // Contains and Add run under the same lock, so two callers cannot both find
                    // the path absent and both register it.
                    if (s_reading.Contains(fileOnPC))
                    {
                        blnRetExist = true;
                    }
                    else
                    {
                        s_reading.Add(fileOnPC);
                    }
                }
            }//end lock

            return blnRetExist;
        }

        #endregion 静态函数，和这个类业务逻辑相关
    }
}
