/*
 * Handles the PC side of a device backup or restore session. hybridpipe_hello sends a hello
 * dictionary, then loops receiving messages from the device. It dispatches each message by its
 * first element to a handler that receives files, moves, removes or copies items under the
 * destination folder, reports free space, or ends the session. Every handler answers the device
 * through send_status_response, which wraps a code, a text and a payload into a DHUpdateDevice
 * list. The shared _backupRestoreEventArgs carries command, progress, current path, sizes, error
 * text and the Cancel flag; hybridpipe_hello creates it, so the handlers rely on that call coming
 * first. Device paths are mapped under the folder and checked with IsInsideFolder before anything
 * is created, moved, copied or deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Foundation;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
    {
        /// <summary>
        /// Receives the files for one BackupFileRelayRequest. Each file arrives as two names (a
        /// device path, then a second name that is mapped to the local file), then coded chunks: a
        /// length from receive_code, a type byte from last_code, then the data. Type 12 carries
        /// file data, 0 marks an empty file, 11 carries an error text, 255 ends the list, and any
        /// other type is read and logged. passwd decides how the local name is built and which
        /// files are kept. Returns true when the name stream ends or a zero code closes a file.
        /// </summary>
        private bool backup_file(BackupType passwd, int client, string toFolder, Array result, BackupRestoreHandler del)
        {
            // Stays false on every early return that happens before a file is closed by a zero
            // code, so the caller sees those exits as failures.
            bool success = false;
            try
            {
                // The fourth element of the request must be present; otherwise the device gets a
                // plain status answer and no file is read.
                if (result.Length < 4 || result.GetValue(3) == null)
                {
                    send_status_response(client, 0, "", new Dictionary<object, object>());
                    return success;
                }
                else
                {
                    Convert.ToInt64(result.GetValue(3));
                    //跟踪设备和电脑之间传输数据的总量
                    long data_transferred = 0;
                    // Holds the length reported for the current chunk. That length counts the one
                    // type byte too, which is why data reads below use file_len - 1.
                    int file_len = 0;
                    // One SHA1 instance serves every name in the loop and is cleared once the loop
                    // has ended.
                    SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
                    while (true)
                    {
                        //设备文件的路径
                        string devicePath = receive_filename(client);
                        // An empty name ends the file list; the loop breaks, and the method
                        // answers the device and returns true.
                        if (String.IsNullOrEmpty(devicePath))
                        {
                            break;
                        }
                        // This second name is the one turned into a local path; the first is used
                        // only for progress events and the chat-app filter.
                        string sqlPath = receive_filename(client);
                        if (String.IsNullOrEmpty(sqlPath))
                        {
                            break;
                        }
                        //电脑存储文件的路径
                        string localPath = String.Empty;
                        string localFullPath = string.Empty;
                        //message path
                        _backupRestoreEventArgs.CurrentPath = devicePath;
                        // Subscribers see each device path before its data is read.
                        RaiseBackupRestoreEvent(del);
                        long fileLen = 0;
                        // In Unback mode the local name is the SHA1 hex of part of the second
                        // name, stored flat in toFolder. The slash search starts at index 1, or
                        // just after AppDomainStrWhitHyphen when the name begins with it. For
                        // "Dom/Library/x" with no prefix, IndexOf("/", 1) is 3, so "/Library/x" is
                        // hashed.
                        if (passwd == BackupType.Unback)
                        {
                            int pos = 1;
                            if (sqlPath.StartsWith(AppDomainStrWhitHyphen, StringComparison.OrdinalIgnoreCase))
                            {
                                pos = pos + AppDomainStrWhitHyphen.Length;
                            }
                            localPath = sqlPath.Substring(sqlPath.IndexOf(@"/", pos));
                            byte[] shaval = sha.ComputeHash(Encoding.UTF8.GetBytes(localPath));
                            // Resets the hash object before the next name is hashed.
                            sha.Initialize();
                            // The "." segment keeps the hashed name relative, so the result is
                            // toFolder, then ".", then the hex name.
                            localFullPath = Path.Combine(toFolder, "." + Path.DirectorySeparatorChar + Common.ToHexString(shaval));
                        }
                        else
                        {
                            // In other modes everything after the first slash becomes a relative
                            // path, with slashes turned into the local separator. For "Dom/a/b.db"
                            // this gives a, then b.db, under toFolder.
                            localPath = sqlPath.Substring(sqlPath.IndexOf(@"/") + 1);
                            localPath = localPath.Replace(@"/", Path.DirectorySeparatorChar.ToString());
                            localFullPath = Path.Combine(toFolder, localPath);
                        }
                        // Only paths that resolve below toFolder get their directory created. The
                        // same result decides further down whether any data is written for this
                        // file.
                        bool inFolder = IsInsideFolder(toFolder, localFullPath);
                        if (inFolder)
                        {
                            Folder.CheckFolder(Path.GetDirectoryName(localFullPath));
                        }

                        // A negative length means the read failed. The loop stops, and the method
                        // still answers the device and returns true after the loop.
                        file_len = receive_code(client);
                        if (file_len < 0)
                        {
                            break;
                        }
                        // The type byte that came with the length decides how the following bytes
                        // are handled.
                        byte type = last_code(client);
                        if (type == 255)
                        {
                            break;
                        }
                        if (type == 11)
                        {
                            // The message is file_len - 1 bytes long because the length included
                            // the type byte. After printing it the loop moves on to the next name.
                            byte[] buffer = receive_code_data(client, file_len - 1);
                            string hmd = Encoding.UTF8.GetString(buffer);

                            Console.WriteLine(String.Format("iPhone backup failed. iOS version: {0} is not reported.", hmd));
                        }
                        else if (type == 0)
                        {
                            // Type 0 is a file with no data; for paths outside toFolder nothing is
                            // created.
                            if (!inFolder)
                            {
                                continue;
                            }
                            // In chat-app mode an empty file is created only for files the filter
                            // accepts. Every other local path is recorded in _dicFileDownloadRes
                            // with size 0.
                            if (passwd == BackupType.Backup_Weixin)
                            {
                                // The hashed name is built from the chat-app domain, a '-' and the
                                // device path starting at "Documents". It is
                                // compared with the local file name to decide whether the file is
                                // kept.
                                int iPos = devicePath.IndexOf(@"Documents", StringComparison.OrdinalIgnoreCase);
                                // iPos must be above zero, so a device path that starts with
                                // Documents at index 0 falls to the else branch.
                                if (iPos > 0)//微信，包括掌上微信，docs开头的路径
                                {
                                    string sPath = devicePath.Substring(iPos);
                                    string sFullPath = string.Format(@"{0}-{1}", mWeixinDomain, sPath);
                                    string shaFilePath = Common.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(sFullPath)));
                                    // On a match the using block only creates or truncates the
                                    // file and disposes it, and continue skips the size record.
                                    if (Path.GetFileName(localPath) == shaFilePath)
                                    {
                                        using (FileStream fs = new FileStream(localFullPath, FileMode.Create))
                                        {
                                            continue;
                                        }
                                    }
                                    // Files not created locally are still recorded, keyed by
                                    // GetFileNoCase of the local path, with a length of 0.
                                    _dicFileDownloadRes[GetFileNoCase(localFullPath)] = 0;
                                    continue;
                                }
                                else
                                {
                                    // When VersionNumber is below 800, any device path containing
                                    // Documents is kept as an empty file; this Contains check is
                                    // case-sensitive.
                                    if (VersionNumber < 800)
                                    {
                                        if (devicePath.Contains(@"Documents"))
                                        {
                                            using (FileStream fs = new FileStream(localFullPath, FileMode.Create))
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                    _dicFileDownloadRes[GetFileNoCase(localFullPath)] = 0;
                                    continue;
                                }
                            }
                            else if (passwd == BackupType.Backup_DB)
                            {
                                // Database-only mode ignores empty files entirely.
                                continue;
                            }
                            else
                            {
                                // All other modes create an empty local file for a zero-length
                                // entry.
                                using (FileStream fs = new FileStream(localFullPath, FileMode.Create))
                                {
                                    continue;
                                }
                            }
                        }
                        else if (type == 12)
                        {
                            // Type 12 starts file data. The 32 KiB buffer bounds the first read
                            // request. writer stays null when the file is not kept, and the data
                            // is then still read and dropped so that the stream stays in step.
                            byte[] buffer = new byte[1024 * 32];
                            FileStream writer = null;
                            try
                            {
                                if (!inFolder)
                                {
                                    // Paths outside the folder are logged, and their data is read
                                    // without being written.
                                    Common.LogException("Skipped iPhone backup file outside the destination folder: " + localFullPath, "iPhoneDevice_iOS12_Ext.cs.backup_file");
                                }
                                else if (passwd == BackupType.Backup_DB)
                                {
                                    // Database mode keeps only names listed by GetDbFiles and
                                    // writes them flat into toFolder with no subfolder. Each
                                    // written path is added to dbBackupFiles, whose count
                                    // hybridpipe_hello compares to decide whether to stop early.
                                    string fileName = Path.GetFileName(localFullPath);
                                    if (GetDbFiles().ContainsKey(fileName))
                                    {
                                        localFullPath = Path.Combine(toFolder, fileName);
                                        writer = new FileStream(localFullPath, FileMode.Create);
                                        dbBackupFiles.Add(localFullPath);
                                    }
                                }
                                else if (passwd == BackupType.Backup_Weixin)
                                {
                                    // Chat-app mode applies the same Documents filter used for
                                    // empty files. It also keeps files whose local path ends with
                                    // manifest.db, manifest.plist, status.plist or info.plist.
                                    int ipos = devicePath.IndexOf(@"Documents", StringComparison.OrdinalIgnoreCase);
                                    if (ipos > 0)
                                    {
                                        string sPath = devicePath.Substring(ipos);
                                        string sFullPath = string.Format(@"{0}-{1}", mWeixinDomain, sPath);
                                        string shaFilePath = Common.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(sFullPath)));
                                        if (Path.GetFileName(localPath) == shaFilePath)
                                        {
                                            writer = new FileStream(localFullPath, FileMode.Create);
                                        }
                                    }
                                    else if (VersionNumber < 800 && devicePath.Contains(@"Documents"))
                                    {
                                        writer = new FileStream(localFullPath, FileMode.Create);
                                    }
                                    else if (localFullPath.EndsWith("manifest.db", StringComparison.OrdinalIgnoreCase) || localFullPath.EndsWith("manifest.plist", StringComparison.OrdinalIgnoreCase) || localFullPath.EndsWith("status.plist", StringComparison.OrdinalIgnoreCase) || localFullPath.EndsWith("info.plist", StringComparison.OrdinalIgnoreCase))
                                    {
                                        writer = new FileStream(localFullPath, FileMode.Create);
                                    }
                                }
                                else
                                {
                                    // Full backup and Unback modes write every file that lies
                                    // inside the folder.
                                    writer = new FileStream(localFullPath, FileMode.Create);
                                }
                            }
                            catch (IOException e)
                            {
                                // An IOException while opening the output ends the whole transfer:
                                // the device gets a status answer and the method returns false.
                                Common.LogException(e.ToString(), "iPhoneDevice_iOS12_Ext.cs.backup_file");
                                send_status_response(client, 0, "", new Dictionary<object, object>());
                                return success;
                            }
                            catch (Exception ex)
                            {
                                // Other errors are only logged; writer stays null, so the data is
                                // read and dropped.
                                Common.LogException(localFullPath + "\r\n" + ex.ToString(), "iPhoneDevice_iOS12_Ext.cs.backup_file");
                            }
                            // Each pass reads one chunk. file_len is decremented first to drop the
                            // type byte, then the bytes are requested in pieces no larger than
                            // buffer.Length, which is the size of the array the previous read
                            // returned. For a code of 70000, if each read returns the requested
                            // count, 69999 bytes come as 32768, 32768 and 4463.
                            while (true)
                            {
                                file_len--;
                                int bytes = 0;
                                int i = 0;
                                while (i < file_len)
                                {
                                    if ((file_len - i) > buffer.Length)
                                    {
                                        bytes = buffer.Length;
                                    }
                                    else
                                    {
                                        bytes = (file_len - i);
                                    }
                                    buffer = receive_code_data(client, bytes);
                                    // A null read aborts the transfer: the open file is closed,
                                    // the device is answered, and false is returned.
                                    if (buffer == null)
                                    {
                                        if (writer != null)
                                            writer.Close();
                                        Common.LogException("Can't receive iPhone backup file. \r\nThe destination file path is:", "iPhoneDevice.cs.backup_file");
                                        send_status_response(client, 0, "", new Dictionary<object, object>());
                                        return success;
                                    }
                                    if (writer != null)
                                    {
                                        // The whole returned array is written, so the file grows
                                        // by buffer.Length on each read.
                                        writer.Write(buffer, 0, buffer.Length);
                                        if (bytes != buffer.Length)
                                        {
                                            Console.WriteLine("if read != buf.Length");
                                        }
                                    }
                                    // The loop position and the progress counters advance by the
                                    // requested count.
                                    i = i + bytes;

                                    // record progress
                                    data_transferred += bytes;
                                    fileLen += bytes;

                                    // Cancel jumps straight to the end label, which also skips the
                                    // final status answer to the device.
                                    if (_backupRestoreEventArgs.Cancel)
                                    {
                                        goto end;
                                    }
                                    _backupRestoreEventArgs.CurrentSize = _backupRestoreEventArgs.CurrentSize + bytes;
                                }
                                // After a chunk, the next code either ends the file or announces
                                // another chunk of the same file.
                                file_len = 0;
                                int code = receive_code(client);
                                // A zero code closes the file, answers the device and returns true
                                // at once, without reading any further names.
                                if (code == 0)
                                {
                                    if (writer != null)
                                    {
                                        writer.Close();
                                    }
                                    success = true;
                                    send_status_response(client, 0, "", new Dictionary<object, object>());
                                    return success;
                                }
                                // A sub-type of 12 continues the same file with code as the new
                                // length. Sub-type 0 stops this file quietly. Any other sub-type
                                // carries a text of code - 1 bytes that is printed before
                                // stopping.
                                byte subType = last_code(client);
                                if (subType != 12)
                                {
                                    if (subType != 0)
                                    {
                                        byte[] buf = receive_code_data(client, code - 1);
                                        string msg = Encoding.UTF8.GetString(buf);
                                        Console.WriteLine(String.Format("iPhone backup failed. iOS version: {0} is not reported.", msg));
                                    }
                                    break;
                                }
                                file_len = code;
                            }
                            // When nothing was written in chat-app mode for a path inside the
                            // folder, the file is recorded with the number of bytes received for
                            // it.
                            if (writer != null)
                            {
                                writer.Close();
                            }
                            else if (inFolder && passwd == BackupType.Backup_Weixin)
                            {
                                _dicFileDownloadRes[GetFileNoCase(localFullPath)] = fileLen;
                            }
                        }
                        else
                        {
                            // The payload of an unknown type is read and dropped so the next name
                            // lines up, then the type is printed and logged in hex.
                            receive_code_data(client, file_len - 1);
                            string errStr = string.Format("Found iPhone backup file error, code={0}", type.ToString("x2"));
                            Console.WriteLine(errStr);
                            Common.LogException(errStr, "iPhoneDevice_iOS12_Ext.cs.backup_file");
                        }
                    }
                    // Reached only after the loop breaks; the device is still answered below.
                    sha.Clear();
                    sha = null;
                    success = true;
                }
            }
            catch (IOException e)
            {
                Common.LogException(e.ToString(), "iPhoneDevice_iOS12_Ext.cs.backup_file(2)");
                // A disk-space message inside the IOException is passed to subscribers through
                // ErrorMsg. Any IOException here returns false without answering the device.
                if (e.Message.Contains(@"没有磁盘空间"))
                {
                    _backupRestoreEventArgs.ErrorMsg = "Disconnected due to insufficient space available on the remote device.";
                    RaiseBackupRestoreEvent(del);
                }
                return success;
            }
            catch (Exception e)
            {
                // Other exceptions are logged and fall through to the status answer, returning
                // whatever success held.
                Common.LogException(e.ToString(), "iPhoneDevice.cs.backup_file");
            }
            send_status_response(client, 0, "", new Dictionary<object, object>());
            end:
            return success;
        }

        /// <summary>
        /// Handles a move request whose second element maps source device paths to target device
        /// paths. Each path drops everything up to its first slash and is mapped under toFolder,
        /// and both ends must stay inside it. An existing target is deleted first so File.Move can
        /// proceed. Missing sources are skipped. The device is answered with status 0 after the
        /// loop.
        /// </summary>
        private bool move_file(int client, string toFolder, Array result, BackupRestoreHandler del)
        {
            //result {Message Code,{ Source Path,Target Path }}
            if (result.GetValue(1) != null)
            {
                Dictionary<object, object> messageString = (Dictionary<object, object>)result.GetValue(1);
                Type s_type = typeof(String);
                foreach (KeyValuePair<object, object> onePair in messageString)
                {
                    // Only pairs whose key and value are both strings are processed.
                    if (onePair.Value.GetType() == s_type
                        && onePair.Key != null && onePair.Key.GetType() == s_type
                        && onePair.Value != null && onePair.Value.GetType() == s_type)
                    {
                        string sourcePath = onePair.Key.ToString();
                        // For "Domain/Library/a.db" the local path becomes Library, then a.db,
                        // using the local separator.
                        sourcePath = sourcePath.Substring(sourcePath.IndexOf(@"/") + 1);
                        sourcePath = sourcePath.Replace(@"/", Path.DirectorySeparatorChar.ToString());
                        string targetPath = onePair.Value.ToString();
                        targetPath = targetPath.Substring(targetPath.IndexOf(@"/") + 1);
                        targetPath = targetPath.Replace(@"/", Path.DirectorySeparatorChar.ToString());
                        string SourceFullname = Path.Combine(toFolder, sourcePath);//待移动的文件
                        string TargetFullname = Path.Combine(toFolder, targetPath);
                        if (!IsInsideFolder(toFolder, SourceFullname) || !IsInsideFolder(toFolder, TargetFullname))
                        {
                            continue;
                        }
                        if (File.Exists(SourceFullname))
                        {
                            _backupRestoreEventArgs.CurrentPath = SourceFullname;
                            RaiseBackupRestoreEvent(del);
                            if (File.Exists(TargetFullname))
                            {
                                File.Delete(TargetFullname);
                            }
                            File.Move(SourceFullname, TargetFullname);
                        }
                    }
                }
            }
            return send_status_response(client, 0, "", new Dictionary<object, object>());
        }

        /// <summary>
        /// Handles a remove request. Only the first path in the second element's array is used; it
        /// is mapped under toFolder like in the other handlers. It is deleted recursively only if
        /// it is an existing directory inside the folder, so plain files stay. The device is
        /// answered with status 0 either way.
        /// </summary>
        private bool RemoveFile(int client, string toFolder, Array result, BackupRestoreHandler del)
        {
            if (result.GetValue(1) != null && result.GetValue(1).GetType().IsArray)
            {
                Array messageString = (Array)result.GetValue(1);
                if (messageString != null)
                {
                    string fullName = messageString.GetValue(0).ToString();
                    fullName = fullName.Substring(fullName.IndexOf(@"/") + 1);
                    fullName = fullName.Replace(@"/", Path.DirectorySeparatorChar.ToString());
                    fullName = Path.Combine(toFolder, fullName);
                    if (IsInsideFolder(toFolder, fullName) && Directory.Exists(fullName))
                    {
                        _backupRestoreEventArgs.CurrentPath = fullName;
                        RaiseBackupRestoreEvent(del);
                        Directory.Delete(fullName, true);
                    }
                }
            }
            return send_status_response(client, 0, "", new Dictionary<object, object>());
        }

        /// <summary>
        /// Copies one item named by the second and third elements of the request, both mapped under
        /// toFolder. The progress event is raised before the folder check. Directories are copied
        /// recursively with overwrite, and files are copied over any existing target. Items outside
        /// the folder or not found are skipped, and the device is answered with status 0.
        /// </summary>
        private bool copy_file(int client, string toFolder, Array result, BackupRestoreHandler del)
        {
            // Requests with fewer than three elements are answered without copying anything.
            if (result.Length > 2)
            {
                string sourcePath = result.GetValue(1).ToString();
                string targetPath = result.GetValue(2).ToString();
                sourcePath = sourcePath.Substring(sourcePath.IndexOf(@"/") + 1);
                sourcePath = sourcePath.Replace(@"/", Path.DirectorySeparatorChar.ToString());
                targetPath = targetPath.Substring(targetPath.IndexOf(@"/") + 1);
                targetPath = targetPath.Replace(@"/", Path.DirectorySeparatorChar.ToString());
                string SourceFullname = Path.Combine(toFolder, sourcePath);
                string TargetFullname = Path.Combine(toFolder, targetPath);
                _backupRestoreEventArgs.CurrentPath = SourceFullname;
                RaiseBackupRestoreEvent(del);
                if (!IsInsideFolder(toFolder, SourceFullname) || !IsInsideFolder(toFolder, TargetFullname))
                {
                    // ignore items that resolve outside the backup folder
                }
                else if (Directory.Exists(SourceFullname))
                {
                    DirectoryCopy(SourceFullname, TargetFullname, true);
                }
                else if (File.Exists(SourceFullname))
                {
                    File.Copy(SourceFullname, TargetFullname, true);
                }
            }
            return send_status_response(client, 0, "", new Dictionary<object, object>());
        }

        //check that a path resolves to a location below the backup folder
        private static bool IsInsideFolder(string baseFolder, string fullPath)
        {
            try
            {
                // Both paths go through GetFullPath, so ".." segments collapse before the
                // comparison, and an empty base means the current directory.
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
                // Appending a separator keeps a sibling such as C:\b2 from matching the root C:\b.
                // It also means the root itself does not count as inside.
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string target = Path.GetFullPath(fullPath);
                // The comparison is ordinal, so case differences count. Any exception from path
                // resolution gives false.
                return target.StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        //copy a folder
        private void DirectoryCopy(string sourcePath, string destPath, bool overwrite)
        {
            //If the directory doesn't exist, create it.

            Folder.CheckFolder(destPath);
            //Get the files in the directory and copy them to the new location.
            string[] files = Directory.GetFiles(sourcePath);
            // Files are copied first, each keeping its name under destPath, with overwrite passed
            // on to File.Copy.
            foreach (string file in files)
            {
                string temppath = Path.Combine(destPath, Path.GetFileName(file));
                File.Copy(file, temppath, overwrite);
            }

            //If copying subdirectories, copy them and their contents to new location.
            string[] dirs = Directory.GetDirectories(sourcePath);

            // Each subfolder is handled by a recursive call, so the whole tree is mirrored; the
            // recursion goes as deep as the folder tree.
            foreach (string dir in dirs)
            {
                string temppath = Path.Combine(destPath, Path.GetFileName(dir));
                DirectoryCopy(dir, temppath, overwrite);
            }
        }

        //query a folder free space
        private bool get_freespace(int client, string toFolder)
        {
            // Free space is read for the root of the local file system through NSFileManager, not
            // for toFolder.
            long free_space = 0;
            int status = -1;
            NSFileSystemAttributes attrs = NSFileManager.DefaultManager.GetFileSystemAttributes(@"/");
            if (attrs != null)
            {
                free_space = Convert.ToInt64(attrs.FreeSize);
            }
            // status stays -1 unless a positive size was found; the size is sent as the payload
            // either way.
            if (free_space > 0)
            {
                status = 0;
            }
            return send_status_response(client, status, "", free_space);
        }

        /// <summary>
        /// Builds the four-element reply: DHUpdateDevice, the code, the status text and the data.
        /// An empty or null text and null data are replaced by empty strings, so the list always
        /// has four elements. Returns the result of send_message_managed.
        /// </summary>
        private bool send_status_response(int client, int status_code, string status, object data)
        {
            List<object> request = new List<object>();
            request.Add(@"DHUpdateDevice");
            request.Add(status_code);
            if (string.IsNullOrEmpty(status))
            {
                request.Add("");
            }
            else
            {
                request.Add(status);
            }
            if (data == null)
            {
                request.Add("");
            }
            else
            {
                request.Add(data);
            }
            return send_message_managed(client, request);
        }

        /// <summary>
        /// Runs one whole session. It resets _backupRestoreEventArgs, sends a
        /// DLMessageProcessMessage hello, and for restores sums local file sizes. It then loops:
        /// read a message with retries, update progress, dispatch by name, raise a progress event
        /// and check Cancel. Every exit passes the end label, which marks the args complete and
        /// raises a final event. Returns true only when the device reports ErrorCode 0, or for full
        /// backups on newer versions when checkIsBackupedComplete finds the finished files.
        /// </summary>
        private bool hybridpipe_hello(int client, string toFolder, BackupType cmd, BackupRestoreHandler del, string name, string mac, object product_data)
        {
            bool completed = false;
            try
            {
                _backupRestoreEventArgs = new BackupRestoreEventArgs();
                _backupRestoreEventArgs.Command = cmd.ToString();
                Dictionary<Object, Object> c_this_list = new Dictionary<Object, Object>();
                // ProtocolVersion is the command name up to its first underscore: "Backup" for
                // Backup_DB, the whole name for Restore.
                c_this_list.Add("ProtocolVersion", cmd.ToString().Split('_'.ToString().ToCharArray())[0]);
                c_this_list.Add("DeviceName", name);
                if (!String.IsNullOrEmpty(mac))
                {
                    c_this_list.Add("UniqueDeviceID", mac);
                }
                if (product_data != null)
                {
                    // Extra product entries are merged into the hello. A key already present makes
                    // Add throw, which the outer catch logs before the session ends.
                    foreach (KeyValuePair<object, object> onePair in product_data as Dictionary<Object, Object>)
                    {
                        c_this_list.Add(onePair.Key, onePair.Value);
                    }
                }

                List<object> tmp = new List<object>();
                tmp.Add("DLMessageProcessMessage");
                tmp.Add(c_this_list);
                // If the hello cannot be sent, the session ends as not completed.
                if (!send_message_managed(client, tmp))
                {
                    goto end;
                }
                // For Restore and Unback, TotalSize is the summed length of all files below
                // toFolder, searched recursively.
                if (cmd == BackupType.Restore || cmd == BackupType.Unback)
                {
                    foreach (string file_path in Directory.GetFiles(toFolder, "*.*", SearchOption.AllDirectories))
                    {
                        FileInfo file_info = new FileInfo(file_path);
                        _backupRestoreEventArgs.TotalSize = _backupRestoreEventArgs.TotalSize + file_info.Length;
                    }
                }
                bool is_debug_mode = Common.IsDebugMode();
                Object result = null;

                // The loop has no exit test of its own; it is left only through goto end or an
                // exception.
                while (true)
                {
                    // Up to five reads are tried, with a two-second wait after each null result.
                    // Five nulls in a row end the session with the timeout message.
                    int n = 0;
                    do
                    {
                        result = receive_message(client);
                        if (null != result)
                        {
                            break;
                        }
                        else
                        {
                            Utility.WaitSeconds(2);
                            n++;
                        }
                    } while (n < 5);
                    if (n >= 5)
                    {
                        _backupRestoreEventArgs.ErrorMsg = "Backup time out, timeout of 3 minutes!";
                        goto end;
                    }
                    // Results that are not arrays are skipped without an event, and the loop reads
                    // again.
                    if (result is Array)
                    {
                        if (is_debug_mode)
                        {
                            Common.Log(CoreFoundation.CreatePlistString(result), "iPhone message node:", true);
                        }
                        Array message = (Array)result;
                        if (message.Length > 0
                            && message.GetValue(0) != null && message.GetValue(0) is string)
                        {
                            // Progress comes from element 2 if it is a Double, otherwise from
                            // element 3. If neither is a Double, progress is set to 0 for messages
                            // with four or more elements.
                            if (message.Length >= 4)
                            {
                                Double percent = 0;
                                if (message.GetValue(2) != null && message.GetValue(2) is Double)
                                {
                                    percent = Convert.ToDouble(message.GetValue(2));
                                }
                                else if (message.GetValue(3) != null && message.GetValue(3) is Double)
                                {
                                    percent = Convert.ToDouble(message.GetValue(3));
                                }
                                _backupRestoreEventArgs.Progress = percent;
                            }
                            string str = message.GetValue(0).ToString();
                            switch (str)
                            {
                                case "BackupMobileFileRelayRequest":
                                    {
                                        _backupRestoreEventArgs.ProgressType = ProgressType.UploadFileToPhone;
                                        restore_file(cmd, client, toFolder, message, del);
                                        break;
                                    }
                                case "BackupFileRelayRequest":
                                    {
                                        _backupRestoreEventArgs.ProgressType = ProgressType.DownloadFileToPC;
                                        backup_file(cmd, client, toFolder, message, del);
                                        // In database mode the session ends once dbBackupFiles
                                        // holds as many entries as GetDbFiles lists.
                                        if (cmd == BackupType.Backup_DB && dbBackupFiles.Count == GetDbFiles().Count)
                                        {
                                            goto end;
                                        }
                                        break;
                                    }
                                case "DLRequestGetFreeDiskSpace":
                                    {
                                        _backupRestoreEventArgs.ProgressType = ProgressType.GetFreeDiskSpace;
                                        RaiseBackupRestoreEvent(del);
                                        get_freespace(client, toFolder);
                                        break;
                                    }
                                case "DLContentsOfDirectory":
                                    {
                                        _backupRestoreEventArgs.ProgressType = ProgressType.ContentOfDirectory;
                                        RaiseBackupRestoreEvent(del);
                                        directory_content(client, toFolder, message);
                                        break;
                                    }
                                case "DLMessageCreateDirectory":
                                    {
                                        _backupRestoreEventArgs.ProgressType = ProgressType.CreateDirectory;
                                        create_directory(cmd, client, toFolder, message, del);
                                        break;
                                    }
                                case "DLMessageMoveFiles":
                                case "DLMessageMoveItems":
                                    {
                                        _backupRestoreEventArgs.ProgressType = ProgressType.MoveFile;
                                        move_file(client, toFolder, message, del);
                                        break;
                                    }
                                case "DLMessageRemoveFiles":
                                case "DLMessageRemoveItems":
                                    {
                                        _backupRestoreEventArgs.ProgressType = ProgressType.RemoveFile;
                                        RemoveFile(client, toFolder, message, del);
                                        break;
                                    }
                                case "DLMessageCopyItem":
                                    {
                                        _backupRestoreEventArgs.ProgressType = ProgressType.CopyFile;
                                        copy_file(client, toFolder, message, del);
                                        break;
                                    }
                                // The process message is the device's final report. ErrorCode 0
                                // marks success; any other body is written to ErrorMsg and logged
                                // as plist text. The session ends either way, even when the body
                                // is missing.
                                case "DLMessageProcessMessage":
                                    {
                                        _backupRestoreEventArgs.ProgressType = ProgressType.ProcessMessage;
                                        //{"DLMessageProcessMessage",{ "ErrorCode" => 0},{ "Progress" => 100}}
                                        if (message.Length > 1
                                        && message.GetValue(1) is Dictionary<Object, Object>)
                                        {
                                            Dictionary<Object, Object> message_body = message.GetValue(1) as Dictionary<Object, Object>;
                                            if (message_body.ContainsKey("ErrorCode")
                                                && Convert.ToInt64(message_body["ErrorCode"]) == 0)
                                            {
                                                completed = true;
                                            }
                                            else
                                            {
                                                string error_info = CoreFoundation.CreatePlistString(message_body);
                                                _backupRestoreEventArgs.ErrorMsg = error_info;
                                                Common.LogException(error_info);
                                                completed = false;
                                            }
                                        }
                                        goto end;
                                    }
                                // A disconnect ends the session without setting completed.
                                case "DLMessageDisconnect":
                                    {
                                        _backupRestoreEventArgs.ProgressType = ProgressType.Disconnect;
                                        RaiseBackupRestoreEvent(del);
                                        goto end;
                                    }
                                // Unknown message names are printed and the loop continues.
                                default:
                                    {
                                        Console.WriteLine(message.GetValue(0).ToString());
                                        break;
                                    }
                            }
                            // For full backups with VersionNumber above 1000, the session can also
                            // end as completed once the finished files are found on disk, without
                            // waiting for a final message.
                            if (VersionNumber > 1000 && cmd == BackupType.Backup)
                            {
                                if (checkIsBackupedComplete(_backupRestoreEventArgs.Progress, toFolder))
                                {
                                    completed = true;
                                    goto end;
                                }
                            }
                        }

                        // One progress event is raised for each handled array message. Cancel is
                        // checked here as well as inside backup_file.
                        RaiseBackupRestoreEvent(del);
                        if (_backupRestoreEventArgs.Cancel)
                        {
                            goto end;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and fall to the end label, so subscribers still receive
                // the final Completed event.
                Common.LogException(ex.ToString(), "iPhoneDevice_iOS12_Ext.cs.hybridpipe_hello");
            }
            end:
            _backupRestoreEventArgs.Completed = true;
            RaiseBackupRestoreEvent(del);
            return completed;
        }

        /// <summary>
        /// Treats a backup as finished when progress is at least 100 and manifest.db,
        /// manifest.plist, info.plist and status.plist all exist in toFolder. status.plist must
        /// also parse to a dictionary whose IsFullBackup value prints as "False". It returns false
        /// when VersionNumber is below 1000, and logs parse errors and returns false for them as
        /// well.
        /// </summary>
        private bool checkIsBackupedComplete(double lPercent, string toFolder)
        {
            bool hadCompleted = false;
            if (VersionNumber >= 1000)
            {
                if (lPercent >= 100)
                {
                    string fileManifestdb = Path.Combine(toFolder, "manifest.db");
                    string fileManifestplist = Path.Combine(toFolder, "manifest.plist");
                    string fileInfoplist = Path.Combine(toFolder, "info.plist");
                    string fileStatusplist = Path.Combine(toFolder, "status.plist");
                    if (File.Exists(fileManifestdb) && File.Exists(fileManifestplist) && File.Exists(fileInfoplist) && File.Exists(fileStatusplist))
                    {
                        try
                        {
                            Dictionary<Object, Object> dic_status = CoreFoundation.ManagedPropertyListFromXMLData(fileStatusplist) as Dictionary<Object, Object>;
                            // The string test depends on a boolean false converting to "False".
                            if (dic_status != null && dic_status.ContainsKey("IsFullBackup") && dic_status["IsFullBackup"].ToString() == "False")
                            {
                                hadCompleted = true;
                            }
                        }catch(Exception ex)
                        {
                            Common.LogException(ex.ToString(), "iPhoneDevice_iOS12_Ext.cs.checkIsBackupedComplete");
                        }
                    }
                }
            }
            return hadCompleted;
        }
    }
}
