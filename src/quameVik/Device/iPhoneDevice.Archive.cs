/*
 * Moves app data and app archives between a PC and a connected iPhone through device services.
 * Restoring reads a record list from a restore folder and copies each listed PC file to the
 * device, using a file-sharing handle or, on a jailbroken device, the default AFC handle plus the
 * app's container path. Archiving asks the installation service to build an archive on the device,
 * downloads it to the PC, and for full archives on version 800 or later merges container folders
 * into it before removing the device copy. Installing unpacks an IPA to a temp folder and passes
 * its app bundle to the native install call. The three installation-service requests share one
 * pattern: start the service, send a command dictionary, then stop the service.
 */
namespace quameVik.Device
{
    using quameVik.CoreFoundation;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
    {
        /// <summary>
        /// Returns true only when RestoreRecordFiles reports success. An empty bundleId, a missing
        /// record file or an empty record file sets e.Cancel instead. Exceptions are logged and
        /// leave the result false.
        /// </summary>
        public bool RestoreAppRecord(string strRestoreDir, string bundleId, DataTransferEventHandler transferCallback)
        {
            bool flag = false;
            DataTransferEventArgs e = new DataTransferEventArgs();
            try
            {
                // The record list sits under a fixed file name inside the restore folder.
                string path = Path.Combine(strRestoreDir, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x2289C));
                if (string.IsNullOrEmpty(bundleId) || !File.Exists(path))
                {
                    e.Cancel = true;
                }
                else
                {
                    // Lines are decoded with whatever encoding Utility.CheckFileEncoding reports
                    // for this file. A file with zero lines counts as a cancel, the same as a
                    // missing one.
                    string[] strArray = File.ReadAllLines(path, Utility.CheckFileEncoding(path));
                    if ((strArray == null) || (strArray.Length < 1))
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        flag = this.RestoreRecordFiles(strRestoreDir, bundleId, strArray, e, transferCallback);
                    }
                }
            }
            catch (Exception exception)
            {
                Common.LogException(exception.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x229A6));
            }
            // This final callback runs on every path, including cancel and exception, so the
            // caller always gets a last notification with the closing state of e.
            if (transferCallback != null)
            {
                transferCallback(e);
            }
            return flag;
        }

        /// <summary>
        /// Chooses a device handle, then replays the records. File sharing is tried up to three
        /// times, with a three-second wait after each failed attempt (the wait also follows the
        /// third failure), so up to about nine seconds pass before the fallback. On the
        /// file-sharing path containerPath stays empty, so device paths are used as written in the
        /// record. The jailbroken fallback instead prefixes each copied file's device path with the
        /// app's container path.
        /// </summary>
        private bool RestoreRecordFiles(string strRestoreDir, string bundleId, string[] records, DataTransferEventArgs e, DataTransferEventHandler transferCallback)
        {
            string containerPath = string.Empty;
            IntPtr source = IntPtr.Zero;
            if (this.CheckUIFileSharingEnabled(bundleId))
            {
                for (int i = 0; i < 3; i++)
                {
                    source = this.GetAfcByFileSharing(bundleId, HouseArrestType.Backup, true);
                    if (source != IntPtr.Zero)
                    {
                        break;
                    }
                    Utility.WaitSeconds(3.0);
                }
            }
            if (source == IntPtr.Zero)
            {
                if (this.Jailbreaked && this.StartWelmeroFairy())
                {
                    source = this.DefaultAfcHandle;
                    containerPath = this.GetAppContainerPath(bundleId);
                }
                else
                {
                    Common.LogException(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22960));
                    // Neither file sharing nor the jailbroken route produced a handle, so nothing
                    // is copied and no progress is sent.
                    return false;
                }
            }
            // Progress is counted in records, with one extra unit that is filled only at the end.
            // Example: 4 records give FileSize 5. The loop raises TransSize to at most 4, and the
            // assignment after the loop sets it to 5.
            e.FileSize = records.Length + 1;
            foreach (string text2 in records)
            {
                // Each record holds a local relative path and a device path, split at the first
                // NUL or tab. For example, "Documents/a.txt\t/Documents/a.txt" gives
                // "Documents/a.txt" and "/Documents/a.txt". A line without a separator yields one
                // part and is skipped without advancing progress.
                string[] strArray3 = text2.Split(new char[] { '\0', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (strArray3.Length == 2)
                {
                    string str2 = strArray3[0];
                    string str3 = strArray3[1];
                    string str4 = Path.Combine(strRestoreDir, str2);
                    // Records whose local path resolves outside the restore folder, or whose
                    // device path has a ".." segment, are skipped and do not advance TransSize.
                    if (!IsInsideFolder(strRestoreDir, str4) || HasParentSegment(str3))
                    {
                        continue;
                    }
                    // An existing local file is copied after its device parent folder is ensured.
                    // Any other entry is treated as a directory and created on the device.
                    if (File.Exists(str4))
                    {
                        str3 = containerPath + str3;
                        CheckFolder(GetDirectoryName(str3), source);
                        CopyToPhone(source, str4, str3);
                    }
                    else
                    {
                        CheckFolder(str3, source);
                    }
                    e.TransSize++;
                    if (transferCallback != null)
                    {
                        transferCallback(e);
                    }
                }
            }
            // ChangeMode runs only when the jailbroken fallback handle was used, and it is applied
            // to the container path.
            if (source == this.DefaultAfcHandle)
            {
                ChangeMode(containerPath);
            }
            e.TransSize = e.FileSize;
            // Success here means a handle was obtained and the loop finished. Results of
            // individual copies are not checked.
            return true;
        }

        /// <summary>
        /// The base folder's full path is trimmed of trailing separators and then given exactly
        /// one, so "C:\restore" does not match "C:\restore2\x" but does match "C:\restore\x". An
        /// empty base means the current directory, and the comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? Directory.GetCurrentDirectory() : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only an exact ".." segment counts, split on either slash. "a/../b" matches; "a/..b" does
        /// not.
        /// </summary>
        private static bool HasParentSegment(string path)
        {
            return Array.IndexOf(path.Split(new char[] { '/', '\\' }), "..") >= 0;
        }

        /// <summary>
        /// Walks a device folder depth-first, listing each entry before its children. Recursive
        /// calls always pass showHidden as true, whatever the first call received.
        /// </summary>
        private string[] GetFilesRecursive(IntPtr hamdle, string phonePath, bool showHidden)
        {
            List<string> list = new List<string>();
            foreach (string str in GetFiles(hamdle, phonePath, showHidden))
            {
                // The combined path is rewritten with a Replace of two fixed strings. The
                // rewritten form is the one that is looked up, listed and recursed into.
                string path = Path.Combine(phonePath, str).Replace(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x3118), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x896));
                iPhoneFileInfo fileInfo = GetFileInfo(hamdle, path);
                list.Add(path);
                if ((fileInfo != null) && fileInfo.isDirectory)
                {
                    list.AddRange(this.GetFilesRecursive(hamdle, path, true));
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Fetches the full user-application list on each call and returns null when the bundle id
        /// is not in it.
        /// </summary>
        private FileSharingPackageInfo GetUserApplication(string bundleId)
        {
            Dictionary<string, FileSharingPackageInfo> dictionary = InstalledApplications(ApplicationType.User, false);
            if (dictionary.ContainsKey(bundleId))
            {
                return dictionary[bundleId];
            }
            return null;
        }

        /// <summary>
        /// Returns false without touching LastErrMsg if the installation service cannot start. The
        /// service is stopped before OnAppUninstalled runs, and that notification follows only a
        /// successful command.
        /// </summary>
        public bool UninstallApplication(string inBundleIdentifier, ref string LastErrMsg)
        {
            bool flag = false;
            long num = 0L;
            string str = "";
            int pStmt = 0;
            if (!this.StartDeviceService(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x215B2), ref pStmt, false))
            {
                return flag;
            }
            kAMDError error = kAMDError.kAMDSuccess;
            Dictionary<object, object> dictionary = new Dictionary<object, object>();
            dictionary.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x214F2), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x229E4));
            dictionary.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x229FA), inBundleIdentifier);
            flag = Convert.ToBoolean(this.SendInstallationProxyCommand(pStmt, dictionary, null, ref num, ref str));
            this.StopDeviceService(ref pStmt);
            if (flag)
            {
                this.OnAppUninstalled(inBundleIdentifier);
            }
            else
            {
                LastErrMsg = error.ToString();
            }
            return flag;
        }

        /// <summary>
        /// Any earlier archive for the bundle is removed first, so the new archive does not sit
        /// beside an old one. The options dictionary is nested under its own key inside the
        /// command. It carries the negation of uninstallAppAfterBackup and the archive type's enum
        /// name. An exception makes the result false, but the service is still stopped.
        /// </summary>
        private bool ArchiveOnDevice(string bundleId, kArchiveType archiveType, bool uninstallAppAfterBackup, TalkingStatusEventHandler statusCallback)
        {
            bool flag = false;
            long num = 0L;
            string str = "";
            this.RemoveArchive(bundleId);
            int pStmt = 0;
            if (!this.StartDeviceService(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x215B2), ref pStmt, false))
            {
                return flag;
            }
            try
            {
                Dictionary<object, object> dictionary = new Dictionary<object, object>();
                Dictionary<object, object> dictionary2 = new Dictionary<object, object>();
                dictionary2.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22A28), !uninstallAppAfterBackup);
                dictionary2.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22A46), archiveType.ToString());
                dictionary.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x229FA), bundleId);
                dictionary.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x219BA), dictionary2);
                dictionary.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x214F2), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22A60));
                flag = Convert.ToBoolean(this.SendInstallationProxyCommand(pStmt, dictionary, statusCallback, ref num, ref str));
            }
            catch (Exception)
            {
                flag = false;
            }
            this.StopDeviceService(ref pStmt);
            return flag;
        }

        /// <summary>
        /// Extracts one named entry from the archive into a cache folder named after the archive
        /// file. Three checks must all pass for a true result: the unzip must extract something,
        /// the entry must parse to a dictionary holding a required key, and
        /// Utility.SaveAuthorizeIPA must succeed.
        /// </summary>
        public bool SaveAuthorizeIPAFromArchive(string strFile)
        {
            bool flag = false;
            if (!File.Exists(strFile))
            {
                return flag;
            }
            // Plain concatenation is used, so no separator is inserted between CachePackagesFolder
            // and the file name.
            string str = Folder.CachePackagesFolder
            + Path.GetFileName(strFile)
            + Path.DirectorySeparatorChar;
            if (Utility.unzip(strFile, str, new string[] { E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22A72) }) > 0)
            {
                object obj2 = CoreFoundation.ManagedPropertyListFromXMLData((str + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22A72)));
                if ((((obj2 != null) && (obj2 is Dictionary<object, object>)) && ((Dictionary<object, object>)obj2).ContainsKey(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22A9E))) && Utility.SaveAuthorizeIPA(strFile))
                {
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// Always returns false, whatever bundleId is passed.
        /// </summary>
        public bool BackupDocumentFor8x(string bundleId)
        {
            return false;
        }

        /// <summary>
        /// Returns true once the archive has been downloaded, even if the document merge fails or
        /// is skipped. The device archive path is built the same way as in GetArchiveFilePath, but
        /// without the jailbroken prefix. backupDocCallback receives the steps 1, 5, 20, 35, 50, 75
        /// and 95, and then 100 after the authorization check, only for full archives on version
        /// 800 or later.
        /// </summary>
        public bool ArchiveApplication(string bundleId, kArchiveType archiveType, bool uninstallAppAfterBackup, string fileOnPC, TalkingStatusEventHandler statusCallback, DataTransferEventHandler progressCallback, TalkingStatusEventHandler backupDocCallback)
        {
            bool flag = false;
            string path = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22AB6) + bundleId + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x2240A);
            if (this.ArchiveOnDevice(bundleId, archiveType, uninstallAppAfterBackup, statusCallback))
            {
                try
                {
                    // An old PC file is deleted before downloading. A failed delete is ignored and
                    // the download still runs.
                    if (File.Exists(fileOnPC))
                    {
                        File.Delete(fileOnPC);
                    }
                }
                catch
                {
                }
                if (DownFromPhoneByAFC(path, fileOnPC, progressCallback))
                {
                    if ((archiveType == kArchiveType.Full) && (this.VersionNumber >= 800))
                    {
                        if (backupDocCallback != null)
                        {
                            backupDocCallback(new TalkingStatusEventArgs(1));
                        }
                        string tempFilePath = string.Empty;
                        tempFilePath = Folder.GetTempFilePath();
                        // The document folder is placed inside the temp folder. The archive is
                        // later unzipped into that same temp folder and the folder is repacked, so
                        // the downloaded documents end up inside the rebuilt archive.
                        string docFolder = System.IO.Path.Combine(tempFilePath, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x21652));
                        IntPtr source = IntPtr.Zero;
                        string containerPath = string.Empty;
                        bool canBackupDocuments = false;
                        // A jailbroken device uses the default handle and the container path from
                        // the user-application list. A device with file sharing uses a sharing
                        // handle and leaves the container path empty. With neither, the documents
                        // step is skipped.
                        if (this.Jailbreaked)
                        {
                            FileSharingPackageInfo info = this.GetUserApplication(bundleId);
                            if (info != null)
                            {
                                source = this.DefaultAfcHandle;
                                containerPath = info.ContainerPath;
                                canBackupDocuments = true;
                            }
                        }
                        else if (this.CheckUIFileSharingEnabled(bundleId))
                        {
                            source = this.GetAfcByFileSharing(bundleId, HouseArrestType.None, true);
                            canBackupDocuments = true;
                        }
                        if (canBackupDocuments)
                        {
                            Folder.CheckFolder(docFolder);
                            if (backupDocCallback != null)
                            {
                                backupDocCallback(new TalkingStatusEventArgs(5));
                            }
                            // The two later downloads run only if this first one succeeds, and
                            // their own results are ignored.
                            if (DownFromPhone(source, containerPath + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x227D0), Path.Combine(docFolder, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22AE4))))
                            {
                                if (backupDocCallback != null)
                                {
                                    backupDocCallback(new TalkingStatusEventArgs(20));
                                }
                                DownFromPhone(source, containerPath + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x227E8), Path.Combine(docFolder, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22AFA)));
                                if (backupDocCallback != null)
                                {
                                    backupDocCallback(new TalkingStatusEventArgs(35));
                                }
                                DownFromPhone(source, containerPath + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x21ECA), Path.Combine(docFolder, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22B0C)));
                                if (backupDocCallback != null)
                                {
                                    backupDocCallback(new TalkingStatusEventArgs(50));
                                }
                                Utility.unzip(fileOnPC, tempFilePath);
                                if (backupDocCallback != null)
                                {
                                    backupDocCallback(new TalkingStatusEventArgs(75));
                                }
                                // fileOnPC is overwritten by repacking the whole temp folder,
                                // which now holds the archive contents plus the document folder.
                                Utility.PackFiles(fileOnPC, tempFilePath);
                                if (backupDocCallback != null)
                                {
                                    backupDocCallback(new TalkingStatusEventArgs(95));
                                }
                                try
                                {
                                    Directory.Delete(tempFilePath, true);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    // Runs after any successful download, whether or not documents were merged.
                    // Its result does not affect the return value.
                    this.SaveAuthorizeIPAFromArchive(fileOnPC);
                    if (((archiveType == kArchiveType.Full) && (this.VersionNumber >= 800)) && (backupDocCallback != null))
                    {
                        backupDocCallback(new TalkingStatusEventArgs(100));
                    }
                    flag = true;
                }
            }
            // Cleanup of the device archive runs whether or not the download succeeded, as long as
            // the archive exists. Errors here are ignored.
            try
            {
                if (ExistsByAFC(path))
                {
                    this.RemoveArchive(bundleId);
                }
            }
            catch
            {
            }
            return flag;
        }

        public bool RemoveArchive(string bundleId) =>
            this.RemoveArchive(bundleId, null);

        /// <summary>
        /// Returns false when the service cannot start or the command throws. Exceptions are
        /// swallowed, but the service is still stopped.
        /// </summary>
        public bool RemoveArchive(string bundleId, TalkingStatusEventHandler statusCallback)
        {
            bool flag = false;
            int pStmt = 0;
            if (!this.StartDeviceService(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x215B2), ref pStmt, false))
            {
                return flag;
            }
            long num = 0L;
            string str = "";
            try
            {
                Dictionary<object, object> dictionary = new Dictionary<object, object>();
                dictionary.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x214F2), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22B16));
                dictionary.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x229FA), bundleId);
                flag = Convert.ToBoolean(this.SendInstallationProxyCommand(pStmt, dictionary, statusCallback, ref num, ref str));
            }
            catch (Exception)
            {
            }
            this.StopDeviceService(ref pStmt);
            return flag;
        }

        /// <summary>
        /// Builds the same relative archive path that ArchiveApplication downloads. A jailbroken
        /// device gets an extra fixed prefix.
        /// </summary>
        public string GetArchiveFilePath(string bundleId)
        {
            string str = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22AB6) + bundleId + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x2240A);
            if (this.Jailbreaked)
            {
                str = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x21F10) + str;
            }
            return str;
        }

        /// <summary>
        /// Clears only the entries that match the name filter, not the whole folder.
        /// </summary>
        public void ApplicationCacheClear()
        {
            this.ApplicationCacheClear(false);
        }

        /// <summary>
        /// Lists a fixed device folder over AFC. Without clearAll, only entries whose lowercased
        /// name starts with a fixed prefix are removed. Directories are deleted recursively and
        /// files one by one. Application.DoEvents after each removal keeps the Windows Forms
        /// message loop running during long deletions.
        /// </summary>
        public void ApplicationCacheClear(bool clearAll)
        {
            foreach (string str in this.GetFilesByAFC(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22B34), true))
            {
                string path = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22B34) + str;
                if (!clearAll && !str.ToLower().StartsWith(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22B56)))
                {
                    continue;
                }
                if (!this.IsDirectoryByAFC(path))
                {
                    this.DeleteFileByAFC(path);
                }
                else
                {
                    this.DeleteDirectoryByAFC(path, true);
                }
                Application.DoEvents();
            }
        }

        /// <summary>
        /// True when CheckIsDeveloperApp returns true or sets its ref flag.
        /// </summary>
        public bool CheckUIFileSharingEnabled(string sku)
        {
            bool flag = false;
            return (this.CheckIsDeveloperApp(sku, ref flag) || flag);
        }

        /// <summary>
        /// Called from native code during a transfer. pUserInfo is both the key into
        /// transferProgress and a function pointer turned back into the handler delegate.
        /// Exceptions are swallowed so none escapes into the native caller, and the method always
        /// returns IntPtr.Zero.
        /// </summary>
        private IntPtr OnTransferProgress(IntPtr srcAddr, IntPtr pUserInfo)
        {
            try
            {
                if (((srcAddr != IntPtr.Zero) && (pUserInfo != IntPtr.Zero)) && this.transferProgress.ContainsKey(pUserInfo))
                {
                    DataTransferEventArgs e = this.transferProgress[pUserInfo];
                    DataTransferEventHandler handler = Marshal.GetDelegateForFunctionPointer(pUserInfo, typeof(DataTransferEventHandler)) as DataTransferEventHandler;
                    Dictionary<object, object> dictionary = CoreFoundation.ManagedTypeFromCFType(srcAddr) as Dictionary<object, object>;
                    if ((dictionary != null) && dictionary.ContainsKey(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x222FC)))
                    {
                        int num = Convert.ToInt32(dictionary[E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x222FC)]);
                        // The handler fires only when the reported value changes. Example: reports
                        // of 40, 40 and 55 give two calls.
                        if (e.TransSize != num)
                        {
                            e.TransSize = num;
                            handler(e);
                        }
                    }
                }
            }
            catch
            {
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Status records carry a status string and an optional percent. A missing percent means 0,
        /// a status name that fails to parse is logged and becomes None, and Complete forces 100.
        /// Records with an error key are printed, logged and reported as Error with 0 percent and
        /// the error text. Records with neither key are ignored.
        /// </summary>
        private IntPtr OnApplicationStatus(IntPtr record, IntPtr pUserInfo)
        {
            try
            {
                if ((record != IntPtr.Zero) && (pUserInfo != IntPtr.Zero))
                {
                    TalkingStatusEventHandler handler = Marshal.GetDelegateForFunctionPointer(pUserInfo, typeof(TalkingStatusEventHandler)) as TalkingStatusEventHandler;
                    Dictionary<object, object> dictionary = CoreFoundation.ManagedTypeFromCFType(record) as Dictionary<object, object>;
                    if (dictionary != null)
                    {
                        if (dictionary.ContainsKey(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x135D0)))
                        {
                            TalkingStatusEventArgs e;
                            int percent = dictionary.ContainsKey(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x222FC)) ? Convert.ToInt32(dictionary[E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x222FC)]) : 0;
                            string str = dictionary[E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x135D0)].ToString();
                            kApplicationStatus status = kApplicationStatus.None;
                            try
                            {
                                status = (kApplicationStatus)Enum.Parse(typeof(kApplicationStatus), str);
                            }
                            catch (Exception exception)
                            {
                                Common.LogException(exception.ToString());
                            }
                            if (status == kApplicationStatus.Complete)
                            {
                                percent = 100;
                            }
                            e = new TalkingStatusEventArgs(status, percent, string.Empty);
                            handler(e);
                        }
                        else if (dictionary.ContainsKey(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x2236C)))
                        {
                            Console.WriteLine(CoreFoundation.CreatePlistString(dictionary));
                            Common.LogException(CoreFoundation.CreatePlistString(dictionary));
                            TalkingStatusEventArgs args2 = new TalkingStatusEventArgs(kApplicationStatus.Error, 0, dictionary[E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x2236C)].ToString());
                            handler(args2);
                        }
                    }
                }
            }
            catch
            {
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Unzips the IPA into one temp folder and finds the first directory in a fixed subfolder
        /// whose name ends with a fixed suffix. It then passes that bundle's URL, plus an options
        /// dictionary pointing at a second temp folder, to the native install call. A return code
        /// of 0 means success.
        /// </summary>
        private bool TransferAppPackage(string ipaFile)
        {
            bool flag = false;
            string tempFilePath = string.Empty;
            string str2 = string.Empty;
            IntPtr zero = IntPtr.Zero;
            IntPtr source = IntPtr.Zero;
            IntPtr ptr3 = IntPtr.Zero;
            IntPtr ptr4 = IntPtr.Zero;
            IntPtr ptr5 = IntPtr.Zero;
            try
            {
                if (File.Exists(ipaFile))
                {
                    str2 = Folder.GetTempFilePath();
                    Folder.CheckFolder(str2);
                    if (Utility.unzip(ipaFile, str2) > 0)
                    {
                        string path = System.IO.Path.Combine(str2, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22B60));
                        string str3 = string.Empty;
                        foreach (string str4 in Directory.GetDirectories(path))
                        {
                            // The trailing separator is trimmed first so that "X.app\" still
                            // matches a suffix test for "X.app".
                            if (str4.TrimEnd(new char[] { System.IO.Path.DirectorySeparatorChar }).EndsWith(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22454)))
                            {
                                str3 = str4;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(str3))
                        {
                            tempFilePath = Folder.GetTempFilePath();
                            Folder.CheckFolder(tempFilePath);
                            zero = CoreFoundation.StringToCFString(str3);
                            source = CoreFoundation.CFURLCreateWithString(IntPtr.Zero, zero, IntPtr.Zero);
                            ptr3 = CoreFoundation.StringToCFString(tempFilePath);
                            ptr4 = CoreFoundation.CFURLCreateWithString(IntPtr.Zero, ptr3, IntPtr.Zero);
                            // Capacity 2 matches the two values set next.
                            ptr5 = CoreFoundation.CFDictionaryCreateMutable(IntPtr.Zero, 2, CoreFoundation.kCFTypeDictionaryKeyCallBacks, CoreFoundation.kCFTypeDictionaryValueCallBacks);
                            CoreFoundation.CFDictionarySetValue(ptr5, CoreFoundation.StringToCFString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22518)), CoreFoundation.StringToCFString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22564)));
                            CoreFoundation.CFDictionarySetValue(ptr5, CoreFoundation.StringToCFString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22B72)), ptr4);
                            AMDeviceProgressCallback pUserInfo = new AMDeviceProgressCallback(this.OnTransferProgress);
                            flag = MobileDeviceNative.AMDeviceSecureInstallApplicationBundle(this.deviceHandle, source, ptr5, pUserInfo, IntPtr.Zero) == 0;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Common.LogException(exception.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(0x22B94));
            }
            // The cleanup sits in its own try block, so it runs after an install exception too.
            // Each CF object created above is released only if it was assigned, and both temp
            // folders are removed. Failures during cleanup are ignored.
            try
            {
                if (zero != IntPtr.Zero)
                {
                    CoreFoundation.CFRelease(zero);
                }
                if (source != IntPtr.Zero)
                {
                    CoreFoundation.CFRelease(source);
                }
                if (ptr3 != IntPtr.Zero)
                {
                    CoreFoundation.CFRelease(ptr3);
                }
                if (ptr4 != IntPtr.Zero)
                {
                    CoreFoundation.CFRelease(ptr4);
                }
                if (ptr5 != IntPtr.Zero)
                {
                    CoreFoundation.CFRelease(ptr5);
                }
                if (Directory.Exists(str2))
                {
                    Directory.Delete(str2, true);
                }
                if (Directory.Exists(tempFilePath))
                {
                    Directory.Delete(tempFilePath, true);
                }
            }
            catch
            {
            }
            return flag;
        }
    }
}
