/*
 * Static helpers for files on disk: readable byte-size strings, MD5 digests of file contents, a
 * recursive listing with size totals, collision-free file names, name cleaning and folder
 * deletion. The methods do not depend on each other except on the deletion path. DeleteLogFolder
 * calls ClearFolder with deleteWhole set, and ClearFolder hands the log folder to the recursive
 * ClearDirectory. GetChildrenPath and GetFileName query the platform NSFileManager, while the
 * other methods use System.IO.
 */
using System;
using System.IO;
using Foundation;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GarroVik
{
    public class FileHelper
    {
        public FileHelper()
        {
        }

        /// <summary>
        ///  传进来的字节长度，返回可理解的带有单位的字符串
        /// </summary>
        /// <returns>The file size.</returns>
        /// <param name="lngsize">Lngsize.</param>
        public static string FormatFileSize(long lngsize, bool forLinux = true)
        {
            string sizeString = "";
            if (forLinux) {
                // Decimal tiers divide by powers of 1000, and {0:F} keeps two decimals in the
                // current culture, so 1500000 gives "1.50MB" and 999 gives "999B".
                if (lngsize >= 1000000000) {
                    sizeString = string.Format("{0:F}GB", lngsize / 1000.0 / 1000.0 / 1000.0);
                } else if (lngsize >= 1000000) {
                    sizeString = string.Format("{0:F}MB", lngsize / 1000.0 / 1000.0);
                } else if (lngsize >= 1000) {
                    sizeString = string.Format("{0:F}KB", lngsize / 1000.0);
                } else {
                    sizeString = lngsize.ToString("D") + "B";
                }
            } else {
                // This branch divides by powers of 1024, so 1048576 bytes passes the MB test and
                // gives "1.00MB".
                if (lngsize >= 1024 * 1024 * 1024) {
                    sizeString = string.Format("{0:F}GB", lngsize / 1024.0 / 1024.0 / 1024.0);
                } else if (lngsize >= 1000000) {
                    sizeString = string.Format("{0:F}MB", lngsize / 1024.0 / 1024.0);
                } else if (lngsize >= 1000) {
                    sizeString = string.Format("{0:F}KB", lngsize / 1024.0);
                } else {
                    sizeString = lngsize.ToString("D") + "B";
                }
            }

            return sizeString;
        }

        /// <summary>
        /// 删除log文件夹
        /// </summary>
        public static void DeleteLogFolder()
        {
            ClearFolder(Folder.LogsFolder, true);
        }

        /// <summary>
        /// With deleteWhole set, the folder and everything under it is removed. Otherwise only
        /// files directly inside the folder are looked at and subfolders are left alone. A folder
        /// that does not exist is a no-op.
        /// </summary>
        private static void ClearFolder(string path, bool deleteWhole = false)
        {
            if (Directory.Exists(path)) {
                if (deleteWhole) {
                    ClearDirectory(path);
                } else {
                    var lstFIleNames = Directory.GetFiles(path);
                    if (lstFIleNames.Length != 0) {
                        var currenttime = DateTime.Now;
                        foreach (var filename in lstFIleNames) {
                            var fifo = new FileInfo(filename);
                            // Days is the whole-day part of the age, so with SmallestCacheDays at
                            // 7 a file created 7.9 days ago has Days 7 and stays; it goes only
                            // from day 8 on. Age is counted from the creation time, not the last
                            // write.
                            if ((currenttime - fifo.CreationTime).Days > AirConfig.Shares.SmallestCacheDays) {
                                filename.DeleteFile();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  传进来的字节长度，返回可理解的带有单位的字符串
        /// </summary>
        /// <returns>The file size.</returns>
        /// <param name="lngsize">Lngsize.</param>
        public static string FormatFileSizeForSpeed(long lngsize)
        {
            string sizeString = "";
            // Uses the same decimal tiers as FormatFileSize, so 2500000 gives "2.50MB"; callers
            // add the per-second suffix.
            if (lngsize >= 1000000000) {
                sizeString = (lngsize / 1000000000.0).ToString("F") + "GB";
            } else if (lngsize >= 1000000) {
                sizeString = (lngsize / 1000000.0).ToString("F") + "MB";
            } else if (lngsize >= 1000) {
                // Integer division drops the fraction for kB: 1999 bytes/s shows "1kB", while
                // the MB and GB tiers keep two decimals. Callers append "/s".
                sizeString = (lngsize / 1000).ToString("D") + "kB";
            } else {
                sizeString = lngsize.ToString("D") + "B";
            }

            return sizeString;
        }

        /// <summary>
        /// 取当前路径下的所有文件夹或文件
        /// </summary>
        /// <returns>The children path.</returns>
        /// <param name="path">Path.</param>
        /// <param name="parentPath">Parent path.</param>
        public static long GetChildrenPath(ref List<string> lstPath, string path, string parentPath = "")
        {
            // Walks the tree depth first. Each folder's relative path, starting with the top
            // folder's own name, is added before its contents, and each file is added as
            // folder/name. The return value sums only file lengths, and the one list gathers every
            // level of the walk.
            long lngFolderSize = 0;
            DirectoryInfo di = new DirectoryInfo(path);
            string folderString = parentPath.IsEmpty() ? di.Name : Path.Combine(parentPath, di.Name);
            lstPath.Add(folderString);
            NSFileManager manager = NSFileManager.DefaultManager;
            string[] lst;
            NSError er;
            lst = manager.GetDirectoryContent(path, out er);
            // If listing fails, the folder is still recorded but adds 0 bytes and no children.
            if (er == null) {
                foreach (string fileString in lst) {
                    string strPath = Path.Combine(path, fileString);
                    // Skips an entry named Caches, in any letter case, whose full path starts with
                    // /Library, so that folder and everything under it is neither listed nor
                    // counted.
                    if (strPath.StartsWith("/Library", StringComparison.OrdinalIgnoreCase) && string.Compare(fileString, "Caches", StringComparison.OrdinalIgnoreCase) == 0) {
                        continue;
                    }

                    bool isFold = false;
                    // FileExists sets isFold; entries it reports as missing are neither counted
                    // nor listed.
                    if (manager.FileExists(strPath, ref isFold)) {
                        if (isFold) {
                            lngFolderSize += GetChildrenPath(ref lstPath, strPath, folderString);
                        } else {
                            lngFolderSize += new FileInfo(strPath).Length;
                            lstPath.Add(Path.Combine(folderString, fileString));
                        }
                    }
                }
            }

            return lngFolderSize;
        }

        public static string GetFileHash(string strFileName)
        {
            // FileShare.ReadWrite lets the hash open a file that another handle still has open for
            // writing; the whole stream is digested and then turned to text by Common.ToHexString.
            using (FileStream fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                return GarroVik.Common.ToHexString(new MD5CryptoServiceProvider().ComputeHash(fs));
            }
        }

        /// <summary>
        /// 获取文件的Hash值
        /// </summary>
        /// <returns>The file hash.</returns>
        /// <param name="fileName">File name.</param>
        /// <param name="maxLength">Max length.</param>
        public static string GetFileHash(string fileName, long maxLength)
        {
            byte[] result = null;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                // Files shorter than maxLength are hashed whole; otherwise only the first
                // maxLength bytes are read into a buffer and hashed, so two large files that share
                // that prefix give the same value.
                if (fs.Length < maxLength) {
                    result = md5.ComputeHash(fs);
                } else {
                    byte[] fb = new byte[maxLength];
                    fs.Read(fb, 0, fb.Length);
                    result = md5.ComputeHash(fb);
                }
            }
            if (result != null) {
                return GarroVik.Common.ToHexString(result);
            } else {
                return "";
            }
        }
        /// <summary>
        /// 返回新的文件名，以防同名文件被覆盖
        /// </summary>
        /// <returns>The file name.</returns>
        public static string GetFileName(string file)
        {
            int count = 1;
            string originalFileName = file;
            // Because the test is extensionIndex > 0, a name whose only dot is its first
            // character, such as ".profile", is treated as having no extension.
            int extensionIndex = file.LastIndexOf('.');
            string extensionFileName = string.Empty;
            string fileNoExtensionName = file;
            if (extensionIndex > 0) {
                extensionFileName = file.Substring(extensionIndex);
                fileNoExtensionName = file.Substring(0, extensionIndex);
            }
            NSFileManager fileManager = NSFileManager.DefaultManager;
            // Each try puts the number on the original stem, so if "a.txt" and "a(1).txt" exist
            // the result is "a(2).txt". The loop ends at the first free name; creating that file
            // is left to the caller as a separate step.
            while (fileManager.FileExists(originalFileName)) {
                originalFileName = fileNoExtensionName + string.Format("({0})", count) + extensionFileName;
                count++;
            }
            return originalFileName;
        }

        /// <summary>
        /// Removes the invalid chars.
        /// </summary>
        /// <returns>The invalid chars.</returns>
        /// <param name="value">Value.</param>
        public static String RemoveInvalidChars(String value)
        {
            string invalidChars = new String(System.IO.Path.GetInvalidFileNameChars()) + new string(System.IO.Path.GetInvalidPathChars());
            // The pattern removes each run of invalid characters together with any dots right
            // after it, and then every space is dropped. For example "a?..b c" becomes "abc" when
            // '?' is in the invalid set, and that set differs by operating system.
            value = new Regex(string.Format(@"[{0}]+\.*", Regex.Escape(invalidChars))).Replace(value, "").Replace(" ", "");
            return value;
        }

        /// <summary>
        /// Clears the directory.
        /// </summary>
        /// <param name="dirname">Dirname.</param>
        public static void ClearDirectory(string dirname)
        {
            // Subfolders are emptied and removed first, then this folder's files are deleted, so
            // that Directory.Delete meets an empty folder.
            try {
                string[] dirs = Directory.GetDirectories(dirname);
                if (dirs.Length != 0) {
                    for (int i = 0; i < dirs.Length; i++)
                        ClearDirectory(dirs[i]);
                }
                string[] files = Directory.GetFiles(dirname);
                if (files.Length != 0) {
                    for (int i = 0; i < files.Length; i++)
                        System.IO.File.Delete(files[i]);
                }
                Directory.Delete(dirname);
            } catch (Exception e) {
                Console.WriteLine(e.ToString());
                return;
            }
        }

    }
}
