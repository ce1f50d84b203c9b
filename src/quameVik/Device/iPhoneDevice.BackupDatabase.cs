  /*
   * Rebuilds iOS backup folders by reading their manifest records through mbdb, choosing or
   * re-keying records, copying the data files they name and writing a new manifest.
   * mb2_CopyBackupFilesBySMS copies the records that IsSMSBackupRecord accepts into a second
   * folder, then writes that folder's manifest through UpdateMobileSyncDB and copies the plists.
   * The two ChangeWeixinBackupIdentify methods carry a backup into a freshly cleared folder while
   * swapping a source identifier for a destination one. Each file key becomes the SHA-1 hex of
   * "identifier-relativePath"; one method goes through mbdb records, the other edits Manifest.db's
   * Files table with SQL. Several methods read the shared static mWeixinDomain, which
   * CheckBackupIncludeIdentify sets through InitWeixinDomain before it scans. Most failures are
   * logged through Common.LogException and returned as false or a status value instead of being
   * thrown.
   */
  using quameVik.CoreFoundation;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SQLite3;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
    {
        /// <summary>
        /// Picks the manifest writer by writeWeixinDB. True hands the folder to the iOS8 writer,
        /// which never sees strDBKey. False runs the iOS10 filter, which passes strDBKey to
        /// IsWeixinBackupRecord.
        /// </summary>
        private static bool UpdateBackupDB(string strBackupFolder, bool writeWeixinDB, string strDBKey)
        {
            bool result;
            if (writeWeixinDB)
            {
                result = UpdateBackupDBForiOS8(strBackupFolder);
            }
            else
            {
                result = UpdateBackupDBForiOS10(strBackupFolder, strDBKey);
            }
            return result;
        }

        /// <summary>
        /// Reloads every record in the folder, keeps those that IsWeixinBackupRecord accepts and
        /// writes the kept list back over the same folder's manifest. It returns true only when at
        /// least one record was kept and written. A null or empty reload, or no matches, returns
        /// false and writes nothing. An exception is logged and also gives false.
        /// </summary>
        private static bool UpdateBackupDBForiOS10(string strBackupFolder, string strDBKey)
        {
            bool flag = false;
            try
            {
                List<MBFileRecord> list = mbdb.Reload(strBackupFolder);
                List<MBFileRecord> list2 = new List<MBFileRecord>();
                if (list != null && list.Count > 0)
                {
                    foreach (MBFileRecord current in list)
                    {
                        if (IsWeixinBackupRecord(current, false, strDBKey))
                        {
                            // For the MRSImports.db3 record of mWeixinDomain, an extra record is
                            // built and added before it. Its key is the SHA-1 hex of mWeixinDomain
                            // plus a fixed preferences path. It has an empty Path, zero length and
                            // no properties, and it copies the remaining fields from the matched
                            // record.
                            if (current.Domain == iPhoneDevice.mWeixinDomain && current.Path == "/MRSImports.db3")
                            {
                                SHA1CryptoServiceProvider sHA1CryptoServiceProvider = new SHA1CryptoServiceProvider();
                                string text = Common.ToHexString(sHA1CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(iPhoneDevice.mWeixinDomain + "-/library/preferences/com.tencent.xin.plist")));
                                MBFileRecord mBFileRecord = default(MBFileRecord);
                                mBFileRecord.PathOnPhone = current.PathOnPhone.Replace("HomeDomain-Library/Preferences/com.tencent.xin.plist", "");
                                mBFileRecord.key = text;
                                mBFileRecord.Domain = current.Domain;
                                mBFileRecord.Path = "";
                                mBFileRecord.LinkTarget = current.LinkTarget;
                                mBFileRecord.DataHash = current.DataHash;
                                mBFileRecord.alwaysNull = current.alwaysNull;
                                mBFileRecord.data = null;
                                mBFileRecord.Mode = current.Mode;
                                mBFileRecord.alwaysZero = current.alwaysZero;
                                // The new record takes an inode one below the inode of the record
                                // it was built from.
                                mBFileRecord.inode = current.inode - 1u;
                                mBFileRecord.UserId = current.UserId;
                                mBFileRecord.GroupId = current.GroupId;
                                mBFileRecord.aTime = current.aTime;
                                mBFileRecord.bTime = current.bTime;
                                mBFileRecord.cTime = current.cTime;
                                mBFileRecord.FileLength = 0L;
                                mBFileRecord.flag = current.flag;
                                mBFileRecord.PropertyCount = 0;
                                mBFileRecord.Properties = new NameValueCollection();
                                mBFileRecord.PathOnPC = current.PathOnPC;
                                list2.Add(mBFileRecord);
                            }
                            // Each accepted record is kept, MRSImports.db3 included, so the
                            // written list holds the matches plus one extra record for each
                            // MRSImports.db3 match.
                            list2.Add(current);
                        }
                    }
                    if (list2.Count > 0)
                    {
                        mbdb.Write(strBackupFolder, list2);
                        flag = true;
                    }
                }
            }
            catch (System.Exception e)
            {
                Common.LogException(e.ToString(), "UpdateBackupDBForiOS10");
            }
            return flag;
        }

        /// <summary>
        /// Hands all the work to mbdb.WriteDBWeixin with the shared mIndetify value; any exception
        /// is logged and turns into false.
        /// </summary>
        private static bool UpdateBackupDBForiOS8(string strBackupFolder)
        {
            bool result = false;
            try
            {
                result = mbdb.WriteDBWeixin(strBackupFolder, iPhoneDevice.mIndetify);
            }
            catch (System.Exception e)
            {
                Common.LogException(e.ToString(), "UpdateBackupDBForiOS8");
            }
            return result;
        }

        /// <summary>
        /// Clears two target files in the backup folder, then copies two source files onto those
        /// names. The deletes come first because File.Copy without overwrite throws when the
        /// destination exists. Delete and copy sit in separate try blocks, so a failed delete is
        /// logged and the copy is still tried. A missing source is skipped silently. A failure on
        /// the first copy skips the second one.
        /// </summary>
        private static void CopyBackupDBFiles(string strBackupFolder)
        {
            string sourceFileName = Path.Combine(strBackupFolder, "5a4ea8ca8fcddd8c78489118c7b374115a29c9e2");
            string path = Path.Combine(strBackupFolder, "2b5e05074d7af5a4f57a5a6b61e78414f5364cc4");
            string sourceFileName2 = Path.Combine(strBackupFolder, "7207c9f3cc8614e9a2dc7eb3ef1c6911c3b42a48");
            string destFileName = Path.Combine(strBackupFolder, "d180c390b2dbbb2dca4e277cc246bacc685dcaee");
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                if (File.Exists(destFileName))
                {
                    File.Delete(destFileName);
                }
            }
            catch (System.Exception e)
            {
                Common.LogException(e.ToString(), "CopyBackupDBFiles delete");
            }
            try
            {
                if (File.Exists(sourceFileName))
                {
                    File.Copy(sourceFileName, path);
                }
                if (File.Exists(sourceFileName2))
                {
                    File.Copy(sourceFileName2, destFileName);
                }
            }
            catch (System.Exception e)
            {
                Common.LogException(e.ToString(), "CopyBackupDBFiles copy");
            }
        }

        /// <summary>
        /// Does the same delete-then-copy as CopyBackupDBFiles, from the same two source files,
        /// onto a different pair of destination names.
        /// </summary>
        private static void CopyBackupDBFilesAlternate(string strBackupFolder)
        {
            string sourceFileName = Path.Combine(strBackupFolder, "5a4ea8ca8fcddd8c78489118c7b374115a29c9e2");
            string path = Path.Combine(strBackupFolder, "00f2b9be404b5c688da6ef7e9f05fa113ef2d150");
            string sourceFileName2 = Path.Combine(strBackupFolder, "7207c9f3cc8614e9a2dc7eb3ef1c6911c3b42a48");
            string destFileName = Path.Combine(strBackupFolder, "a5ea2ddcf225aec51ffb0162454d9f40b0d32abe");
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                if (File.Exists(destFileName))
                {
                    File.Delete(destFileName);
                }
            }
            catch (System.Exception e)
            {
                Common.LogException(e.ToString(), "CopyBackupDBFilesAlternate delete");
            }
            try
            {
                if (File.Exists(sourceFileName))
                {
                    File.Copy(sourceFileName, path);
                }
                if (File.Exists(sourceFileName2))
                {
                    File.Copy(sourceFileName2, destFileName);
                }
            }
            catch (System.Exception e)
            {
                Common.LogException(e.ToString(), "CopyBackupDBFilesAlternate copy");
            }
        }

        /// <summary>
        /// Copies part of a backup into strBackupFolderSMS in a fixed order: reload records, create
        /// the folder, CopyBackupDB, copy the matching data files, write the manifest, then
        /// CopyBackupPlist. The result starts as Succeed, and the first failing step sets the
        /// returned status and stops the later steps. A null or empty reload gives
        /// BackupDBReadFailure before any folder is touched.
        /// </summary>
        public static CopyAppBackupStatus mb2_CopyBackupFilesBySMS(string strBackupFolder, string strBackupFolderSMS, BackupRestoreHandler statusCallback)
        {
            CopyAppBackupStatus result = CopyAppBackupStatus.Succeed;
            BackupRestoreEventArgs backupRestoreEventArgs = new BackupRestoreEventArgs();
            List<MBFileRecord> list = mbdb.Reload(strBackupFolder, true);
            List<MBFileRecord> list2 = new List<MBFileRecord>();
            if (list == null || list.Count <= 0)
            {
                result = CopyAppBackupStatus.BackupDBReadFailure;
                Common.LogException("BackItUp.mbdb.Reload file return null", "CopyBackupFilesBySMS");
            }
            else
            {
                // num counts records only while a callback is present; it feeds the progress value
                // and nothing else.
                int num = 0;
                bool flag = false;
                // Whether this file exists in the source folder picks the layout. When it exists,
                // data files sit in subfolders named after the first two characters of their key,
                // and the manifest is written with WriteDBSMS instead of from the record list.
                string path = Path.Combine(strBackupFolder, "3d0d7e5fb2ce288813306e4d4636395e047a3d28");
                Folder.CheckFolder(strBackupFolderSMS);
                if (!CopyBackupDB(strBackupFolder, strBackupFolderSMS))
                {
                    result = CopyAppBackupStatus.CopyBackupDBFailure;
                }
                else
                {
                    if (File.Exists(path))
                    {
                        flag = true;
                    }
                    try
                    {
                        foreach (MBFileRecord current in list)
                        {
                            if (statusCallback != null)
                            {
                                num++;
                                // Multiplying before dividing keeps early values from truncating
                                // to zero. For example, with 50 records the 10th gives 10*100/50 =
                                // 20, and the last gives 100.
                                backupRestoreEventArgs.Progress = num * 100 / list.Count;
                                statusCallback.Invoke(backupRestoreEventArgs);
                                // Application.DoEvents lets the WinForms message loop run between
                                // records, so the UI can repaint while the copy runs.
                                Application.DoEvents();
                            }
                            if (IsSMSBackupRecord(current))
                            {
                                // A matched record joins list2 even when its data file is missing,
                                // so the written manifest still lists it.
                                list2.Add(current);
                                string text = Path.Combine(strBackupFolder, current.key);
                                string text2 = Path.Combine(strBackupFolderSMS, current.key);
                                string path2 = "";
                                if (flag)
                                {
                                    // For example, key "ab12…" maps from strBackupFolder\ab\ab12…
                                    // to strBackupFolderSMS\ab\ab12…. The ab subfolder is created
                                    // only when a file is actually copied.
                                    string strSubFolder = current.key.Substring(0, 2);
                                    text = Path.Combine(strBackupFolder, strSubFolder + Path.DirectorySeparatorChar + current.key);
                                    path2 = Path.Combine(strBackupFolderSMS, strSubFolder);
                                    text2 = Path.Combine(path2, current.key);
                                }
                                if (File.Exists(text))
                                {
                                    if (flag)
                                    {
                                        Folder.CheckFolder(path2);
                                    }
                                    // This copy does not overwrite. An existing destination
                                    // throws, which returns CopyFileFaileue at once and skips the
                                    // manifest and plist steps.
                                    File.Copy(text, text2);
                                }
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        result = CopyAppBackupStatus.CopyFileFaileue;
                        Common.LogException("Copy files from backup folder to backup sms folder faileure. Exception=" + e.ToString(), "CopyBackupFilesBySMS");
                        return result;
                    }
                    // The manifest is written only after every file copy, and the plists are
                    // copied only if that write succeeded.
                    if (!UpdateMobileSyncDB(strBackupFolderSMS, list2, flag))
                    {
                        Common.LogException("UpdateMobileSyncDB failure ", "CopyBackupFilesBySMS");
                        result = CopyAppBackupStatus.CreateBackupDBFailure;
                    }
                    else if (!CopyBackupPlist(strBackupFolder, strBackupFolderSMS))
                    {
                        Common.LogException("CopyBackupPlist failure", "CopyBackupFilesBySMS");
                        result = CopyAppBackupStatus.CopyBackupPlistFailure;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// With isManifestDB true, it calls WriteDBSMS on the folder and ignores records. Otherwise
        /// it writes the given records, and an empty list returns false without writing. Exceptions
        /// are logged and return false.
        /// </summary>
        private static bool UpdateMobileSyncDB(string strBackupFolder, List<MBFileRecord> records, bool isManifestDB)
        {
            bool result = false;
            try
            {
                if (isManifestDB)
                {
                    result = mbdb.WriteDBSMS(strBackupFolder);
                }
                else
                {
                    if (records.Count > 0)
                    {
                        mbdb.Write(strBackupFolder, records);
                        result = true;
                    }
                }
            }
            catch (System.Exception e)
            {
                Common.LogException(e.ToString(), "UpdateMobileSyncDB");
            }
            return result;
        }

        /// <summary>
        /// Accepts only records in ManagedPreferencesDomain or MobileDeviceDomain. Such a record
        /// passes when its Path contains "com.apple.MobileSync", is empty, or is exactly
        /// "Library/Preferences". For example, MobileDeviceDomain with "Library/Preferences"
        /// passes, while any path in HomeDomain is rejected.
        /// </summary>
        private static bool IsSMSBackupRecord(MBFileRecord record)
        {
            bool result = false;
            if (record.Domain == "ManagedPreferencesDomain" || record.Domain == "MobileDeviceDomain")
            {
                if (record.Path.Contains("com.apple.MobileSync"))
                {
                    result = true;
                }
            }
            if (record.Domain == "ManagedPreferencesDomain" || record.Domain == "MobileDeviceDomain")
            {
                if (record.Path == "" || record.Path == "Library/Preferences")
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Calls InitWeixinDomain with the identifier, then scans the reloaded records. It returns
        /// Installed at the first record whose domain equals mWeixinDomain, ignoring case. It
        /// returns NoInstall when no record matches and BackupDBReadFailure when the reload is null
        /// or empty. The "finished" message is written through the exception log after every
        /// completed scan.
        /// </summary>
        public static WeixinInstalled CheckBackupIncludeIdentify(string strBackupFolder, string strIdentify)
        {
            InitWeixinDomain(strIdentify);
            WeixinInstalled result = WeixinInstalled.NoInstall;
            List<MBFileRecord> list = mbdb.Reload(strBackupFolder);
            if (list == null || list.Count <= 0)
            {
                result = WeixinInstalled.BackupDBReadFailure;
                Common.LogException("BackItUp.mbdb.Reload file return null", "CheckBackupIncludeWeixin");
            }
            else
            {
                foreach (MBFileRecord current in list)
                {
                    if (string.Compare(current.Domain, iPhoneDevice.mWeixinDomain, true) == 0)
                    {
                        result = WeixinInstalled.Installed;
                        break;
                    }
                }
                Common.LogException("CheckBackupIncludeWeixin finished", "CheckBackupIncludeWeixin");
            }
            return result;
        }

        /// <summary>
        /// Passes an empty identifier to InitWeixinDomain through CheckBackupIncludeIdentify.
        /// </summary>
        public static WeixinInstalled CheckBackupIncludeWeixin(string strBackupFolder)
        {
            return CheckBackupIncludeIdentify(strBackupFolder, "");
        }

        /// <summary>
        /// Forwards strSKU as the identifier handed to InitWeixinDomain.
        /// </summary>
        public static WeixinInstalled CheckBackupIncludeWeixin(string strBackupFolder, string strSKU)
        {
            return CheckBackupIncludeIdentify(strBackupFolder, strSKU);
        }

        /// <summary>
        /// Moves or copies a backup into strDesPath with strSrcIdentify replaced by strDesIdentify.
        /// It first carries Manifest.plist and Manifest.db, then reloads the records from the
        /// destination and re-keys each one. It moves or copies each data file to its new key,
        /// writes the new record list, then carries Info.plist and rewrites Status.plist with the
        /// identifiers swapped. Any failure in the copy, write or plist steps is logged and returns
        /// false.
        /// </summary>
        public static bool ChangeWeixinBackupIdentify(string strSrcPath, string strDesPath, string strSrcIdentify, string strDesIdentify, DataMigrationHandler callback, bool isMove)
        {
            bool result = true;
            string pathSrc = System.IO.Path.Combine(strSrcPath, "Manifest.db");
            string pathDest = System.IO.Path.Combine(strDesPath, "Manifest.db");
            try
            {
                // The destination is removed recursively so the copies start from an empty folder.
                // A failed delete is ignored, and CheckFolder then makes sure the folder exists.
                if (System.IO.Directory.Exists(strDesPath))
                {
                    try
                    {
                        System.IO.Directory.Delete(strDesPath, true);
                    }
                    catch (System.Exception)
                    {
                    }
                }
                Folder.CheckFolder(strDesPath);
                // Manifest.db must exist or nothing is carried over. Manifest.plist is handled
                // before Manifest.db, so a missing Manifest.plist throws and returns false through
                // the catch below.
                if (!System.IO.File.Exists(pathSrc))
                {
                    Common.LogException("备份文件中不包含manifest文件，请确认之前备份是否成功！", "");
                    return false;
                }
                else
                {
                    if (isMove)
                    {
                        System.IO.File.Move(Path.Combine(strSrcPath, "Manifest.plist"), Path.Combine(strDesPath, "Manifest.plist"));
                        System.IO.File.Move(pathSrc, pathDest);
                    }
                    else
                    {
                        System.IO.File.Copy(Path.Combine(strSrcPath, "Manifest.plist"), Path.Combine(strDesPath, "Manifest.plist"));
                        System.IO.File.Copy(pathSrc, pathDest);
                    }
                }
            }
            catch (System.Exception e)
            {
                Common.LogException(e.ToString(), "Copy manifest file failure");
                result = false;
                return result;
            }
            List<MBFileRecord> list = new List<MBFileRecord>();
            // Records are read from the destination because, with isMove, the source Manifest.db
            // has already been moved away.
            List<MBFileRecord> list2 = mbdb.Reload(strDesPath);
            if (list2 == null)
            {
                Common.LogException("BackItUp.mbdb.Reload file return null", "ChangeWeixinBackupIdentify");
                return false;
            }
            SHA1CryptoServiceProvider sHA1CryptoServiceProvider = new SHA1CryptoServiceProvider();
            // An empty manifest writes no database, but the plists below are still carried over
            // and true is returned. Reload returning null returns false above.
            if (list2.Count > 0)
            {
                foreach (MBFileRecord current in list2)
                {
                    try
                    {
                        // Records whose domain is exactly strSrcIdentify are skipped: their files
                        // are not carried over and they are left out of the written list.
                        if (current.Domain != strSrcIdentify)
                        {
                            string key = current.key;
                            string text = current.Domain;
                            string path = current.Path;
                            // New key is the SHA-1 hex of "strDesIdentify-Path". For example,
                            // identifier X and path Documents/a.db hash the text
                            // "X-Documents/a.db". The domain swaps every occurrence of the source
                            // identifier for the destination one.
                            string text2 = Common.ToHexString(sHA1CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(string.Format("{0}-{1}", strDesIdentify, path))));
                            string domain = text.Replace(strSrcIdentify, strDesIdentify);
                            string sourceFileName = System.IO.Path.Combine(strSrcPath, key);
                            string destFileName = System.IO.Path.Combine(strDesPath, text2);
                            // A missing data file only skips the transfer, and the record is still
                            // re-keyed. Copy overwrites, but File.Move throws on an existing
                            // destination. That exception lands in the per-record catch, so the
                            // record is logged and left out of the list.
                            if (System.IO.File.Exists(sourceFileName))
                            {
                                if (isMove)
                                {
                                    System.IO.File.Move(sourceFileName, destFileName);
                                }
                                else
                                {
                                    System.IO.File.Copy(sourceFileName, destFileName, true);
                                }
                            }
                            // Adds the same extra record as UpdateBackupDBForiOS10, with its key
                            // still built from mWeixinDomain. Here its domain is "ipad_domain-"
                            // plus the destination identifier, and the identifier is also swapped
                            // inside PathOnPhone.
                            if (current.Domain == iPhoneDevice.mWeixinDomain && current.Path == "/MRSImports.db3")
                            {
                                string text3 = Common.ToHexString(sHA1CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(iPhoneDevice.mWeixinDomain + "-/library/preferences/com.tencent.xin.plist")));
                                MBFileRecord mBFileRecord2 = default(MBFileRecord);
                                mBFileRecord2.PathOnPhone = current.PathOnPhone.Replace("HomeDomain-Library/Preferences/com.tencent.xin.plist", "").Replace(strSrcIdentify, strDesIdentify);
                                mBFileRecord2.key = text3;
                                mBFileRecord2.Domain = "ipad_domain-" + strDesIdentify;
                                mBFileRecord2.Path = "";
                                mBFileRecord2.LinkTarget = current.LinkTarget;
                                mBFileRecord2.DataHash = current.DataHash;
                                mBFileRecord2.alwaysNull = current.alwaysNull;
                                mBFileRecord2.data = null;
                                mBFileRecord2.Mode = current.Mode;
                                mBFileRecord2.alwaysZero = current.alwaysZero;
                                mBFileRecord2.inode = current.inode - 1u;
                                mBFileRecord2.UserId = current.UserId;
                                mBFileRecord2.GroupId = current.GroupId;
                                mBFileRecord2.aTime = current.aTime;
                                mBFileRecord2.bTime = current.bTime;
                                mBFileRecord2.cTime = current.cTime;
                                mBFileRecord2.FileLength = 0L;
                                mBFileRecord2.flag = current.flag;
                                mBFileRecord2.PropertyCount = 0;
                                mBFileRecord2.Properties = new NameValueCollection();
                                mBFileRecord2.PathOnPC = current.PathOnPC;
                                list.Add(mBFileRecord2);
                            }
                            // Only records whose key changed are added. A record whose recomputed
                            // key equals its old key is left out of the written list.
                            if (key != text2)
                            {
                                MBFileRecord item = current;
                                item.key = text2;
                                item.Domain = domain;
                                list.Add(item);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Common.LogException(ex.ToString(), "遍历MBFileRecodList出现异常");
                    }
                }
                try
                {
                    // Writes only the collected list into the destination, replacing the manifest
                    // that was copied there earlier.
                    mbdb.Write(strDesPath, list);
                }
                catch (System.Exception ex)
                {
                    Common.LogException(ex.ToString(), "写新的带有Weixin标识的MBFileRecordList出现异常");
                    result = false;
                    return result;
                }
            }
            try
            {
                // Info.plist is required, and if it is missing this step throws and returns false.
                // Status.plist is optional. It is read from the source, run through
                // ChangePlistKeyValue and written to the destination, so even with isMove the
                // source copy stays in place.
                if (isMove)
                {
                    System.IO.File.Move(Path.Combine(strSrcPath, "Info.plist"), Path.Combine(strDesPath, "Info.plist"));
                }
                else
                {
                    System.IO.File.Copy(Path.Combine(strSrcPath, "Info.plist"), Path.Combine(strDesPath, "Info.plist"));
                }
                if (System.IO.File.Exists(Path.Combine(strSrcPath, "Status.plist")))
                {
                    CoreFoundation.WritePlist(ChangePlistKeyValue((Dictionary<object, object>)CoreFoundation.ReadPlist_managed(Path.Combine(strSrcPath, "Status.plist")),
                        strSrcIdentify, strDesIdentify), Path.Combine(strDesPath, "Status.plist"));
                }
            }
            catch (System.Exception ex)
            {
                Common.LogException(ex.ToString(), "Info或Status Plist文件复制出现异常");
                result = false;
                return result;
            }
            return result;
        }

        /// <summary>
        /// Does the same identifier swap as ChangeWeixinBackupIdentify, but for the Manifest.db
        /// layout. It moves or copies the database, then updates each Files row's fileID and domain
        /// with SQL while moving the two-character-sharded data files. It resets
        /// LastCloudBackupDate, deletes rows in the "ipad_domain-" destination domain, closes the
        /// connection, then carries Manifest.plist and Info.plist and rewrites Status.plist.
        /// </summary>
        public static bool ChangeWeixinBackupIdentifyiOS10(string strSrcPath, string strDesPath, string strSrcIdentify, string strDesIdentify, DataMigrationHandler callback, bool isMove)
        {
            bool result = true;
            string pathSrc = System.IO.Path.Combine(strSrcPath, "Manifest.db");
            string pathDest = System.IO.Path.Combine(strDesPath, "Manifest.db");
            try
            {
                if (System.IO.Directory.Exists(strDesPath))
                {
                    try
                    {
                        // Clearing the destination first matters because Manifest.db and the
                        // plists are copied or moved without overwrite. A failed delete is
                        // ignored.
                        System.IO.Directory.Delete(strDesPath, true);
                    }
                    catch (System.Exception)
                    {
                    }
                }
                Folder.CheckFolder(strDesPath);
                if (!System.IO.File.Exists(pathSrc))
                {
                    Common.LogException("Manifest.db not found in backup folder", "");
                    return false;
                }
                if (isMove)
                {
                    System.IO.File.Move(pathSrc, pathDest);
                }
                else
                {
                    System.IO.File.Copy(pathSrc, pathDest);
                }
            }
            catch (System.Exception e)
            {
                Common.LogException(e.ToString(), "Copy manifest db file failure");
                return false;
            }
            SQLiteConnection sQLiteConnection = null;
            SHA1CryptoServiceProvider sHA1CryptoServiceProvider = new SHA1CryptoServiceProvider();
            try
            {
                // The connection opens on the destination copy, so when copying, the source
                // Manifest.db stays unchanged.
                sQLiteConnection = SQLiteClass3.CreateConnectionFromFile(pathDest);
                DataTable dataTable = SQLiteClass3.ExecuteSQL("select fileID, domain, relativePath from Files", sQLiteConnection);
                // An empty Files table skips every update, including the LastCloudBackupDate reset
                // and the delete, but the plists are still carried over.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    int num = 0;
                    int count2 = dataTable.Rows.Count;
                    DataMigrationArgs dataMigrationArgs = new DataMigrationArgs();
                    dataMigrationArgs.Status = DataMigrationStatus.Convert;
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        try
                        {
                            string value = Common.GetValue<string>(dataRow["fileID"], "");
                            string value2 = Common.GetValue<string>(dataRow["domain"], "");
                            string value3 = Common.GetValue<string>(dataRow["relativePath"], "");
                            // New fileID is the SHA-1 hex of "strDesIdentify-relativePath", and
                            // the domain swaps every occurrence of the source identifier for the
                            // destination one.
                            string newDesKeyiOS = Common.ToHexString(sHA1CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(string.Format("{0}-{1}", strDesIdentify, value3))));
                            string newDesKeyiOS2 = value2.Replace(strSrcIdentify, strDesIdentify);
                            // Data files live in subfolders named after the first two characters
                            // of the fileID. For example, fileID "ab12…" maps to
                            // strSrcPath\ab\ab12…. A fileID shorter than two characters throws
                            // into the per-row catch.
                            string text = Path.Combine(strSrcPath, value.Substring(0, 2) + Path.DirectorySeparatorChar + value);
                            string text2 = Path.Combine(strDesPath, newDesKeyiOS.Substring(0, 2) + Path.DirectorySeparatorChar + newDesKeyiOS);
                            if (File.Exists(text))
                            {
                                Folder.CheckFolder(Path.Combine(strDesPath, newDesKeyiOS.Substring(0, 2)));
                                if (isMove)
                                {
                                    File.Move(text, text2);
                                }
                                else
                                {
                                    File.Copy(text, text2, true);
                                }
                            }
                            // A row is updated only when its fileID changed. Single quotes are
                            // doubled so the values stay inside the SQL string literals. A
                            // negative result logs the old fileID and returns false, which stops
                            // the remaining rows and the plist steps.
                            if (value != newDesKeyiOS && SQLiteClass3.ExecuteNoneQuery(string.Format("UPDATE Files set fileID = '{0}',domain = '{1}' where fileID = '{2}'", new object[]
                            {
                                newDesKeyiOS,
                                newDesKeyiOS2.Replace("'", "''"),
                                value.Replace("'", "''")
                            }), sQLiteConnection) < 0)
                            {
                                Common.LogException("Update MISData db file return value < 0, fileID=", value);
                                return false;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // An exception on one row is logged and the loop moves on to the next
                            // row. Progress is still reported for that row.
                            Common.LogException(ex.ToString(), "更改数据库中原始Key出现异常");
                        }
                        try
                        {
                            if (callback != null)
                            {
                                // Progress works as in the SMS copy: rows processed times 100
                                // divided by the row count. Any exception from the callback ends
                                // the method with false.
                                num++;
                                dataMigrationArgs.Progress = num * 100 / count2;
                                callback.Invoke(dataMigrationArgs);
                                Application.DoEvents();
                            }
                        }
                        catch
                        {
                            return false;
                        }
                    }
                    try
                    {
                        // Sets LastCloudBackupDate to '0' in the Properties table; a negative
                        // result returns false before the plists are touched.
                        if (SQLiteClass3.ExecuteNoneQuery("update Properties set value='0' where key ='LastCloudBackupDate'", sQLiteConnection) < 0)
                        {
                            Common.LogException("Update LastCloudBackupDate value < 0");
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                    try
                    {
                        // Deletes every Files row whose domain is "ipad_domain-" plus the
                        // destination identifier, with quotes doubled as in the UPDATE above.
                        if (SQLiteClass3.ExecuteNoneQuery(string.Format("delete from Files where domain = '{0}'", ("ipad_domain-" + strDesIdentify).Replace("'", "''")), sQLiteConnection) < 0)
                        {
                            Common.LogException("Update LastCloudBackupDate value < 0");
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Common.LogException(ex.ToString(), "Update Manifest.db failure");
                return false;
            }
            // The connection is closed here, on the path that finished the table work, before the
            // plist files are handled.
            if (sQLiteConnection != null && sQLiteConnection.State != ConnectionState.Closed)
            {
                sQLiteConnection.Close();
            }
            try
            {
                // Manifest.plist and Info.plist are moved or copied without overwrite. If either
                // is missing or a destination exists, the step throws and the catch returns false.
                if (isMove)
                {
                    System.IO.File.Move(Path.Combine(strSrcPath, "Manifest.plist"), Path.Combine(strDesPath, "Manifest.plist"));
                    System.IO.File.Move(Path.Combine(strSrcPath, "Info.plist"), Path.Combine(strDesPath, "Info.plist"));
                }
                else
                {
                    System.IO.File.Copy(Path.Combine(strSrcPath, "Manifest.plist"), Path.Combine(strDesPath, "Manifest.plist"));
                    System.IO.File.Copy(Path.Combine(strSrcPath, "Info.plist"), Path.Combine(strDesPath, "Info.plist"));
                }
                // Status.plist is optional. It is read from the source, has its identifiers
                // swapped by ChangePlistKeyValue and is written into the destination.
                if (System.IO.File.Exists(Path.Combine(strSrcPath, "Status.plist")))
                {
                    CoreFoundation.WritePlist(ChangePlistKeyValue((Dictionary<object, object>)CoreFoundation.ReadPlist_managed(Path.Combine(strSrcPath, "Status.plist")),
                        strSrcIdentify, strDesIdentify), Path.Combine(strDesPath, "Status.plist"));
                }
            }
            catch (System.Exception ex)
            {
                Common.LogException(ex.ToString(), "Info或Status Plist文件复制出现异常");
                return false;
            }
            return result;
        }
    }
}
