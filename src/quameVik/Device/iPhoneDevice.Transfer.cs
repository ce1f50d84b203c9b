/*
 * Copies files and folders between the local disk and an iOS device over AFC handles, tracks the
 * device connection and session, and exchanges length-prefixed property-list messages with device
 * services. UploadToPhone and DownFromPhone recurse through directory trees. Each nested call
 * shares a ref cancelled flag and an optional list that collects transferred paths, and reports
 * progress per file through a DataTransferEventArgs. Connect and StartSession record success in
 * isDeviceConnected and isSessionStarted, so repeated calls skip the native call.
 * EnterRecoveryMode opens only what is missing and closes only what it opened. receive_message and
 * send_message pick raw socket calls or the connection stored in serviceConnections, and the icon
 * methods build request dictionaries on top of them, reusing springBoardSocket when it is open.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using System.IO;
using System.Linq;
using System.Timers;
using System.Runtime.InteropServices;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
    {
        /// <summary>
        /// Copies one local file, or a whole local directory tree, to the phone and returns false
        /// if any item fails. Directories are recreated on the phone, then their files and then
        /// their subdirectories are uploaded by recursive calls. Those calls share list and
        /// cancelled, so a cancel deep in the tree also stops the remaining siblings and every
        /// parent loop. When list is not null it receives each uploaded file and each visited
        /// directory.
        /// </summary>
        private bool UploadToPhone(nint afcHandle, string fileOnPC, string fileOnPhone, DataTransferEventHandler progressCallback, ref List<string> list, ref bool cancelled)
        {
            bool success = true;
            byte[] buffer = null;
            // Dropping a trailing separator makes GetFileName return the folder's own name, e.g.
            // "/tmp/Docs/" becomes "/tmp/Docs" and yields "Docs".
            fileOnPC = fileOnPC.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            // A phone path ending with the hjZBvPduTcf(2198) string is treated as a destination
            // folder, so the local name is appended. Any other phone path is used as the full
            // target name.
            if (fileOnPhone.EndsWith(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198)))
                fileOnPhone += System.IO.Path.GetFileName(fileOnPC);
            // Declared outside the loop so the catch block can log the last remote position that
            // was checked.
            long position = 0;
            if (System.IO.File.Exists(fileOnPC))
            {
                // The buffer is one byte larger than transferBufferSize. Reads fill the whole array, so
                // each chunk is transferBufferSize + 1 bytes.
                buffer = new byte[transferBufferSize + 1];
                DataTransferEventArgs args = new DataTransferEventArgs(fileOnPhone, fileOnPC);
                using (FileStream source = File.OpenRead(fileOnPC))
                {
                    iPhoneFile target = null;
                    try
                    {
                        // A null result is not an exception. The file is marked failed without any
                        // delete, and the final progress callback below still fires.
                        target = iPhoneFile.OpenWrite(this, afcHandle, fileOnPhone);
                        if (target == null)
                        {
                            success = false;
                            args.Success = false;
                        }
                        else
                        {
                            int read = source.Read(buffer, 0, buffer.Length);
                            DateTime start = DateTime.Now;
                            long bytesSinceStart = 0L;
                            int speed = 0;
                            args.FileSize = source.Length;
                            while (read > 0)
                            {
                                if (progressCallback != null)
                                {
                                    // Speed is averaged over windows of at least one second. For
                                    // example, 3,000,000 bytes counted when 1.5 s have passed
                                    // gives 2,000,000 bytes per second, after which the window
                                    // restarts. Until the first window closes, the reported speed
                                    // is 0.
                                    bytesSinceStart += (long)read;
                                    DateTime now = DateTime.Now;
                                    TimeSpan elapsed = now.Subtract(start);
                                    double seconds = elapsed.TotalSeconds;
                                    if (seconds >= 1.0)
                                    {
                                        speed = (int)((double)bytesSinceStart / seconds);
                                        start = DateTime.Now;
                                        bytesSinceStart = 0L;
                                    }
                                    args.Speed = speed;
                                    args.LastTransSize = read;
                                    // The callback runs before the chunk is written, so
                                    // LastTransSize is the chunk about to be sent and TransSize
                                    // does not include it yet. Setting Cancel here stops the
                                    // upload before that write.
                                    progressCallback(args);
                                    if (args.Cancel)
                                    {
                                        // The partly written remote file is removed. Setting
                                        // cancelled also makes every enclosing directory loop
                                        // stop.
                                        DeleteFile(afcHandle, fileOnPhone);
                                        cancelled = true;
                                        success = false;
                                        break;
                                    }
                                }
                                target.Write(buffer, 0, read);
                                args.TransSize += read;
                                // The position check runs only when the running total is an exact
                                // multiple of 104857600 bytes. A remote position of zero, or one
                                // behind the bytes sent, is reported as DiskIsFull, and the throw
                                // leads to the catch below.
                                if (args.TransSize % 104857600L == 0)
                                {
                                    position = target.Position;
                                    if (position == 0L || position < args.TransSize)
                                    {
                                        args.ErrorType = ErrorType.DiskIsFull;
                                        throw new Exception(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(139006));
                                    }
                                }
                                read = source.Read(buffer, 0, buffer.Length);
                            }
                            // After the loop TransSize is forced to FileSize, so the final
                            // callback shows the file as complete even when the loop ended by
                            // cancel.
                            args.LastTransSize = 0;
                            args.TransSize = args.FileSize;
                            // Once the file is fully sent, a remote position that differs from the
                            // local length counts as a full disk. cancelled is set so that parent
                            // directory loops stop too.
                            if (!args.Cancel && args.FileSize != target.Position)
                            {
                                args.ErrorType = ErrorType.DiskIsFull;
                                cancelled = true;
                                throw new Exception(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(139006));
                            }
                            target.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // target is null when OpenWrite threw or returned null. Only an opened
                        // remote file is closed and deleted, so no partial file stays on the
                        // phone.
                        if (target != null)
                        {
                            target.Close();
                            DeleteFile(afcHandle, fileOnPhone);
                        }
                        // The log entry joins the exception text with the last checked remote
                        // position and the bytes sent.
                        Common.Log(string.Concat(new object[]
                        {
                                ex.ToString(),
                                E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(160262),
                                position,
                                E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(160292),
                                args.TransSize
                        }));
                        success = false;
                        args.LastErrMsg = ex.Message;
                        args.Success = success;
                    }
                }
                // This runs once per file, whatever the outcome, so the handler always sees the
                // final state, with Success and LastErrMsg set on failure.
                if (progressCallback != null)
                {
                    progressCallback(args);
                }
                if (success && list != null)
                {
                    list.Add(fileOnPhone);
                }
            }
            else if (Directory.Exists(fileOnPC))
            {
                // A directory that already exists is reused. If creation fails, the method still
                // tries to upload the contents but will return false.
                if (!Exists(afcHandle, fileOnPhone) && !CreateDirectory(afcHandle, fileOnPhone))
                {
                    success = false;
                }
                // The directory is recorded even when creating it failed.
                if (list != null)
                {
                    list.Add(fileOnPhone);
                }
                string phoneFolder = fileOnPhone;
                if (!phoneFolder.EndsWith(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198)))
                {
                    phoneFolder = fileOnPhone + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198);
                }
                string[] files = Directory.GetFiles(fileOnPC);
                for (int fileIndex = 0; fileIndex < files.Length; fileIndex++)
                {
                    string file = files[fileIndex];
                    if (!UploadToPhone(afcHandle, file, phoneFolder, progressCallback, ref list, ref cancelled))
                    {
                        success = false;
                    }
                    if (cancelled)
                    {
                        break;
                    }
                }
                // Subdirectories are skipped entirely if a file upload in this folder was
                // cancelled.
                if (!cancelled)
                {
                    string[] folders = Directory.GetDirectories(fileOnPC);
                    for (int folderIndex = 0; folderIndex < folders.Length; folderIndex++)
                    {
                        string folder = folders[folderIndex];
                        if (!UploadToPhone(afcHandle, folder, phoneFolder, progressCallback, ref list, ref cancelled))
                        {
                            success = false;
                        }
                        if (cancelled)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // A path that is neither a file nor a directory fails without any progress
                // callback.
                success = false;
            }
            if (buffer != null)
            {
                buffer = null;
            }
            return success;
        }

        /// <summary>
        /// Both short overloads pass a null list, so no paths are collected.
        /// </summary>
        public bool OperationDownFromPhone(nint afcHandle, string fileOnPhone, string fileOnPC)
        {
            List<string> list = null;
            return this.OperationDownFromPhone(afcHandle, fileOnPhone, fileOnPC, null, ref list);
        }

        public bool OperationDownFromPhone(nint afcHandle, string fileOnPhone, string fileOnPC, DataTransferEventHandler progressCallback)
        {
            List<string> list = null;
            return this.OperationDownFromPhone(afcHandle, fileOnPhone, fileOnPC, progressCallback, ref list);
        }

        /// <summary>
        /// result is the cancelled flag for the recursion. It starts false and its final value is
        /// discarded here.
        /// </summary>
        public bool OperationDownFromPhone(nint afcHandle, string fileOnPhone, string fileOnPC, DataTransferEventHandler progressCallback, ref List<string> list)
        {
            bool result = false;
            return this.DownFromPhone(afcHandle, fileOnPhone, fileOnPC, progressCallback, ref list, ref result);
        }

        /// <summary>
        /// Copies one phone file, or a phone directory tree, to the local disk and returns false if
        /// any item fails. A fileOnPC ending in the platform separator is treated as a folder, and
        /// the phone file's name is appended after ReplaceWinIllegalName. Recursion shares list and
        /// cancelled as in UploadToPhone.
        /// </summary>
        private bool DownFromPhone(nint afcHandle, string fileOnPhone, string fileOnPC, DataTransferEventHandler progressCallback, ref List<string> list, ref bool cancelled)
        {
            // An existing local file is removed first. If that delete throws, the method returns
            // false before the phone is contacted.
            if (File.Exists(fileOnPC))
            {
                try
                {
                    File.Delete(fileOnPC);
                }
                catch
                {
                    return false;
                }
            }
            if (!OperationExists(afcHandle, fileOnPhone))
            {
                return false;
            }
            bool success = true;
            byte[] buffer = null;
            iPhoneFileInfo fileInfo = null;
            string target = fileOnPC;
            char directorySeparatorChar = Path.DirectorySeparatorChar;
            // target holds the caller's path, so the test uses the path before the name is
            // appended.
            if (target.EndsWith(directorySeparatorChar.ToString()))
            {
                fileOnPC += Utility.ReplaceWinIllegalName(GetFileName(fileOnPhone));
            }
            // OperationIsDirectory also fills fileInfo. When the item is not a directory and
            // fileInfo stays null, nothing is copied and success stays true.
            if (!OperationIsDirectory(afcHandle, fileOnPhone, ref fileInfo))
            {
                if (fileInfo != null)
                {
                    DataTransferEventArgs args = new DataTransferEventArgs(fileOnPhone, fileOnPC);
                    buffer = new byte[transferBufferSize + 1];
                    try
                    {
                        // A symbolic link is followed one level. A target starting with the
                        // hjZBvPduTcf(2198) string replaces the phone path outright. Any other
                        // target is joined to the link's parent directory.
                        if (fileInfo.LinkTarget.Length > 0)
                        {
                            if (fileInfo.LinkTarget.StartsWith(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198)))
                            {
                                fileOnPhone = fileInfo.LinkTarget;
                            }
                            else
                            {
                                fileOnPhone = GetDirectoryName(fileOnPhone) + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198) + fileInfo.LinkTarget;
                            }
                        }
                        // FileMode.Create creates the local file or truncates it to zero, so the
                        // cleanup below can tell an empty file from a partial one.
                        using (FileStream fileStream = new FileStream(fileOnPC, FileMode.Create))
                        {
                            iPhoneFile phoneFile = iPhoneFile.OpenRead(this, afcHandle, fileOnPhone);
                            if (phoneFile == null)
                            {
                                success = false;
                            }
                            else
                            {
                                int read = (int)phoneFile.Read(buffer, 0, buffer.Length);
                                // A negative first read returns false at once, without the final
                                // progress callback and without adding to list.
                                if (read < 0)
                                {
                                    phoneFile.Close();
                                    return false;
                                }
                                DateTime start = DateTime.Now;
                                long bytesSinceStart = 0L;
                                int speed = 0;
                                // The size is read from the phone after link resolution, so it is
                                // the size of the file actually being read.
                                args.FileSize = OperationFileSize(afcHandle, fileOnPhone);
                                try
                                {
                                    while (read > 0)
                                    {
                                        // Speed is computed over one-second windows, as in
                                        // UploadToPhone.
                                        if (progressCallback != null)
                                        {
                                            bytesSinceStart += (long)read;
                                            double totalSeconds = DateTime.Now.Subtract(start).TotalSeconds;
                                            if (totalSeconds >= 1.0)
                                            {
                                                speed = (int)((double)bytesSinceStart / totalSeconds);
                                                start = DateTime.Now;
                                                bytesSinceStart = 0L;
                                            }
                                            args.Speed = speed;
                                            args.LastTransSize = read;
                                            // The callback runs before the chunk is written
                                            // locally. Cancel stops the loop before that write.
                                            progressCallback(args);
                                            if (args.Cancel)
                                            {
                                                cancelled = true;
                                                success = false;
                                                break;
                                            }
                                        }
                                        fileStream.Write(buffer, 0, read);
                                        args.TransSize += (long)read;
                                        read = (int)phoneFile.Read(buffer, 0, buffer.Length);
                                    }
                                    // TransSize is set to FileSize only on normal loop exit,
                                    // including cancel, so the final callback reports completion.
                                    phoneFile.Close();
                                    args.LastTransSize = 0;
                                    args.TransSize = args.FileSize;
                                }
                                catch (Exception)
                                {
                                    if (phoneFile != null)
                                    {
                                        phoneFile.Close();
                                    }
                                    success = false;
                                }
                            }
                        }
                        // After a cancel the partly written local file is deleted. A failure to
                        // delete is ignored.
                        if (args.Cancel)
                        {
                            try
                            {
                                if (File.Exists(fileOnPC))
                                {
                                    File.Delete(fileOnPC);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                        try
                        {
                            if (File.Exists(fileOnPC) && new FileInfo(fileOnPC).Length == 0L)
                            {
                                File.Delete(fileOnPC);
                            }
                        }
                        catch
                        {
                        }
                        success = false;
                    }
                    if (progressCallback != null)
                    {
                        progressCallback(args);
                    }
                    if (success && list != null)
                    {
                        list.Add(fileOnPC);
                    }
                }
            }
            else
            {
                // Directory branch: creates the local folder, and nested folders are created by
                // the recursive calls.
                if (!Directory.Exists(fileOnPC))
                {
                    Directory.CreateDirectory(fileOnPC);
                }
                if (list != null)
                {
                    list.Add(fileOnPC);
                }
                string folder = fileOnPC;
                directorySeparatorChar = Path.DirectorySeparatorChar;
                string folderOnPC = folder + directorySeparatorChar.ToString();
                // The true argument is passed to OperationGetFiles unchanged.
                List<string> names = OperationGetFiles(afcHandle, fileOnPhone, true);
                for (int index = 0; index < names.Count; index++)
                {
                    string name = names[index];
                    // The phone path is built by trimming any trailing '/' and adding the
                    // hjZBvPduTcf(2198) string before the name, so "a/" and "a" both give the same
                    // child path.
                    if (!this.DownFromPhone(afcHandle, fileOnPhone.TrimEnd('/'.ToString().ToCharArray()) + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198) + name, folderOnPC, progressCallback, ref list, ref cancelled))
                    {
                        success = false;
                    }
                    if (cancelled)
                    {
                        break;
                    }
                }
            }
            if (buffer != null)
            {
                buffer = null;
            }
            return success;
        }

        /// <summary>
        /// Starts the device service named by the hjZBvPduTcf(156764) string. On success it opens
        /// an AFC connection over the returned socket and returns its handle; otherwise it returns
        /// IntPtr.Zero and inSocket holds whatever StartDeviceService left.
        /// </summary>
        public nint CreateMobileConnection(ref int inSocket)
        {
            return StartDeviceService(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(156764), ref inSocket, false) ? OpenAFCConnection(inSocket, true) : IntPtr.Zero;
        }

        /// <summary>
        /// Closes the AFC handle stored for this socket in serviceHandles and removes the entry.
        /// The service is stopped in every case, even with no stored handle.
        /// </summary>
        public kAMDError CloseMobileConnection(ref int inSocket)
        {
            if (serviceHandles.ContainsKey(inSocket))
            {
                nint handle = serviceHandles[inSocket];
                CloseAFCConnection(ref handle, true);
                serviceHandles.Remove(inSocket);
            }
            return StopDeviceService(ref inSocket);
        }

        /// <summary>
        /// Connects only once. isDeviceConnected records success, so repeated calls do nothing and return
        /// success. Exceptions are logged, and the result then stays success.
        /// </summary>
        public kAMDError Connect()
        {
            kAMDError error = kAMDError.kAMDSuccess;
            try
            {
                if (!this.isDeviceConnected)
                {
                    error = (kAMDError)MobileDeviceNative.AMDeviceConnect(this.deviceHandle);
                    if (error == kAMDError.kAMDSuccess)
                    {
                        this.isDeviceConnected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(160654));
            }
            return error;
        }

        /// <summary>
        /// The flag is cleared before the native call, so even if AMDeviceDisconnect throws, the
        /// next Connect calls AMDeviceConnect again.
        /// </summary>
        public kAMDError Disconnect()
        {
            kAMDError error = kAMDError.kAMDSuccess;
            this.isDeviceConnected = false;
            try
            {
                error = (kAMDError)MobileDeviceNative.AMDeviceDisconnect(this.deviceHandle);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(160698));
            }
            return error;
        }

        /// <summary>
        /// Same as StartSession(false).
        /// </summary>
        public kAMDError StartSession()
        {
            return this.StartSession(false);
        }

        public kAMDError StartSession(bool blnHeartbeat)
        {
            kAMDError error = kAMDError.kAMDSuccess;
            try
            {
                if (!this.isSessionStarted)
                {
                    error = (kAMDError)MobileDeviceNative.AMDeviceStartSession(this.deviceHandle);
                    // On an invalid host ID error, two further device calls are made, and only if
                    // both return 0 is the session start retried once. The retry does not set
                    // isSessionStarted, so a later call will try again.
                    if (error != kAMDError.kAMDInvalidHostIDError)
                    {
                        if (error == kAMDError.kAMDSuccess)
                        {
                            // Only a direct success sets the flag, and any other error is returned
                            // unchanged to the caller.
                            this.isSessionStarted = true;
                        }
                    }
                    else
                    {
                        if (MobileDeviceNative.AMDeviceUnpair(this.deviceHandle) == 0 && MobileDeviceNative.AMDevicePair(this.deviceHandle) == 0)
                        {
                            error = (kAMDError)MobileDeviceNative.AMDeviceStartSession(this.deviceHandle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(160748));
            }
            return error;
        }

        /// <summary>
        /// As in Disconnect, the flag is cleared first, so a later StartSession always retries.
        /// </summary>
        public kAMDError StopSession()
        {
            kAMDError error = kAMDError.kAMDSuccess;
            this.isSessionStarted = false;
            try
            {
                error = (kAMDError)MobileDeviceNative.AMDeviceStopSession(this.deviceHandle);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(160802));
            }
            return error;
        }

        /// <summary>
        /// Puts the device into recovery mode and returns true only if AMDeviceEnterRecovery
        /// returns 0. A connection or session that already existed is reused and left open. Any
        /// that this method opened is closed again afterwards, with the session stopped before the
        /// disconnect.
        /// </summary>
        public bool EnterRecoveryMode()
        {
            bool result = false;
            try
            {
                bool connected = false;
                bool sessionStarted = false;
                if (!this.isDeviceConnected)
                {
                    if (Connect() == kAMDError.kAMDSuccess)
                        connected = true;
                    else
                        return result;
                }
                if (!this.isSessionStarted)
                {
                    if (this.StartSession(false) != kAMDError.kAMDSuccess)
                    {
                        if (connected)
                        {
                            this.Disconnect();
                        }
                        return result;
                    }
                    sessionStarted = true;
                }
                // The result is decided here, and the teardown after it does not change it.
                if (MobileDeviceNative.AMDeviceEnterRecovery(this.deviceHandle) == 0)
                {
                    result = true;
                }
                if (sessionStarted)
                {
                    this.StopSession();
                }
                if (connected)
                {
                    this.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(160854));
            }
            return result;
        }

        /// <summary>
        /// Returns null when no ServiceConnection was registered for the socket, which sends USB
        /// traffic down the plain socket path.
        /// </summary>
        private ServiceConnection GetSocketContext(int sock)
        {
            ServiceConnection result = null;
            if (this.serviceConnections.ContainsKey(sock))
            {
                result = this.serviceConnections[sock];
            }
            return result;
        }

        /// <summary>
        /// Reads one length-prefixed property-list message. The header is 4 bytes holding the body
        /// length and is converted by ntohl. Null is returned on any short read, zero length,
        /// parse failure or exception.
        /// </summary>
        public object receive_message(int sock)
        {
            object obj = null;
            try
            {
                // A negative socket skips everything and returns null without logging.
                if (sock >= 0)
                {
                    int count = -1;
                    uint length = 0U;
                    uint header = 0U;
                    IntPtr buffer = IntPtr.Zero;
                    uint received = 0U;
                    ServiceConnection socketContext = this.GetSocketContext(sock);
                    // Plain socket calls are used only on USB, and only when no context exists or
                    // HasSecureIOContext reports false. Every other case goes through the context, and
                    // that path assumes the context is not null.
                    if (connectMode == ConnectMode.USB && (socketContext == null || !socketContext.HasSecureIOContext()))
                    {
                        // The 4-byte header is read in one recv call, and any other count is
                        // treated as failure.
                        count = MobileDeviceNative.recv(sock, ref header, 4, 0);
                        if (count != 4)
                        {
                            Common.LogException(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(160896));
                            return obj;
                        }
                        // The header is big-endian, e.g. wire bytes 00 00 01 2C give length 300.
                        length = MobileDeviceNative.ntohl(header);
                        if (length == 0U)
                        {
                            return obj;
                        }
                        // A length above int.MaxValue makes Convert.ToInt32 throw, which the outer
                        // catch logs before returning null.
                        buffer = Marshal.AllocCoTaskMem(Convert.ToInt32(length));
                        if (buffer == IntPtr.Zero)
                        {
                            Common.LogException(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161030));
                            return obj;
                        }
                        IntPtr cursor = buffer;
                        while (received < length)
                        {
                            // Each recv asks only for the bytes still missing (length - received),
                            // so a body split across several reads is assembled without
                            // overrunning the buffer.
                            count = MobileDeviceNative.recv(sock, cursor, Convert.ToInt32(length - received), 0);
                            if (count <= -1)
                            {
                                Common.LogException(string.Format(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161102), count));
                                received = Convert.ToUInt32(length + 1U);
                                break;
                            }
                            // A zero count ends the loop with received below length, which also
                            // skips parsing.
                            if (count == 0)
                            {
                                Common.LogException(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(144004));
                                break;
                            }
                            received += (uint)count;
                            cursor = Common.CreateIntPtr(cursor, count);
                        }
                    }
                    else
                    {
                        // Secure or non-USB path, with the same header, length and loop rules as
                        // the socket path above.
                        count = MobileDeviceNative.AMDServiceConnectionReceive(socketContext.Connection, ref header, 4);
                        if (count != 4)
                        {
                            Common.LogException(string.Format(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161180), count, header));
                            return obj;
                        }
                        length = MobileDeviceNative.ntohl(header);
                        if (length <= 0U)
                        {
                            Common.LogException(string.Concat(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161320), length));
                            return obj;
                        }
                        buffer = Marshal.AllocCoTaskMem(Convert.ToInt32(length));
                        if (buffer == IntPtr.Zero)
                        {
                            Common.LogException(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161384));
                            return obj;
                        }
                        IntPtr cursor = buffer;
                        while (received < length)
                        {
                            count = MobileDeviceNative.AMDServiceConnectionReceive(socketContext.Connection, cursor, Convert.ToInt32(length - received));
                            if (count <= -1)
                            {
                                Common.LogException(string.Format(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161458), count));
                                received = Convert.ToUInt32(length + 1U);
                                break;
                            }
                            if (count == 0)
                            {
                                Common.LogException(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161548));
                                break;
                            }
                            received += (uint)count;
                            cursor = Common.CreateIntPtr(cursor, count);
                        }
                    }
                    IntPtr data = IntPtr.Zero;
                    IntPtr plist = IntPtr.Zero;
                    // Parsing is attempted only when exactly length bytes arrived. Otherwise plist
                    // stays zero and the buffer is still freed below.
                    if (received == length)
                    {
                        // CFDataCreate copies the bytes, so the unmanaged buffer can be freed
                        // right after.
                        data = CoreFoundation.CoreFoundation.CFDataCreate(CoreFoundation.CoreFoundation.kCFAllocatorDefault, buffer, Convert.ToInt32(length));
                        if (data == IntPtr.Zero)
                        {
                            Common.LogException(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161608));
                        }
                        else
                        {
                            IntPtr error = IntPtr.Zero;
                            // On parse failure the CF error is logged, the data and buffer are
                            // released, and null is returned.
                            plist = CoreFoundation.CoreFoundation.CFPropertyListCreateFromXMLData(CoreFoundation.CoreFoundation.kCFAllocatorDefault, data, CFPropertyListMutabilityOptions.kCFPropertyListImmutable, ref error);
                            if (plist == IntPtr.Zero)
                            {
                                Common.LogException(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161682) + CoreFoundation.CoreFoundation.ManagedTypeFromCFType(error).ToString());
                                CoreFoundation.CoreFoundation.CFRelease(data);
                                Marshal.FreeCoTaskMem(buffer);
                                return obj;
                            }
                        }
                    }
                    if (data != IntPtr.Zero)
                    {
                        CoreFoundation.CoreFoundation.CFRelease(data);
                    }
                    if (buffer != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(buffer);
                    }
                    // The managed conversion happens before CFRelease, since the plist handle is
                    // invalid after the release.
                    obj = CoreFoundation.CoreFoundation.ManagedTypeFromCFType(plist);
                    if (plist != IntPtr.Zero)
                    {
                        CoreFoundation.CoreFoundation.CFRelease(plist);
                    }
                    // Each message that converts to a non-null object is logged in plist text
                    // form.
                    if (obj != null)
                    {
                        Common.LogException(CoreFoundation.CoreFoundation.CreatePlistString(obj));
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161776));
            }
            return obj;
        }

        /// <summary>
        /// Converts a managed object, such as a Dictionary&lt;object, object&gt;, into a CF type
        /// and sends it with send_message.
        /// </summary>
        public bool send_message_managed(int sock, object dict)
        {
            IntPtr hMessage = CoreFoundation.CoreFoundation.CFTypeFromManagedType(dict);
            return this.send_message(sock, hMessage);
        }

        /// <summary>
        /// Sends a CF property list as binary plist data, preceded by a 4-byte length header
        /// converted by htonl. The transport is chosen by the same rule as receive_message.
        /// </summary>
        public bool send_message(int sock, nint hMessage)
        {
            bool result = false;
            if (sock >= 0 && !(hMessage == IntPtr.Zero))
            {
                // The stream collects the serialized plist in memory, and its bytes are read back
                // through kCFStreamPropertyDataWritten.
                IntPtr stream = CoreFoundation.CoreFoundation.CFWriteStreamCreateWithAllocatedBuffers(IntPtr.Zero, IntPtr.Zero);
                if (!(stream == IntPtr.Zero) && CoreFoundation.CoreFoundation.CFWriteStreamOpen(stream))
                {
                    IntPtr error = IntPtr.Zero;
                    // CFPropertyListWriteToStream returns the number of bytes written, so zero
                    // means serialization failed and nothing is sent.
                    nint hRequest = CoreFoundation.CoreFoundation.CFPropertyListWriteToStream(hMessage, stream, CFPropertyListFormat.kCFPropertyListBinaryFormat_v1_0, ref error);
                    if (hRequest > 0)
                    {
                        IntPtr key = CoreFoundation.CoreFoundation.kCFStreamPropertyDataWritten;
                        IntPtr written = CoreFoundation.CoreFoundation.CFWriteStreamCopyProperty(stream, key);
                        IntPtr buffer = CoreFoundation.CoreFoundation.CFDataGetBytePtr(written);
                        int length = CoreFoundation.CoreFoundation.CFDataGetLength(written);
                        // The length goes out in network byte order, e.g. 300 is sent as bytes 00
                        // 00 01 2C. headerSize is 4 for a uint.
                        uint header = MobileDeviceNative.htonl((uint)length);
                        int headerSize = Marshal.SizeOf(header);
                        ServiceConnection socketContext = this.GetSocketContext(sock);
                        // Same transport rule as receive_message: plain send on USB without a
                        // secure context, otherwise the stored service connection.
                        if (connectMode == ConnectMode.USB && (socketContext == null || !socketContext.HasSecureIOContext()))
                        {
                            if (MobileDeviceNative.send(sock, ref header, headerSize, 0) != headerSize)
                            {
                                Common.LogException(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161810));
                            }
                            else
                            {
                                if (MobileDeviceNative.send(sock, buffer, length, 0) != length)
                                {
                                    Common.LogException(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161868));
                                }
                                else
                                {
                                    result = true;
                                }
                            }
                        }
                        else if (MobileDeviceNative.AMDServiceConnectionSend(socketContext.Connection, ref header, headerSize) != headerSize)
                        {
                            Common.LogException(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161918));
                        }
                        else
                        {
                            if (MobileDeviceNative.AMDServiceConnectionSend(socketContext.Connection, buffer, length) != length)
                            {
                                Common.LogException(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(161986));
                            }
                            else
                            {
                                result = true;
                            }
                        }
                        CoreFoundation.CoreFoundation.CFRelease(written);
                    }
                    CoreFoundation.CoreFoundation.CFWriteStreamClose(stream);
                }
                if (stream != IntPtr.Zero)
                {
                    CoreFoundation.CoreFoundation.CFRelease(stream);
                }
            }
            // The message is logged whenever it is non-null, whether or not sending succeeded.
            if (hMessage != IntPtr.Zero)
            {
                Common.LogException(CoreFoundation.CoreFoundation.CreatePlistString(CoreFoundation.CoreFoundation.ManagedTypeFromCFType(hMessage)));
            }
            return result;
        }

        /// <summary>
        /// Reuses an open service socket if there is one, and otherwise opens it and stores it in
        /// springBoardSocket.
        /// </summary>
        public bool StartSpringboardservices()
        {
            return this.springBoardSocket > 0 || this.StartDeviceService(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162046), ref this.springBoardSocket, false);
        }

        public void CloseSpringboardservices()
        {
            StopDeviceService(ref this.springBoardSocket);
        }

        /// <summary>
        /// Fetches an app icon by bundle id from the springboard service. An open springBoardSocket
        /// is reused and left open. Otherwise a temporary socket is opened and stopped before
        /// returning. Returns null for an empty id, a failed service start or a response without
        /// the icon key.
        /// </summary>
        public NSImage GetIconPNGData(string bundleId)
        {
            if (string.IsNullOrEmpty(bundleId))
            {
                return null;
            }
            NSImage result = null;
            bool connected = false;
            int socket = this.springBoardSocket;
            if (socket <= 0)
            {
                if (this.StartDeviceService(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162046), ref socket, false))
                {
                    connected = true;
                }
                else
                {
                    return null;
                }
            }
            Dictionary<object, object> request = new Dictionary<object, object>();
            request.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76252), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162108));
            request.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162140), bundleId);
            // A null reply from receive_message casts to null and fails the is test, so no image
            // is built.
            if (this.send_message_managed(socket, request) && (Dictionary<object, object>)this.receive_message(socket) is Dictionary<object, object> response && response.ContainsKey(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162160)))
            {
                byte[] pngData = (byte[])response[E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162160)];
                // The returned bytes are wrapped in NSData and then an NSImage inside an
                // autorelease pool. The NSData is disposed once the image is created.
                using (new NSAutoreleasePool())
                {
                    NSData nSData = NSData.FromArray(pngData);
                    if (nSData != null)
                    {
                        result = new NSImage(nSData);
                        nSData.Dispose();
                    }
                }
            }
            // Only a socket opened by this call is stopped, and the shared springBoardSocket is
            // left untouched.
            if (connected)
            {
                this.StopDeviceService(ref socket);
            }
            return result;
        }

        /// <summary>
        /// Caches the serialized layout in iconStatePlist. If the fetch fails, the property returns
        /// whatever value it held before.
        /// </summary>
        public string GetIconStatePlist()
        {
            try
            {
                object obj = this.GetIconState();
                if (obj != null)
                {
                    this.iconStatePlist = CoreFoundation.CoreFoundation.CreatePlistString(obj);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162178));
            }
            return this.IconStatePlist;
        }

        /// <summary>
        /// Requests the icon layout from the springboard service and returns the converted reply,
        /// or null if the service cannot start or the send fails. Socket reuse follows
        /// GetIconPNGData.
        /// </summary>
        internal object GetIconState()
        {
            object obj = null;
            bool connected = false;
            int socket = this.springBoardSocket;
            if (socket <= 0)
            {
                if (this.StartDeviceService(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162046), ref socket, false))
                {
                    connected = true;
                }
                else
                {
                    return null;
                }
            }
            Dictionary<object, object> request = new Dictionary<object, object>();
            request.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76252), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162216));
            request.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162244), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(70752));
            if (this.send_message_managed(socket, request))
            {
                obj = this.receive_message(socket);
            }
            if (connected)
            {
                this.StopDeviceService(ref socket);
            }
            return obj;
        }

        /// <summary>
        /// Sends a new icon layout to the springboard service. The reply is read but not inspected,
        /// so the method returns true whenever the service started, whatever the send or reply did.
        /// </summary>
        internal bool SetIconState(object iconState)
        {
            bool connected = false;
            // socket starts at 0, so this method always opens its own service socket rather than
            // reusing springBoardSocket, and stops it afterwards.
            int socket = 0;
            if (socket <= 0)
            {
                if (this.StartDeviceService(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162046), ref socket, false))
                {
                    connected = true;
                }
                else
                {
                    return false;
                }
            }
            Dictionary<object, object> request = new Dictionary<object, object>();
            request.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76252), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162274));
            request.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(162302), iconState);
            if (this.send_message_managed(socket, request))
            {
                this.receive_message(socket);
            }
            if (connected)
            {
                this.StopDeviceService(ref socket);
            }
            return true;
        }
    }
}
