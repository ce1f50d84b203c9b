/*
 * Talks to services on a connected device over socket handles, sending dictionary or list messages
 * with send_message_managed and reading one reply per receive_message call. Screenshot,
 * orientation and wallpaper requests go to the screenshot service, and a screenshot reads the
 * orientation afterwards to rotate the image. Per-app file access is opened through the
 * house-arrest service and cached by type and by bundle id under houseArrestLock, so repeated
 * calls reuse one AFC handle. Developer disk images go to the image mounter before a MountImage
 * request. The mobilesync and screenshot services run a version handshake right after connecting,
 * and their long-lived socket fields are zero when closed.
 */
using AppKit;
using Foundation;
using quameVik.CoreFoundation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
    {
        #region Public Method

        /// <summary>
        /// Returns the CK_InterfaceOrientation value from the reply, or -1 when the service can't
        /// be reached, sending fails, or the reply lacks that key. It reuses springBoardSocket when
        /// that handle is positive; otherwise it opens a temporary screenshot-service connection
        /// and closes it before returning.
        /// </summary>
        public int GetInterfaceOrientation()
        {
            int result = -1;
            // Set only when this call opened its own connection, so the shared springBoardSocket
            // is not disconnected here.
            bool tempConnect = false;

            // A handle of zero or below is treated as not connected.
            int tempHandle = springBoardSocket;
            if (tempHandle <= 0)
            {
                if (ConnectService(Const.Service_MobileScreenshot, ref tempHandle, false))
                {
                    tempConnect = true;
                }
                else
                {
                    return result;
                }
            }

            Dictionary<object, object> dctMessage = new Dictionary<object, object>();
            dctMessage.Add(Const.MessageName, Const.Service_MobileScreenshotGet_Interface_Orientation);
            if (send_message_managed(tempHandle, dctMessage))
            {
                Dictionary<object, object> dctResult = (Dictionary<object, object>)receive_message(tempHandle);
                if (dctResult != null && dctResult.ContainsKey(Const.CK_InterfaceOrientation))
                {
                    // Convert.ToInt32 accepts whichever boxed integer type the reply holds.
                    result = System.Convert.ToInt32(dctResult[Const.CK_InterfaceOrientation]);
                }
            }

            if (tempConnect)
            {
                DisConnectHandle(ref tempHandle);
            }

            return result;
        }

        /// <summary>
        /// Follows the same connection pattern as GetInterfaceOrientation. It returns null when the
        /// service can't be reached, the send fails, or the reply has no data key; otherwise it
        /// returns an NSImage built from the raw bytes in the reply.
        /// </summary>
        public NSImage GetHomeScreenWallpaper()
        {
            NSImage tempImg = null;
            bool tempConnect = false;

            int tempHandle = springBoardSocket;
            if (tempHandle <= 0)
            {
                if (ConnectService(Const.Service_MobileScreenshot, ref tempHandle, false))
                {
                    tempConnect = true;
                }
                else
                {
                    return tempImg;
                }
            }

            Dictionary<object, object> dctMessage = new Dictionary<object, object>();
            dctMessage.Add(Const.MessageName, Const.Service_MobileScreenshotGet_Home_Screen_Wallpaper);
            if (send_message_managed(tempHandle, dctMessage))
            {
                IDictionary<object, object> tempResult = (Dictionary<object, object>)receive_message(tempHandle);
                if (tempResult != null && tempResult.ContainsKey(Const.Service_MobileScreenshot_DataKey))
                {
                    byte[] bytWallpaper = (byte[])tempResult[Const.Service_MobileScreenshot_DataKey];
                    // The autorelease pool releases temporary Objective-C objects created during
                    // the conversion when the block ends.
                    using (new NSAutoreleasePool())
                    {
                        NSData tempData = NSData.FromArray(bytWallpaper);
                        if (tempData != null)
                        {
                            tempImg = new NSImage(tempData);
                            tempData.Dispose();
                            tempData = null;
                        }
                    }
                }
            }

            if (tempConnect)
            {
                DisConnectHandle(ref tempHandle);
            }

            return tempImg;
        }

        /// <summary>
        /// Installs through a sync session: it writes the options to Application.plist in a staging
        /// folder, starts an application sync, uploads the plist, then finishes the sync. Each step
        /// runs only if the previous one succeeded, so a failure stops before the later steps.
        /// Exceptions are logged and give false.
        /// </summary>
        private bool InstallApplicationByATC(object dctOptions)
        {
            bool blnResult = true;
            try
            {
                // The staging folder is named after the last path segment of Identifier, so each
                // Identifier gets its own folder under PublicStaging.
                string strPath = Path.Combine(Folder.PublicStaging, Path.GetFileName(Identifier));
                Folder.CheckFolder(strPath);

                string localPath = Path.Combine(strPath, "Application.plist");
                CoreFoundation.WritePlist(dctOptions, localPath);
                // Checking that the file exists catches a WritePlist that produced nothing, before
                // any device traffic starts.
                if (!File.Exists(localPath))
                {
                    blnResult = false;
                    return blnResult;
                }

                // The application sync session is started before the plist is uploaded.
                blnResult = ATHostSendSyncRequest(ATHostSyncType.Application);
                if (!blnResult)
                {
                    blnResult = false;
                    return blnResult;
                }

                blnResult = UploadApplication(localPath);
                if (!blnResult)
                {
                    blnResult = false;
                    return blnResult;
                }

                // Reached only after the upload succeeded.
                blnResult = ATHostSendSyncFinished(false, ATHostSyncType.Application);
                if (!blnResult)
                {
                    blnResult = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Common.LogException(ex.ToString(), "Install");

                blnResult = false;
            }
            return blnResult;
        }

        /// <summary>
        /// Copies the local plist to Application.plist under the iTunes path on the device over
        /// AFC, creating that folder first. Any exception is logged and reported as false.
        /// </summary>
        private bool UploadApplication(string localFile)
        {
            bool blnResult = true;
            try
            {
                string remotePath = Const.Service_iTunes_Path;
                string remoteFile = remotePath + "/Application.plist";
                CheckFolderByAFC(remotePath);
                blnResult = CopyToPhoneByAFC(localFile, remoteFile, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Common.LogException(ex.ToString(), "UploadApplication");
                blnResult = false;
            }
            return blnResult;
        }

        /// <summary>
        /// Opens a fresh house-arrest connection, asks it to vend either the whole container or
        /// only Documents for bundleId, and opens an AFC connection on that socket once the replies
        /// report complete. Both handles are closed at the start of each attempt, so the caller's
        /// old handles are replaced. After a lookup-failure error the vend mode is flipped and one
        /// more attempt is made. blnRetried caps this at a single retry.
        /// </summary>
        private void ConnectVendContainer(string bundleId, ref int socketHandle, ref nint afcHandle)
        {
            bool blnSucceed = false;
            bool blnRetried = false;
            try
            {
                bool isDeveloper = CheckIsDeveloperApp(bundleId);
                while (true)
                {
                    // Closing both handles first lets a retry, or a forced refresh from
                    // GetAfcByFileSharing, start on a clean connection.
                    CloseAFCConnection(ref afcHandle, false);
                    DisConnectHandle(ref socketHandle);
                    if (!ConnectService(Const.Service_HouseArrest, ref socketHandle, false))
                    {
                        return;
                    }

                    Dictionary<object, object> dctVend = new Dictionary<object, object>();
                    // true selects HouseArrest_VendContainer, false selects
                    // HouseArrest_VendDocuments, and the choice starts from CheckIsDeveloperApp.
                    dctVend.Add(Const.MessageName, isDeveloper ? Const.HouseArrest_VendContainer : Const.HouseArrest_VendDocuments);
                    dctVend.Add(Const.Key_Identifier, bundleId);
                    // A failed send breaks out with blnSucceed false, so no AFC connection is
                    // opened.
                    if (!send_message_managed(socketHandle, dctVend))
                    {
                        break;
                    }

                    IDictionary<object, object> dctResult = null;
                    bool blnSwitchMode = false;
                    // Keeps reading replies until receive_message returns null or a complete
                    // status arrives. An error reply does not end the loop by itself.
                    do
                    {
                        dctResult = (Dictionary<object, object>)receive_message(socketHandle);
                        if (dctResult != null)
                        {
                            if (dctResult.ContainsKey(Const.MessageStatus))
                            {
                                // The status is lower-cased before it is compared with
                                // Status_Complete.
                                if (dctResult[Const.MessageStatus].ToString().ToLower() == Const.Status_Complete)
                                {
                                    blnSucceed = true;
                                    break;
                                }
                            }
                            else if (dctResult.ContainsKey(Const.MessageError))
                            {
                                // The vend mode is switched only when versionNumber is 1000 or higher
                                // and the error is the lookup failure; any other error just fails.
                                if (versionNumber >= 1000 && dctResult[Const.MessageError].ToString() == Const.Error_InstallationLookupFailed)
                                {
                                    isDeveloper = !isDeveloper;
                                    blnSwitchMode = true;
                                }
                                blnSucceed = false;
                            }
                        }
                    } while (dctResult != null);

                    // Stops after the second attempt, or after the first when no mode switch was
                    // flagged. Example: on versionNumber 1000 the first attempt gets the lookup
                    // error, isDeveloper flips, blnRetried becomes true and the loop reconnects.
                    // Whatever the second attempt returns, the loop then breaks.
                    if (blnRetried || !blnSwitchMode)
                    {
                        break;
                    }
                    blnRetried = true;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "ConnectVendContainer");
                blnSucceed = false;
            }

            // The AFC connection is opened only after a complete status. An exception anywhere
            // above also leaves it unopened.
            if (blnSucceed)
            {
                afcHandle = OpenAFCConnection(socketHandle, false);
            }
        }

        /// <summary>
        /// Acts only when the cached entry for this type currently belongs to bundleId and has a
        /// non-zero AFC handle. It then closes both handles through their ref fields and removes
        /// the bundle from houseArrestServicesByApp. The entry itself stays in houseArrestServices
        /// for later reuse by that type.
        /// </summary>
        public void CloseAfcByFileSharing(string bundleId, HouseArrestType type)
        {
            if (!houseArrestServices.ContainsKey(type))
            {
                return;
            }

            FileSharingPackageAfcInfo fileSharingPackageAfcInfo = houseArrestServices[type];
            if (fileSharingPackageAfcInfo.BundleId == bundleId
                && fileSharingPackageAfcInfo.AfcHandle != IntPtr.Zero)
            {
                CloseAFCConnection(ref fileSharingPackageAfcInfo.AfcHandle, false);
                DisConnectHandle(ref fileSharingPackageAfcInfo.SocketHandle);
                if (houseArrestServicesByApp.ContainsKey(fileSharingPackageAfcInfo.BundleId))
                {
                    houseArrestServicesByApp.Remove(fileSharingPackageAfcInfo.BundleId);
                }
            }
        }

        /// <summary>
        /// Uses HouseArrestType.None and no forced refresh.
        /// </summary>
        public nint GetAfcByFileSharing(string bundleId)
        {
            return this.GetAfcByFileSharing(bundleId, HouseArrestType.None, false);
        }

        public nint GetAfcByFileSharing(string bundleId, HouseArrestType type)
        {
            return this.GetAfcByFileSharing(bundleId, type, false);
        }

        /// <summary>
        /// Returns an AFC handle into bundleId's container and reuses cached connections.
        /// houseArrestServicesByApp maps a bundle id to an entry that had an open handle.
        /// houseArrestServices holds one entry per type, which is pointed at a new bundle when a
        /// different one is requested. Returns IntPtr.Zero when CheckIsSync is true, because
        /// nothing is looked up then; otherwise it returns the entry's handle, which is zero when
        /// connecting failed.
        /// </summary>
        public nint GetAfcByFileSharing(string bundleId, HouseArrestType type, bool blnRefresh)
        {
            FileSharingPackageAfcInfo fileSharingPackageAfcInfo = null;
            if (!CheckIsSync())
            {
                lock (houseArrestLock)
                {
                    // If the bundle is already cached under a different type, its handle is
                    // returned at once and the entry for the requested type is left alone. The
                    // same type falls through to the per-type check below.
                    if (houseArrestServicesByApp.ContainsKey(bundleId))
                    {
                        fileSharingPackageAfcInfo = houseArrestServicesByApp[bundleId];
                        if (fileSharingPackageAfcInfo.HouseArrestType != type)
                        {
                            return fileSharingPackageAfcInfo.AfcHandle;
                        }
                    }
                    if (houseArrestServices.ContainsKey(type))
                    {
                        fileSharingPackageAfcInfo = houseArrestServices[type];
                        // Reconnects when the type's entry points at another bundle, has no AFC
                        // handle, or a refresh is forced. Example: the entry holds app A and the
                        // caller asks for B, so the entry is relabelled B and ConnectVendContainer
                        // closes A's handles before opening B's.
                        if (fileSharingPackageAfcInfo.BundleId != bundleId
                            || fileSharingPackageAfcInfo.AfcHandle == IntPtr.Zero
                            || blnRefresh)
                        {
                            fileSharingPackageAfcInfo.BundleId = bundleId;
                            ConnectVendContainer(bundleId, ref fileSharingPackageAfcInfo.SocketHandle, ref fileSharingPackageAfcInfo.AfcHandle);
                        }
                    }
                    else
                    {
                        fileSharingPackageAfcInfo = new FileSharingPackageAfcInfo();
                        fileSharingPackageAfcInfo.BundleId = bundleId;
                        fileSharingPackageAfcInfo.HouseArrestType = type;

                        // Stored before connecting, so a failed connect still leaves the entry
                        // cached. The next call retries through the check above while its handle
                        // is IntPtr.Zero.
                        houseArrestServices[type] = fileSharingPackageAfcInfo;

                        ConnectVendContainer(bundleId, ref fileSharingPackageAfcInfo.SocketHandle, ref fileSharingPackageAfcInfo.AfcHandle);
                    }

                    // Only entries with an open AFC handle are indexed by bundle id, so a failed
                    // connection is not added to the bundle index.
                    if (fileSharingPackageAfcInfo != null
                        && fileSharingPackageAfcInfo.AfcHandle != IntPtr.Zero)
                    {
                        houseArrestServicesByApp[bundleId] = fileSharingPackageAfcInfo;
                    }
                }
            }

            if (fileSharingPackageAfcInfo == null)
            {
                return IntPtr.Zero;
            }
            return fileSharingPackageAfcInfo.AfcHandle;
        }

        /// <summary>
        /// Convenience overload that discards the file-sharing flag.
        /// </summary>
        public bool CheckIsDeveloperApp(string bundleId)
        {
            bool isUIFileSharingEnabled = false;
            return this.CheckIsDeveloperApp(bundleId, ref isUIFileSharingEnabled);
        }

        /// <summary>
        /// 判断应用是不是个人开发软件
        /// </summary>
        /// <param name="bundleId"></param>
        /// <returns></returns>
        public bool CheckIsDeveloperApp(string bundleId, ref bool isUIFileSharingEnabled)
        {
            // Below VersionNumber 830, every app counts as a developer app. From 830 on, the
            // answer depends on the app's CrackedInfo among the user apps. Personal, Experience
            // and Extreme give true, Enterprise gives true only below 1000, and anything else
            // gives false. An app that isn't found also gives false. isUIFileSharingEnabled is set
            // only when the app is found; otherwise it keeps the caller's value.
            bool result = false;
            if (VersionNumber < 830)
            {
                result = true;
            }
            else
            {
                Dictionary<string, FileSharingPackageInfo> allApp = this.InstalledApplications(ApplicationType.User, false);
                if (allApp != null && allApp.ContainsKey(bundleId))
                {
                    FileSharingPackageInfo sharingPackageInfo = installedApps[bundleId];
                    if (sharingPackageInfo.CrackedInfo == CrakedInfo.Personal
                        || sharingPackageInfo.CrackedInfo == CrakedInfo.Experience
                        || sharingPackageInfo.CrackedInfo == CrakedInfo.Extreme)
                    {
                        result = true;
                    }
                    else if (sharingPackageInfo.CrackedInfo == CrakedInfo.Enterprise
                        && VersionNumber < 1000)
                    {
                        result = true;
                    }
                    if (sharingPackageInfo != null)
                    {
                        isUIFileSharingEnabled = sharingPackageInfo.UIFileSharingEnabled;
                    }
                }
            }

            return result;
        }

        public string FormatFileSharingPath(string strPath)
        {
            return FormatFileSharingPath(strPath, string.Empty);
        }

        public string FormatFileSharingPath(string strPath, string bundleId)
        {
            return FormatFileSharingPath(strPath, bundleId, false);
        }

        /// <summary>
        /// Turns a path into the path used inside an app container. Const.PackageId_Copy maps to
        /// root. A path of "/", or one without a leading slash, maps to "/" for developer apps and
        /// to "/Documents" otherwise. Other absolute paths pass through unchanged. With
        /// blnIsDocument, "/Documents" is appended when it is absent. Example: "/Photos" with
        /// blnIsDocument true gives "/Photos/Documents".
        /// </summary>
        public string FormatFileSharingPath(string strPath, string bundleId, bool blnIsDocument)
        {
            // Checked first so that PackageId_Copy never reaches the developer lookup.
            if (!string.IsNullOrEmpty(bundleId) && bundleId == Const.PackageId_Copy)
            {
                return "/";
            }

            string strResult = string.Empty;
            // A null id becomes empty so the developer lookup gets a non-null key.
            if (bundleId == null)
            {
                bundleId = string.Empty;
            }

            // From VersionNumber 830 on, an empty id finds no app and gives a non-developer
            // result, so "/" maps to "/Documents".
            bool isDeveloper = CheckIsDeveloperApp(bundleId);
            if (strPath == "/" || !strPath.StartsWith("/"))
            {
                if (!strPath.StartsWith("/"))
                {
                    bundleId = strPath;
                }
                if (isDeveloper)
                {
                    strResult = "/";
                }
                else
                {
                    strResult = "/Documents";
                }
            }
            else
            {
                strResult = strPath;
            }

            // Contains matches "/Documents" anywhere in the path, so "/Documents/Inbox" is left
            // unchanged.
            if (blnIsDocument && !strResult.Contains("/Documents"))
            {
                // Avoids a double slash, so "/" becomes "/Documents".
                if (strResult.EndsWith("/"))
                {
                    strResult = strResult + "Documents";
                }
                else
                {
                    strResult = strResult + "/Documents";
                }
            }
            return strResult;
        }

        #endregion

        #region Screenshot

        /// <summary>
        /// 开启屏幕截图服务
        /// </summary>
        /// <returns></returns>
        public bool StartScreenshot()
        {
            // Returns at once when the socket is already open, so repeated calls reuse one
            // connection until CloseScreenshot resets the field to zero.
            if (screenshotSocket > 0)
            {
                return true;
            }

            bool result = ConnectService(Const.Service_MobileScreenshot, ref screenshotSocket, false);
            if (result)
            {
                // Reads and discards one incoming message before the version exchange, which uses
                // version 100 here. The exchange's reply is not checked, so result reflects only
                // the connect.
                receive_message(screenshotSocket);
                SetMobileSyncVersion(screenshotSocket, 100);
            }

            return result;
        }

        /// <summary>
        /// 关闭屏幕截图服务
        /// </summary>
        /// <returns></returns>
        public bool CloseScreenshot()
        {
            // Sends the stop request before disconnecting. screenshotSocket is zeroed in every
            // case, so the next StartScreenshot reconnects.
            if (screenshotSocket > 0)
            {
                StopService(screenshotSocket, Const.Service_MobileScreenshot);
                DisConnectHandle(ref screenshotSocket);
            }
            screenshotSocket = 0;
            return true;
        }

        /// <summary>
        /// 获取屏幕截图
        /// </summary>
        /// <returns></returns>
        public NSImage GetScreenshotImage()
        {
            // Requests one screenshot over the shared screenshot socket and returns it as an
            // NSImage, or null on any failure. screenshotLock keeps concurrent callers from
            // interleaving a request and its reply on that one socket, and the connection is left
            // open for the next call. The reply must be an array whose second element is a
            // dictionary holding non-empty image bytes.
            NSImage tempWallpaperImage = null;
            lock (screenshotLock)
            {
                if (StartScreenshot())
                {
                    Dictionary<object, object> dctScreenshot = new Dictionary<object, object>();
                    dctScreenshot.Add(Const.Service_SubEvent, Const.Service_MobileScreenshot_Event_Name);
                    // The request is a list: the event name first, then a dictionary naming the
                    // sub-event.
                    List<object> lstMessage = new List<object>();
                    lstMessage.Add(Const.Service_RequestScreenshot_Event);
                    lstMessage.Add(dctScreenshot);
                    if (send_message_managed(screenshotSocket, lstMessage))
                    {
                        object tairObjResult = receive_message(screenshotSocket);
                        try
                        {
                            if (tairObjResult != null && tairObjResult is Array)
                            {
                                Array arrObjMessage = tairObjResult as Array;
                                // At least two elements are needed because the data dictionary
                                // sits at index 1.
                                if (arrObjMessage.Length < 2)
                                {
                                    return tempWallpaperImage;
                                }
                                object tempObjData = arrObjMessage.GetValue(1);
                                if (tempObjData != null && tempObjData is Dictionary<object, object>)
                                {
                                    Dictionary<object, object> tempDctResult = tempObjData as Dictionary<object, object>;
                                    if (!(tempDctResult.ContainsKey(Const.Service_MobileScreenshot_DataKey)))
                                    {
                                        return tempWallpaperImage;
                                    }
                                    object tempObjImage = tempDctResult[Const.Service_MobileScreenshot_DataKey];
                                    if (tempObjImage == null || !(tempObjImage is byte[]))
                                    {
                                        Console.WriteLine("Screenshot Image data is nil!");
                                        return tempWallpaperImage;
                                    }
                                    byte[] bytWallpaper = (byte[])tempObjImage;
                                    if (bytWallpaper == null || bytWallpaper.Length == 0)
                                    {
                                        return tempWallpaperImage;
                                    }
                                    using (new NSAutoreleasePool())
                                    {
                                        NSData tempData = NSData.FromArray(bytWallpaper);
                                        if (tempData != null)
                                        {
                                            tempWallpaperImage = new NSImage(tempData);
                                            tempData.Dispose();
                                            tempData = null;
                                        }
                                    }
                                    bytWallpaper = null;
                                    // Rotation runs after the pool block and may open its own
                                    // connection to read the orientation.
                                    tempWallpaperImage = DealScreenshotImage(tempWallpaperImage);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Common.LogException(ex.ToString(), "GetScreenshotImage");
                        }
                    }
                }
            }
            return tempWallpaperImage;
        }

        private NSImage DealScreenshotImage(NSImage tempWallpaperImage)
        {
            // Rotates only when VersionNumber is 900 or higher. Each listed case turns by the
            // angle that completes the named orientation to 360 degrees; for example,
            // Horizontal_90 uses Rotate270. Orientations not listed leave the image unchanged.
            if (tempWallpaperImage != null && VersionNumber >= 900)
            {
                // The orientation request uses springBoardSocket or a temporary screenshot
                // connection, not screenshotSocket.
                switch ((iOrientation)GetInterfaceOrientation())
                {
                    case iOrientation.Horizontal_90:
                        tempWallpaperImage = tempWallpaperImage.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                        break;
                    case iOrientation.Vertical_180:
                        tempWallpaperImage = tempWallpaperImage.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                        break;
                    case iOrientation.Horizontal_270:
                        tempWallpaperImage = tempWallpaperImage.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                        break;
                }
            }
            return tempWallpaperImage;
        }

        #endregion

        #region ImageMounter

        /// <summary>
        /// 打开镜像加载服务
        /// </summary>
        /// <returns></returns>
        internal bool StartMobileImageMounter()
        {
            // Reuses imageMounterSocket when it is positive; otherwise it connects and stores the
            // new handle in that field.
            if (imageMounterSocket > 0)
            {
                return true;
            }
            return ConnectService(Const.Service_MobileImageMounter, ref imageMounterSocket, false);
        }

        /// <summary>
        /// 关闭镜像加载服务
        /// </summary>
        /// <returns></returns>
        internal bool CloseMobileImageMounter()
        {
            // Sends the hangup command and disconnects without reading a reply. The field is reset
            // to zero in every case.
            if (imageMounterSocket > 0)
            {
                Dictionary<object, object> dctHangup = new Dictionary<object, object>();
                dctHangup.Add(Const.MessageName, Const.Command_Hangup);
                send_message_managed(imageMounterSocket, dctHangup);
                DisConnectHandle(ref imageMounterSocket);
            }
            imageMounterSocket = 0;
            return true;
        }

        /// <summary>
        /// Streams a disk image directly over the image mounter socket. A ReceiveImage request
        /// announces the size and type, and a ReceiveBytesAck status allows the upload. The raw
        /// bytes follow in 32 KB chunks, and a final Complete status makes the result true. Returns
        /// false when the file is missing, a reply doesn't match, or a chunk is written short.
        /// </summary>
        private bool SendAFCFile(string strFilePath, byte[] bytSignature)
        {
            if (File.Exists(strFilePath))
            {
                bool blnResult = false;
                object objResult = null;
                FileInfo fileInfo = new FileInfo(strFilePath);
                Dictionary<object, object> dctReceiveImage = new Dictionary<object, object>();
                dctReceiveImage.Add(Const.MessageName, "ReceiveImage");
                // ImageSize is the file length as a long, which tells the service how many raw
                // bytes follow.
                dctReceiveImage.Add("ImageSize", fileInfo.Length);
                dctReceiveImage.Add("ImageType", "Developer");
                // The signature is included in ReceiveImage only when versionNumber is 800 or higher.
                // MountImage always sends it.
                if (versionNumber >= 800)
                {
                    dctReceiveImage.Add("ImageSignature", bytSignature);
                }

                if (send_message_managed(imageMounterSocket, dctReceiveImage))
                {
                    objResult = receive_message(imageMounterSocket);
                    try
                    {
                        Dictionary<object, object> dctResult = (Dictionary<object, object>)objResult;
                        // Only this status starts the transfer. A null or non-dictionary reply
                        // throws inside the try and is logged, which leaves blnResult false.
                        if (dctResult.ContainsKey(Const.MessageStatus) && dctResult[Const.MessageStatus].ToString() == "ReceiveBytesAck")
                        {
                            blnResult = true;
                        }
                        // The reply is logged in plist form whether or not it acknowledged the
                        // request.
                        Common.LogException(CoreFoundation.CreatePlistString(dctResult));
                    }
                    catch (Exception ex)
                    {
                        Common.LogException(ex.ToString(), "ReceiveImage");
                    }
                }
                if (blnResult)
                {
                    blnResult = false;
                    objResult = null;
                    long currentPostion = 0;
                    byte[] fileBuff = new byte[1024 * 32];
                    // The service record tells whether the socket uses SSL, which decides between
                    // a plain send and SSLWrite below.
                    mobile_image_mounter_service_connection_t mobileImageMounterInterface = GetService(imageMounterSocket);
                    using (FileStream sr = new FileStream(strFilePath, FileMode.Open, FileAccess.Read))
                    {
                        while (currentPostion < sr.Length)
                        {
                            // Reads the smaller of the bytes left and one buffer. Example: a
                            // 70000-byte file is sent as chunks of 32768, 32768 and 4464 bytes.
                            int end = (int)((sr.Length - currentPostion < fileBuff.Length ? sr.Length - currentPostion : fileBuff.Length));
                            int r = sr.Read(fileBuff, 0, end);
                            if (r <= 0)
                                break;
                            // Pinning stops the buffer from moving while native code reads from
                            // its address. It is freed in finally even if the write throws.
                            GCHandle pinBuff = GCHandle.Alloc(fileBuff, GCHandleType.Pinned);
                            IntPtr bytes = pinBuff.AddrOfPinnedObject();
                            int n = 0;
                            try
                            {
                                if (mobileImageMounterInterface == null || !mobileImageMounterInterface.IsSSLEnabled())
                                {
                                    n = MobileDevice.send(imageMounterSocket, bytes, r, 0);
                                }
                                else
                                {
                                    n = MobileDevice.SSLWrite(mobileImageMounterInterface.SslContext, bytes, r);
                                }
                            }
                            finally
                            {
                                pinBuff.Free();
                            }

                            // A write that sends a different count than was read returns false at
                            // once, without retrying.
                            if (r != n)
                                return blnResult;
                            currentPostion += r;
                        }
                    }
                    // After all the bytes are sent, one more reply must report Complete.
                    objResult = receive_message(imageMounterSocket);
                    if (objResult != null)
                    {
                        try
                        {
                            Dictionary<object, object> dctResult = (Dictionary<object, object>)objResult;
                            if (dctResult.ContainsKey(Const.MessageStatus) && dctResult[Const.MessageStatus].ToString() == "Complete")
                            {
                                blnResult = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Common.LogException(ex.ToString(), "ReceiveBytesAck");
                        }
                    }
                }
                return blnResult;
            }

            return false;
        }

        /// <summary>
        /// 加载镜像，用于开启日志和Crash
        /// </summary>
        /// <param name="strImagePath"></param>
        /// <param name="strImageSignature"></param>
        /// <returns></returns>
        public bool SendMobileImageMounter(string strImagePath, string strImageSignature)
        {
            // Mounts a developer disk image from a local image file and its signature file. From
            // VersionNumber 710 on, the image is streamed through the mounter socket; below that,
            // it is copied to remotePath over AFC. A MountImage request carrying the signature
            // bytes follows. The mounter connection is then closed, and the result is true only on
            // a Complete status.
            if (!File.Exists(strImagePath) || !File.Exists(strImageSignature))
            {
                return false;
            }

            if (!StartMobileImageMounter())
            {
                return false;
            }

            // Example: an image file named DeveloperDiskImage.dmg gives remotePath
            // "/Developer/Xcode DeviceSupport/DeveloperDiskImage.dmg", and remoteSignature is that
            // string with ".signature" prefixed.
            string remotePath = "/Developer/Xcode DeviceSupport/" + Path.GetFileName(strImagePath);
            string remoteSignature = ".signature" + remotePath;
            // The signature bytes are read once and used both by the ReceiveImage request and by
            // MountImage.
            byte[] bytSignature = File.ReadAllBytes(strImageSignature);
            if (VersionNumber >= 710)
            {
                if (!SendAFCFile(strImagePath, bytSignature))
                {
                    CloseMobileImageMounter();
                    return false;
                }
            }
            else
            {
                CheckFolderByAFC("/Developer/Xcode DeviceSupport/");
                if (!CopyToPhoneByAFC(strImagePath, remotePath))
                {
                    return false;
                }
            }

            bool blnResult = false;
            Dictionary<object, object> dctMountImage = new Dictionary<object, object>();
            dctMountImage.Add(Const.MessageName, "MountImage");
            // ImagePath carries remoteSignature, the prefixed form of remotePath built above.
            dctMountImage.Add("ImagePath", remoteSignature);
            dctMountImage.Add("ImageSignature", bytSignature);
            dctMountImage.Add("ImageType", "Developer");
            if (send_message_managed(imageMounterSocket, dctMountImage))
            {
                object objMountImage = receive_message(imageMounterSocket);
                try
                {
                    Dictionary<object, object> dctResult = (Dictionary<object, object>)objMountImage;
                    if (dctResult.ContainsKey(Const.MessageStatus) && dctResult[Const.MessageStatus].ToString() == "Complete")
                    {
                        blnResult = true;
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "MountImage");
                }
            }
            CloseMobileImageMounter();

            return blnResult;
        }

        /// <summary>
        /// Reads notificationName from the internal lockdown domain. When the value reports set, it
        /// writes the value back as a dictionary with Key_IsLocalSetTrue false, then waits half a
        /// second. A dictionary counts as set when that key is boolean true or the int 1, and a
        /// bare int or long counts as set whatever its value. Any other form leaves the device
        /// value untouched, and exceptions are logged.
        /// </summary>
        internal void DisablePermissionDialog(string notificationName)
        {
            try
            {
                object objIsPDDShowing = GetDeviceValue(Const.Domain_com_apple_mobile_lockdown_internal, notificationName);
                bool blnPDDShowing = false;

                if (objIsPDDShowing is Dictionary<object, object>)
                {
                    Dictionary<object, object> dctPDDShowing = (Dictionary<object, object>)objIsPDDShowing;
                    if (dctPDDShowing.ContainsKey(Const.Key_IsLocalSetTrue))
                    {
                        if (dctPDDShowing[Const.Key_IsLocalSetTrue] is bool)
                        {
                            if (Convert.ToBoolean(dctPDDShowing[Const.Key_IsLocalSetTrue]))
                            {
                                blnPDDShowing = true;
                            }
                        }
                        else if (dctPDDShowing[Const.Key_IsLocalSetTrue] is int && Convert.ToInt32(dctPDDShowing[Const.Key_IsLocalSetTrue]) == 1)
                        {
                            blnPDDShowing = true;
                        }
                    }
                }
                else if (objIsPDDShowing is long || objIsPDDShowing is int)
                {
                    blnPDDShowing = true;
                }

                if (blnPDDShowing)
                {
                    Dictionary<object, object> tempDisable = new Dictionary<object, object>();
                    tempDisable.Add(Const.Key_IsLocalSetTrue, false);
                    SetDeviceValue(Const.Domain_com_apple_mobile_lockdown_internal, notificationName, tempDisable);
                    Utility.WaitSeconds(0.5);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "DisablePermissionDialog");
            }
        }
        #endregion

        #region MobileSync

        /// <summary>
        /// 开启mobilesync服务
        /// </summary>
        /// <returns></returns>
        public bool StartMobileSync(int verminor)
        {
            // Reuses syncSocket when it is open. Otherwise it connects, discards one incoming
            // message and runs the version exchange with verminor.
            if (syncSocket > 0)
            {
                return true;
            }
            bool result = ConnectService(Const.Service_ComAppleMobileSync, ref syncSocket, false);
            if (result)
            {
                receive_message(syncSocket);
                SetMobileSyncVersion(syncSocket, verminor);
            }

            return result;
        }

        /// <summary>
        /// 关闭mobilesync服务
        /// </summary>
        /// <returns></returns>
        public bool CloseMobileSync()
        {
            // Stops the service and disconnects only when the socket is open, but always zeroes
            // syncSocket so the next StartMobileSync reconnects.
            if (syncSocket > 0)
            {
                StopService(syncSocket, Const.Service_ComAppleMobileSync);
                DisConnectHandle(ref syncSocket);
            }
            syncSocket = 0;
            return true;
        }

        /// <summary>
        /// Sends the version exchange as a three-element list and returns the single reply read
        /// back, or null when the send fails. Example: version 0 is replaced by 100, so the list
        /// sent is DLMessageVersionExchange, DLVersionsOk, 100.
        /// </summary>
        internal object SetMobileSyncVersion(int toHandle, int version)
        {
            object objResult = null;
            List<object> dctVersion = new List<object>();
            if (version <= 0)
            {
                version = 100;
            }
            dctVersion.Add("DLMessageVersionExchange");
            dctVersion.Add("DLVersionsOk");
            dctVersion.Add(version);

            if (send_message_managed(toHandle, dctVersion))
            {
                objResult = receive_message(toHandle);
            }
            return objResult;
        }
        #endregion
    }
}
