/*
 * Uploads iOS app packages to a connected device and installs them, and drives archive restore,
 * upgrade and lookup over a service connection. InstallApplication_handler builds Core Foundation
 * URL and option objects and uploads the package, either by plain AFC copy or by a secure
 * transfer. It then opens a service connection, runs the install call and reports each stage
 * through the event handler. Its finally block closes the connection, deletes the uploaded package
 * and releases the CF objects. The archive methods each open a connection, send a command
 * dictionary, read the reply and close the connection again. The staging helpers work in sequence:
 * they unzip the metadata and the files named in Info.plist, write a staging plist, and copy the
 * results into PublicStaging on the device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using quameVik.CoreFoundation;
using Serilog;

namespace quameVik.Device
{
    /// <summary>
    ///     iPhone设备管理功能分类
    /// </summary>
    public partial class iPhoneDevice
    {
        #region AFC方式

        /// <summary>
        ///     是否安装过刚传输的应用程序。
        /// </summary>
        /// <returns></returns>
        private bool InstallApplication_handler(string ipaPath, InstallApplicationEventHandler eventHandle,
            DataTransferEventHandler dataTransferEventCallback, DataTransferEventHandler backupTransferEventCallback,
            TalkingStatusEventHandler statusCallBack, string optionStr, ref bool isPasscodeProtected)
        {
            // isSucceed is only set true after the install call returns 0. Every early return, and
            // every exception caught before that point, therefore reports failure.
            var isSucceed = false;
            // Each CF handle starts as IntPtr.Zero so the finally block can release only the ones
            // actually created. zNsUrl is not released there because it comes from CFURLGetString,
            // which under the Core Foundation Get rule is not owned by the caller.
            var zPath = IntPtr.Zero;
            var zUrl = IntPtr.Zero;
            var zNsUrl = IntPtr.Zero;
            var retUrl = IntPtr.Zero;
            IntPtr zDic = IntPtr.Zero;
            IntPtr dataTransferEventCallBackPtr = IntPtr.Zero;
            IntPtr statusCallBackptr = IntPtr.Zero;
            GcdHandler c = null;
            GcdHandler c1 = null;
            // internalConnectID stays 0 until CreateConnection fills it in, and the finally block
            // closes a connection only when this value is above 0.
            var internalConnectID = 0;
            var result = 0;
            // remoteIpaPath stays empty unless the local file exists, and the finally block
            // deletes whatever device path it holds on every exit.
            var remoteIpaPath = string.Empty;

            try
            {
                /// 将本地文件复制到手机适当的文件夹中
                if (File.Exists(ipaPath))
                {
                    // When the local file is missing, none of this block runs: the method falls
                    // through to the finally block and returns false without raising any event.
                    // Passing true to the URL call marks the path as a directory.
                    zPath = CoreFoundation.StringToCFString(ipaPath);
                    zUrl = CoreFoundation.CFURLCreateWithFileSystemPath(IntPtr.Zero, zPath,
                        CoreFoundation.CFURLPathStyle, true);
                    // A zero URL means the path could not be turned into a file-system URL. A
                    // path-failure event is raised, and the finally block still releases zPath.
                    if (zUrl == IntPtr.Zero)
                    {
                        eventHandle?.Invoke(this,
                            new InstallApplicationEventArgs(InstallapplicationProgress.InstallFailed,
                                InstallFailureType.InstallFailurePathIllegal, "本地ipa路径非法。"));
                        return false;
                    }

                    // The URL's string form is rebuilt into a second, string-based URL, retUrl.
                    // The install call receives retUrl, while the transfer call receives the
                    // file-system URL zUrl.
                    zNsUrl = CoreFoundation.CFURLGetString(zUrl);
                    retUrl = CoreFoundation.CFURLCreateWithString(IntPtr.Zero, zNsUrl, IntPtr.Zero);

                    // The same options dictionary is passed to both the transfer call and the
                    // install call. Its only entry maps kPackageType to the application type
                    // chosen below.
                    zDic = CoreFoundation.CFDictionaryCreateMutable(IntPtr.Zero, 2,
                        CoreFoundation.kCFTypeDictionaryKeyCallBacks, CoreFoundation.kCFTypeDictionaryValueCallBacks);
                    // Add application type to inferface;
                    var applicationType = "User";
                    // When VersionNumber is 1030 or higher the package type is "Any"; below that
                    // it stays "User".
                    if (VersionNumber >= 1030)
                        applicationType = "Any";
                    CoreFoundation.CFDictionarySetValue(zDic,
                        CoreFoundation.StringToCFString(CoreFoundation.kPackageType),
                        CoreFoundation.StringToCFString(applicationType));

                    // Progress is tracked only when a transfer callback is supplied. The args
                    // record starts with FileSize 100 and TransSize -1 and is stored in
                    // transferProgress under the callback's native function pointer, which the
                    // finally block uses as the key to remove it.
                    if (dataTransferEventCallback != null)
                    {
                        var dataCallBackArgs = new DataTransferEventArgs();
                        dataCallBackArgs.FileSize = 100;
                        dataCallBackArgs.TransSize = -1;
                        dataTransferEventCallBackPtr =
                            Marshal.GetFunctionPointerForDelegate(dataTransferEventCallback);
                        // c wraps EventCallback and is passed with the callback pointer to
                        // SecureTransferPath. Without a transfer callback, c stays null and the
                        // pointer stays zero.
                        c = new GcdHandler(EventCallback);

                        transferProgress[dataTransferEventCallBackPtr] = dataCallBackArgs;
                    }

                    var nowTime = DateTime.Now;
                    // The device-side target is TempPackageRoot plus the package file name; for
                    // example, a local "C:\ipa\demo.ipa" becomes TempPackageRoot + "demo.ipa".
                    remoteIpaPath = Folder.TempPackageRoot + Path.GetFileName(ipaPath);

                    // The loop body runs only once on either route, because its first pass always
                    // ends in a break or a return.
                    while (true)
                    {
                        // A package whose path already starts with TempPackageRoot or
                        // PublicStaging is copied with plain AFC. Its copy result is stored in
                        // result and later overwritten by the install call. Any other path goes
                        // through SecureTransferPath.
                        if (ipaPath.StartsWith(Folder.TempPackageRoot) || ipaPath.StartsWith(Folder.PublicStaging))
                        {
                            // Any leftover file or folder at the target is deleted first, so the
                            // upload writes a fresh copy.
                            DeleteDirectoryByAFC(remoteIpaPath);
                            nowTime = DateTime.Now;
                            result = CopyToPhoneByAFC(ipaPath, remoteIpaPath, dataTransferEventCallback, false);
                            Console.WriteLine("CopyPackgeTime:" + DateTime.Now.Subtract(nowTime).TotalSeconds.ToString());
                            break;
                        }

                        DeleteDirectoryByAFC(remoteIpaPath);
                        nowTime = DateTime.Now;
                        // SecureTransferPath receives the AFC handle, the device handle, the
                        // file-system URL, the options, c and the progress pointer; a return value
                        // of 0 means the upload succeeded.
                        result = win32.SecureTransferPath(mobileAfcHandle, deviceHandle, zUrl, zDic, c, dataTransferEventCallBackPtr);
                        Console.WriteLine("CopyPackgeTimeToValut:" + DateTime.Now.Subtract(nowTime).TotalSeconds.ToString());
                        // A zero result exits this loop on this route. A non-zero result raises an
                        // upload failure event and ends the install.
                        if (result == 0) break;
                        eventHandle?.Invoke(this,
                            new InstallApplicationEventArgs(InstallapplicationProgress.InstallFailed,
                                InstallFailureType.InstallFailureUpload, "文件上传失败。"));
                        return false;
                    }

                    /// 安装应用程序
                    if (!CreateConnection(CoreFoundation.kPropHostAfcConnectionProperty, ref internalConnectID, false))
                    {
                        // No service connection was opened here, so internalConnectID stays 0. The
                        // finally block therefore skips CloseConnection but still deletes the
                        // package that was just uploaded.
                        eventHandle?.Invoke(this,
                            new InstallApplicationEventArgs(InstallapplicationProgress.InstallFailed,
                                InstallFailureType.InstallFailureStartServer, "Apple文件安装：无法建立新连接。"));
                        return false;
                    }

                    // serviceConnections maps the internal id returned by CreateConnection to an
                    // entry whose InternalID is the connection value the install call needs.
                    var connectID = serviceConnections[internalConnectID].InternalID;

                    // Status reporting follows the same pattern as transfer progress. It is wired
                    // up only when a status callback is supplied, and then c1 wraps
                    // EventStatusCallback and is passed with the pointer to
                    // SecureInstallApplication.
                    if (statusCallBack != null)
                    {
                        var sData = new TalkingStatusEventArgs(-1);
                        statusCallBackptr = Marshal.GetFunctionPointerForDelegate(statusCallBack);
                        c1 = new GcdHandler(EventStatusCallback);
                    }

                    // OnInstall is raised only after both the upload and the connection have
                    // succeeded, right before the install call.
                    eventHandle?.Invoke(this,
                        new InstallApplicationEventArgs(InstallapplicationProgress.OnInstall));

                    // SecureInstallApplication uses the native connection id, the string-based URL
                    // and the shared options; its return code alone decides the outcome.
                    result = win32.SecureInstallApplication(connectID, deviceHandle, retUrl, zDic, c1, statusCallBackptr);
                    if (result == 0)
                    {
                        // isSucceed is set between these two calls. A throw from DeleteLocalFile
                        // therefore returns false, while a throw from UploadApplicationStatistics
                        // still returns true.
                        DeleteLocalFile(ipaPath);
                        isSucceed = true;

                        UploadApplicationStatistics(ipaPath, optionStr, eventHandle, backupTransferEventCallback);
                    }
                    else if (eventHandle != null)
                    {
                        // These two specific codes are reported as a signature verification
                        // failure; any other nonzero code is reported as unknown, with the code
                        // included.
                        if (result == -402653126 || result == -402636802)
                        {
                            eventHandle.Invoke(this,
                                new InstallApplicationEventArgs(InstallapplicationProgress.InstallFailed,
                                    InstallFailureType.InstallFailureVerificationFailed, "应用签名校验失败。"));
                        }
                        else
                        {
                            // Formatting an int with {0:X} prints its two's-complement hex form,
                            // so a result of -1 appears as "0xFFFFFFFF".
                            eventHandle.Invoke(this,
                                new InstallApplicationEventArgs(InstallapplicationProgress.InstallFailed,
                                    InstallFailureType.InstallFailureUnknow, string.Format("安装失败：0x{0:X}。", result)));
                        }

                        // This check sits inside the eventHandle branch, so isPasscodeProtected is
                        // set only when an event handler was passed in.
                        if (result == -402620392) isPasscodeProtected = true;
                    }

                    // Reassigning from result ties isSucceed to the install code alone on this
                    // path.
                    isSucceed = (result == 0);
                }
            }
            catch (Exception ex)
            {
                // Exceptions do not leave the method. The last native error is printed, the
                // exception is logged, and the method returns whatever isSucceed held at that
                // point.
                Console.WriteLine("Error:" + API.GetLastError().ToString());
                Common.LogException(ex.ToString(), "Install Failure");
            }
            finally
            {
                // Cleanup runs in this order: close the connection, delete the remote package,
                // drop the progress entry, then release the CF objects in reverse order of
                // creation.
                if (internalConnectID > 0)
                    CloseConnection(ref internalConnectID);

                DeleteDirectoryByAFC(remoteIpaPath);

                // Without a transfer callback, the key is IntPtr.Zero, which was never added, so
                // nothing is removed.
                if (transferProgress.ContainsKey(dataTransferEventCallBackPtr))
                    transferProgress.Remove(dataTransferEventCallBackPtr);

                if (zDic != IntPtr.Zero)
                    CoreFoundation.CFRelease(zDic);

                if (retUrl != IntPtr.Zero)
                    CoreFoundation.CFRelease(retUrl);

                if (zUrl != IntPtr.Zero)
                    CoreFoundation.CFRelease(zUrl);

                if (zPath != IntPtr.Zero)
                    CoreFoundation.CFRelease(zPath);
            }

            return isSucceed;
        }

        /// <summary>
        ///     恢复备档的应用程序。
        /// </summary>
        /// <param name="bundleId">The identifier of archive application.</param>
        /// <returns>Restore archive application results.</returns>
        public bool RestoreArchive(string bundleId)
        {
            // Same as the two-argument overload, with no progress callback.
            return RestoreArchive(bundleId, null);
        }

        /// <summary>
        ///     恢复备档的应用程序。
        /// </summary>
        /// <param name="bundleId">The identifier of archive application.</param>
        /// <param name="statusCallback">Monitor for installation progress.</param>
        /// <returns>Restore archive application results.</returns>
        public bool RestoreArchive(string bundleId, TalkingStatusEventHandler statusCallback)
        {
            // If the connection cannot be created, the method returns false before the try block,
            // so there is no connection to close.
            var isSucceed = false;
            var internalConnectID = 0;
            if (!CreateConnection(CoreFoundation.kPropHostAfcConnectionProperty, ref internalConnectID, false)) return false;

            var errorCode = 0L;
            var errorString = "";
            try
            {
                // The command dictionary carries Command and ApplicationIdentifier.
                // send_archived_msg sends it over the connection and reports status through the
                // callback, and its result is passed through Convert.ToBoolean.
                var strData = new Dictionary<object, object>();
                strData.Add("Command", "RestoreArchivedApplication");
                strData.Add("ApplicationIdentifier", bundleId);

                isSucceed = Convert.ToBoolean(send_archived_msg(internalConnectID, strData, statusCallback,
                    ref errorCode, ref errorString));
            }
            catch (Exception ex)
            {
            }

            // An exception is swallowed and leaves isSucceed false. In both cases the connection
            // opened above is closed here.
            CloseConnection(ref internalConnectID);

            return isSucceed;
        }

        /// <summary>
        ///     升级应用程序。
        /// </summary>
        /// <param name="bundleId">The identifier of application.</param>
        /// <param name="packagePath">Package path.</param>
        /// <param name="StatusCallback">Monitor for installation progress.</param>
        /// <returns>Update application results.</returns>
        public bool UpgradeArchive(string bundleId, string packagePath, TalkingStatusEventHandler StatusCallback)
        {
            var isSucceed = false;
            var internalConnectID = 0;
            // Same pattern as RestoreArchive: open a connection, send a command, close the
            // connection. Failing to connect returns false before anything is sent.
            if (!CreateConnection(CoreFoundation.kPropHostAfcConnectionProperty, ref internalConnectID, false)) return false;

            var errorCode = 0L;
            var errorString = "";
            try
            {
                // UpgradeApplication carries both Path and ApplicationIdentifier. packagePath is
                // sent exactly as passed, with no local check that it exists.
                var strData = new Dictionary<object, object>();
                strData.Add("Command", "UpgradeApplication");
                strData.Add("Path", packagePath);
                strData.Add("ApplicationIdentifier", bundleId);

                isSucceed = Convert.ToBoolean(send_archived_msg(internalConnectID, strData, StatusCallback,
                    ref errorCode, ref errorString));
            }
            catch (Exception ex)
            {
            }

            CloseConnection(ref internalConnectID);

            return isSucceed;
        }

        /// <summary>
        ///     获取应用程序的信息。
        /// </summary>
        /// <returns>The information of applist.</returns>
        public IDictionary<object, object> LookupArchive()
        {
            // appDic stays null when the connection fails, the send fails, the replies end before
            // a complete one arrives, or an exception occurs.
            IDictionary<object, object> appDic = null;
            var internalConnectID = 0;
            if (!CreateConnection(CoreFoundation.kPropHostAfcConnectionProperty, ref internalConnectID, false)) return null;

            try
            {
                var strData = new Dictionary<object, object>();
                strData.Add("Command", "LookupArchives");
                // Replies are read only after the command has been sent successfully on the same
                // connection.
                if (send_message_managed(internalConnectID, strData))
                {
                    IDictionary<object, object> resultData = null;

                    // Replies are read one at a time until one has a Status of "complete" (in any
                    // letter case) or receive_message returns null; earlier replies are read and
                    // dropped. The direct cast means a non-null reply of another type throws, and
                    // the exception is caught, leaving null.
                    do
                    {
                        resultData =
                            (Dictionary<object, object>)receive_message(internalConnectID);
                        if (resultData != null)
                        {
                            if (resultData.ContainsKey("ErrorCode"))
                            {
                                // An ErrorCode entry is read but does not end the loop; only a
                                // complete status or a null reply does.
                                var errorCode = Convert.ToInt32(resultData["ErrorCode"]);
                            }

                            if (resultData.ContainsKey("Status") && resultData["Status"].ToString().ToLower() ==
                                "complete")
                            {
                                // Because of the "as" cast, a LookupResult of any other type
                                // yields null even though the status was complete.
                                appDic = resultData["LookupResult"] as Dictionary<object, object>;
                                break;
                            }
                        }
                    } while (resultData != null);
                }
            }
            catch (Exception ex)
            {
            }

            // Every path that opened a connection reaches this close.
            CloseConnection(ref internalConnectID);
            return appDic;
        }

        /// <summary>
        ///     路径转CFURL对象。
        /// </summary>
        /// <param name="path">Local path string.</param>
        /// <returns>CFURL object.</returns>
        private IntPtr MakeCFURLFromPath(string path)
        {
            // The method returns IntPtr.Zero when the string or either URL cannot be created, or
            // when an exception is caught.
            var url = IntPtr.Zero;
            try
            {
                // Encoding.Unicode produces UTF-16LE, which has the same code units as CF UniChar,
                // so path.Length, counted in UTF-16 units, is the correct character count.
                var bytes = Encoding.Unicode.GetBytes(path);
                // The array is pinned so the garbage collector cannot move it while native code
                // reads it. The finally block frees the pin right after the string call, even if
                // that call throws.
                var pinHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                IntPtr cfString;
                try
                {
                    var floatpin = pinHandle.AddrOfPinnedObject();
                    cfString = CoreFoundation.CFStringCreateWithCharacters(IntPtr.Zero, floatpin, path.Length);
                }
                finally
                {
                    pinHandle.Free();
                }
                if (cfString != IntPtr.Zero)
                {
                    // Passing true marks the path as a directory, so the URL's string form ends
                    // with "/".
                    var temp = CoreFoundation.CFURLCreateWithFileSystemPath(IntPtr.Zero, cfString,
                        CoreFoundation.CFURLPathStyle, true);
                    if (temp != IntPtr.Zero)
                    {
                        var ptr = CoreFoundation.CFURLGetString(temp);
                        var strLength = Convert.ToInt32(CoreFoundation.CFStringGetLength(ptr) - 1);
                        var allocator = CoreFoundation.CFGetAllocator(temp);
                        var zNsPath = CoreFoundation.CFStringCreateWithSubstring(allocator, ptr, 0, strLength);
                        url = CoreFoundation.CFURLCreateWithString(allocator, zNsPath, IntPtr.Zero);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Print(ex.ToString());
            }

            return url;
        }

        /// <summary>
        ///     生成Info安装文件。
        /// </summary>
        /// <param name="pkgInfoList">Array of PackageInfo.</param>
        /// <param name="dSTPath"> The path of write file.</param>
        /// <param name="isEnterPriseApplication">Dose local package enterprise application.</param>
        /// <returns>The path of file.</returns>
        private string MakeStagingInfoPlist(List<PackageInfo> pkgInfoList, string dSTPath,
            bool isEnterPriseApplication)
        {
            // The path is returned even if writing fails after it has been set, so callers check
            // File.Exists rather than whether the string is empty.
            var stagingInfoPath = string.Empty;
            try
            {
                var nsPackageInfoList = new ArrayList();
                foreach (var pkgInfo in pkgInfoList)
                {
                    var nsPackageInfo = new Dictionary<object, object>();
                    // Enterprise entries get type "Any" and no CFBundleVersion; all other entries
                    // get "User" and carry the version.
                    if (isEnterPriseApplication)
                    {
                        nsPackageInfo.Add("CFBundleIdentifier", pkgInfo.Identifier);
                        nsPackageInfo.Add("CFBundleDisplayName", pkgInfo.Name);
                        nsPackageInfo.Add("ApplicationType", "Any");
                    }
                    else
                    {
                        nsPackageInfo.Add("CFBundleIdentifier", pkgInfo.Identifier);
                        nsPackageInfo.Add("CFBundleDisplayName", pkgInfo.Name);
                        nsPackageInfo.Add("ApplicationType", "User");
                        nsPackageInfo.Add("CFBundleVersion", pkgInfo.Version);
                    }

                    nsPackageInfoList.Add(nsPackageInfo);
                }

                // The plist is written as one array, with one dictionary per package in list
                // order, into dSTPath under the Folder.InstalldInfo name.
                stagingInfoPath = Path.Combine(dSTPath, Folder.InstalldInfo);
                CoreFoundation.WritePlist(nsPackageInfoList, stagingInfoPath);
            }
            catch (Exception ex)
            {
                Debug.Print(ex.ToString());
            }

            return stagingInfoPath;
        }

        /// <summary>
        ///     解析SINF文件。
        /// </summary>
        /// <param name="plistPath">Plist path.</param>
        /// <returns>List of info plist name.</returns>
        private List<string> ParserInfoPlistName(string plistPath)
        {
            // The returned list is never null; a missing or unreadable plist simply yields an
            // empty list.
            var nameList = new List<string>();

            // The cast happens outside the try block, so a plist whose root is not this dictionary
            // type throws to the caller.
            var dic = (Dictionary<object, object>)CoreFoundation.ManagedPropertyListFromXMLData(plistPath);
            if (dic != null)
                try
                {
                    // Only the first matching key is used, checked in the order
                    // CFBundleExecutable, SinfPaths, SC_Info. For example, a plist with
                    // CFBundleExecutable "Demo" and also SinfPaths yields just ["Demo"].
                    if (dic.ContainsKey("CFBundleExecutable"))
                    {
                        nameList.Add(dic["CFBundleExecutable"].ToString());
                    }
                    else if (dic.ContainsKey("SinfPaths"))
                    {
                        // SinfPaths must be an object array. Any other type becomes null, the
                        // foreach then throws, and the outer catch returns the list as filled so
                        // far.
                        var sinfArr = dic["SinfPaths"] as object[];
                        foreach (var item in sinfArr) nameList.Add(item.ToString());
                    }
                    else if (dic.ContainsKey("SC_Info"))
                    {
                        // The inner try absorbs a missing or wrongly typed nested dictionary under
                        // SC_Info without printing anything, leaving the list empty.
                        try
                        {
                            var scInfoDic = dic["SC_Info"] as Dictionary<object, object>;
                            if (scInfoDic.ContainsKey("Obfuscation") &&
                                (scInfoDic["Obfuscation"] as Dictionary<object, object>).ContainsKey("SinfPaths"))
                            {
                                var sinfArr = (scInfoDic["Obfuscation"] as Dictionary<object, object>)["SinfPaths"] as object[];
                                foreach (var item in sinfArr) nameList.Add(item.ToString());
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.Print(ex.ToString());
                }

            return nameList;
        }

        /// <summary>
        ///     解压ipa。
        /// </summary>
        /// <param name="packagePath">Path of local package.</param>
        /// <param name="extractPath">Path of unpack.</param>
        /// <param name="eventHandle">Event for unpack.</param>
        /// <returns>The path of all files needed.</returns>
        private List<string> Unzipipa(string packagePath, string extractPath,
            InstallApplicationEventHandler eventHandle)
        {
            // On any failure filePathList is cleared before it is returned, so callers treat an
            // empty list as failure.
            var filePathList = new List<string>();
            var infoPlist = new List<string>();
            var isSuccessful = true;
            var infoFilePath = string.Empty;
            var appRootPath = string.Empty;
            if (eventHandle != null)
                eventHandle.Invoke(this, new InstallApplicationEventArgs(packagePath,
                    InstallapplicationProgress.OnUnzip));

            try
            {
                var files = new List<string>();
                var infos = new List<UnzipInfo>();
                // The first pass extracts only the Info.plist of a .app folder directly under
                // Payload whose name matches \w+, plus iTunesMetadata.plist and iTunesArtwork. A
                // return of zero or less from unzip counts as failure.
                infos.Add(new UnzipInfo("^Payload/\\w+\\.app/Info\\.plist$", false, false, true, true));
                infos.Add(new UnzipInfo("iTunesMetadata.plist", false, false));
                infos.Add(new UnzipInfo("iTunesArtwork", false, false));
                if (Utility.unzip(packagePath, extractPath,
                    infos, files, true, true, true, null) <= 0)
                {
                    if (eventHandle != null)
                        eventHandle.Invoke(this,
                            new InstallApplicationEventArgs(packagePath, InstallapplicationProgress.InstallFailed,
                                InstallFailureType.InstallFailureUnzip, "解压文件失败"));
                    isSuccessful = false;
                }
                else
                {
                    // Directory.GetDirectories throws if the Payload folder is missing, which the
                    // catch below turns into failure. When several .app folders are present, only
                    // the first is used.
                    var appPath = Directory.GetDirectories(Path.Combine(extractPath, "Payload"), "*.app",
                        SearchOption.TopDirectoryOnly);

                    if (appPath == null || appPath.Length == 0)
                    {
                        isSuccessful = false;
                    }
                    else
                    {
                        var appName = Path.GetFileName(appPath[0]);
                        appRootPath = Path.Combine(extractPath, $"Payload{Path.DirectorySeparatorChar}" + appName);
                        infoFilePath = Path.Combine(appRootPath, Folder.InfoPlist);

                        // All three paths are added even though the metadata and artwork files may
                        // not exist; ParseAndTransferIpaByAFC later skips missing files through
                        // File.Exists.
                        filePathList.Add(infoFilePath);
                        filePathList.Add(Path.Combine(extractPath, "iTunesMetadata.plist"));
                        filePathList.Add(Path.Combine(extractPath, "iTunesArtwork"));
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Print(ex.ToString());
                isSuccessful = false;
            }

            if (isSuccessful)
            {
                try
                {
                    // The second pass runs only after the first pass has succeeded and the
                    // extracted Info.plist is present on disk.
                    if (!File.Exists(infoFilePath))
                    {
                        if (eventHandle != null)
                            eventHandle.Invoke(this,
                                new InstallApplicationEventArgs(packagePath, InstallapplicationProgress.InstallFailed,
                                    InstallFailureType.InstallFailureUnzip, "info.plist文件没有找到"));
                        isSuccessful = false;
                    }
                    else
                    {
                        ////解压运行所需文件
                        var files1 = new Dictionary<string, bool>();
                        // Each name from ParserInfoPlistName becomes both a local path under the
                        // app folder and a regex for the second pass. For example, "Demo" yields
                        // appRootPath\Demo and the pattern "^Payload/\w+\.app/Demo". Names are not
                        // escaped, so a "." in a name matches any character, and a duplicate name
                        // makes files1.Add throw, which is caught as failure.
                        var infoFileList = ParserInfoPlistName(infoFilePath);
                        if (infoFileList == null || infoFileList.Count == 0)
                        {
                            if (eventHandle != null)
                                eventHandle.Invoke(this,
                                    new InstallApplicationEventArgs(packagePath, InstallapplicationProgress.InstallFailed,
                                        InstallFailureType.InstallFailureUnzip, "解析 info.plist 文件失败"));
                            isSuccessful = false;
                        }
                        else
                        {
                            foreach (var item in infoFileList)
                            {
                                filePathList.Add(Path.Combine(appRootPath, item));
                                files1.Add("^Payload/\\w+\\.app/" + item, true);
                            }

                            // The second unzip uses the dictionary overload with the patterns
                            // built above; zero or fewer extracted entries counts as failure.
                            if (Utility.unzip(packagePath, extractPath, files1, infoPlist, true, true, true, null) <= 0)
                            {
                                if (eventHandle != null)
                                    eventHandle.Invoke(this,
                                        new InstallApplicationEventArgs(packagePath, InstallapplicationProgress.InstallFailed,
                                            InstallFailureType.InstallFailureUnzip, "解压文件失败"));
                                isSuccessful = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.Print(ex.ToString());
                    isSuccessful = false;
                }
            }

            if (!isSuccessful)
                filePathList.Clear();

            return filePathList;
        }

        /// <summary>
        ///     自动添加iTunesMetadata.plist和iTunesArtwork文件。
        /// </summary>
        /// <param name="pkgInfoList">Array of PackageInfo.</param>
        /// <param name="eventHandle">Event for installing.</param>
        /// <returns>Is succeed.</returns>
        private bool TransferIpaByAFC(List<PackageInfo> pkgInfoList, InstallApplicationEventHandler eventHandle)
        {
            var isSuccessful = true;
            try
            {
                //添加Install Info
                var staginInfofPath = MakeStagingInfoPlist(pkgInfoList, Folder.PublicStaging, false);

                // Success is judged by whether the plist file exists on disk. The same
                // Folder.PublicStaging value serves as the local directory for the written plist
                // and, below, as the device folder.
                if (!File.Exists(staginInfofPath))
                {
                    if (eventHandle != null)
                        foreach (var pkgInfo in pkgInfoList)
                            eventHandle.Invoke(this,
                                new InstallApplicationEventArgs(pkgInfo.PackagePath,
                                    InstallapplicationProgress.InstallFailed, InstallFailureType.InstallFailureUnzip,
                                    "生成临时配置文件失败。"));
                    isSuccessful = false;
                }
                else
                {
                    var remotePath = Folder.PublicStaging;
                    var remoteFilePath = remotePath + Folder.InstalldInfo;

                    // The device folder is created if it is missing before the plist is copied
                    // into it.
                    if (!ExistsByAFC(remotePath))
                        CheckFolderByAFC(remotePath);

                    isSuccessful = CopyToPhoneByAFC(staginInfofPath, remoteFilePath, null);
                    // When the copy fails, one upload-failure event is raised for each package in
                    // the list.
                    if (!isSuccessful && eventHandle != null)
                        foreach (var pkgInfo in pkgInfoList)
                            eventHandle.Invoke(this,
                                new InstallApplicationEventArgs(pkgInfo.PackagePath, InstallapplicationProgress.InstallFailed,
                                    InstallFailureType.InstallFailureUpload, "传输临时配置文件失败"));
                }
            }
            catch (Exception ex)
            {
                Debug.Print(ex.ToString());
                isSuccessful = false;
            }

            return isSuccessful;
        }

        /// <summary>
        ///     传输IPA到手机。
        /// </summary>
        /// <param name="pkgInfo">Path of storage package.</param>
        /// <param name="eventHandle">Event for storage.</param>
        /// <param name="backupEventHandle">Event for backup progress.</param>
        /// <returns>Is succeed.</returns>
        private bool ParseAndTransferIpaByAFC(PackageInfo pkgInfo, InstallApplicationEventHandler eventHandle,
            DataTransferEventHandler backupEventHandle)
        {
            var isSucceed = true;
            // Files go into a device folder per bundle identifier; for example, "com.example.demo"
            // maps to "PublicStaging/com.example.demo". The extract path is Folder.PublicStaging
            // plus the package file name.
            var remotePath = "PublicStaging/" + pkgInfo.Identifier;
            var localFilePairedRemoteFolder = new Dictionary<string, string>();
            var extractPath = Folder.PublicStaging + Path.GetFileName(pkgInfo.PackagePath);

            var filePathList = Unzipipa(pkgInfo.PackagePath, extractPath, eventHandle);
            // Unzipipa returns an empty list on failure and has already raised its own event.
            if (filePathList == null || filePathList.Count == 0)
            {
                isSucceed = false;
            }
            else
            {
                // Every extracted file maps to the same device folder.
                foreach (var item in filePathList)
                    localFilePairedRemoteFolder.Add(item, remotePath);

                try
                {
                    eventHandle?.Invoke(this,
                        new InstallApplicationEventArgs(pkgInfo.PackagePath,
                            InstallapplicationProgress.OnTransfer));

                    if (!ExistsByAFC(remotePath))
                        CheckFolderByAFC(remotePath);

                    var fileName = string.Empty;
                    var remoteFilePath = string.Empty;
                    // Files missing locally are skipped without an event. Each copied file lands
                    // at the folder plus "/" plus its file name, so any subfolders inside the app
                    // are flattened. A failed copy raises an event but the loop keeps copying the
                    // remaining files.
                    foreach (var filePath in localFilePairedRemoteFolder.Keys)
                        if (File.Exists(filePath))
                        {
                            fileName = Path.GetFileName(filePath);
                            remoteFilePath = localFilePairedRemoteFolder[filePath] + "/" + fileName;

                            if (!CopyToPhoneByAFC(filePath, remoteFilePath, null))
                            {
                                eventHandle?.Invoke(this,
                                    new InstallApplicationEventArgs(pkgInfo.PackagePath,
                                        InstallapplicationProgress.InstallFailed,
                                        InstallFailureType.InstallFailureUpload, "传输临时配置文件失败"));
                                isSucceed = false;
                            }
                        }
                }
                catch (Exception ex)
                {
                    // An exception here is only printed and leaves isSucceed unchanged.
                    Debug.Print(ex.ToString());
                }
            }

            return isSucceed;
        }

        /// <summary>
        ///     直接传输IPA文件流到手机中。
        /// </summary>
        /// <param name="pkgInfo">Package info.</param>
        /// <param name="eventHandle">The event for installing.</param>
        /// <returns>Is succeed.</returns>
        private bool ParseAndTransferIpaToFreedeviceByAFC(PackageInfo pkgInfo,
            InstallApplicationEventHandler eventHandle)
        {
            // The outcome is decided only by the existence check at the end, not by the return
            // value of any call above.
            var isSucceed = false;
            try
            {
                eventHandle?.Invoke(this,
                    new InstallApplicationEventArgs(pkgInfo.PackagePath, InstallapplicationProgress.OnTransfer));

                // Progress is reported before and after the transfer with the same identifier and
                // asset type; the two reports differ only in the last argument, 0 then 1.
                ATHostConnectionSendFileProgress(pkgInfo.Identifier, AssetType.Application, 0, 0);

                // zsrc is IntPtr.Zero if the path could not be converted, and it is still passed
                // on to the transfer.
                var zsrc = MakeCFURLFromPath(pkgInfo.PackagePath);

                // The options consist of a single ShadowParentKey set to false, converted to a
                // Core Foundation object.
                var zdic = new Dictionary<object, object>();
                zdic.Add("ShadowParentKey", false);
                var optDict = CoreFoundation.CFTypeFromManagedType(zdic);

                // The delegate's function pointer is passed to native code. GC.KeepAlive below
                // keeps the delegate reachable until TransferPackage has returned, so the pointer
                // stays valid for the whole call.
                var transferDelegate = new TransferCallbackDelegate(TransferCallback);
                var callBack = Marshal.GetFunctionPointerForDelegate(transferDelegate);

                try
                {
                    // The transfer is attempted only when the power assertion succeeds; otherwise
                    // it is skipped, and the existence check decides the result.
                    if (ATHostConnectionSendPowerAssertion(true))
                        win32.TransferPackage(mobileAfcHandle, deviceHandle, zsrc, optDict, callBack, 0);
                }
                catch (Exception ex)
                {
                    Debug.Print(ex.ToString());
                }
                GC.KeepAlive(transferDelegate);

                // Because the inner catch absorbs transfer exceptions, this closing progress
                // report still runs after a failed transfer.
                ATHostConnectionSendFileProgress(pkgInfo.Identifier, AssetType.Application, 0, 1);
            }
            catch (Exception ex)
            {
                Debug.Print(ex.ToString());
            }

            //检查是否传输成功
            isSucceed = false;
            // The result depends on whether TempPackageRoot plus the package file name exists on
            // the device.
            var stagingPath = Folder.TempPackageRoot + Path.GetFileName(pkgInfo.PackagePath);
            if (ExistsByAFC(stagingPath)) isSucceed = true;
            return isSucceed;
        }

        #endregion
    }
}
