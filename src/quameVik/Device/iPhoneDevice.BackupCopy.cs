/*
 * Runs backup commands for the device and splits finished backups into smaller backup folders.
 * Decrypt, info, list, password change and database backup all go through mb2_Command with a
 * BackupType and an options dictionary. HandleProgress throttles the progress of those runs before
 * it reaches the caller's callback. A decrypted backup is marked by a Snapshot subfolder that
 * holds an empty HostUDID file and copies of the top-level plists, and mb2_Check_Decrypted reuses
 * it only on the day it was created. The copy methods read the record list of an existing backup,
 * keep the records selected by app identify or by data type, and copy those files plus the
 * manifest and info plists into a new folder. InitAppIdentifyConst sets static fields that hold
 * the app domain and document prefix, and IsFilterHostAndWxFile reads them, so they must be set
 * before any filtering.
 */
using quameVik.CoreFoundation;
using quameVik.Device;
using System;
using System.IO;
using System.Data;
using Mono.Data.Sqlite;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace quameVik.Device
{
    /// <summary>
	/// 设备 iPhone，iPad，iPodtouch
	/// </summary>
	public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
    {

        #region 变量方法
        /// <summary>
        /// Returns true only when a Snapshot folder exists, holds HostUDID, was created today and
        /// no fresh decrypt is asked for. If Snapshot exists but fails any of these checks, it and
        /// UDIDFiles are deleted before false is returned. If Snapshot is missing, nothing is
        /// deleted and the result is false.
        /// </summary>
        public static bool mb2_Check_Decrypted(string strBackupFolder, bool isAgainDecrypt)
        {
            bool suc = false;
            try
            {
                string decryptS = Path.Combine(strBackupFolder, "Snapshot");
                DirectoryInfo di = new DirectoryInfo(decryptS);
                if (di.Exists)
                {
                    if (File.Exists(Path.Combine(decryptS, "HostUDID")))
                    {
                        // Only the calendar dates are compared, so a Snapshot created yesterday at
                        // 23:59 counts as stale here and is deleted below.
                        if (di.CreationTime.Date == DateTime.Now.Date)
                        {
                            if (!isAgainDecrypt)
                            {
                                suc = true;
                                return suc;
                            }
                        }
                    }
                    //删除上次备份时解密形成的文件
                    backupThread = new Thread(mb2_Delete_Decrypted);
                    backupThread.IsBackground = true;
                    backupThread.Start(strBackupFolder);

                    // The calling thread blocks here and polls once a second until the deletion
                    // thread stops, so the method returns only after the delete has finished or
                    // failed and been logged.
                    while (!Utility.CheckThreadIsStop(backupThread))
                    {
                        Utility.WaitSeconds(1);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the directory checks or from starting the thread are logged, and
                // the method returns false.
                Common.LogException(ex.ToString(), "iphone.mb2_Check_DecryptCancel");
            }
            return suc;
        }
        /// <summary>
        /// Takes object so it can serve as a thread start with a parameter; the argument's ToString
        /// gives the backup folder. Snapshot and UDIDFiles are each removed recursively if present.
        /// A failure is logged and leaves in place whatever was not yet deleted.
        /// </summary>
        public static void mb2_Delete_Decrypted(object obj)
        {
            //删除上次备份时解密形成的文件
            try
            {
                string strBackupFolder = obj.ToString();
                string snapFolder = Path.Combine(strBackupFolder, "Snapshot");
                if (Directory.Exists(snapFolder))
                {
                    Directory.Delete(snapFolder, true);
                }
                string snapFileFolder = Path.Combine(strBackupFolder, "UDIDFiles");
                if (Directory.Exists(snapFileFolder))
                {
                    Directory.Delete(snapFileFolder, true);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "iphone.mb2_Delete_Decrypted");
            }
        }

        //备份解密
        public bool mb2_Unback(string strBackupFolder, string targetUUID, string strPwd, BackupRestoreHandler statusCallback)
        {
            // Password is the only option passed. Every step after mb2_Command assumes the
            // decrypted output is in the Snapshot subfolder of strBackupFolder, and these steps
            // run only when the command reports success.
            Dictionary<object, object> opt = new Dictionary<object, object>();
            opt.Add("Password", strPwd);

            if (mb2_Command(BackupType.Unback,//1.调用迈布的解密
                strBackupFolder, statusCallback, targetUUID, string.Empty, opt))
            {
                string strSnapFile = Path.Combine(strBackupFolder, "Snapshot");
                string strHostUDIDFile = Path.Combine(strSnapFile, "HostUDID");

                //创建HostUDID文件
                try
                {
                    // The empty HostUDID file is the marker mb2_Check_Decrypted looks for.
                    // FileMode.Create truncates any existing file, and a failure here is silently
                    // ignored.
                    using (new FileStream(strHostUDIDFile, FileMode.Create))
                    {
                    }
                }
                catch { }

                //拷贝Info.plist到Snapshot
                string iTunesInfo = Path.Combine(strBackupFolder, "Info.plist");
                string newitf = Path.Combine(strSnapFile, "Info.plist");

                // Each top-level plist and Manifest.mbdb is copied with overwrite only when
                // present, and copy errors are swallowed. After a successful command the method
                // therefore returns true even if some copies did not happen.
                if (File.Exists(iTunesInfo))
                {
                    try
                    {
                        File.Copy(iTunesInfo, newitf, true);
                    }
                    catch { }
                }
                //拷贝Manifest.plist到Snapshot
                string iTunesManifestSet = Path.Combine(strBackupFolder, "Manifest.plist");
                string newManSet = Path.Combine(strSnapFile, "Manifest.plist");
                if (File.Exists(iTunesManifestSet))
                {
                    try
                    {
                        File.Copy(iTunesManifestSet, newManSet, true);
                    }
                    catch { }
                }
                //拷贝Manifest.mbdb到Snapshot
                string iTunesMdbk = Path.Combine(strBackupFolder, "Manifest.mbdb");
                string newMbdbk = Path.Combine(strSnapFile, "Manifest.mbdb");
                if (File.Exists(iTunesMdbk))
                {
                    try
                    {
                        File.Copy(iTunesMdbk, newMbdbk, true);
                    }
                    catch { }
                }
                //拷贝Status.plist到Snapshot
                string iTunesStatus = Path.Combine(strBackupFolder, "Status.plist");
                string newStatus = Path.Combine(strSnapFile, "Status.plist");
                if (File.Exists(iTunesStatus))
                {
                    try
                    {
                        File.Copy(iTunesStatus, newStatus, true);
                    }
                    catch { }
                }
                return true;
            }
            return false;
        }
        //直接解密至传出目录
        public static bool mb2_Unback_New(string strBackupPath, string strPwd,BackupRestoreHandler statusCallback)
        {
            // Hands the whole decryption to iTunesBackupDecrypt, which DoDecryptCancel asks to
            // stop through CancelDecrypt.
            return iTunesBackupDecrypt.mb2_Unback_New(strBackupPath, strPwd, statusCallback);
        }
        public bool mb2_Info()
        {
            // Passes no folder, callback, target or options, so mb2_Command gets empty strings and
            // nulls, and the result is only the command's success flag.
            return mb2_Command(BackupType.Info, "", null, "", "", null);
        }
        public bool mb2_List()
        {
            return mb2_Command(BackupType.List, "", null, "", "", null);
        }
        public bool mb2_ChangePW(string strNewPwd, string strOldPwd)
        {
            Dictionary<object, object> opts = new Dictionary<object, object>();
            // Only non-empty passwords become options. With both empty the command receives an
            // empty dictionary; with only a new password the OldPassword key is absent.
            if (!string.IsNullOrEmpty(strNewPwd))
            {
                opts.Add("NewPassword", strNewPwd);
            }
            if (!string.IsNullOrEmpty(strOldPwd))
            {
                opts.Add("OldPassword", strOldPwd);
            }
            return mb2_Command(BackupType.ChangePassword, "", null, "", "", opts);
        }
        public bool mb2_CheckEncrypt()
        {
            bool retVal = false;
            // The value goes through ToString and bool.TryParse: a boxed true becomes "True" and
            // parses to true, while a missing value or text that does not parse leaves false.
            object objRet = GetDeviceValue("WillEncrypt", "com.apple.mobile.backup");
            if (objRet != null)
            {
                bool.TryParse(objRet.ToString(), out retVal);
            }
            return retVal;
        }
        /// <summary>
        /// Throttles progress reports using lastProgressTime, lastProgress and lastProgressBytes,
        /// which persist across calls. A report goes out when at least one second has passed and
        /// the percentage changed, when a minute has passed in any case, or whenever Progress is
        /// 100. For example, a call 0.4 s after a report at 37% is dropped unless Progress has
        /// reached 100.
        /// </summary>
        private void HandleProgress(BackupRestoreHandler statusCallback)
        {
            // itv is measured from the last report sent, not from the last call, because dropped
            // calls never update lastProgressTime.
            TimeSpan itv = DateTime.Now.Subtract(lastProgressTime);
            if ((itv.TotalSeconds >= 1 && lastProgress != backupRestoreArgs.Progress) ||
               (itv.TotalSeconds >= 60) || (backupRestoreArgs.Progress == 100))
            {
                // Only the download and upload progress types yield a byte count; any other type
                // keeps 0 bytes here.
                long dataSize = 0;
                if (backupRestoreArgs.ProgressType == ProgressType.DownloadFileToPC)
                {
                    dataSize = backupRestoreArgs.GetChangedDataSize();
                }
                else if (backupRestoreArgs.ProgressType == ProgressType.UploadFileToPhone)
                {
                    dataSize = backupRestoreArgs.GetTotalDataSize();
                }

                // lastProgressBytes holds the byte count from the last report, so the speed covers only
                // the span since then. For example, 5 MB more after 2 s shows 2.5 MB/s.
                long movedSizeBytes = dataSize - lastProgressBytes;
                backupRestoreArgs.Speed = Utility.FormatFileSize(Convert.ToInt64(itv.TotalSeconds > 0 ? movedSizeBytes / itv.TotalSeconds : 0)) + "/s";
                lastProgressBytes = dataSize;

                // Time, percentage and byte count are updated together before the callback, so the
                // next call measures from this report.
                lastProgressTime = DateTime.Now;
                lastProgress = backupRestoreArgs.Progress;
                if (statusCallback != null)
                {
                    statusCallback(backupRestoreArgs);
                }
                else
                {
                    // Without a callback the percentage is only written to the console, converted
                    // to an integer.
                    Console.WriteLine("HandleProgress::" + System.Convert.ToInt32(backupRestoreArgs.Progress));
                }
            }
        }
        /// <summary>
        /// An empty identify makes InitAppIdentifyConst fall back to its default identify.
        /// </summary>
        public bool mb2_Backup_DB(string strBackupFolder, BackupRestoreHandler statusCallback, BackupType bType)
        {
            return mb2_Backup_DB(strBackupFolder, statusCallback, bType, "");
        }
        /// <summary>
        /// Sets the static app identify, clears yncsSWYGf5 and runs the backup between StartSync
        /// and EndSync. The catch only logs, so EndSync runs on both the success path and the
        /// exception path, and the return value is the command's result or false.
        /// </summary>
        public bool mb2_Backup_DB(string strBackupFolder, BackupRestoreHandler statusCallback, BackupType bType,string strIdentify)
        {
            InitAppIdentifyConst(strIdentify);
            bool retval = false;
            yncsSWYGf5.Clear();
            StartSync();
            try
            {
                try
                {
                    // A failure to create the folder is ignored here and does not stop the run.
                    if (!Directory.Exists(strBackupFolder))
                    {
                        Folder.CheckFolder(strBackupFolder);
                    }
                }
                catch { }
                string infoPath = Path.Combine(strBackupFolder, "Info.plist");
                // Nothing is backed up unless RenameBackupFiles succeeds for the folder's
                // Info.plist; in that case retval stays false.
                if (RenameBackupFiles(infoPath))
                {
                    backupFileSizes.Clear();

                    // For this type the folder is prepared with CutSinglePBPList and
                    // CreateInfoPlist before the command runs.
                    if (bType == BackupType.Backup_Weixin)
                    {
                        CutSinglePBPList(strBackupFolder);
                        CreateInfoPlist(strBackupFolder);
                    }
                    retval = mb2_Command(bType, strBackupFolder, statusCallback, Identifier, "", null);
                    // This rename pass runs whatever mb2_Command returned. Each key is a hex SHA-1
                    // file name, and a file present under it gets its readable name: the hash of
                    // "HomeDomain-Library/AddressBook/AddressBook.sqlitedb" becomes
                    // AddressBook.sqlitedb in the same folder. File.Move throws if the target
                    // already exists, and that file then keeps its hashed name.
                    if (bType == BackupType.Backup_DB)
                    {
                        foreach (KeyValuePair<string, string> theItem in GetClassKeyHash())
                        {
                            string tempOldFileName = Path.Combine(strBackupFolder, theItem.Key);
                            if (File.Exists(tempOldFileName))
                            {
                                string tempNewFileName = Path.Combine(strBackupFolder, theItem.Value);
                                try
                                {
                                    File.Move(tempOldFileName, tempNewFileName);
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(bType.ToString() + "失败-->" + ex.ToString(), "mb2_Backup_DB");
            }
            EndSync();
            return retval;
        }

        /// <summary>
        /// 初始化登录时监听的应用分身ID
        /// </summary>
        /// <param name="identify"></param>
        private static void InitAppIdentifyConst(string identify)
        {
            // IsFilterHostAndWxFile reads these static fields, so each copy or backup run resets
            // them first. With an empty identify, the domain becomes
            // AppDomain-com.iExplore.xinWeChat and the document prefix becomes
            // Documents/com.iExplore.xinWeChat/.
            mIndetify = identify;
            if (string.IsNullOrEmpty(mIndetify))
            {
                mIndetify = "iExplore";
            }
            mWeixinDomain = string.Format("AppDomain-com.{0}.xinWeChat", mIndetify);
            mWeixinDocument = string.Format("Documents/com.{0}.xinWeChat/",mIndetify);

        }
        /// <summary>
        /// Built once and cached in the static classKeyHash. For the one domain and three paths it
        /// hashes "domain-path" as UTF-8 with SHA-1 and maps the hex text to the path's file name,
        /// which gives three entries.
        /// </summary>
        private static Dictionary<string, string> GetClassKeyHash()
        {
            if (classKeyHash == null)
            {
                classKeyHash = new Dictionary<string, string>();
                List<string> domins = new List<string>();
                List<string> pathLists = new List<string>();
                domins.Add("HomeDomain");

                pathLists.Add("Library/Preferences/com.apple.mobilephone.plist");
                pathLists.Add("Library/AddressBook/AddressBook.sqlitedb");
                pathLists.Add("Library/CallHistoryDB/CallHistory.storedata");

                SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                foreach (string dom in domins)
                {
                    foreach (string path in pathLists)
                    {
                        string temp = string.Format("{0}-{1}", dom, path);
                        byte[] tempBuff = sha1.ComputeHash(Encoding.UTF8.GetBytes(temp));
                        // The indexer is used rather than Add, so a repeated domain-path pair
                        // would replace its entry instead of throwing.
                        classKeyHash[Common.ToHexString(tempBuff)] = Path.GetFileName(path);
                    }
                }
            }
            return classKeyHash;
        }
        /// <summary>
        /// 迈布解密取消
        /// </summary>
        public static void DoDecryptCancel()
        {
            // An exception from cancelling is logged and not rethrown to the caller.
            try
            {
                iTunesBackupDecrypt.CancelDecrypt();
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "iphone.CancelDecryptWork");
            }
        }
        /// <summary>
        /// 将迈布备份文件按微信拷贝方式，拷贝到新的文件夹
        /// </summary>
        /// <param name="strBackupFolder">迈布备份之后的文件夹</param>
        /// <param name="strBackupFolderWeixin">拆分之后的微信文件夹</param>
        public static CopyAppBackupStatus mb2_CopyBackupWeixinFiles(string strBackupFolder, string strBackupFolderWeixin)
        {
            // Defaults are no callback, no pauses (an intCopyCount of 0 never matches the counter)
            // and an empty version.
            return mb2_CopyBackupWeixinFiles(strBackupFolder, strBackupFolderWeixin, null, 0, string.Empty);
        }

        /// <summary>
        /// 将迈布备份文件按微信拷贝方式，拷贝到新的文件夹
        /// </summary>
        /// <param name="strBackupFolder">迈布备份之后的文件夹</param>
        /// <param name="strBackupFolderWeixin">拆分之后的备份文件夹</param>
        /// <param name="intCopyCount">每拷贝多少个文件，停顿0.1秒。</param>
        public static CopyAppBackupStatus mb2_CopyBackupWeixinFiles(string strBackupFolder, string strBackupFolderWeixin, int intCopyCount)
        {
            return mb2_CopyBackupWeixinFiles(strBackupFolder, strBackupFolderWeixin, null, intCopyCount, string.Empty);
        }

        /// <summary>
        /// 将迈布备份文件按微信拷贝方式，拷贝到新的文件夹
        /// </summary>
        /// <param name="strBackupFolder">迈布备份之后的文件夹</param>
        /// <param name="strBackupFolderWeixin">拆分之后的备份文件夹</param>
        /// <param name="statusCallback">状态变化回调</param>
        /// <param name="intCopyCount">每拷贝多少个文件，停顿0.1秒。</param>
        public static CopyAppBackupStatus mb2_CopyBackupWeixinFiles(string strBackupFolder, string strBackupFolderWeixin,
            BackupRestoreHandler statusCallback, int intCopyCount)
        {
            return mb2_CopyBackupWeixinFiles(strBackupFolder, strBackupFolderWeixin, statusCallback, intCopyCount, string.Empty);
        }
        /// <summary>
        /// 将迈布备份文件按微信拷贝方式，拷贝到新的文件夹
        /// </summary>
        /// <param name="strBackupFolder">迈布备份之后的文件夹</param>
        /// <param name="strBackupFolderWeixin">拆分之后的微信文件夹</param>
        public static CopyAppBackupStatus mb2_CopyBackupWeixinFiles(string strBackupFolder, string strBackupFolderWeixin,
            BackupRestoreHandler statusCallback, int intCopyCount, string strVersion)
        {
            // Fixes the identify to iExplore, the same value InitAppIdentifyConst uses when the
            // identify is empty.
            return mb2_CopyBackupFilesByIdentify(strBackupFolder, strBackupFolderWeixin, statusCallback, intCopyCount, strVersion, "iExplore");
        }
        /// <summary>
        /// 按应用分身标识拷贝备份文件
        /// </summary>
        /// <param name="strBackupFolder"></param>
        /// <param name="strBackupFolderWeixin"></param>
        /// <param name="statusCallback"></param>
        /// <param name="intCopyCount"></param>
        /// <param name="strVersion"></param>
        /// <param name="strIdentify"></param>
        /// <returns></returns>
        public static CopyAppBackupStatus mb2_CopyBackupFilesByIdentify(string strBackupFolder, string strBackupFolderWeixin,
            BackupRestoreHandler statusCallback, int intCopyCount, string strVersion,string strIdentify)
        {
            // isSimplify defaults to false, so every record the filter selects is copied.
            return mb2_CopyBackupFilesByIdentify(strBackupFolder, strBackupFolderWeixin, statusCallback, intCopyCount, strVersion, strIdentify, false);
        }
         /// <summary>
        /// 按应用分身标识拷贝备份文件
        /// </summary>
        /// <param name="strBackupFolder"></param>
        /// <param name="strBackupFolderWeixin"></param>
        /// <param name="statusCallback"></param>
        /// <param name="intCopyCount"></param>
        /// <param name="strVersion"></param>
        /// <param name="strIdentify"></param>
        /// <param name="isSimplify"></param>
        /// <returns></returns>
        public static CopyAppBackupStatus mb2_CopyBackupFilesByIdentify(string strBackupFolder, string strBackupFolderWeixin,
            BackupRestoreHandler statusCallback, int intCopyCount, string strVersion, string strIdentify,bool isSimplify)
        {
            // Copies one app's files from an existing backup into a new folder with a backup
            // layout. The manifest files go first, then each selected record's data file, then the
            // info plist, a rebuilt manifest database and the remaining plists. Each step runs
            // only if the one before it succeeded, and the returned status names the first
            // failure; Succeed means every step passed.
            CopyAppBackupStatus status = CopyAppBackupStatus.Succeed;
            InitAppIdentifyConst(strIdentify);
            #region 读取迈布的备份数据库
            BackupRestoreEventArgs eventArgs = new BackupRestoreEventArgs();
            // A null or empty record list ends the run before the destination folder is created.
            List<MBFileRecord> mdbRecordList = mbdb.Reload(strBackupFolder, true);
            if (mdbRecordList == null || mdbRecordList.Count <= 0)
            {
                status = CopyAppBackupStatus.BackupDBReadFailure;
                Common.LogException("BackupDBReadFailure", "CopyBackupWeixinFiles");
                return status;
            }
            int progress = 0;
            bool isNewFormatBackup = false;
            bool getWeiXin = false;
            string strManifestbak = Path.Combine(strBackupFolder, "Manifest.db");
            // The destination folder is created before any copying, so it remains even when a
            // later step fails.
            Folder.CheckFolder(strBackupFolderWeixin);
            //Step 1, Copy Backup DB File
            if (!CopySnapshotPlist(strBackupFolder, strBackupFolderWeixin))
            {
                // If the manifest copy fails, record copying and every later step are skipped.
                status = CopyAppBackupStatus.CopyBackupDBFailure;
            }
            else
            {
                // Manifest.db in the source marks the layout where data files sit in subfolders
                // named by the first two characters of their key; without it, files are read flat
                // from the backup folder.
                if (File.Exists(strManifestbak))
                {
                    isNewFormatBackup = true;
                }
                //Step 2, Copy Backup App Files
                try
                {
                    int intCount = 0;
                    foreach (MBFileRecord r in mdbRecordList)
                    {
                        intCount++;
                        // intCopyCount throttles the copy: with 50, every 50th record waits 0.1 s.
                        // A value of 0 or less never equals the counter after the increment, so no
                        // pause happens.
                        if (intCount == intCopyCount)
                        {
                            intCount = 0;
                            Utility.WaitSeconds(0.1);
                        }
                        if (statusCallback != null)
                        {
                            progress++;
                            // Integer percentage over all records, filtered or not: with 250
                            // records, the 3rd gives 3*100/250 = 1. Application.DoEvents lets the
                            // UI process messages, since this loop runs on the caller's thread.
                            eventArgs.Progress = progress * 100 / mdbRecordList.Count;
                            statusCallback(eventArgs);
                            Application.DoEvents();
                        }
                        if (IsFilterHostAndWxFile(r, isNewFormatBackup, strVersion))
                        {
                            if (isSimplify)
                            {
                                // In simplify mode, only selected records whose phone path
                                // contains one of these subfolder markers are copied; every other
                                // selected record is skipped.
                                bool isGZFile = true;
                                if (
                                    r.PathOnPhone.Contains("/cl/")
                                    || r.PathOnPhone.Contains("/cdnfiles/")
                                    || r.PathOnPhone.Contains("/finder/")
                                    || r.PathOnPhone.Contains("/other/")
                                    || r.PathOnPhone.Contains("/easygames/")
                                    || r.PathOnPhone.Contains("/sight/Header"))
                                {
                                    isGZFile = false;
                                }
                                if (isGZFile)
                                {
                                    continue;
                                }
                            }
                            string fromPath = Path.Combine(strBackupFolder, r.key);
                            string desPath = Path.Combine(strBackupFolderWeixin, r.key);

                            string desFolderPath = "";
                            if (isNewFormatBackup)
                            {
                                // For key "ab12…", the source becomes <backup>/ab/ab12… and the
                                // destination <new>/ab/ab12…, and the ab folder is created only
                                // when a file is actually copied.
                                string poTaoFolder = r.key.Substring(0, 2);
                                fromPath = Path.Combine(strBackupFolder, poTaoFolder + Path.DirectorySeparatorChar + r.key);

                                desFolderPath = Path.Combine(strBackupFolderWeixin, poTaoFolder);
                                desPath = Path.Combine(desFolderPath, r.key);
                            }
                            if (File.Exists(fromPath))
                            {
                                if (isNewFormatBackup)
                                {
                                    Folder.CheckFolder(desFolderPath);
                                }
                                // There is no overwrite, so an existing destination file throws,
                                // which ends the whole loop with CopyFileFaileue.
                                File.Copy(fromPath, desPath);
                                // getWeiXin only records that at least one selected record had a
                                // data file on disk.
                                getWeiXin = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    status = CopyAppBackupStatus.CopyFileFaileue;
                    Common.LogException("BackupDBFailure::" + ex.ToString(), "CopyBackupWeixinFiles");
                    return status;
                }
                // When no file was copied, the app is treated as not installed and the plist and
                // manifest steps are skipped.
                if (!getWeiXin)
                {
                    Common.LogException("WeixinFileFailedue,no WeiXin Install.", "CopyBackupWeixinFiles");
                    status = CopyAppBackupStatus.WeixinNoInstall;
                }
                else
                {
                    //添加Info.plist到新备份文件夹
                    CreateBackupInfoPlist(strBackupFolderWeixin);
                    //依据原始的mbdb文档，创建新的mbdb文档到新备份文件夹
                    if (!CreateNeedOrgManifestMbdb(strBackupFolderWeixin, isNewFormatBackup, strVersion))
                    {
                        Common.LogException("CreateManifestMbdbFailed.", "CopyBackupWeixinFiles");
                        status = CopyAppBackupStatus.CreateBackupDBFailure;
                    }
                    else
                    {
                        if (!CopySnapshotInfoPlist(strBackupFolder, strBackupFolderWeixin))
                        {
                            Common.LogException("CopyBackupPlistFailure.", "CopyBackupWeixinFiles");
                            status = CopyAppBackupStatus.CopyBackupPlistFailure;
                        }
                        else
                        {
                            // Applications in the copied Manifest.plist is narrowed only when
                            // strVersion compares at or above this constant. MergeDeviceInfoPlist
                            // runs in either case once the plists are copied.
                            if (Common.CompareVer(strVersion, "3.0.100078", 0) >= 0)
                            {
                                SetManifestPlistByIdentify(strBackupFolderWeixin, strIdentify);
                            }
                            MergeDeviceInfoPlist(strBackupFolderWeixin);
                        }
                    }
                }
            }
            #endregion
            return status;
        }
        /// <summary>
        /// Manifest.plist的Applications只保留指定应用分身标识
        /// </summary>
        /// <param name="strBackupFolderWeixin"></param>
        /// <param name="strIdentify"></param>
        public static void SetManifestPlistByIdentify(string strBackupFolderWeixin,string strIdentify)
        {
            try
            {
                string manifestPath = Path.Combine(strBackupFolderWeixin, "Manifest.plist");
                // A root or Applications value of another type throws on the cast; the error is
                // logged and the file is left unwritten.
                Dictionary<object, object> dicInfo = (Dictionary<object, object>)CoreFoundation.ReadPlist_managed(manifestPath);
                if (dicInfo != null && dicInfo.Count > 0 && dicInfo.ContainsKey("Applications"))
                {
                    Dictionary<object, object> dicChilds = (Dictionary<object, object>)dicInfo["Applications"];
                    // When strIdentify is not among the applications, the dictionary is left as it
                    // is but is still written back below.
                    if (dicChilds != null && dicChilds.Count > 0 && dicChilds.ContainsKey(strIdentify))
                    {
                        object val = dicChilds[strIdentify];
                        // The value is saved before Clear so the single entry can be added back;
                        // for example, {A, iExplore, B} becomes {iExplore}.
                        dicChilds.Clear();
                        dicChilds.Add(strIdentify, val);
                    }
                }
                CoreFoundation.WritePlist(dicInfo, manifestPath);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(),"SetManifestPlistByIdentify");
            }
        }
        /// <summary>
        /// 将迈布备份文件按拷贝方式，分离出联系人＋备忘录＋通话记录三种类型，拷贝到新的文件夹
        /// </summary>
        /// <param name="strBackupFolder">迈布备份之后的文件夹</param>
        /// <param name="strDesBackupFolder">拆分之后的备份文件夹</param>
        public static CopyAppBackupStatus mb2_CopyBackupFilesByType(string strBackupFolder, string strDesBackupFolder,
            BackupRestoreHandler statusCallback, CopyAloneBackupType type)
        {
            // Follows the same flow as the identify-based copy but selects records with
            // CheckIsNeedFileByType. It has no pauses, no version rules and no plist or manifest
            // rebuild afterwards, so only the manifest files and the matching data files reach the
            // destination.
            CopyAppBackupStatus status = CopyAppBackupStatus.Succeed;
            #region 读取迈布的备份数据库
            BackupRestoreEventArgs eventArgs = new BackupRestoreEventArgs();
            List<MBFileRecord> mdbRecordList = mbdb.Reload(strBackupFolder, true);
            List<MBFileRecord> needMbdbRecordList = new List<MBFileRecord>();
            if (mdbRecordList == null || mdbRecordList.Count <= 0)
            {
                status = CopyAppBackupStatus.BackupDBReadFailure;
                Common.LogException("BackupDBReadFailure", "CopyBackupFilesByType");
                return status;
            }
            int progress = 0;
            bool isNewFormatBackup = false;
            string strManifestbak = Path.Combine(strBackupFolder, "Manifest.db");
            Folder.CheckFolder(strDesBackupFolder);
            //Step 1, Copy Backup DB File
            if (!CopySnapshotPlist(strBackupFolder, strDesBackupFolder))
            {
                status = CopyAppBackupStatus.CopyBackupDBFailure;
            }
            else
            {
                if (File.Exists(strManifestbak))
                {
                    isNewFormatBackup = true;
                }
                //Step 2, Copy Backup App Files
                try
                {
                    foreach (MBFileRecord r in mdbRecordList)
                    {
                        if (statusCallback != null)
                        {
                            progress++;
                            eventArgs.Progress = progress * 100 / mdbRecordList.Count;
                            statusCallback(eventArgs);
                            Application.DoEvents();
                        }
                        if (CheckIsNeedFileByType(r, type))
                        {
                            needMbdbRecordList.Add(r);
                            string fromPath = Path.Combine(strBackupFolder, r.key);
                            string desPath = Path.Combine(strDesBackupFolder, r.key);

                            string desFolderPath = "";
                            if (isNewFormatBackup)
                            {
                                string poTaoFolder = r.key.Substring(0, 2);
                                fromPath = Path.Combine(strBackupFolder, poTaoFolder + Path.DirectorySeparatorChar + r.key);

                                desFolderPath = Path.Combine(strDesBackupFolder, poTaoFolder);
                                desPath = Path.Combine(desFolderPath, r.key);
                            }
                            if (File.Exists(fromPath))
                            {
                                if (isNewFormatBackup)
                                {
                                    Folder.CheckFolder(desFolderPath);
                                }
                                File.Copy(fromPath, desPath);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the identify-based copy, a copy error here sets the status and falls
                    // through to the single return.
                    status = CopyAppBackupStatus.CopyFileFaileue;
                    Common.LogException("BackupDBFailure::" + ex.ToString(), "CopyBackupFilesByType");
                }
            }
            #endregion
            return status;
        }
        /// <summary>
        /// Matches by substring of the record's Path, only in HomeDomain or MobileDeviceDomain.
        /// Contacts targets the address book file, CallHistory and Note target their folders, and
        /// any other type, BackupAll included, targets the mobilephone preferences plist. BackupAll
        /// and CallHistory also take the address book, so CallHistory selects both
        /// Library/CallHistoryDB/CallHistory.storedata and AddressBook.sqlitedb.
        /// </summary>
        private static bool CheckIsNeedFileByType(MBFileRecord cur, CopyAloneBackupType type)
        {
            bool retVal = false;
            string targetPath = "Library/Preferences/com.apple.mobilephone.plist";
            if (type == CopyAloneBackupType.Contacts)
            {
                targetPath = "Library/AddressBook/AddressBook.sqlitedb";
            }
            else if (type == CopyAloneBackupType.CallHistory)
            {
                targetPath = "Library/CallHistoryDB/";
            }
            else if (type == CopyAloneBackupType.Note)
            {
                targetPath = "Library/Notes/";
            }

            if (cur.Domain == "HomeDomain" || cur.Domain == "MobileDeviceDomain")
            {
                if (cur.Path.Contains(targetPath))
                {
                    retVal = true;
                }
            }
            if (type == CopyAloneBackupType.BackupAll || type == CopyAloneBackupType.CallHistory)
            {
                if (cur.Domain == "HomeDomain" || cur.Domain == "MobileDeviceDomain")
                {
                    if (cur.Path.Contains("Library/AddressBook/AddressBook.sqlitedb"))
                    {
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns true for records to copy. A record whose domain contains the app domain and
        /// whose phone path contains the document prefix always qualifies. HomeDomain top-level
        /// folders qualify only for a flat backup with a non-empty version below 5.11: version
        /// 5.10, no Manifest.db and path Library/Caches give true, while version 6.0 gives false.
        /// </summary>
        private static bool IsFilterHostAndWxFile(MBFileRecord cur, bool isNewFormatBackup, string version)
        {
            bool filtrate = false;
            bool bShouldTrigger = false; ///是否影响备份
            if (cur.Domain.Contains(mWeixinDomain) && !string.IsNullOrEmpty(cur.PathOnPhone) && cur.PathOnPhone.Contains(mWeixinDocument))
            {
                filtrate = true;
            }
            // An empty version counts as new enough, so the HomeDomain folders are not taken.
            if (string.IsNullOrEmpty(version) || Common.CompareVer(version, "5.11", 0) >= 0)
            {
                bShouldTrigger = true;
            }
            if (isNewFormatBackup)
            {
                bShouldTrigger = true;
            }

            if (!isNewFormatBackup && !bShouldTrigger && cur.Domain == "HomeDomain")
            {
                if (cur.Path == "" || cur.Path == "Library/Preferences" || cur.Path == "Library/Caches" || cur.Path == "Library/Logs")
                {
                    filtrate = true;
                }
            }
            return filtrate;
        }

        /// <summary>
        /// Copies Manifest.plist and Manifest.db only when present and without overwrite. A
        /// destination that already holds either file makes this step fail, and a source with
        /// neither file still returns true.
        /// </summary>
        private static bool CopySnapshotPlist(string fromFolder, string desFolder)
        {
            bool retVal = true;
            string strManifestbak = Path.Combine(fromFolder, "Manifest.db");
            string strManifestPlist = Path.Combine(fromFolder, "Manifest.plist");
            try
            {
                if (File.Exists(strManifestPlist))
                {
                    File.Copy(strManifestPlist, Path.Combine(desFolder, "Manifest.plist"));
                }
                if (File.Exists(strManifestbak))
                {
                    File.Copy(strManifestbak, Path.Combine(desFolder, "Manifest.db"));
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                Common.LogException(ex.ToString(), "CopySnapshotPlist");
            }
            return retVal;
        }
        private static bool CopySnapshotInfoPlist(string strBackupFolderTo, string strBackupFolderWeixin)
        {
            bool retVal = true;
            string strInfoPlist = Path.Combine(strBackupFolderTo, "Info.plist");
            string strManifestPlist = Path.Combine(strBackupFolderTo, "Manifest.plist");
            string strStatusPlist = Path.Combine(strBackupFolderTo, "Status.plist");
            try
            {
                // Files are copied only when present, without overwrite except Manifest.plist,
                // which step 1 already copied. Any exception makes the result false, even if some
                // copies already went through.
                if (File.Exists(strInfoPlist))
                {
                    File.Copy(strInfoPlist, Path.Combine(strBackupFolderWeixin, "Info.plist"));
                }
                if (File.Exists(strManifestPlist))
                {
                    File.Copy(strManifestPlist, Path.Combine(strBackupFolderWeixin, "Manifest.plist"), true);
                }
                if (File.Exists(strStatusPlist))
                {
                    File.Copy(strStatusPlist, Path.Combine(strBackupFolderWeixin, "Status.plist"));
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                Common.LogException(ex.ToString(), "CopySnapshotInfoPlist");
            }
            return retVal;
        }

        #endregion

    }
}
