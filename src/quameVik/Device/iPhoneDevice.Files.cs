/*
 * Device-side file operations run over AFC handles: existence and directory probes, renames,
 * deletes (recursive, with an optional per-item callback), creating a folder path segment by
 * segment, path-string helpers, and uploads from the PC. Most public methods are overload chains.
 * Each one picks defaultAfcHandle or mobileAfcHandle and forwards to a single handle-taking
 * worker; the overloads with blnOperation divert to Operation* counterparts instead. The
 * handle-taking IsDirectory is the central probe that HasDirectories, GetFileInfo and the
 * recursive delete build on. Each path is marshalled to UTF-8 with CoreFoundation.StringToHeap
 * before the AFC call, and long listing loops pump Application.DoEvents.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using quameVik.CoreFoundation;
using Xamarin.Mac;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using quameVik.Device.Extra;
using static quameVik.Android.DBHelper;
using System.Windows.Forms;


namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
    {
        /// <summary>
        /// Returns true as soon as it meets one child entry that is a directory and whose trimmed,
        /// lower-cased name matches none of args. For example, children "Media" and "tmp" with args
        /// "tmp" return true because of Media. It returns false when disconnected, when the folder
        /// cannot be opened, or when every subfolder is excluded.
        /// </summary>
        public bool HasDirectories(nint afcHandle, string strPath, params string[] args)
        {
            if(!IsConnected)
            {
                return false;
            }


            nint findHandle;
            findHandle = IntPtr.Zero;
            nint qPath = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);

            // A nonzero result from the open means failure, so nothing is read and no handle needs
            // closing.
            if (AFC.AFCDirectoryOpen(afcHandle, qPath, ref findHandle) != 0)
            {
                return false;
            }

            bool has = false;
            string name = null;
            do
            {
                // Each read fills name with the next entry; the do-while ends once name comes back
                // null.
                AFC.AFCDirectoryRead(afcHandle, findHandle, ref name);

                // "." and ".." are skipped so the folder itself and its parent are never counted
                // as subfolders.
                if (name != null && name != "." && name != "..")
                {
                    string path = string.Empty;
                    // Joins without doubling the separator: "/DCIM/" and "/DCIM" both give
                    // "/DCIM/100APPLE". An empty strPath gives -1 == -1, so the path becomes the
                    // bare name.
                    if (strPath.LastIndexOf('/') == strPath.Length - 1)
                    {
                        path = string.Format("{0}{1}", strPath, name);
                    }
                    else
                    {
                        path = string.Format("{0}/{1}", strPath, name);
                    }

                    if (IsDirectory(afcHandle, path))
                    {
                        has = true;
                        // Every entry in args is checked, and any match resets has to false, so an
                        // excluded folder does not end the scan.
                        foreach (string s in args)
                        {
                            if (name.Trim().ToLower() == s.Trim().ToLower())
                            {
                                has = false;
                            }
                        }

                        if (has)
                        {
                            // Leaving the do-while here still reaches the close call below, so the
                            // listing handle is released on both the early and the normal exit.
                            break;
                        }
                    }
                }
                // Keeps the WinForms message loop running while a large folder is listed.
                Application.DoEvents();
            }
            while (name != null);
            AFC.AFCDirectoryClose(afcHandle, findHandle);

            return has;
        }

        /// <summary>
        /// With blnOperation the Operation* variant is used; otherwise the plain AFC listing above
        /// runs.
        /// </summary>
        public bool HasDirectories(nint afcHandle, string strPath, bool blnOperation, params string[] args)
        {
            if (blnOperation)
            {
                return this.OperationHasDirectories(afcHandle, strPath, args);
            }
            return this.HasDirectories(afcHandle, strPath, args);
        }

        public bool RenameByAFC(string sourceName, string destName)
        {
            // Under isJailbroken both names get a leading slash and the rename goes through
            // defaultAfcHandle.
            if (isJailbroken)
            {
                return Rename(defaultAfcHandle, "/" + sourceName, "/" + destName);
            }
            return Rename(mobileAfcHandle, sourceName, destName);
        }

        public bool Rename(string sourceName, string destName)
        {
            return Rename(defaultAfcHandle, sourceName, destName);
        }

        /// <summary>
        /// Both names are marshalled to UTF-8 and success means AFCRenamePath returned 0. Unlike
        /// the probes, this method does no IsConnected check.
        /// </summary>
        public bool Rename(nint afcHandle, string sourceName, string destName)
        {
            nint qSource = CoreFoundation.StringToHeap(sourceName, Encoding.UTF8);
            nint qDest = CoreFoundation.StringToHeap(destName, Encoding.UTF8);

            return AFC.AFCRenamePath(afcHandle, qSource, qDest) == 0;
        }

        public bool Rename(nint afcHandle, string sourceName, string destName, bool blnOperation)
        {
            if (blnOperation)
            {
                return OperationRename(afcHandle, sourceName, destName);
            }
            return Rename(afcHandle, sourceName, destName);
        }

        /// <summary>
        /// Always uses mobileAfcHandle with the path as given; isJailbroken plays no part here,
        /// unlike RenameByAFC and the delete-by-AFC methods.
        /// </summary>
        public bool ExistsByAFC(string strPath)
        {
            return Exists(mobileAfcHandle, strPath);
        }

        public bool Exists(string strPath)
        {
            return Exists(defaultAfcHandle, strPath);
        }
        /// <summary>
        /// True whenever the path's info can be opened, so folders count as existing just as files
        /// do. Any exception is logged and turned into false.
        /// </summary>
        public bool Exists(nint afcHandle, string strPath)
        {
            bool ret = false;
            nint qPath = IntPtr.Zero;
            nint qInfo = IntPtr.Zero;
            try
            {
                if (!IsConnected)
                {
                    return ret;
                }


                // counter receives the info buffer size from the non-operator call; only the
                // return code matters here.
                uint counter = 0;
                qPath = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);

                // isITunes82 selects the operator variant of the info call, matching the choice
                // made in IsDirectory.
                if (isITunes82)
                {
                    if (AFC.AFCFileInfoOpenForOperator(afcHandle, qPath, ref qInfo) == 0)
                    {
                        ret = true;
                        // The operator variant hands back a key-value handle, which is closed as
                        // soon as success is known.
                        AFC.AFCKeyValueClose(qInfo);
                    }
                }
                else
                {
                    if (AFC.AFCFileInfoOpen(afcHandle, qPath, ref qInfo, ref counter) == 0)
                    {
                        ret = true;
                    }
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "");
            }
            return ret;
        }

        public bool Exists(nint afcHandle, string strPath, bool blnOperation)
        {
            if (blnOperation)
            {
                return OperationExists(afcHandle, strPath);
            }
            return Exists(afcHandle, strPath);
        }

        public iPhoneFileInfo GetFileInfo(string strPath)
        {
            return GetFileInfo(defaultAfcHandle, strPath);
        }

        /// <summary>
        /// The info object comes from IsDirectory. It stays null when the device is disconnected or
        /// the info cannot be opened, because IsDirectory returns before assigning e in those
        /// cases.
        /// </summary>
        public iPhoneFileInfo GetFileInfo(nint afcHandle, string strPath)
        {
            iPhoneFileInfo fileInfo = null;
            IsDirectory(afcHandle, strPath, ref fileInfo);
            return fileInfo;
        }

        /// <summary>
        /// With blnOperation the Operation* variant supplies the info; otherwise the AFC probe
        /// runs.
        /// </summary>
        public iPhoneFileInfo GetFileInfo(nint afcHandle, string strPath, bool blnOperation)
        {
            if (blnOperation)
            {
                return OperationGetFileInfo(afcHandle, strPath);
            }
            return GetFileInfo(afcHandle, strPath);
        }

        /// <summary>
        /// The IsDirectory overloads without a handle differ only in the handle they choose: plain
        /// names use defaultAfcHandle and ByAFC names use mobileAfcHandle. The forms without a ref
        /// parameter discard the info object.
        /// </summary>
        public bool IsDirectory(string strPath)
        {
            iPhoneFileInfo d = null;
            return IsDirectory(strPath, ref d);
        }

        public bool IsDirectoryByAFC(string strPath)
        {
            iPhoneFileInfo d = null;
            return IsDirectory(mobileAfcHandle, strPath, ref d);
        }

        public bool IsDirectory(nint afcHandle, string strPath)
        {
            iPhoneFileInfo d = null;
            return IsDirectory(afcHandle, strPath, ref d);
        }


        public bool IsDirectory(string strPath, ref iPhoneFileInfo e)
        {
            return IsDirectory(defaultAfcHandle, strPath, ref e);
        }

        public bool IsDirectoryByAFC(string strPath, ref iPhoneFileInfo e)
        {
            return IsDirectory(mobileAfcHandle, strPath, ref e);
        }

        /// <summary>
        /// Returns true for real folders and for links that open as directories. Both info channels
        /// run the same type check; isITunes82 picks which one is used.
        /// </summary>
        public bool IsDirectory(nint afcHandle, string strPath, ref iPhoneFileInfo e)
        {

            // These early returns leave e unchanged, so callers that pass null still hold null.
            if(!IsConnected)
            {
                return false;
            }


            bool is_dir = false;
            // Collects every key=value pair as CRLF-terminated lines, for example
            // "st_ifmt=S_IFDIR\r\n", and hands the result to iPhoneFileInfo as its raw
            // description.
            string format = "";
            nint qPath = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
            nint fileIfo = IntPtr.Zero;
            string name = string.Empty;
            string val = string.Empty;

            // The two branches read the same attributes in two forms: an iterator of key-value
            // pairs, or one flat buffer.
            if(isITunes82)
            {
                if (AFC.AFCFileInfoOpenForOperator(afcHandle, qPath, ref fileIfo) != 0)
                {
                    return is_dir;
                }

                // Reads pairs until the key comes back empty; the key-value handle is closed after
                // the loop.
                for (; ; )
                {
                    IntPtr keyPtr = IntPtr.Zero;
                    IntPtr valPtr = IntPtr.Zero;
                    AFC.AFCKeyValueRead2(fileIfo, ref keyPtr, ref valPtr);
                    name = Marshal.PtrToStringAnsi(keyPtr);
                    val = Marshal.PtrToStringAnsi(valPtr);

                    // A null key pointer turns into a null string through PtrToStringAnsi, so
                    // IsNullOrEmpty ends the loop in both cases.
                    if (string.IsNullOrEmpty(name))
                    {
                        break;
                    }

                    format = format + name + "=" + val + "\r\n";

                    // Only st_ifmt decides the result, and all other keys are only recorded. For
                    // S_IFLNK the folder handle is opened only as a test and closed straight away.
                    if(name == "st_ifmt")
                    {
                        if(val == "S_IFDIR")
                        {
                            is_dir = true;
                        }
                        else if(val == "S_IFLNK")
                        {
                            nint findHandle;
                            findHandle = IntPtr.Zero;
                            if (AFC.AFCDirectoryOpen(afcHandle, qPath, ref findHandle) == 0)
                            {
                                is_dir = true;
                                AFC.AFCDirectoryClose(afcHandle, findHandle);
                            }
                            else
                            {
                                is_dir = false;
                            }
                        }
                        else
                        {
                            is_dir = false;
                        }
                    }

                }
                AFC.AFCKeyValueClose(fileIfo);
            }
            else
            {
                IntPtr infoRef = IntPtr.Zero;
                uint size = 0;
                uint offset = 0;

                // size receives the byte length of the flat info buffer, which bounds the loop
                // below.
                if (AFC.AFCFileInfoOpen(afcHandle, qPath, ref infoRef, ref size) != 0)
                {
                    return is_dir;
                }

                // The buffer holds alternating null-terminated key and value strings. For example,
                // "st_size\0" moves offset to 8 and "4096\0" then moves it to 13.
                for (offset = 0; offset < size; )
                {
                    name = Marshal.PtrToStringAnsi(Common.CreateIntPtr(infoRef, offset));
                    // Adds one for the terminator; offset counts bytes, so this step relies on
                    // each character taking one byte.
                    offset += (uint)name.Length + 1;
                    val = Marshal.PtrToStringAnsi(Common.CreateIntPtr(infoRef, offset));
                    offset += (uint)val.Length + 1;

                    format = format + name + "=" + val + "\r\n";

                    if(name == "st_ifmt")
                    {
                        if(val == "S_IFDIR")
                        {
                            is_dir = true;
                        }
                        else if(val == "S_IFLNK")
                        {
                            nint findHandle;
                            findHandle = IntPtr.Zero;
                            if (AFC.AFCDirectoryOpen(afcHandle, qPath, ref findHandle) == 0)
                            {
                                is_dir = true;
                                AFC.AFCDirectoryClose(afcHandle, findHandle);
                            }
                            else
                            {
                                is_dir = false;
                            }
                        }
                        else
                        {
                            is_dir = false;
                        }
                    }
                }
            }



            // Reached only after a successful info open, so e is replaced only when real
            // attributes were read; timeZoneOffsetFromUTC is passed through for timestamp
            // handling.
            e = new iPhoneFileInfo(format, is_dir, timeZoneOffsetFromUTC, strPath);

            return is_dir;
        }

        public bool IsDirectory(nint afcHandle, string strPath, ref iPhoneFileInfo e, bool blnOperation)
        {
            if (blnOperation)
            {
                return OperationIsDirectory(afcHandle, strPath, ref e);
            }
            return IsDirectory(afcHandle, strPath, ref e);
        }

        /// <summary>
        /// The short ByAFC delete form is recursive and has no callback.
        /// </summary>
        public void DeleteDirectoryByAFC(string strPath)
        {
            DeleteDirectoryByAFC(strPath, true, null);
        }


        public void DeleteDirectoryByAFC(string strPath, bool recursive)
        {
            DeleteDirectoryByAFC(strPath, recursive, null);
        }

        public void DeleteDirectory(string strPath)
        {
            DeleteDirectory(defaultAfcHandle, strPath);
        }

        /// <summary>
        /// Removes the path only if IsDirectory says it is a folder; AFCRemovePath's result is not
        /// checked, and exceptions are logged rather than thrown.
        /// </summary>
        public void DeleteDirectory(nint afcHandle, string strPath)
        {
            if (IsDirectory(afcHandle, strPath))
            {
                try
                {
                    nint qPath = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
                    AFC.AFCRemovePath(afcHandle, qPath);
                }
                catch (Exception e)
                {
                    Common.LogException(e.ToString(), "");
                }
            }
        }

        public void DeleteDirectory(string strPath, bool recursive)
        {
            DeleteDirectory(defaultAfcHandle, strPath, recursive, null);
        }

        public void DeleteDirectory(nint afcHandle, string strPath, bool recursive)
        {
            DeleteDirectory(afcHandle, strPath, recursive, null);
        }

        bool DeleteFolderByAFC(string qPath)
        {
            return DeleteFolderByAFC(defaultAfcHandle, qPath);
        }

        bool DeleteFolderByAFC(nint afcHandle, string qPath)
        {
            return DeleteFolderByAFC(afcHandle, qPath, null);
        }


        /// <summary>
        /// Deletes a tree depth-first. It lists the folder, closes the listing, removes the files,
        /// recurses into subfolders and finally removes the folder itself. It returns false when
        /// disconnected, when the folder cannot be opened, or when the callback cancels or a
        /// subfolder returns false. Individual removal results are not checked, so true means only
        /// that the walk finished.
        /// </summary>
        bool DeleteFolderByAFC(nint afcHandle, string qPath, FileDeleteHandler callback)
        {


            if(!IsConnected)
            {
                return false;
            }

            nint findHandle;
            findHandle = IntPtr.Zero;
            nint qPathPointer = CoreFoundation.StringToHeap(qPath, Encoding.UTF8);

            if (AFC.AFCDirectoryOpen(afcHandle, qPathPointer, ref findHandle) != 0)
            {
                return false;
            }

            string name = null;
            List<string> alDirectory = new List<string>();
            List<string> alFile = new List<string>();

            // One event object is reused for every callback at this level; each recursive call
            // creates its own.
            FileDeleteEventArgs fileEvent = new FileDeleteEventArgs(qPath);

            do
            {
                // Connection loss during listing ends the walk with false before anything at this
                // level is deleted.
                if(!IsConnected)
                {
                    return false;
                }

                Application.DoEvents();

                AFC.AFCDirectoryRead(afcHandle, findHandle, ref name);

                // Entries are only collected here; every deletion waits until the listing handle
                // is closed.
                if (name != null && name != "." && name != "..")
                {
                    string path = string.Empty;
                    if (qPath.LastIndexOf('/') == qPath.Length - 1)
                    {
                        path = string.Format("{0}{1}", qPath, name);
                    }
                    else
                    {
                        path = string.Format("{0}/{1}", qPath, name);
                    }

                    if (IsDirectory(afcHandle, path))
                    {
                        alDirectory.Add(path);
                    }
                    else
                    {
                        alFile.Add(path);
                    }
                }

            }
            while (name != null);
            AFC.AFCDirectoryClose(afcHandle, findHandle);

            // Each file is reported before it is removed. If the callback sets Cancel, the walk
            // stops and leaves that file and the rest in place.
            foreach (string file in alFile)
            {
                if (callback != null)
                {
                    fileEvent.FilePath = file;
                    fileEvent.IsDirectory = false;
                    callback(fileEvent);
                    if (fileEvent.Cancel)
                    {
                        return false;
                    }
                }
                Application.DoEvents();
                DeleteFile(afcHandle, file);
            }

            // A false from any subfolder propagates up immediately, leaving that folder's later
            // siblings and this folder itself undeleted.
            foreach (string directory in alDirectory)
            {
                if (!DeleteFolderByAFC(afcHandle, directory, callback))
                {
                    return false;
                }
            }

            // The folder is reported last, with IsDirectory true, only after all its contents have
            // been handled.
            if (callback != null)
            {
                fileEvent.FilePath = qPath;
                fileEvent.IsDirectory = true;
                callback(fileEvent);
                if (fileEvent.Cancel)
                {
                    return false;
                }
            }

            Application.DoEvents();
            // Uses the non-recursive DeleteDirectory, whose own IsDirectory check runs again
            // before the removal.
            DeleteDirectory(afcHandle, qPath);

            return true;
        }


        public void DeleteDirectoryByAFC(string strPath, bool recursive, FileDeleteHandler callback)
        {
            // When isJailbroken is set, the path is given a leading slash and sent through
            // defaultAfcHandle; otherwise it goes through mobileAfcHandle as given.
            if (isJailbroken)
            {
                DeleteDirectory(defaultAfcHandle, "/" + strPath, recursive, callback);
            }
            else
            {
                DeleteDirectory(mobileAfcHandle, strPath, recursive, callback);
            }
        }

        /// <summary>
        /// When recursive is false, a single remove is attempted. When it is true, the tree walk
        /// runs only for a directory, and its false result for a cancel or failure is dropped, so
        /// the caller cannot see it.
        /// </summary>
        public void DeleteDirectory(nint afcHandle, string strPath, bool recursive, FileDeleteHandler callback)
        {
            if (!recursive)
            {
                DeleteDirectory(afcHandle, strPath);
                return;
            }

            if (IsDirectory(afcHandle, strPath))
            {
                DeleteFolderByAFC(afcHandle, strPath, callback);
            }
        }

        /// <summary>
        /// With blnOperation the Operation* delete runs instead; the same recursive and callback
        /// values are passed on.
        /// </summary>
        public void DeleteDirectory(nint afcHandle, string strPath, bool recursive, FileDeleteHandler callback, bool blnOperation)
        {
            if (blnOperation)
            {
                OperationDeleteDirectory(afcHandle, strPath, recursive, callback);
                return;
            }
            DeleteDirectory(afcHandle, strPath, recursive, callback);
        }

        /// <summary>
        /// Routes like DeleteDirectoryByAFC: with isJailbroken the path gets a leading slash on
        /// defaultAfcHandle, otherwise it goes unchanged to mobileAfcHandle.
        /// </summary>
        public void DeleteFileByAFC(string strPath)
        {
            if (isJailbroken)
            {
                DeleteFile(defaultAfcHandle, "/" + strPath);
            }
            else
            {
                DeleteFile(mobileAfcHandle, strPath);
            }
        }

        public void DeleteFile(string strPath)
        {
            DeleteFile(defaultAfcHandle, strPath);
        }

        /// <summary>
        /// Nothing happens for a missing path. Because Exists is also true for folders, this can
        /// remove a folder path as well.
        /// </summary>
        public void DeleteFile(nint afcHandle, string strPath)
        {
            if (Exists(afcHandle, strPath))
            {
                try
                {
                    nint qPath = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
                    AFC.AFCRemovePath(afcHandle, qPath);
                }
                catch (Exception e)
                {
                    Common.LogException(e.ToString(), "");
                }
            }
        }

        public void DeleteFile(nint afcHandle, string strPath, bool blnOperation)
        {
            if (blnOperation)
            {
                OperationDeleteFile(afcHandle, strPath);
                return;
            }
            DeleteFile(afcHandle, strPath);
        }

        public void CheckFolderByAFC(string strFolder)
        {
            this.CheckFolder(strFolder, this.mobileAfcHandle);
        }

        public void CheckFolder(string strFolder)
        {
            this.CheckFolder(strFolder, this.defaultAfcHandle);
        }

        /// <summary>
        /// If the full path is missing, it is rebuilt from the root one segment at a time, creating
        /// each missing prefix. For example, "Media/Books/x" checks "/Media", then "/Media/Books",
        /// then "/Media/Books/x". Empty segments from doubled slashes are dropped, and the rebuilt
        /// paths always start with "/" even when strFolder does not.
        /// </summary>
        public void CheckFolder(string strFolder, nint hAFC)
        {
            if (!this.Exists(hAFC, strFolder))
            {
                string[] dirs = strFolder.Split(new char[]
                {
                '/'
                }, StringSplitOptions.RemoveEmptyEntries);
                string text = "";
                foreach (string str in dirs)
                {
                    text = text + "/" + str;
                    if (!this.Exists(hAFC, text))
                    {
                        this.CreateDirectory(hAFC, text);
                    }
                }
            }
        }

        /// <summary>
        /// Converts backslashes first, then makes one non-overlapping pass over "//". "a\\b"
        /// becomes "a/b", but a run of three slashes still leaves "//".
        /// </summary>
        public string FormatToMobilePath(string strPath)
        {
            return strPath.Replace("\\", "/").Replace("//", "/");
        }

        /// <summary>
        /// Trailing slashes are trimmed, and '\\' is searched only when no '/' exists. For example,
        /// "/Media/DCIM/" gives "/Media" and "/file" gives "". A path with no separator also gives
        /// an empty string.
        /// </summary>
        public string GetDirectoryName(string strPath)
        {
            strPath = strPath.TrimEnd(new char[]
            {
            '/'
            });
            int startIndex = strPath.LastIndexOf("/");
            if (startIndex < 0)
            {
                startIndex = strPath.LastIndexOf("\\");
            }
            if (startIndex >= 0)
            {
                return strPath.Substring(0, startIndex);
            }
            return string.Empty;
        }

        /// <summary>
        /// "/Media/a.jpg/" gives "a.jpg"; a bare name with no separator gives an empty string
        /// rather than itself.
        /// </summary>
        public string GetFileName(string strPath)
        {
            strPath = strPath.TrimEnd(new char[]
            {
            '/'
            });
            int startIndex = strPath.LastIndexOf("/");
            if (startIndex < 0)
            {
                startIndex = strPath.LastIndexOf("\\");
            }
            if (startIndex >= 0)
            {
                return strPath.Substring(startIndex + 1, strPath.Length - startIndex - 1);
            }
            return string.Empty;
        }

        /// <summary>
        /// Cuts at the last dot only when it is past position 0, so "a.tar.gz" gives "a.tar" and
        /// ".plist" stays ".plist". A path without a separator gives an empty string.
        /// </summary>
        public string GetFileNameWithoutExtension(string strPath)
        {
            string text = string.Empty;
            strPath = strPath.TrimEnd(new char[]
            {
            '/'.ToString().ToCharArray()[0]
            });
            int startIndex = strPath.LastIndexOf("/");
            if (startIndex < 0)
            {
                startIndex = strPath.LastIndexOf("\\");
            }
            if (startIndex >= 0)
            {
                text = strPath.Substring(startIndex + 1, strPath.Length - startIndex - 1);
                int length = text.LastIndexOf(".");
                if (length > 0)
                {
                    text = text.Substring(0, length);
                }
            }
            return text;
        }

        /// <summary>
        /// The extension includes its dot: "a.tar.gz" gives ".gz". A name starting with its only
        /// dot, such as ".plist", or a path without a separator gives an empty string.
        /// </summary>
        public string GetExtension(string strPath)
        {
            string text = string.Empty;
            strPath = strPath.TrimEnd(new char[]
            {
            '/'.ToString().ToCharArray()[0]
            });
            int startIndex = strPath.LastIndexOf("/");
            if (startIndex < 0)
            {
                startIndex = strPath.LastIndexOf("\\");
            }
            if (startIndex >= 0)
            {
                string text2 = strPath.Substring(startIndex + 1, strPath.Length - startIndex - 1);
                int num = text2.LastIndexOf(".");
                if (num > 0)
                {
                    text = text2.Substring(num, text2.Length - num);
                }
            }
            return text;
        }

        /// <summary>
        /// The shorter overloads fill in a null list, a false cancel flag and ErrorType.Unknown,
        /// then call the full form.
        /// </summary>
        public bool CopyToPhoneByAFC(string strPathOnPC, string strPathOnPhone)
        {
            bool flag = false;
            List<string> list = null;
            ErrorType errType = ErrorType.Unknown;
            return this.CopyToPhoneByAFC(strPathOnPC, strPathOnPhone, null, ref list, ref flag, ref errType);
        }

        public bool CopyToPhoneByAFC(string strPathOnPC, string strPathOnPhone, DataTransferEventHandler progressCallback)
        {
            bool flag = false;
            List<string> list = null;
            ErrorType errType = ErrorType.Unknown;
            return this.CopyToPhoneByAFC(strPathOnPC, strPathOnPhone, progressCallback, ref list, ref flag, ref errType);
        }

        public bool CopyToPhoneByAFC(string strPathOnPC, string strPathOnPhone, DataTransferEventHandler progressCallback, ref List<string> succeedListFile)
        {
            bool flag = false;
            ErrorType errType = ErrorType.Unknown;
            return this.CopyToPhoneByAFC(strPathOnPC, strPathOnPhone, progressCallback, ref succeedListFile, ref flag, ref errType);
        }

        public bool CopyToPhoneByAFC(string strPathOnPC, string strPathOnPhone, DataTransferEventHandler progressCallback, ref List<string> succeedListFile, ref bool blnCancel)
        {
            ErrorType errType = ErrorType.Unknown;
            return this.CopyToPhoneByAFC(strPathOnPC, strPathOnPhone, progressCallback, ref succeedListFile, ref blnCancel, ref errType);
        }

        public bool CopyToPhoneByAFC(string strPathOnPC, string strPathOnPhone, DataTransferEventHandler progressCallback, ref bool blnCancel, ref ErrorType errType)
        {
            List<string> list = null;
            return this.CopyToPhoneByAFC(strPathOnPC, strPathOnPhone, progressCallback, ref list, ref blnCancel, ref errType);
        }

        /// <summary>
        /// Tries mobileAfcHandle first. On failure, and only when not cancelled, isJailbroken is set and
        /// errType is not DiskIsFull, it retries. If the "/"-prefixed target exists on defaultAfcHandle,
        /// that target is deleted and mobileAfcHandle is tried again. If that retry also fails, or the
        /// target did not exist, the upload goes through defaultAfcHandle using the prefixed path.
        /// </summary>
        public bool CopyToPhoneByAFC(string strPathOnPC, string strPathOnPhone, DataTransferEventHandler progressCallback, ref List<string> succeedListFile, ref bool blnCancel, ref ErrorType errType)
        {
            // errType is only read here, never assigned, and CopyToPhone does not receive it. The
            // DiskIsFull guard therefore depends entirely on the value the caller passed in.
            bool result = false;
            if (this.CopyToPhone(this.mobileAfcHandle, strPathOnPC, strPathOnPhone, progressCallback, ref succeedListFile, ref blnCancel))
            {
                result = true;
            }
            else if (!blnCancel && this.isJailbroken && errType != ErrorType.DiskIsFull)
            {
                // For example, "Media/x.mp3" becomes "/Media/x.mp3"; this prefixed form is used
                // only with defaultAfcHandle.
                string text = "/" + strPathOnPhone;
                bool flag = false;
                if (this.Exists(this.defaultAfcHandle, text))
                {
                    // Clearing the existing file first lets the second try on mobileAfcHandle write
                    // into a free target.
                    this.DeleteFile(text);
                    flag = true;
                }
                // The second mobileAfcHandle attempt is made only when an existing target was
                // deleted. Otherwise control falls straight to the defaultAfcHandle upload.
                if (flag && this.CopyToPhone(this.mobileAfcHandle, strPathOnPC, strPathOnPhone, progressCallback, ref succeedListFile, ref blnCancel))
                {
                    result = true;
                }
                else if (this.CopyToPhone(this.defaultAfcHandle, strPathOnPC, text, progressCallback, ref succeedListFile, ref blnCancel))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// These overloads use defaultAfcHandle, a null success list and, where not given, no
        /// progress callback.
        /// </summary>
        public bool CopyToPhone(string fileOnPC, string fileOnPhone)
        {
            List<string> list = null;
            return this.CopyToPhone(this.defaultAfcHandle, fileOnPC, fileOnPhone, null, ref list);
        }

        public bool CopyToPhone(string fileOnPC, string fileOnPhone, DataTransferEventHandler progressCallback)
        {
            List<string> list = null;
            return this.CopyToPhone(this.defaultAfcHandle, fileOnPC, fileOnPhone, progressCallback, ref list);
        }

        public bool CopyToPhone(string fileOnPC, string fileOnPhone, DataTransferEventHandler progressCallback, ref List<string> succeedListFile)
        {
            return this.CopyToPhone(this.defaultAfcHandle, fileOnPC, fileOnPhone, progressCallback, ref succeedListFile);
        }

        public bool CopyToPhone(nint afcHandle, string fileOnPC, string fileOnPhone)
        {
            List<string> list = null;
            return this.CopyToPhone(afcHandle, fileOnPC, fileOnPhone, null, ref list);
        }

        public bool CopyToPhone(nint afcHandle, string fileOnPC, string fileOnPhone, DataTransferEventHandler progressCallback)
        {
            List<string> list = null;
            return this.CopyToPhone(afcHandle, fileOnPC, fileOnPhone, progressCallback, ref list);
        }

        /// <summary>
        /// The default handle for the shorter overloads is defaultAfcHandle; the ByAFC forms start with
        /// mobileAfcHandle instead.
        /// </summary>
        public bool CopyToPhone(nint afcHandle, string fileOnPC, string fileOnPhone, DataTransferEventHandler progressCallback, ref List<string> succeedListFile)
        {
            // A local cancel flag is passed, so callers of this form cannot see whether the
            // transfer was cancelled.
            bool flag = false;
            return this.CopyToPhone(afcHandle, fileOnPC, fileOnPhone, progressCallback, ref succeedListFile, ref flag);
        }


    }
}
