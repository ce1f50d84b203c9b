/*
 * Keeps a locked cache of the device's installed apps and their container paths, reads the device
 * clock, and unpacks zip packages file by file onto the device through an AFC handle.
 * InstalledApplications fills installedApps and containerPaths, and GetAppContainerPath and
 * CheckDeviceAppChangeThread read them afterwards. PushFile and PushIconFile share the same route:
 * check for an optional trailer, walk the zip entries, create parent folders once per call through
 * a shared createdDirs list, then stream each file in chunks while reporting throttled progress.
 * icontemp links the pieces for icon upload: it extracts package metadata locally, picks a
 * file-sharing or default AFC handle, pushes the icon entries, and on the default handle runs
 * ChangeMode over SSH. Result codes are 1 for success, 0 for failure, -1 for a failed write check
 * and -2 for cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Threading;


using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Diagnostics;

using ICSharpCode.SharpZipLib.Zip;

using quameVik.CoreFoundation;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
    {
        /// <summary>
        /// 获取应用程序列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType, bool isRefresh)
        {
            // A new dictionary is returned on each call, so callers never hold the cached
            // installedApps instance. On an exception it holds whatever was copied before the
            // failure, possibly nothing.
            Dictionary<string, FileSharingPackageInfo> dictRet = new Dictionary<string, FileSharingPackageInfo>();
            try
            {
                
                // installedAppsLock covers the reload, the containerPaths rebuild and the
                // filtering together, so two callers cannot interleave a Clear with a copy.
                lock (installedAppsLock)
                {
                    // The device is queried only when the cache is null or empty, or when
                    // isRefresh forces it. In every other case the cached list is served.
                    if (((this.installedApps == null) || (this.installedApps.Count == 0)) || isRefresh)
                    {
                        if (this.installedApps != null)
                        {
                            this.installedApps.Clear();
                        }

                        Dictionary<object, object> apps = GetInstalledApps(false, false);

                        // FormatApps replaces the whole cache. Entries for apps that are gone from
                        // the device disappear here rather than being patched out.
                        this.installedApps = FormatApps(apps);

                        if (this.installedApps != null)
                        {
                            // containerPaths is rebuilt from scratch after each reload. Apps with
                            // no ContainerPath get no entry, and GetAppContainerPath then falls
                            // back to a device query for them.
                            this.containerPaths.Clear();

                            foreach (FileSharingPackageInfo item in this.installedApps.Values)
                            {
                                if (!string.IsNullOrEmpty(item.ContainerPath))
                                {
                                    this.containerPaths[item.Identifier] = item.ContainerPath;
                                }
                            }
                        }

                        // Both flags are cleared on every reload, because any detail or metadata
                        // loaded before belonged to the previous list.
                        this.isAppsDetailLoaded = false;
                        this.isAppsMetadataLoaded = false;
                     }
                    

                    if (this.installedApps != null)
                    {
                        // Any copies every app. System and User keep only apps of that exact type,
                        // and any other ApplicationType value returns an empty dictionary.
                        if (appType == ApplicationType.Any)
                        {
                            foreach (KeyValuePair<string, FileSharingPackageInfo> kv in this.installedApps)
                            {
                                dictRet[kv.Key] = kv.Value;
                            }
                        }
                        else if ((appType == ApplicationType.System) || (appType == ApplicationType.User))
                        {
                            foreach (KeyValuePair<string, FileSharingPackageInfo> kv in this.installedApps)
                            {
                                if (kv.Value.ApplicationType == appType)
                                {
                                    dictRet[kv.Key] = kv.Value;
                                }
                            }
                        }
                    }
                 }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "获取应用程序列表");
            }
            
            return dictRet;
        }

        



        /// <summary>
        /// Starts CheckDeviceAppChangeThread on a background thread, but only when the previous
        /// appChangeThread has stopped. Repeated calls during a running check are therefore dropped
        /// rather than queued.
        /// </summary>
        private void CheckDeviceAppChange()
        {                       
            if (!Utility.CheckThreadIsStop(this.appChangeThread))
            {
                return;
            }

            this.appChangeThread = new Thread(new ThreadStart(CheckDeviceAppChangeThread));
            this.appChangeThread.IsBackground = true;
            this.appChangeThread.Start();
            
        }


        /// <summary>
        /// Waits one second, reads the app list from the device again and calls DeleteApp for each
        /// bundle id that is still in installedApps but missing from the fresh list. Newly
        /// installed apps are not merged in here. When no cache exists yet, or the device returns
        /// null, it exits without changes.
        /// </summary>
        public void CheckDeviceAppChangeThread()
        {
            try
            {
                Utility.WaitSeconds(1);

                if (this.installedApps == null)
                {
                    return;
                }

                Dictionary<object, object> apps = GetInstalledApps(false, false);

                if (apps == null)
                {
                    return;
                }

                Dictionary<string, FileSharingPackageInfo> finalApps = FormatApps(apps);

                // Removed ids are gathered first, so the enumeration of installedApps.Keys is
                // finished before any DeleteApp call runs.
                List<string> delAppUUID = new List<string>();
                foreach (string uuid in this.installedApps.Keys)
                {
                    if (!finalApps.ContainsKey(uuid))
                    {
                        delAppUUID.Add(uuid);
                    }
                }

                

                // The ids are deleted in reverse order of collection. For example, with stale ids
                // [a, b, c], DeleteApp is called for c, then b, then a.
                for (var i = delAppUUID.Count - 1; i > -1; i--)
                {
                    DeleteApp(delAppUUID[i]);
                }

                apps.Clear();
                finalApps.Clear();
                delAppUUID.Clear();
                
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "CheckDeviceAppChangeThread");
            }
        }

        /// <summary>
        /// Reads the device clock by creating a fresh folder and taking its birth time.
        /// DateTime.Today acts as the not-yet-read marker: any other stored value is returned at
        /// once without touching the device.
        /// </summary>
        public DateTime PhoneTime
        {
            get
            {
                if (this.phoneTime != DateTime.Today)
                {
                    return this.phoneTime;
                }

                try
                {
                    string timeDirOnPhone = "/PhoneTimeTemp";

                    // Any existing /PhoneTimeTemp, whether file or folder, is removed first. A
                    // reused folder would keep its old birth time instead of the current one.
                    if (ExistsByAFC(timeDirOnPhone))
                    {
                        if (IsDirectoryByAFC(timeDirOnPhone))
                        {
                            DeleteDirectoryByAFC(timeDirOnPhone, true);
                        }
                        else
                        {
                            DeleteFile(timeDirOnPhone);
                        }
                    }

                    if (CreateDirectoryByAFC(timeDirOnPhone))
                    {
                        iPhoneFileInfo fileInfo = null;
                        if (IsDirectoryByAFC(timeDirOnPhone, ref fileInfo))
                        {
                            // phoneTime is set only when the folder was created and its info was
                            // read. Otherwise the earlier value is returned unchanged, so a later
                            // call tries again.
                            this.phoneTime = fileInfo.st_birthtime;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "PhoneTime");
                }

                return this.phoneTime;
            }
        }

        /// <summary>
        /// Creates dirOnPhone and any missing parents, one path component at a time from the root.
        /// createdDirs records each prefix already handled during the current push, so each prefix
        /// costs at most one Exists check per upload. For example, "/Documents/a/b" checks and
        /// creates "/Documents", then "/Documents/a", then "/Documents/a/b".
        /// </summary>
        private void CreateInnerDirectory(string dirOnPhone, nint afc, List<string> createdDirs)
        {
            if (createdDirs.Contains(dirOnPhone))
            {
                return;
            }

            // A folder that already exists is recorded as done, so later entries under it skip
            // even this check.
            if (Exists(afc, dirOnPhone))
            {
                createdDirs.Add(dirOnPhone);
                return;
            }

            string[] dirNames = dirOnPhone.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string currentDir = "";

            foreach (string dirName in dirNames)
            {
                currentDir = currentDir + "/" + dirName;

                if (!createdDirs.Contains(currentDir))
                {
                    // The prefix is recorded before the existence check and the create, so a
                    // failed CreateDirectory is not retried later in the same push.
                    createdDirs.Add(currentDir);

                    if (!Exists(afc, currentDir))
                    {
                        CreateDirectory(afc, currentDir);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts a zip entry name only when it is non-empty and no segment, split on either '/'
        /// or '\', is exactly "..". This keeps every entry under the target folder. For example,
        /// "a/../b" and "a\..\b" are rejected, while "a..b/c" is accepted.
        /// </summary>
        private static bool IsEntryNameWithinTarget(string entryName)
        {
            if (string.IsNullOrEmpty(entryName))
            {
                return false;
            }

            foreach (string part in entryName.Split(new char[] { '/', '\\' }))
            {
                if (part == "..")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 上传文件到手机目录中
        /// </summary>
        /// <param name="packagePath"> 上传的文件路径</param>
        private int PushFile(nint afc, string packagePath, string pathOnPhone, DataTransferEventHandler eventDataTrans, bool isSync = true)
        {
            // resultCode starts at 1 and is lowered only by a failed open (0), a failed write
            // check (-1), a cancel (-2) or an outer exception (0).
            int resultCode = 1;

            DataTransferEventArgs iTranEvent = new DataTransferEventArgs(pathOnPhone, packagePath);

            List<string> createdDirs = new List<string>();
            ZipInputStream zipInput = null;

            try
            {
                var fileStreamPacketPath = File.OpenRead(packagePath);

                zipInput = new ZipInputStream(fileStreamPacketPath);

                var lastTime = DateTime.Now;

                // The buffer is transferBufferSize + 1 bytes, and each zipInput.Read fills at most
                // that many bytes of the current entry.
                var byteArrayBuf = new byte[transferBufferSize + 1];

                var arrayEof = new byte[4];

                // A package may end with a four-byte ASCII marker. Only when the marker reads
                // "aLl*" are the bytes just before it decoded and handed to UpdateParamters.
                fileStreamPacketPath.Seek(-4, SeekOrigin.End);

                fileStreamPacketPath.Read(arrayEof, 0, arrayEof.Length);


                var allS = System.Text.Encoding.ASCII.GetString(arrayEof);



                if (allS == "aLl*")
                {
                    var byteArrayEof = new byte[5];
                    //从文件尾部读取数据
                    fileStreamPacketPath.Seek(-8, SeekOrigin.End);

                    fileStreamPacketPath.Read(byteArrayEof, 0, byteArrayEof.Length);



                    // The Int32 comes from the first four bytes read at eight from the end, so it
                    // is the value directly in front of the marker.
                    var endI = BitConverter.ToInt32(byteArrayEof, 0);

                    zipInput.UpdateParamters(endI, Common.RgbKey);
                }

                // The trailer checks moved the shared file stream to its end. Rewinding lets zip
                // reading start at the first entry.
                fileStreamPacketPath.Seek(0, SeekOrigin.Begin);

                iTranEvent.FileSize = fileStreamPacketPath.Length;
                // Trailing slashes are collapsed to exactly one so entry names can be appended
                // directly. For example, "/Docs//" becomes "/Docs/" and "/Docs" becomes "/Docs/".
                pathOnPhone = pathOnPhone.TrimEnd("/".ToCharArray()) + "/";

                ZipEntry zipEntry;
                do
                {
                    zipEntry = zipInput.GetNextEntry(true);
                    // At the end of the archive, continue jumps to the while test, which sees the
                    // null entry and ends the loop.
                    if (zipEntry == null)
                    {
                        continue;
                    }

                    // A rejected entry is skipped without creating anything, and the loop goes on
                    // to the next entry.
                    if (!IsEntryNameWithinTarget(zipEntry.Name))
                    {
                        continue;
                    }

                    ///文件夹判断
                    string strPathOnPhone = pathOnPhone + zipEntry.Name;

                    iPhoneFile iphoneFile = null;
                    long iOffect = 0;

                    if (zipEntry.IsDirectory)
                    {
                        CreateInnerDirectory(strPathOnPhone, afc, createdDirs);
                    }
                    else if (zipEntry.IsFile)
                    {
                        try
                        {
                            
                            // The first chunk is read before the device file is opened, and
                            // iOffect keeps a running total of bytes read from this entry for the
                            // checks below.
                            var size = zipInput.Read(byteArrayBuf, 0, byteArrayBuf.Length);

                            var originalTime = DateTime.Now;
                            long fileSizePerTimeSpan = 0;

                            var currentSpeed = 0;                            
                            
                            string d = GetDirectoryName(strPathOnPhone);

                            CreateInnerDirectory(d, afc, createdDirs);

                            iOffect = size;

                            iphoneFile = iPhoneFile.OpenWrite(this, afc, strPathOnPhone);

                            // If the device file cannot be opened, the whole package stops. The
                            // code becomes 0 unless a negative code is already set.
                            if (iphoneFile == null)
                            {
                                if (resultCode > -1)
                                {
                                    resultCode = 0;
                                }
                                break;
                            }

                            while (size > 0)
                            {
                                if (eventDataTrans is DataTransferEventHandler)
                                {
                                    // Speed is measured over windows of at least one second,
                                    // adding the full buffer length per chunk. For example, three
                                    // chunks of 65537 bytes over 1.2 seconds give (int)(196611 /
                                    // 1.2) = 163842.
                                    fileSizePerTimeSpan += byteArrayBuf.Length;

                                    double preDMAutoConfCS = DateTime.Now.Subtract(originalTime).TotalSeconds;

                                    if (preDMAutoConfCS >= 1)
                                    {
                                        currentSpeed = (int)((long)fileSizePerTimeSpan / preDMAutoConfCS);
                                        originalTime = DateTime.Now;
                                        fileSizePerTimeSpan = 0;

                                    }

                                    iTranEvent.Speed = currentSpeed;

                                    iTranEvent.LastTransSize = size;

                                    iTranEvent.TransSize = zipInput.Position;

                                    // The handler is called at most once every 500 ms. Speed and
                                    // size fields are still updated on every chunk, so the next
                                    // call carries current values.
                                    if (DateTime.Now.Subtract(lastTime).TotalMilliseconds > 500)
                                    {
                                        lastTime = DateTime.Now;

                                        eventDataTrans(iTranEvent);
                                    }

                                    // The Cancel flag is set by the handler. The partial device
                                    // file is closed and deleted, the code becomes -2, and the
                                    // inner break leaves the chunk loop.
                                    if (iTranEvent.Cancel)
                                    {
                                        iphoneFile.Close();
                                        DeleteFile(afc, strPathOnPhone);
                                        resultCode = -2;
                                        break;
                                    }

                                }

                                iphoneFile.Write(byteArrayBuf, 0, size);

                                // The position check runs only when the running total is an exact
                                // multiple of 104857600. The write counts as failed when the
                                // device file position is 0 or behind the bytes read.
                                if (iOffect % 104857600 == 0)
                                {
                                    if ((iphoneFile.Position == 0) || (iphoneFile.Position < iOffect))
                                    {
                                        resultCode = -1;
                                        throw new Exception("写入文件已失败.");
                                    }
                                }

                                size = zipInput.Read(byteArrayBuf, 0, byteArrayBuf.Length);
                                iOffect += size;
                            }

                            // A cancel also leaves the entry loop, so no further entries are
                            // written.
                            if (iTranEvent.Cancel)
                            {
                                break;
                            }

                            // A file is kept only if the device file position equals the total
                            // bytes read. Otherwise -1 is set and the catch below removes the
                            // file.
                            if (iOffect != iphoneFile.Position)
                            {
                                resultCode = -1;
                                throw new Exception("写入文件已失败.");
                            }

                            iphoneFile.Close();

                            
                        }
                        catch (Exception ex)
                        {


                            Debug.Print(ex.Message + " " + packagePath);

                            Common.Log(ex.Message + " " + packagePath);

                            // Whatever failed, an opened device file is closed and deleted so no
                            // partial file remains. Only the first failing file ends the whole
                            // package.
                            if ((iphoneFile is iPhoneFile))
                            {
                                iphoneFile.Close();
                                DeleteFile(afc, strPathOnPhone);
                            }
                            // A -1 from the write check is kept, and any other failure here
                            // becomes 0.
                            if (resultCode > -1)
                            {
                                resultCode = 0;
                            }
                            break;
                        }


                    }

                    if (eventDataTrans is DataTransferEventHandler)
                    {
                        // Success is false only when resultCode is 0. Any other code, negative
                        // ones included, converts to true.
                        iTranEvent.Success = Convert.ToBoolean(resultCode);
                        iTranEvent.TransSize = zipInput.Position;

                        if (DateTime.Now.Subtract(lastTime).TotalMilliseconds > 500)
                        {
                            lastTime = DateTime.Now;

                            eventDataTrans(iTranEvent);
                        }
                    }

                } while (!(zipEntry == null));
                
            }
            catch (Exception ex)
            {

                Debug.Print(ex.Message + " " + packagePath);

                Common.Log(ex.Message + " " + packagePath);
                // This catch handles failures outside the per-file block, such as opening the
                // package or reading the trailer, and it overrides any earlier code with 0.
                resultCode = 0;
            }
            finally
            {
                if (zipInput is ZipInputStream)
                {
                    zipInput.Close();
                }
            }
            // A final progress event is always sent, without the 500 ms throttle, with TransSize
            // set to the full package size, so listeners can close their progress display.
            if (eventDataTrans is DataTransferEventHandler)
            {
                iTranEvent.Success = Convert.ToBoolean(resultCode);

                iTranEvent.TransSize = iTranEvent.FileSize;

                eventDataTrans(iTranEvent);
            }
            createdDirs.Clear();
            createdDirs = null;

            return resultCode;
        }

        /// <summary>
        /// Pushes through mobileAfcHandle first. On a jailbroken device, any result other than
        /// success (1) or cancel (-2) is retried through defaultAfcHandle with "/Documents" put in
        /// front of pathOnPhone. A cancel is never retried.
        /// </summary>
        private int PushFileByFileSharing(string packagePath, string pathOnPhone, DataTransferEventHandler eventDataTrans, bool isSync = true)
        {
            var resultCode = 0;

            resultCode = PushFile(mobileAfcHandle, packagePath, pathOnPhone, eventDataTrans, isSync);

            if (resultCode != 1 && resultCode != -2 && this.isJailbroken == true)
            {
                resultCode = PushFile(defaultAfcHandle, packagePath, "/Documents" + pathOnPhone, eventDataTrans, isSync);
            }
            return resultCode;
        }

        /// <summary>
        /// Works like PushFile with three differences. Only entries whose lowercased name involves
        /// appicontemp.png are written. "Payload/" is removed from each device path. A failure on
        /// one file removes that file but the remaining entries are still processed.
        /// </summary>
        private int PushIconFile(nint afc, string packagePath, string pathOnPhone, DataTransferEventHandler eventDataTrans, bool isSync = true)
        {
            int resultCode = 1;

            var iTranEvent = new DataTransferEventArgs(pathOnPhone, packagePath);

            var createdDirs = new List<string>();

            ZipInputStream zipInput = null;
            try
            {
                var fileStreamPacketPath = File.OpenRead(packagePath);

                zipInput = new ZipInputStream(fileStreamPacketPath);

                var lastTime = DateTime.Now;

                var byteArrayBuf = new byte[transferBufferSize + 1];

                var arrayEof = new byte[4];

                fileStreamPacketPath.Seek(-4, SeekOrigin.End);

                fileStreamPacketPath.Read(arrayEof, 0, arrayEof.Length);

                
                var allS = System.Text.Encoding.ASCII.GetString(arrayEof);



                if (allS == "aLl*")
                {
                    var byteArrayEof = new byte[5];
                    //从文件尾部读取数据
                    fileStreamPacketPath.Seek(-8, SeekOrigin.End);

                    fileStreamPacketPath.Read(byteArrayEof, 0, byteArrayEof.Length);



                    var endI = BitConverter.ToInt32(byteArrayEof, 0);

                    zipInput.UpdateParamters(endI, Common.RgbKey);
                }

                fileStreamPacketPath.Seek(0, SeekOrigin.Begin);

                iTranEvent.FileSize = fileStreamPacketPath.Length;
                pathOnPhone = pathOnPhone.TrimEnd("/".ToCharArray()) + "/";

                // An entry passes when its lowercased name ends in this file name or uses it as a
                // folder segment. For example, "Payload/Foo.app/AppIconTemp.png" passes and is
                // written to pathOnPhone + "Foo.app/AppIconTemp.png".
                var d = "appicontemp.png";

                ZipEntry zipEntry;
                do
                {
                    zipEntry = zipInput.GetNextEntry(true);
                    if (zipEntry == null)
                    {
                        continue;
                    }

                    if (!IsEntryNameWithinTarget(zipEntry.Name))
                    {
                        continue;
                    }

                    string lower = zipEntry.Name.ToLower();

                    if (!(lower == d || lower.EndsWith(d)
                        || lower.EndsWith("/" + d)
                        || lower.StartsWith(d + "/")
                        || lower.Contains(string.Format("/{0}/", d))))
                    {
                        continue;
                    }



                    ///文件夹判断
                    string strPathOnPhone = pathOnPhone + zipEntry.Name.Replace("Payload/", "");

                    iPhoneFile iphoneFile = null;
                    long iOffect = 0;

                    if (zipEntry.IsDirectory)
                    {
                        this.CreateInnerDirectory(strPathOnPhone, afc, createdDirs);
                    }
                    else if (zipEntry.IsFile)
                    {
                        try
                        {
                            

                            int size = zipInput.Read(byteArrayBuf, 0, byteArrayBuf.Length);

                            var preIconTime = DateTime.Now;
                            long preIconFileSize = 0;

                            int preIconSpeed = 0;

                            string iconDirectoryname = GetDirectoryName(strPathOnPhone);

                            this.CreateInnerDirectory(iconDirectoryname, afc, createdDirs);
                            iOffect = size;

                            iphoneFile = iPhoneFile.OpenWrite(this, afc, strPathOnPhone);

                            // Here a null device file just skips this entry, whereas PushFile
                            // stops the whole package in that case.
                            if (iphoneFile != null)
                            {
                                while (size > 0)
                                {
                                    if (eventDataTrans is DataTransferEventHandler)
                                    {
                                        preIconFileSize += byteArrayBuf.Length;
                                        double preDMAutoConfCS = DateTime.Now.Subtract(preIconTime).TotalSeconds;
                                        if (preDMAutoConfCS >= 1)
                                        {
                                            preIconSpeed = (int)((long)preIconFileSize / preDMAutoConfCS);
                                            preIconTime = DateTime.Now;
                                            preIconFileSize = 0;
                                        }
                                        iTranEvent.Speed = preIconSpeed;
                                        iTranEvent.LastTransSize = size;

                                        iTranEvent.TransSize = zipInput.Position;

                                        if (DateTime.Now.Subtract(lastTime).TotalMilliseconds > 500)
                                        {
                                            lastTime = DateTime.Now;
                                            eventDataTrans(iTranEvent);
                                        }

                                        if (iTranEvent.Cancel)
                                        {
                                            iphoneFile.Close();
                                            this.DeleteFile(afc, strPathOnPhone);
                                            resultCode = -2;
                                            break;
                                        }

                                    }

                                    iphoneFile.Write(byteArrayBuf, 0, size);

                                    if (iOffect % 104857600 == 0)
                                    {
                                        if ((iphoneFile.Position == 0) || (iphoneFile.Position < iOffect))
                                        {
                                            resultCode = -1;
                                            throw new Exception("写入文件已失败.");
                                        }
                                    }

                                    size = zipInput.Read(byteArrayBuf, 0, byteArrayBuf.Length);
                                    iOffect += size;
                                }

                                if (iTranEvent.Cancel)
                                {
                                    break;
                                }

                                if (iOffect != iphoneFile.Position)
                                {
                                    resultCode = -1;
                                    throw new Exception("写入文件已失败.");
                                }
                                iphoneFile.Close();
                            }



                        }
                        catch (Exception ex)
                        {
                            Debug.Print(ex.Message + " " + packagePath);
                            Common.Log(ex.Message + " " + packagePath);
                            if ((iphoneFile is iPhoneFile))
                            {
                                iphoneFile.Close();
                                this.DeleteFile(afc, strPathOnPhone);
                            }
                        }


                    }

                    if (eventDataTrans is DataTransferEventHandler)
                    {
                        iTranEvent.Success = Convert.ToBoolean(resultCode);
                        iTranEvent.TransSize = zipInput.Position;

                        if (DateTime.Now.Subtract(lastTime).TotalMilliseconds > 500)
                        {
                            lastTime = DateTime.Now;

                            eventDataTrans(iTranEvent);
                        }
                    }
                } while (!(zipEntry == null));
            }
            catch (Exception ex)
            {


                Debug.Print(ex.Message + " " + packagePath);


                Common.Log(ex.Message + " " + packagePath);
                resultCode = 0;
            }
            finally
            {
                if (zipInput is ZipInputStream)
                {
                    zipInput.Close();
                }
            }
            if (eventDataTrans is DataTransferEventHandler)
            {
                iTranEvent.Success = Convert.ToBoolean(resultCode);

                iTranEvent.TransSize = iTranEvent.FileSize;

                eventDataTrans(iTranEvent);
            }
            createdDirs.Clear();
            createdDirs = null;

            return resultCode;
        }

        

        /// <summary>
        /// Reads the rest of the current zip entry fully into memory and writes it to pathOnPhone.
        /// When the data parses as a plist dictionary with a "path" key, that key is renamed to
        /// "path.bak" and the XML is rebuilt before writing. Otherwise the original bytes are
        /// written unchanged.
        /// </summary>
        private void PushInfoToPhone(nint afc, ZipInputStream zipInput, string pathOnPhone)
        {
            try
            {
                
                var byteArrayBuf = new byte[1 + transferBufferSize];

                var dataList = new List<byte>();

                var length = zipInput.Read(byteArrayBuf, 0, byteArrayBuf.Length);

                // Each chunk adds only its first length bytes, so the last partial read
                // contributes exactly what was read.
                while (length > 0)
                {
                    for (var i = 0; i <= (length - 1); i++)
                    {
                        dataList.Add(byteArrayBuf[i]);
                    }

                    length = zipInput.Read(byteArrayBuf, 0, byteArrayBuf.Length);
                }

                byte[] d = null;
                var data = dataList.ToArray();
                object obj1 = CoreFoundation.ManagedPropertyListFromXMLData(data);

                if (obj1 is Dictionary<object, object>)
                {
                    Dictionary<object, object> pd = (Dictionary<object, object>)obj1;
                    if (pd.ContainsKey("path"))
                    {
                        // Add throws if "path.bak" already exists. The outer catch then logs the
                        // error and nothing is written to the device.
                        pd.Add("path.bak", pd["path"]);
                        pd.Remove("path");

                        var allC = CoreFoundation.CFTypeFromManagedType(pd);
                        var ret1 = CoreFoundation.CFPropertyListCreateXMLData(CoreFoundation.kCFAllocatorDefault, allC);
                        d = CoreFoundation.ReadCFDataFromIntPtr(ret1);

                        // Both CoreFoundation objects are released once their bytes have been
                        // copied out into d.
                        CoreFoundation.CFRelease(ret1);

                        CoreFoundation.CFRelease(allC);
                    }
                }
                if (d == null)
                    d = dataList.ToArray();

                iPhoneFile iphoneFile = iPhoneFile.OpenWrite(this, afc, pathOnPhone);

                if (iphoneFile != null)
                {
                    // An empty entry still creates or opens the device file, but writes nothing to
                    // it.
                    if (d.Length > 0)
                        iphoneFile.Write(d, 0, d.Length);
                    iphoneFile.Close();
                }

                dataList.Clear();
                dataList = null;


            }
            catch (Exception ex)
            {


                Common.LogException(ex.ToString(), "");
            }
        }

        /// <summary>
        /// Moves artwork files unpacked under iPhoneTmpFolder to the locations given by their
        /// "path" values under tmpFolder, using the iTunesMetadata.plist in iPhoneTmpFolder.
        /// Nothing happens when that plist is missing or has no artworkFiles.
        /// </summary>
        private void fixIconName(string tmpFolder, string iPhoneTmpFolder)
        {
            var wpath = iPhoneTmpFolder + Path.DirectorySeparatorChar + "iTunesMetadata.plist";

            if (!File.Exists(wpath))
            {
                return;
            }

            var dictionary = CoreFoundation.ReadPlist_managed(wpath) as Dictionary<object, object>;

            // When parsing fails, each all-zero date "0000-00-00T00:00:00Z" is rewritten as the
            // 1970 epoch, the file is saved as UTF-8, and it is parsed once more.
            if (dictionary == null)
            {
                var str2 = "";

                using (var streamReader = new StreamReader(wpath))
                {
                    str2 = streamReader.ReadToEnd().Replace("<date>0000-00-00T00:00:00Z</date>", "<date>1970-01-01T00:00:00Z</date>");
                }

                if (str2.Length > 0)
                {
                    using (var streamWriter = new StreamWriter(wpath, false, Encoding.UTF8))
                    {
                        streamWriter.Write(str2);
                    }
                }
                dictionary = (CoreFoundation.ReadPlist_managed(wpath) as Dictionary<object, object>);
            }
            if (dictionary != null && dictionary.ContainsKey("artworkFiles"))
            {
                var str3 = Path.GetFileName(tmpFolder).ToLower();

                var objs = (object[])dictionary["artworkFiles"];

                // A value in artworkFiles that is not a dictionary throws here, outside the
                // per-item try, and ends the method.
                foreach (Dictionary<object, object> dict in objs)
                {
                    try
                    {
                        var dictOnPhone = ((Dictionary<object, object>)dict)["path"].ToString();

                        // An item is moved only when its path contains the folder name of
                        // tmpFolder, compared case-insensitively, and its relativePath is not that
                        // folder name itself.
                        if (dictOnPhone.ToLower().Contains(str3) && ((Dictionary<object, object>)dict)["relativePath"].ToString().ToLower() != str3)
                        {
                            // The substring starts right after the matched folder name, because
                            // IndexOf + 1 + Length - 1 equals IndexOf + Length. For example, with
                            // tmpFolder "C:\t\Foo.app" and path "/x/Foo.app/Icon.png", the target
                            // is "C:\t\Foo.app\Icon.png".
                            var dirOnPhone = tmpFolder + dictOnPhone.Substring(dictOnPhone.ToLower().IndexOf(str3) + 1 + str3.Length - 1).Replace("/", Path.DirectorySeparatorChar.ToString());
                            var path = iPhoneTmpFolder + Path.DirectorySeparatorChar + ((Dictionary<object, object>)dict)["relativePath"].ToString();

                            if (Directory.Exists(path))
                            {
                                Directory.Move(path, dirOnPhone);
                            }
                            else
                            {
                                File.Move(path, dirOnPhone);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed move is only printed, and the remaining artwork items are still
                        // processed.
                        Debug.Print(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the package's icon entries to the app's folder on the device, for .ipa packages
        /// that contain strIconFileName only. The bundle id comes from the metadata plist unpacked
        /// into appDirPath, and that id decides which AFC handle and device path are used.
        /// </summary>
        private void icontemp(string packagePath, string appDirPath, InstallApplicationEventHandler eventInstallApp, DataTransferEventHandler eventDataTrans)
        {
            if (!packagePath.EndsWith(".ipa", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (!quameVik.CoreFoundation.Utility.zipContains(packagePath, this.strIconFileName))
            {
                return;
            }

            var s = Path.Combine(appDirPath, this.strMetadataFileName);

            // An old metadata file is removed first, so the existence check after unzipping only
            // sees a file from this package. Failure to delete is ignored.
            if (File.Exists(s))
            {
                try
                {
                    File.Delete(s);
                }
                catch { }
            }

            var unzipFiles = new List<string>();

            var unzips = new List<UnzipInfo>();

            unzips.Add(new UnzipInfo(this.strIconFileName, true, false, true));

            // A result of zero or less from unzip counts as failure, and eventInstallApp receives
            // InstallFailed with InstallFailureUnzip.
            if (quameVik.CoreFoundation.Utility.unzip(packagePath, appDirPath, unzips, unzipFiles, false, false, true, (UnZipEventHandler)null) <= 0)
            {
                if (eventInstallApp != null)
                {
                    eventInstallApp(this, new InstallApplicationEventArgs(InstallapplicationProgress.InstallFailed, InstallFailureType.InstallFailureUnzip, "解压应用程序包失败"));
                }
                return;
            }

            if (!File.Exists(s))
            {
                return;
            }

            var dictionary = CoreFoundation.ReadPlist_managed(s) as Dictionary<object, object>;

            if (dictionary == null || !dictionary.ContainsKey("softwareVersionBundleId"))
            {
                return;
            }

            var bundleId = dictionary["softwareVersionBundleId"].ToString();

            var fileSharingUserAFCHandle = IntPtr.Zero;

            var afcToPhone = string.Empty;

            // With file sharing on, the app's house-arrest handle is used, with "/" as the target,
            // and the request is retried once after three seconds if the first try returns no
            // handle.
            if (CheckUIFileSharingEnabled(bundleId))
            {
                afcToPhone = "/";

                fileSharingUserAFCHandle = GetAfcByFileSharing(bundleId, HouseArrestType.Internal, true);
                if (fileSharingUserAFCHandle == IntPtr.Zero)
                {
                    Utility.WaitSeconds(3);
                    fileSharingUserAFCHandle = GetAfcByFileSharing(bundleId, HouseArrestType.Internal, true);
                }
            }

            // On a jailbroken device where StartWelmeroFairy succeeds, the default handle and the
            // app's container path are used instead, which replaces any "/" target set above.
            if (fileSharingUserAFCHandle == IntPtr.Zero && this.Jailbreaked && this.StartWelmeroFairy())
            {
                fileSharingUserAFCHandle = this.DefaultAfcHandle;

                afcToPhone = this.GetAppContainerPath(bundleId);
            }

            if (fileSharingUserAFCHandle == IntPtr.Zero)
            {
                Common.LogException("将设备的应用程序拷贝到本机失败");
                return;
            }
            // The push result is not checked. The ownership change below runs only for the default
            // handle, because that path lies outside the app's own sandbox handle.
            PushIconFile(fileSharingUserAFCHandle, packagePath, afcToPhone, eventDataTrans, false);
            if (fileSharingUserAFCHandle == DefaultAfcHandle)
            {
                this.ChangeMode(afcToPhone);
            }
        }

        /// <summary>
        /// 更改设备目录的所有者
        /// </summary>
        /// <param name="strPathOnPhone">设备上的目录</param>
        public void ChangeMode(string strPathOnPhone)
        {
            
            if (!this.Jailbreaked)
            {
                return;
            }
            string format = "chown 501 -R /private/tmp/quameVikCoreiOSService/bundle/{0}";

            // The path is wrapped in single quotes, and each quote inside it becomes '\'' so the
            // shell keeps it as one word. For example, a'b becomes 'a'\''b'. A null path is
            // treated as empty.
            string quotedPath = "'" + (strPathOnPhone ?? string.Empty).Replace("'", "'\\''") + "'";

            this.ShellBySSH("root", string.Format(format, quotedPath));
        }

        /// <summary>
        /// Returns the cached container path for bundleId. If none is cached, it asks the device
        /// and caches a "Path" value when one is found. An empty string is returned and nothing is
        /// cached when the app or its Path is missing, so the next call queries again.
        /// </summary>
        public string GetAppContainerPath(string bundleId)
        {
            var path = string.Empty;

            if (this.containerPaths.ContainsKey(bundleId))
            {
                path = this.containerPaths[bundleId];
            }
            else
            {
                Dictionary<object, object> dictionary = this.GetInstalledApps(false, false, true);

                if (dictionary.ContainsKey((object)bundleId))
                {
                    Dictionary<object, object> dictionary1 = dictionary[(object)bundleId] as Dictionary<object, object>;
                    if (dictionary1.ContainsKey("Path"))
                    {
                        path = dictionary1["Path"].ToString();
                        this.containerPaths[bundleId] = path;
                    }
                }
            }

            return path;
        }


        /// <summary>
        /// Does not install anything itself. It passes the package path and userInstall to
        /// installAppCallBack and returns true only when a callback is set.
        /// </summary>
        public bool InstallApp(string inPackagePath, bool userInstall)
        {
            if (this.installAppCallBack != null)
            {
                this.installAppCallBack(this, new InstallApplicationEventArgs(inPackagePath, userInstall));

                return true;
            }
            return false;
        }
        
    }
}
