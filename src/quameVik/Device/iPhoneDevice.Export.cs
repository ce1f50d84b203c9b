/*
 * Copies files and folders between the PC and the phone over AFC handles, streams phone files into
 * memory, and wraps AFC path queries, renames and deletes. CopyToPhone, DownFromPhone and
 * ReadFileFromPhone each read in a loop with a buffer of transferBufferSize + 1 bytes. When a
 * progress callback is given, each loop passes one DataTransferEventArgs object to it for every
 * chunk and once more at the end. The callback cancels a transfer by setting its Cancel flag. In
 * the recursive copies, a shared ref flag blnCancel stops the remaining siblings, and a shared ref
 * list collects the paths that finished.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using Serilog;

namespace quameVik.Device
{
    /// <summary>
    /// 电脑<->手机间文件导入、导出
    /// </summary>
    public partial class iPhoneDevice
    {
        #region PC -> iPhone

        /// <summary>
        /// Uploads one file or a whole local folder tree to fileOnPhone and returns true only if
        /// every item succeeded. Folders recurse back into this method, so the same succeedListFile
        /// and blnCancel are shared by every level.
        /// </summary>
        public bool CopyToPhone(IntPtr afcHandle, string fileOnPC, string fileOnPhone, quameVik.CoreFoundation.DataTransferEventHandler progressCallback, ref List<string> succeedListFile, ref bool blnCancel)
        {
            bool ret = true;
            byte[] buffer = null;
            // Trailing backslashes are dropped so that GetFileName returns the last folder name
            // and File/Directory.Exists test the real path, e.g. "C:\photos\" becomes "C:\photos".
            fileOnPC = fileOnPC.TrimEnd('\\');
            // A phone target ending in "/" names a folder, so the local name is appended, e.g.
            // "C:\photos\a.jpg" to "/DCIM/" gives "/DCIM/a.jpg".
            if (fileOnPhone.EndsWith("/"))
            {
                var fileOnPCFilename = System.IO.Path.GetFileName(fileOnPC);
                fileOnPhone += fileOnPCFilename;
            }

            if (System.IO.File.Exists(fileOnPC))
            { //上传单个文件
                long phoneFileSize = 0;
                // The read buffer is one byte larger than the transferBufferSize field.
                buffer = new byte[transferBufferSize + 1];
                quameVik.CoreFoundation.DataTransferEventArgs progressArgs = new quameVik.CoreFoundation.DataTransferEventArgs(fileOnPhone, fileOnPC);
                using (System.IO.FileStream fs = System.IO.File.OpenRead(fileOnPC))
                {
                    quameVik.Device.iPhoneFile phoneFile = null;
                    try
                    {
                        // If the phone file cannot be opened, the code jumps past the catch to the
                        // label below, so the final progress callback still runs with Success set
                        // to false.
                        phoneFile = quameVik.Device.iPhoneFile.OpenWrite(this, afcHandle, fileOnPhone);
                        if (phoneFile == null) {
                            ret = false;
                            progressArgs.Success = false;
                            goto copyToPhone_finished;
                        }

                        // The first chunk is read before the loop and each pass reads the next one
                        // at its end, so the loop stops when Read returns 0 at end of file.
                        int iCount = fs.Read(buffer, 0, buffer.Length);

                        DateTime times = System.DateTime.Now;
                        long totalLen = 0;
                        int transSpeed = 0;
                        progressArgs.FileSize = fs.Length;

                        while (iCount > 0)
                        {
                            // Speed, progress and cancellation are handled only when a callback is
                            // present, so an upload without a callback cannot be cancelled from
                            // here.
                            if (progressCallback != null)
                            {
                                totalLen += iCount;
                                var timeSpan = System.DateTime.Now.Subtract(times);
                                double timeDouble = timeSpan.TotalSeconds;
                                // Speed is recomputed at most once per second from the bytes
                                // counted since the last reset, e.g. 3,000,000 bytes over 1.5 s
                                // gives 2,000,000. Until the first second passes, the value
                                // reported is 0.
                                if (timeDouble >= 1)
                                {
                                    transSpeed = (int)(totalLen / timeDouble);
                                    times = System.DateTime.Now;
                                    totalLen = 0;
                                }

                                progressArgs.Speed = transSpeed;
                                progressArgs.LastTransSize = iCount;

                                progressCallback(progressArgs);
                                if (progressArgs.Cancel)
                                {
                                    // On cancel the partial phone file is deleted and blnCancel is
                                    // raised, which makes the folder loops in the calling levels
                                    // stop as well.
                                    this.DeleteFile(afcHandle, fileOnPhone);
                                    blnCancel = true;
                                    ret = false;
                                    break;
                                }

                            }
                            phoneFile.Write(buffer, 0, iCount);
                            progressArgs.TransSize += iCount;
                            // The disk check runs only when the running byte count is an exact
                            // multiple of 104,857,600. At that point, if the phone file's Position
                            // is 0 or behind the count, the upload is treated as a full phone
                            // disk.
                            if (progressArgs.TransSize % (100 * 1024 * 1024) == 0)
                            { //判断手机磁盘是否已满
                                phoneFileSize = phoneFile.Position;
                                // The exception thrown here is caught below, where the partial
                                // phone file is closed and deleted.
                                if (phoneFileSize == 0 || phoneFileSize < progressArgs.TransSize)
                                {
                                    progressArgs.ErrorType = quameVik.CoreFoundation.ErrorType.DiskIsFull; //手机磁盘已满
                                    throw new Exception("DiskSpaceIsFull");
                                }
                            }

                            iCount = fs.Read(buffer, 0, buffer.Length);

                        } //while

                        // After the loop the progress is forced to the full file size, so the
                        // final callback reports completion even when the loop ended by cancel.
                        progressArgs.LastTransSize = 0;
                        progressArgs.TransSize = progressArgs.FileSize;

                        // A written length that differs from the local file size is also treated
                        // as a full disk. Here blnCancel is raised as well, so an enclosing folder
                        // copy stops instead of trying more files.
                        if (!progressArgs.Cancel && progressArgs.FileSize != phoneFile.Position)
                        {
                            progressArgs.ErrorType = quameVik.CoreFoundation.ErrorType.DiskIsFull; //手机磁盘已满
                            blnCancel = true;
                            throw new Exception("DiskSpaceIsFull");
                        }
                        phoneFile.Close();
                    } catch (Exception ex)
                    {
                        // Any failure inside the transfer closes the phone file and removes
                        // whatever was written to the phone.
                        if (phoneFile != null) {
                            phoneFile.Close();
                            DeleteFile(afcHandle, fileOnPhone);
                        }
                        // phoneFileSize holds the Position from the last 100 MiB check and is 0 if
                        // no check ran.
                        quameVik.CoreFoundation.Common.Log($"{ex.ToString()}   PhoneFile.Postion:{phoneFileSize}  args.TransSize:{progressArgs.TransSize} ");
                        ret = false;
                        progressArgs.LastErrMsg = ex.Message;
                        progressArgs.Success = ret;
                    }
                    // This label is reached both after a normal transfer and from the failed-open
                    // jump above, so the callback and list steps below run in both cases.
                    copyToPhone_finished:;
                }

                // This last callback comes after the stream is closed and carries the final state,
                // Success, LastErrMsg and ErrorType, to the caller.
                if (progressCallback != null)
                {
                    progressCallback(progressArgs);
                }
                // Only files whose copy returned true are recorded, using their phone path.
                if (ret && succeedListFile != null)
                {
                    succeedListFile.Add(fileOnPhone);
                }
            }
            else if (System.IO.Directory.Exists(fileOnPC))
            { //上传文件目录
                // The phone folder is created only when it is missing. A failed create marks the
                // result false, but its contents are still attempted.
                if (!this.Exists(afcHandle, fileOnPhone))
                {
                    if (!this.CreateDirectory(afcHandle, fileOnPhone))
                    {
                        ret = false;
                    }
                }
                // The folder itself is recorded before its contents, so the list holds parents
                // ahead of their children.
                if (succeedListFile != null)
                {
                    succeedListFile.Add(fileOnPhone);
                }
                // A trailing "/" makes each recursive call append the child's own name, e.g.
                // "C:\photos\a.jpg" goes to "/DCIM/photos/a.jpg".
                string newFileOnPhone = fileOnPhone;
                if (!newFileOnPhone.EndsWith("/"))
                {
                    newFileOnPhone = fileOnPhone + "/";
                }

                // Files are copied before subfolders. A failed item only sets the result false,
                // while a cancel ends this level at once.
                foreach (string varFileOnPC in System.IO.Directory.GetFiles(fileOnPC))
                {
                    if (!this.CopyToPhone(afcHandle, varFileOnPC, newFileOnPhone, progressCallback, ref succeedListFile, ref blnCancel))
                    {
                        ret = false;
                    }
                    if (blnCancel)
                    {
                        return ret;
                    }
                }
                // Each subfolder recurses with the same parent target, and its name is appended by
                // the trailing-slash step at the top of the call.
                foreach (string varFileOnPC in System.IO.Directory.GetDirectories(fileOnPC))
                {
                    if (!CopyToPhone(afcHandle, varFileOnPC, newFileOnPhone, progressCallback, ref succeedListFile, ref blnCancel))
                    {
                        ret = false;
                    }
                    if (blnCancel)
                    {
                        break;
                    }
                }
            }
            else
            { //文件夹或文件路径不存在
                // A path that is neither an existing file nor an existing folder fails without
                // calling the callback.
                ret = false;
            }

            if (buffer != null)
            {
                buffer = null;
            }

            return ret;
        }




        #endregion

        #region Phone -> PC
        #region Phone -> PC  导出文件到电脑
        /// <summary>
        /// These overloads pass a null success list and a local cancel flag, so the caller learns
        /// only the overall result.
        /// </summary>
        public bool DownFromPhoneByAFC(string fileOnPhone, string fileOnPC)
        {
            bool blnDummy = false;
            List<string> succeedFileList = null;
            return DownFromPhoneByAFC(fileOnPhone, fileOnPC, null, ref succeedFileList, ref blnDummy);
        }
        public bool DownFromPhoneByAFC(string fileOnPhone, string fileOnPC, quameVik.CoreFoundation.DataTransferEventHandler progressCallback)
        {
            bool blnDummy = false;
            List<string> succeedFileList = null;
            return DownFromPhoneByAFC(fileOnPhone, fileOnPC, progressCallback, ref succeedFileList, ref blnDummy);
        }
        public bool DownFromPhoneByAFC(string fileOnPhone, string fileOnPC, quameVik.CoreFoundation.DataTransferEventHandler progressCallback, ref List<string> succeedListFile)
        {
            bool dummy = false;
            return DownFromPhoneByAFC(fileOnPhone, fileOnPC, progressCallback, ref succeedListFile, ref dummy);
        }
        /// <summary>
        /// The same succeedListFile is passed to both attempts, so anything the first attempt
        /// recorded before failing stays in the list.
        /// </summary>
        public bool DownFromPhoneByAFC(string fileOnPhone, string fileOnPC, quameVik.CoreFoundation.DataTransferEventHandler progressCallback, ref List<string> succeedListFile, ref bool blnCancel)
        {
            bool ret = false;
            // The first attempt uses the mobileAfcHandle handle. A second attempt runs only if the
            // first failed without being cancelled and isJailbroken is set.
            if (this.DownFromPhone(mobileAfcHandle, fileOnPhone, fileOnPC, progressCallback, ref succeedListFile, ref blnCancel))
            {
                ret = true;
            }
            else if (!blnCancel && isJailbroken)
            {
                // The second attempt prefixes the path with "/TmpMedia" and uses the defaultAfcHandle
                // handle. For example, "/DCIM/a.jpg" becomes "/TmpMedia/DCIM/a.jpg".
                var fileOnPhone2 = "/TmpMedia" + fileOnPhone;
                // The fallback attempt uses the same cancel flag, so a cancel during it is also
                // reported to the caller.
                if (this.DownFromPhone(defaultAfcHandle, fileOnPhone2, fileOnPC, progressCallback, ref succeedListFile, ref blnCancel))
                {
                    ret = true;
                }
            }
            return ret;
        }

        #endregion

        #region iPhone -> PC 导出文件到电脑
        /// <summary>
        /// 导出文件到电脑
        /// </summary>
        /// <param name="fileOnPhone"></param>
        /// <param name="fileOnPC"></param>
        /// <returns></returns>
        public bool DownFromPhone(string fileOnPhone, string fileOnPC)
        {
            List<string> succeedFileList = null;
            // These overloads without a handle always use the defaultAfcHandle handle and pass no cancel
            // flag back to the caller.
            return DownFromPhone(this.defaultAfcHandle, fileOnPhone, fileOnPC, null, ref succeedFileList);
        }
        public bool DownFromPhone(string fileOnPhone, string fileOnPC, quameVik.CoreFoundation.DataTransferEventHandler progressCallback)
        {
            List<string> succeedFileList = null;
            return DownFromPhone(this.defaultAfcHandle, fileOnPhone, fileOnPC, progressCallback, ref succeedFileList);
        }
        public bool DownFromPhone(string fileOnPhone, string fileOnPC, quameVik.CoreFoundation.DataTransferEventHandler progressCallback, ref List<string> succeedListFile)
        {
            return DownFromPhone(this.defaultAfcHandle, fileOnPhone, fileOnPC, progressCallback, ref succeedListFile);
        }
        /// <summary>
        /// 导出文件到电脑
        /// </summary>
        /// <param name="fileOnPhone"></param>
        /// <param name="fileOnPC"></param>
        /// <returns></returns>
        public bool DownFromPhone(IntPtr afcHandle, string fileOnPhone, string fileOnPC)
        {
            List<string> succeedFileList = null;
            return DownFromPhone(afcHandle, fileOnPhone, fileOnPC, null, ref succeedFileList);
        }
        public bool DownFromPhone(IntPtr afcHandle, string fileOnPhone, string fileOnPC, quameVik.CoreFoundation.DataTransferEventHandler progressCallback)
        {
            List<string> succeedFileList = null;
            return DownFromPhone(afcHandle, fileOnPhone, fileOnPC, progressCallback, ref succeedFileList);
        }
        public bool DownFromPhone(IntPtr afcHandle, string fileOnPhone, string fileOnPC, quameVik.CoreFoundation.DataTransferEventHandler progressCallback, ref List<string> succeedListFile)
        {
            bool dummy = false;
            return DownFromPhone(afcHandle, fileOnPhone, fileOnPC, progressCallback, ref succeedListFile, ref dummy);
        }
        /// <summary>
        /// Downloads a phone file, or a phone folder tree, to fileOnPC and returns true only if
        /// every item succeeded. Folders recurse into this method, sharing succeedListFile and
        /// blnCancel across all levels.
        /// </summary>
        public bool DownFromPhone(IntPtr afcHandle, string fileOnPhone, string fileOnPC, quameVik.CoreFoundation.DataTransferEventHandler progressCallback, ref List<string> succeedListFile, ref bool blnCancel)
        {
            bool ret;
            // The phone path is checked first, so a missing phone path leaves the local file
            // untouched. An existing local file is then deleted. If the local file cannot be
            // deleted, the method returns false.
            if (!this.Exists(afcHandle, fileOnPhone))
            {//检查文件夹
                return false;
            }
            // This deletion runs before a file name is appended below, so for a target like
            // "C:\out\" it tests the folder path itself. The later FileMode.Create overwrites any
            // existing file in that case.
            if (System.IO.File.Exists(fileOnPC))
            { //如果电脑上的文件已存在，先删除
                try
                {
                    System.IO.File.Delete(fileOnPC);
                }
                catch
                {
                    return false;
                }
            }

            ret = true;
            byte[] buffer = null;
            string strErrMsg = string.Empty;
            quameVik.Device.iPhoneFileInfo objInfo = null;
            // A PC target ending in the directory separator gets the phone file name appended
            // after ReplaceWinIllegalName, e.g. "/DCIM/a.jpg" to "C:\out\" gives "C:\out\a.jpg".
            if (fileOnPC.EndsWith(System.IO.Path.DirectorySeparatorChar + ""))
            {
                var filename = GetFileName(fileOnPhone);
                filename = quameVik.CoreFoundation.Utility.ReplaceWinIllegalName(filename);
                fileOnPC += filename;
            }
            // IsDirectory is called with objInfo by ref, and the single-file branch below runs
            // only when that leaves objInfo set.
            if (!this.IsDirectory(afcHandle, fileOnPhone, ref objInfo))
            { //导出单个文件
                // buffer is sized only in this branch, and the folder branch leaves it null.
                if (objInfo != null)
                {
                    quameVik.CoreFoundation.DataTransferEventArgs progressArgs = new quameVik.CoreFoundation.DataTransferEventArgs(fileOnPhone, fileOnPC);
                    //分配缓存大小
                    buffer = new byte[transferBufferSize + 1];
                    try
                    {
                        // For a link, the download reads the link target instead of the link. An
                        // absolute target is used as it is, and a relative one is joined to the
                        // folder that GetDirectoryName returns for the link.
                        if (objInfo.LinkTarget.Length > 0)
                        { //是链接文件
                            if (objInfo.LinkTarget.StartsWith("/"))
                            { //绝对路径
                                fileOnPhone = objInfo.LinkTarget;
                            }
                            else
                            { //相对路径
                                fileOnPhone = this.GetDirectoryName(fileOnPhone) + "/" + objInfo.LinkTarget;
                            }
                        }
                        // FileMode.Create creates the local file or truncates an existing one, so
                        // it exists, possibly empty, before the first byte is read from the phone.
                        using (System.IO.FileStream fsPC = new System.IO.FileStream(fileOnPC, System.IO.FileMode.Create))
                        {
                            // A failed open jumps past the copy loop but still leaves the using
                            // block, so fsPC is disposed before the label.
                            quameVik.Device.iPhoneFile phoneFile = quameVik.Device.iPhoneFile.OpenRead(this, afcHandle, fileOnPhone);
                            if (phoneFile == null)
                            {
                                ret = false;
                                goto copyToPC_finished;
                            }
                            // The first read decides whether the transfer starts at all: a
                            // negative count is a read error.
                            int iCount = phoneFile.Read(buffer, 0, buffer.Length);
                            if (iCount < 0)
                            {
                                phoneFile.Close();
                                ret = false;
                                goto Finish;
                            }
                            else if (iCount > buffer.Length)
                            {
                                // A count larger than the buffer is treated as an unreadable
                                // protocol reply. Jumping to Finish disposes fsPC but skips the
                                // final callback and the success list.
                                phoneFile.Close();
                                ret = false;
                                System.Console.WriteLine("Error when read file! Reason : unknown AFC protocol!");
                                goto Finish;
                            }
                            DateTime times = System.DateTime.Now;
                            long totalLen = 0;
                            int transSpeed = 0;
                            // The expected size is asked of the phone for the resolved path, so
                            // for a link it is the target's size.
                            progressArgs.FileSize = FileSize(afcHandle, fileOnPhone);

                            try
                            {
                                // As in the upload, speed and cancel handling run only with a
                                // callback. A cancel here sets blnCancel so that enclosing folder
                                // loops stop.
                                while (iCount > 0)
                                {
                                    if (progressCallback != null)
                                    {
                                        totalLen += iCount;
                                        var timeSpan = System.DateTime.Now.Subtract(times);
                                        double timeDouble = timeSpan.TotalSeconds;
                                        if (timeDouble >= 1)
                                        {
                                            transSpeed = (int)(totalLen / timeDouble);
                                            times = System.DateTime.Now;
                                            totalLen = 0;
                                        }

                                        progressArgs.Speed = transSpeed;
                                        progressArgs.LastTransSize = iCount;
                                        progressCallback(progressArgs);
                                        if (progressArgs.Cancel)
                                        {
                                            blnCancel = true;
                                            ret = false;
                                            break;
                                        }

                                    }
                                    fsPC.Write(buffer, 0, iCount);
                                    progressArgs.TransSize += iCount;
                                    iCount = phoneFile.Read(buffer, 0, buffer.Length);

                                }
                                // On a normal end the phone file is closed and progress is forced
                                // to the full size for the final callback.
                                phoneFile.Close();
                                progressArgs.LastTransSize = 0;
                                progressArgs.TransSize = progressArgs.FileSize;
                            }
                            catch (Exception)
                            {
                                // A failure during reading or writing closes the phone file and
                                // marks the result false, and the outer steps still run.
                                if (phoneFile != null) phoneFile.Close();
                                ret = false;
                            }
                        }
                        // Reached after fsPC has been disposed, so the partial local file can be
                        // deleted below.
                        copyToPC_finished:;
                        // A cancelled download removes the partial local file, and any error
                        // during that delete is ignored.
                        if (progressArgs.Cancel)
                        {
                            try
                            { //导出操作被中断时，删除电脑中已被导出的部分文件
                                if (System.IO.File.Exists(fileOnPC))
                                {
                                    System.IO.File.Delete(fileOnPC);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception exp)
                    { //生成文件失败，因为磁盘未能分配足够空间
                        // Reached when, for example, the local file cannot be created or written.
                        // The local file is removed only if it is still empty, so a file that
                        // already holds data is left in place.
                        try
                        {
                            if (System.IO.File.Exists(fileOnPC))
                            {
                                var info = new System.IO.FileInfo(fileOnPC);
                                if (info.Length == 0)
                                {
                                    System.IO.File.Delete(fileOnPC);
                                }
                            }
                        }
                        catch
                        {

                        }
                        strErrMsg = exp.Message;
                        ret = false;
                    }
                    // The final callback runs for every outcome of the single-file branch except
                    // the jumps to Finish.
                    if (progressCallback != null)
                    {
                        progressCallback(progressArgs);
                    }
                    // Successful downloads are recorded by their PC path.
                    if (ret && succeedListFile != null)
                    {
                        succeedListFile.Add(fileOnPC);
                    }
                }
            }
            else
            { //导出文件夹
                // An exception from creating the local folder is not caught here and reaches the
                // caller.
                if (!System.IO.Directory.Exists(fileOnPC))
                {
                    System.IO.Directory.CreateDirectory(fileOnPC);
                }
                if (succeedListFile != null)
                {
                    succeedListFile.Add(fileOnPC);
                }
                // The trailing separator makes each recursive call append the child's name, with
                // illegal Windows characters replaced.
                var newFileOnPC = fileOnPC + System.IO.Path.DirectorySeparatorChar;
                // One loop handles both files and subfolders, since each recursive call decides
                // for itself through IsDirectory.
                foreach (string varFile in this.GetFiles(afcHandle, fileOnPhone, true))
                {
                    // TrimEnd and one "/" join the names, e.g. "/DCIM/" and "100APPLE" give
                    // "/DCIM/100APPLE".
                    var phoneFile = fileOnPhone.TrimEnd('/') + "/" + varFile;
                    if (!DownFromPhone(afcHandle, phoneFile, newFileOnPC, progressCallback, ref succeedListFile, ref blnCancel))
                    {
                        ret = false;
                    }
                    if (blnCancel)
                    {
                        break;
                    }
                }
            }

            // Shared exit for the read-error jumps. It returns the result without the final
            // callback.
            Finish:;
            if (buffer != null)
            {
                buffer = null;
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// These overloads read through defaultAfcHandle.
        /// </summary>
        public System.IO.MemoryStream ReadFileFromPhone(string fileOnPhone)
        {
            return this.ReadFileFromPhone(this.defaultAfcHandle, fileOnPhone, null);
        }
        public System.IO.MemoryStream ReadFileFromPhone(string fileOnPhone, quameVik.CoreFoundation.DataTransferEventHandler progressCallback)
        {
            return this.ReadFileFromPhone(this.defaultAfcHandle, fileOnPhone, progressCallback);
        }
        /// <summary>
        /// 手机端指定文件，读取到MemoryStream
        /// </summary>
        /// <param name="fileOnPhone">文件在手机端全路径，如/PhotoData/IMG_0001.JPG</param>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        public System.IO.MemoryStream ReadFileFromPhone(IntPtr afcHandle, string fileOnPhone, quameVik.CoreFoundation.DataTransferEventHandler progressCallback)
        {
            // The method returns null when the path is missing, when the path is a folder, or when
            // the phone file cannot be opened or read, including a read error inside the loop.
            // After a cancel, it returns the stream with whatever bytes arrived.
            if (!this.Exists(afcHandle, fileOnPhone))
            {//检查文件夹
                return null;
            }
            MemoryStream msMemory = null;

            byte[] buffer = new byte[transferBufferSize + 1];
            string strErrMsg = string.Empty;
            quameVik.Device.iPhoneFileInfo objInfo = null;

            // A folder path skips the whole block, including the final callback, and returns null.
            if (!this.IsDirectory(afcHandle, fileOnPhone, ref objInfo))
            { //导出单个文件
                quameVik.CoreFoundation.DataTransferEventArgs progressArgs = new quameVik.CoreFoundation.DataTransferEventArgs(fileOnPhone, "");
                try
                {

                    // The link target is always joined to the link's folder here, even when it
                    // starts with "/".
                    if (objInfo.LinkTarget.Length > 0)
                    { //是链接文件
                        fileOnPhone = this.GetDirectoryName(fileOnPhone) + "/" + objInfo.LinkTarget;
                    }
                    // A failed open jumps to the label, so the callback still runs and null is
                    // returned.
                    quameVik.Device.iPhoneFile phoneFile = quameVik.Device.iPhoneFile.OpenRead(this, afcHandle, fileOnPhone);
                    if (phoneFile == null)
                    {
                        goto readFileFromPhone_finished;
                    }

                    // A negative first read closes the file and returns null. A zero read yields
                    // an empty stream.
                    int iCount = phoneFile.Read(buffer, 0, buffer.Length);
                    if (iCount < 0)
                    {
                        phoneFile.Close();
                        goto readFileFromPhone_finished;
                    }

                    DateTime times = System.DateTime.Now;
                    long totalLen = 0;
                    int transSpeed = 0;
                    // FileSize is queried only after the first read has succeeded.
                    progressArgs.FileSize = FileSize(afcHandle, fileOnPhone);

                    // The stream is created only here, so every earlier exit leaves the method
                    // returning null.
                    msMemory = new MemoryStream();
                    try
                    {
                        while (iCount > 0)
                        {
                            if (progressCallback != null)
                            {
                                totalLen += iCount;
                                var timeSpan = System.DateTime.Now.Subtract(times);
                                double timeDouble = timeSpan.TotalSeconds;
                                if (timeDouble >= 1)
                                {
                                    transSpeed = (int)(totalLen / timeDouble);
                                    times = System.DateTime.Now;
                                    totalLen = 0;
                                }

                                progressArgs.Speed = transSpeed;
                                progressArgs.LastTransSize = iCount;
                                progressCallback(progressArgs);
                                if (progressArgs.Cancel)
                                {
                                    // A cancel ends the loop but keeps the stream, so the caller
                                    // gets a partial result.
                                    break;
                                }
                            }
                            msMemory.Write(buffer, 0, iCount);
                            // TransSize is raised by the chunk just read, which will only be
                            // written on the next pass.
                            iCount = phoneFile.Read(buffer, 0, buffer.Length);
                            progressArgs.TransSize += iCount;
                        }
                        // Writing moves the MemoryStream Position to its end, so a caller must
                        // seek back to 0 before reading the returned stream.
                        phoneFile.Close();
                        progressArgs.TransSize = progressArgs.FileSize;
                    }
                    catch (Exception)
                    {
                        // Any failure in the loop discards the partial stream, and the caller gets
                        // null.
                        if (phoneFile != null) phoneFile.Close();
                        msMemory = null;
                    }
                }
                catch (Exception exp)
                {
                    strErrMsg = exp.Message;
                    quameVik.CoreFoundation.Common.LogException(exp.ToString(), "quameVik.Device.iPhoneDevice.ReadFileFromPhone");
                }
                // The final callback runs for every non-folder path, including failed opens and
                // exceptions.
                readFileFromPhone_finished:;
                if (progressCallback != null)
                {
                    progressCallback(progressArgs);
                }
            }
            // This is null on every failure and a filled stream on success or cancel.
            return msMemory;
        }

        /// <summary>
        /// 需要提供访问指定的服务接口，可以获取任何文件
        /// </summary>
        /// <param name="afcHandle"></param>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public string[] OperationGetFiles(IntPtr afcHandle, string strPath)
        {
            return this.OperationGetFiles(afcHandle, strPath, false);
        }

        /// <summary>
        /// 需要提供访问指定的服务接口，可以获取任何文件
        /// </summary>
        /// <param name="afcHandle"></param>
        /// <param name="strPath"></param>
        /// <param name="includeDirectory">是否包含目录</param>
        /// <returns></returns>
        public string[] OperationGetFiles(IntPtr afcHandle, string strPath, bool includeDirectory)
        {
            // result is returned as an array in the end, and pPath and pIterHandle start as
            // IntPtr.Zero so the finally block releases only what was allocated.
            List<string> result = new List<string>();

            IntPtr pPath = IntPtr.Zero;
            IntPtr pIterHandle = IntPtr.Zero;

            try
            {
                // The CFString made from the path is a Core Foundation object and must be released
                // through CFRelease in the finally block.
                pPath = CoreFoundation.StringToCFString(strPath);
            }
            catch (System.Exception exception)
            {
                quameVik.CoreFoundation.Common.LogException(exception.ToString(), "quameVik.Device.iPhoneDevice.OperationGetFiles");
            }
            finally
            {
                //分配到非托管堆空间上的内存必需要被释放

                if (pPath != IntPtr.Zero) CoreFoundation.CFRelease(pPath);
                // The finally block runs whether or not the conversion threw, so the release
                // happens on both paths.
                if (pIterHandle != IntPtr.Zero) CoreFoundation.CFRelease(pIterHandle);
            }

            return result.ToArray();
        }

        public long OperationFileSize(IntPtr afcHandle, string strPath)
        {
            return 0;
        }

        public bool OperationCreateDirectory(IntPtr afcHandle, string strPath)
        {
            return true;
        }

        public string[] OperationGetDirectories(IntPtr afcHandle, string strPath)
        {
            return new System.Collections.ArrayList().ToArray(typeof(string)) as string[];
        }

        public bool OperationHasDirectories(IntPtr afcHandle, string strPath, params string[] args)
        {
            return false;
        }


        public bool OperationRename(IntPtr afcHandle, string sourceName, string destName)
        {
            IntPtr sourceNameInPtr = CoreFoundation.StringToHeap(sourceName, Encoding.UTF8);
            IntPtr destNameInPtr = CoreFoundation.StringToHeap(destName, Encoding.UTF8);
            // True only when AFCRenamePath returns 0. Both paths are passed as UTF-8 strings on
            // the unmanaged heap.
            return MobileDevice.AFCRenamePath(afcHandle, sourceNameInPtr, destNameInPtr) == 0;
        }

        /// <summary>
        /// 检查指定的虚拟路径对应的文件或者文件夹是否存在
        /// </summary>
        /// <param name="afcHandle"></param>
        /// <param name="strPath"></param>
        /// <returns>true - 存在</returns>
        public bool OperationExists(IntPtr afcHandle, string strPath)
        {
            // A nonzero AFC return code and an exception both leave the result false.
            bool ret = false;
            try
            {
                uint iFileHandle = 0;
                IntPtr objInfo = IntPtr.Zero;

                IntPtr ptrPath = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);

                // When isITunes82 is set, existence is tested with AFC2GetFileInfo; otherwise
                // AFCFileInfoOpen is used. Any exception is logged and counts as not existing.
                if (this.isITunes82)
                {
                    // On success the key-value handle is closed at once, since only the return
                    // code matters here.
                    if (MobileDevice.AFC2GetFileInfo(afcHandle, ptrPath, ref objInfo) == 0)
                    {
                        ret = true;
                        MobileDevice.AFCKeyValueClose(objInfo);
                    }
                }
                else if (MobileDevice.AFCFileInfoOpen(afcHandle, ptrPath, ref objInfo, ref iFileHandle) == 0)
                {
                    ret = true;
                }
            }
            catch (System.Exception exception)
            {
                quameVik.CoreFoundation.Common.LogException(exception.ToString(), "quameVik.Device.iPhoneDevice.OperationExists");
            }

            return ret;
        }
        /// <summary>
        /// 获取文件信息
        /// </summary>
        /// <param name="afcHandle"></param>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public quameVik.Device.iPhoneFileInfo OperationGetFileInfo(IntPtr afcHandle, string strPath)
        {
            // Returns whatever IsDirectory stores through the ref parameter, or null if it leaves
            // it unset.
            quameVik.Device.iPhoneFileInfo info = null;
            IsDirectory(afcHandle, strPath, ref info);
            return info;
        }


        /// <summary>
        /// 目标路径是否为文件夹
        /// </summary>
        /// <param name="afcHandle"></param>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public bool OperationIsDirectory(IntPtr afcHandle, string strPath)
        {
            // Overload for callers that need only the yes/no answer, discarding the attribute
            // object.
            quameVik.Device.iPhoneFileInfo info = null;
            return OperationIsDirectory(afcHandle, strPath, ref info);
        }

        /// <summary>
        /// 目标路径是否为文件夹
        /// </summary>
        /// <param name="afcHandle"></param>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public bool OperationIsDirectory(IntPtr afcHandle, string strPath, ref quameVik.Device.iPhoneFileInfo objInfo)
        {
            // Decides whether strPath is a folder and, on every path but one, builds objInfo from
            // the attribute text.
            bool ret = false;
            string sInField = "";
            IntPtr pPath = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
            IntPtr objHandle = IntPtr.Zero;

            string sKey = string.Empty;
            string sValue = string.Empty;

            // Attributes are read only when isITunes82 is set. Otherwise the path counts as a
            // folder if it can be opened as one, and objInfo is built from an empty attribute text.
            if (this.isITunes82)
            {
                // If the attributes cannot be fetched, the method returns early and leaves objInfo
                // as the caller passed it, often null.
                if (MobileDevice.AFC2GetFileInfo(afcHandle, pPath, ref objHandle) != 0)
                {
                    return false;
                }

                // Attribute pairs are read one by one until an empty or null key marks the end.
                while (true)
                {
                    IntPtr keyPointer = IntPtr.Zero;
                    IntPtr valuePointer = IntPtr.Zero;

                    MobileDevice.AFCKeyValueRead(objHandle, ref keyPointer, ref valuePointer);
                    sKey = Marshal.PtrToStringAnsi(keyPointer);
                    sValue = Marshal.PtrToStringAnsi(valuePointer);

                    // The empty key is the stop signal, so it is not added to the text.
                    if (string.IsNullOrEmpty(sKey))
                    {
                        break;
                    }
                    // Each pair becomes one line of the text passed to iPhoneFileInfo, e.g.
                    // st_size 4096 and st_ifmt S_IFDIR give "st_size --> 4096\r\nst_ifmt -->
                    // S_IFDIR\r\n".
                    sInField = sInField + sKey + " --> " + sValue + "\r\n";

                    // Only st_ifmt decides the result. S_IFDIR means folder, and any other type
                    // except a link means not a folder.
                    if (sKey == "st_ifmt")
                    {
                        if (sValue == "S_IFDIR")
                        {
                            ret = true;
                        }
                        else if (sValue == "S_IFLNK")
                        {
                            IntPtr iFileHandle = IntPtr.Zero;
                            // A link counts as a folder only if it can be opened as a directory,
                            // that is, if it points at one. The probe handle is closed right away.
                            if (MobileDevice.AFCDirectoryOpen(afcHandle, pPath, ref iFileHandle) == 0)
                            {
                                ret = true;
                                MobileDevice.AFCDirectoryClose(afcHandle, iFileHandle);
                            }
                            else
                            {
                                ret = false;
                            }
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                }

                // The attribute handle is closed after the loop, once every pair has been read.
                MobileDevice.AFCKeyValueClose(objHandle);
            }
            else
            {
                // Without attribute access, a successful AFCDirectoryOpen is the only evidence of
                // a folder, and the handle is closed immediately.
                IntPtr iDirHandle = IntPtr.Zero;
                if (MobileDevice.AFCDirectoryOpen(afcHandle, pPath, ref iDirHandle) == 0)
                {
                    ret = true;
                    MobileDevice.AFCDirectoryClose(afcHandle, iDirHandle);
                }
            }

            // The built info carries the attribute text, the folder result, the device's UTC
            // offset and the path.
            objInfo = new iPhoneFileInfo(sInField, ret, this.timeZoneOffsetFromUTC, strPath);
            return ret;
        }

        /// <summary>
        /// 递归删除文件夹
        /// </summary>
        /// <param name="afcHandle"></param>
        /// <param name="strPath"></param>
        /// <param name="callback"></param>
        private bool ReomveDirectoryWithRecursive(IntPtr afcHandle, string strPath, quameVik.CoreFoundation.FileDeleteHandler callback)
        {
            // Deletes a phone folder tree depth-first: it lists the entries, deletes the files,
            // recurses into subfolders, and finally removes the folder itself. The callback can
            // veto each step.
            if (!IsConnected) return false;

            IntPtr dirHandle = IntPtr.Zero;
            IntPtr pPath = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
            if (MobileDevice.AFCDirectoryOpen(afcHandle, pPath, ref dirHandle) != 0)
            {
                return false;
            }
            string strItemPath = null;
            List<string> dirList = new List<string>();
            List<string> fileList = new List<string>();
            var os = new quameVik.CoreFoundation.FileDeleteEventArgs(strPath);
            // The loop reads entries until AFCDirectoryRead sets the name to null. The "." and
            // ".." entries are skipped so the walk never revisits the folder or its parent.
            do
            {
                if (!IsConnected) return false;

                // Application.DoEvents processes pending window messages, so a UI thread stays
                // responsive during long deletes.
                System.Windows.Forms.Application.DoEvents();
                MobileDevice.AFCDirectoryRead(afcHandle, dirHandle, ref strItemPath);
                if (strItemPath != null && strItemPath != "." && strItemPath != "..")
                {
                    string child;

                    // A "/" is added only when the folder path lacks one, e.g. "/DCIM" and
                    // "/DCIM/" both give "/DCIM/a.jpg".
                    if (strPath.LastIndexOf('/') == strPath.Length - 1)
                    {
                        child = string.Format("{0}{1}", strPath, strItemPath);
                    }
                    else
                    {
                        child = string.Format("{0}/{1}", strPath, strItemPath);
                    }

                    // Entries are only collected here. Deleting them waits until the directory
                    // handle is closed.
                    if (IsDirectory(afcHandle, child))
                    {
                        dirList.Add(child);
                    }
                    else
                    {
                        fileList.Add(child);
                    }

                }
            } while (strItemPath != null);

            MobileDevice.AFCDirectoryClose(afcHandle, dirHandle);

            // Every file is announced to the callback before it is deleted. Cancel returns false
            // and leaves the remaining files and all folders in place.
            foreach (var filePath in fileList)
            {
                if (callback != null)
                {
                    os.FilePath = filePath;
                    os.IsDirectory = false;
                    callback(os);
                    if (os.Cancel) return false;
                }
                System.Windows.Forms.Application.DoEvents();
                DeleteFile(afcHandle, filePath);
            }

            // A false result from any subfolder, from cancel or disconnect, stops the whole walk.
            foreach (var dirPath in dirList)
            {
                if (!ReomveDirectoryWithRecursive(afcHandle, dirPath, callback))
                    return false;
            }

            // The folder itself is announced last, after its contents, with IsDirectory set to
            // true.
            if (callback != null)
            {
                os.FilePath = strPath;
                os.IsDirectory = true;
                callback(os);
                if (os.Cancel) return false;
            }
            System.Windows.Forms.Application.DoEvents();

            // Removal happens only after the files and subfolders have been handled.
            OperationDeleteDirectory(afcHandle, strPath);

            return true;
        }

        /// <summary>
        /// 删除部文件下所有
        /// </summary>
        /// <param name="afcHandle"></param>
        /// <param name="strPath"></param>
        public void OperationDeleteDirectory(IntPtr afcHandle, string strPath)
        {
            // Removes strPath only when it tests as a folder. The AFCRemovePath result is not
            // checked, and exceptions are only logged.
            if (OperationIsDirectory(afcHandle, strPath))
            {
                try
                {
                    IntPtr pPath = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
                    MobileDevice.AFCRemovePath(afcHandle, pPath);
                }
                catch (System.Exception exception)
                {
                    quameVik.CoreFoundation.Common.LogException(exception.ToString(), "quameVik.Device.iPhoneDevice.OperationDeleteDirectory");
                }
            }
        }

        public void OperationDeleteDirectory(string strPath, bool recursive)
        {
            this.OperationDeleteDirectory(this.defaultAfcHandle, strPath, recursive, null);
        }

        public void OperationDeleteDirectory(IntPtr afcHandle, string strPath, bool recursive)
        {
            this.OperationDeleteDirectory(afcHandle, strPath, recursive, null);
        }

        public void OperationDeleteDirectory(IntPtr afcHandle, string strPath, bool recursive, quameVik.CoreFoundation.FileDeleteHandler callback)
        {

        }


        /// <summary>
        /// 手机上删除文件
        /// </summary>
        /// <param name="strPath"></param>
        public void OperationDeleteFile(IntPtr afcHandle, string strPath)
        {
            // The remove is attempted only for an existing path. Its return code is not checked,
            // and exceptions are only logged.
            if (OperationExists(afcHandle, strPath))
            {
                try
                {
                    IntPtr pPath = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
                    MobileDevice.AFCRemovePath(afcHandle, pPath);
                }
                catch (System.Exception exception)
                {
                    quameVik.CoreFoundation.Common.LogException(exception.ToString(), "quameVik.Device.iPhoneDevice.OperationDeleteFile");
                }
            }
        }

        /// <summary>
        /// 检查手机文件夹是否存在，不存在则创建目录
        /// </summary>
        /// <param name="strFolder">手机上的虚拟路径</param>
        /// <param name="hAFC"></param>
        public void OperationCheckFolder(string strFolder, IntPtr hAFC)
        {
            // Builds the folder path one level at a time and creates each missing level, so
            // parents exist before their children.
            if (!OperationExists(hAFC, strFolder))
            { // 如果不存在此文件夹
                // Empty pieces from leading, doubled or trailing slashes are dropped.
                string[] sFolders = strFolder.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                string path = "";
                foreach (string x in sFolders)
                {
                    // Each step rebuilds an absolute path, e.g. "/a/b/c" gives "/a", "/a/b" and
                    // "/a/b/c". "a/b" also starts at "/a".
                    path = path + "/" + x;
                    if (!OperationExists(hAFC, path))
                    {
                        OperationCreateDirectory(hAFC, path);
                    }
                }
            }
        }

        /// <summary>
        /// 批量传输文件PC->iPhone
        /// </summary>
        /// <param name="fileOnPC">不支持文件夹 e:*.jpg, c:/te/</param>
        /// <param name="fileOnPhone">/com.com/*.jpg</param>
        /// <returns></returns>
        public bool OperationCopyToPhone(IntPtr afcHandle, string fileOnPC, string fileOnPhone)
        {
            // Overload with no callback and no success list.
            List<string> succeedFileList = null;
            return OperationCopyToPhone(afcHandle, fileOnPC, fileOnPhone, null, ref succeedFileList);
        }

        public bool OperationCopyToPhone(IntPtr afcHandle, string fileOnPC, string fileOnPhone, quameVik.CoreFoundation.DataTransferEventHandler progressCallback)
        {
            List<string> succeedFileList = null;
            return OperationCopyToPhone(afcHandle, fileOnPC, fileOnPhone, progressCallback, ref succeedFileList);
        }

        public bool OperationCopyToPhone(IntPtr afcHandle, string fileOnPC, string fileOnPhone, quameVik.CoreFoundation.DataTransferEventHandler progressCallback, ref List<string> succeedListFile)
        {
            // The cancel flag is local, so this overload reports only the overall result and not
            // whether a cancel happened.
            bool canceled = false;
            return this.OperationCopyToPhoneCore(afcHandle, fileOnPC, fileOnPhone, progressCallback, ref succeedListFile, ref canceled);
        }
        #endregion
    }
}
