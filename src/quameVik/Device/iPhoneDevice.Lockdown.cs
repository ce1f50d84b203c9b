/*
 * Connects to an attached device over lockdown, reads its details, and opens the service sockets
 * and AFC handles that later calls use. blnLockdowndConnect drives it: connect, read device info,
 * check the host version in blnIOS12AbovevOS, begin a transaction, start a session, then open the
 * springboard and AFC services. If no mobile AFC socket comes up, it tears down and tries once
 * more. OpenAFCConnection and CloseAFCConnection keep the shared serviceHandles map in step with
 * open AFC handles, keyed by socket. InternalAboutSetDeviceColor turns the raw enclosure and
 * device color codes into a PHBDeviceColorVariation, using the device color as a fallback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using quameVik.CoreFoundation;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction, IDevice,IUSB
    {
        /// <summary>
        /// Reads both color codes, takes a major model number from productType, and resolves
        /// colorVariation from the enclosure code first. It uses the device code only when the
        /// result is still Unknown, then logs a summary line.
        /// </summary>
        private void InternalAboutSetDeviceColor()
        {
            // Convert.ToString turns a null value into an empty string, so a missing key reaches
            // the IsNullOrEmpty checks below rather than a null.
            deviceColor = Convert.ToString(GetDeviceValue(DeviceInfoKey.DeviceColor));
            deviceEnclosureColor = Convert.ToString(GetDeviceValue(DeviceInfoKey.DeviceEnclosureColor));

            // The major number comes from productType, not from an OS version. It stays 0 when the
            // type does not split into exactly two parts, so every ">=" test below fails for such
            // devices.
            int iOSIntMajor = 0;
            // Worked example: "iPhone12,1" becomes "12,1", splits into ["12","1"], and gives a
            // major of 12. Only a lowercase "s" is removed.
            string[] arrValue = this.productType
                .Replace("iPhone", "")
                .Replace("s", "")
                .Replace("Fool", "")
                .Split(',');
            if (arrValue.Length == 2)
            {
                iOSIntMajor = Common.GetInteger(arrValue[0]);
                int intMinor = Common.GetInteger(arrValue[1]);
            }
            // Only models with a major of 10 or more get this extra log line. PadRight(11) pads
            // the product type to a fixed width so the logged columns line up.
            if (iOSIntMajor >= 10)
            {
                var color = $"strProductType→{this.productType.PadRight(11,' ')}strDeviceColor→{this.deviceColor}strDeviceEnclosureColor→{this.deviceEnclosureColor}";
                Common.LogException(color);
            }
            // An empty enclosure code skips this switch, so the device-color fallback below
            // decides the color.
            if (!string.IsNullOrEmpty(deviceEnclosureColor))
            {
                var tmpDeviceEnclosureColor = deviceEnclosureColor;
                switch (tmpDeviceEnclosureColor)
                {
                    // For code "1" the device code breaks the tie: only "2" gives Black, and any
                    // other value, empty included, gives White.
                    case "1":
                        {
                            if (this.deviceColor == "2")
                            {
                                colorVariation = PHBDeviceColorVariation.Black;
                            }
                            else
                            {
                                colorVariation = PHBDeviceColorVariation.White;
                            }
                            break;
                        }
                    // This is the mirror of case "1": only a device code of "1" gives White, and
                    // everything else gives Black.
                    case "2":
                        {
                            if (this.deviceColor == "1")
                            {
                                colorVariation = PHBDeviceColorVariation.White;
                            }
                            else
                            {
                                colorVariation = PHBDeviceColorVariation.Black;
                            }
                            break;
                        }
                    // The choice here rests on the parsed major: 14 or more gives Midnight,
                    // exactly 9, 12 or 13 gives Black, and all others give SpaceGray, including 0
                    // from an unparsed type. For example "iPhone11,8" gives 11 and so SpaceGray.
                    case "3947579":  //Midnight
                        {
                            if (iOSIntMajor >= 14)
                            {
                                colorVariation = PHBDeviceColorVariation.Midnight;
                            }
                            else if (iOSIntMajor == 12 || iOSIntMajor == 13 || iOSIntMajor == 9)
                            {
                                colorVariation = PHBDeviceColorVariation.Black;
                            }
                            else
                            {
                                colorVariation = PHBDeviceColorVariation.SpaceGray;
                            }
                            break;
                        }
                    // These are prefix tests on the raw product type, so the first matching prefix
                    // wins and any other type gives SpaceGray.
                    case "3683369":
                        {
                            if (this.productType.StartsWith("iPhone6", StringComparison.OrdinalIgnoreCase))
                            {
                                colorVariation = PHBDeviceColorVariation.Black;
                            }
                            else if (this.productType.StartsWith("iPad", StringComparison.OrdinalIgnoreCase))
                            {
                                colorVariation = PHBDeviceColorVariation.Blue;
                            }
                            else
                            {
                                colorVariation = PHBDeviceColorVariation.SpaceGray;
                            }

                            break;
                        }
                    // The "iPhone4,1" prefix is checked before the device code, so that model is
                    // White whatever its device code is.
                    case "EnclosureColor01":
                    case "4":
                        {
                            if (this.productType.StartsWith("iPhone4,1", StringComparison.OrdinalIgnoreCase))
                            {
                                colorVariation = PHBDeviceColorVariation.White;
                            }
                            else if (this.deviceColor == "2")
                            {
                                colorVariation = PHBDeviceColorVariation.Black;
                            }
                            else
                            {
                                colorVariation = PHBDeviceColorVariation.Silver;
                            }
                            break;
                        }
                    // The groups that follow map each listed code straight to one color, whatever
                    // the model or device code.
                    case "EnclosureColor02":
                    case "EnclosureColor03":
                    case "EnclosureColor04":
                        {
                            colorVariation = PHBDeviceColorVariation.Red;
                            break;
                        }
                    case "EnclosureColor05":
                    case "EnclosureColor06":
                        {
                            colorVariation = PHBDeviceColorVariation.Yellow;
                            break;
                        }
                    case "EnclosureColor07":
                    case "EnclosureColor08":
                    case "EnclosureColor09":
                        {
                            colorVariation = PHBDeviceColorVariation.Blue;
                            break;
                        }
                    case "EnclosureColor10":
                    case "EnclosureColor11":
                    case "EnclosureColor12":
                        {
                            colorVariation = PHBDeviceColorVariation.Pink;
                            break;
                        }
                    case "3602527":
                        {
                            colorVariation = PHBDeviceColorVariation.White;
                            break;
                        }
                    case "3797433":
                        {
                            colorVariation = PHBDeviceColorVariation.Green;
                            break;
                        }
                    case "EnclosureColor13":
                    case "EnclosureColor14":
                    case "EnclosureColor15":
                    case "EnclosureColor16":
                    case "EnclosureColor17":
                        {
                            colorVariation = PHBDeviceColorVariation.SpaceGray;
                            break;
                        }
                    case "EnclosureColor18":
                    case "EnclosureColor19":
                    case "EnclosureColor20":
                        {
                            colorVariation = PHBDeviceColorVariation.Silver;
                            break;
                        }
                    // The product-type prefix picks among three colors: "iPhone4,1" gives Yellow,
                    // "iPhone10" gives Purple, and any other type gives Gold.
                    case "3861221":
                    case "EnclosureColor21":
                    case "EnclosureColor22":
                    case "EnclosureColor23":
                    case "EnclosureColor24":
                    case "EnclosureColor25":
                        {
                            if (this.productType.StartsWith("iPhone4,1", StringComparison.OrdinalIgnoreCase))
                            {
                                colorVariation = PHBDeviceColorVariation.Yellow;
                            }
                            else if (this.productType.StartsWith("iPhone10", StringComparison.OrdinalIgnoreCase))
                            {
                                colorVariation = PHBDeviceColorVariation.Purple;
                            }
                            else
                            {
                                colorVariation = PHBDeviceColorVariation.Gold;
                            }
                            break;
                        }
                    // Beyond the "iPhone12" prefix, the device code is compared with the same
                    // value the Midnight enclosure case uses. A match gives Gold, and anything
                    // else gives Rose.
                    case "3858899":
                    case "EnclosureColor26":
                    case "EnclosureColor27":
                        {
                            if (this.productType.StartsWith("iPhone12", StringComparison.OrdinalIgnoreCase))
                            {
                                colorVariation = PHBDeviceColorVariation.StarLight;
                            }
                            else if (deviceColor == "3947579")
                            {
                                colorVariation = PHBDeviceColorVariation.Gold;
                            }
                            else
                            {
                                colorVariation = PHBDeviceColorVariation.Rose;
                            }
                            break;
                        }
                    case "3್852254102":
                        {
                            colorVariation = PHBDeviceColorVariation.LightBlack;
                            break;
                        }
                    case "3911274":
                        {
                            // The prefix includes the comma, so it matches "iPhone5,x" types only.
                            if (this.productType.StartsWith("iPhone5,", StringComparison.OrdinalIgnoreCase))
                            {
                                colorVariation = PHBDeviceColorVariation.Coral;
                            }
                            else
                            {
                                colorVariation = PHBDeviceColorVariation.PacificBlue;
                            }
                            break;
                        }
                    case "4024277234":
                        {
                            colorVariation = PHBDeviceColorVariation.Purple;
                            break;
                        }
                    case "3546781765":
                        {
                            // If the major number failed to parse it is 0, so this falls to
                            // DarkGreen.
                            if (iOSIntMajor >= 12)
                            {
                                colorVariation = PHBDeviceColorVariation.Green;
                            }
                            else
                            {
                                colorVariation = PHBDeviceColorVariation.DarkGreen;
                            }
                            break;
                        }
                    // An unrecognised enclosure code is only logged. colorVariation keeps its
                    // current value, so the fallback below runs only if that value is Unknown.
                    default:
                        {
                            Common.LogException($"color→{deviceColor}colorWirelss→{deviceEnclosureColor}");
                            break;
                        }
                }
            }
            // The fallback maps only device codes "1", "4" and "2", and sets any other value to
            // Unknown explicitly.
            if (colorVariation == PHBDeviceColorVariation.Unknown && !string.IsNullOrEmpty(deviceColor))
            {
                var tmpDeviceColor = deviceColor;
                switch (tmpDeviceColor)
                {
                    case "1":
                        {
                            colorVariation = PHBDeviceColorVariation.White;
                            break;
                        }
                    case "4":
                        {
                            colorVariation = PHBDeviceColorVariation.Silver;
                            break;
                        }
                    case "2":
                        {
                            colorVariation = PHBDeviceColorVariation.Black;
                            break;
                        }
                    default:
                        {
                            colorVariation = PHBDeviceColorVariation.Unknown;
                            break;
                        }
                }
            }
            // Four values fill the placeholders: the formatted product name, the raw device code,
            // the raw enclosure code and the resolved enum name. The same line goes to both the
            // console and the log.
            string tmpColor = string.Format(
                "Vendor(M.Data.Win.Device) Device 型号：{0}|Type：{1}|颜色：{2}|Color：{3}|WifiColor：",
                 SummaryInfo.FormatProduct(this.productType),
                this.deviceColor,
                this.deviceEnclosureColor,
                this.colorVariation.ToString());
            Console.WriteLine(tmpColor);
            Common.LogException(tmpColor);
        }

        /// <summary>
        /// At VersionNumber 700 and above, the result is read from the device, and an empty reply,
        /// an unparsable reply or any exception leaves it false. Below 700 it returns true without
        /// asking the device.
        /// </summary>
        private bool blnEnableMobileUpdate()
        {
            bool blnEnableMobileUpdate = false;
            if (this.VersionNumber >= 700)
            {
                try
                {
                    var enableMobileUpdateinfo = Convert.ToString(GetDeviceValue(Parameter.c_enableMobileUpdate, Parameter.c_sonomaDomain));
                    if (!string.IsNullOrEmpty(enableMobileUpdateinfo))
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any case. Any other text
                        // throws FormatException, which the catch below logs.
                        blnEnableMobileUpdate = Convert.ToBoolean(enableMobileUpdateinfo);
                    }
                }
                catch (Exception exp)
                {
                    Common.LogException(exp.ToString(),"获取协议头失败");
                }
            }
            else
            {
                blnEnableMobileUpdate = true;
            }

            return blnEnableMobileUpdate;
        }

        /// <summary>
        /// This exposes lastError, which blnLockdowndConnect resets to success at the start of each
        /// attempt and sets when the host version is too low or the transaction recovery fails.
        /// </summary>
        public kAMDError ConnectError {
            get {
                return lastError;
            }
        }
        /// <summary>
        /// A zero handle is a no-op. Otherwise the handle is closed and, when blnInclude is set,
        /// its socket entry is dropped from serviceHandles. The handle is zeroed through ref even
        /// if closing throws.
        /// </summary>
        public void CloseAFCConnection(ref nint afcHandle, bool blnInclude)
        {
            if (afcHandle == nint.Zero)
            {
                return;
            }

            try
            {
                MobileDeviceMethod.AFCConnectionClose(afcHandle);

                if (blnInclude)
                {
                    int intSocketNumber = 0;
                    // The socket is found by scanning for the entry whose value equals the handle,
                    // and the scan stops at the first match. If nothing matches, intSocketNumber
                    // stays 0 and nothing is removed.
                    foreach (var item in serviceHandles)
                    {
                        if ((nint)item.Value == afcHandle)
                        {
                            intSocketNumber = Convert.ToInt32(item.Key);
                            break;
                        }
                    }
                    if (intSocketNumber > 0)
                    {
                        serviceHandles.Remove(intSocketNumber);
                    }
                }

            }
            catch (Exception exp)
            {
                Common.LogException(exp.ToString(), nameof(CloseAFCConnection));
            }
            afcHandle = nint.Zero;
        }


        /// <summary>
        /// Returns the handle the create call wrote, which starts at zero. The lockdown trust step
        /// and the serviceHandles entry happen only when the create call returns 0.
        /// </summary>
        public nint OpenAFCConnection(int inSocket, bool blnInclude)
        {
            nint ioHandle = nint.Zero;
            try
            {
                if (MobileDeviceMethod.ServiceConnectionCreateD(inSocket, 0, ref ioHandle) == 0)
                {
                    var lockdown = this.GetLockdown(inSocket);

                    // Trust is applied over Wi-Fi, or when the socket's lockdown uses pair-file
                    // trust. It is skipped when no lockdown is found for the socket.
                    if (lockdown != null
                        && (connectMode == ConnectMode.WIFI || lockdown.UsePairFileTrust())
                        )
                    {
                        MobileDeviceMethod.lockdownSetTrusted(ioHandle, lockdown.PairRecordplistTrustHost());
                    }

                    if (blnInclude)
                    {
                        // The entry is keyed by socket number, so reopening the same socket
                        // overwrites the earlier handle. That key is what CloseAFCConnection looks
                        // for.
                        serviceHandles[inSocket] = ioHandle;
                    }
                }
            }
            catch (Exception exp)
            {
                Common.LogException(exp.ToString(), nameof(OpenAFCConnection));
            }
            return ioHandle;
        }


        /// <summary>
        /// Once defaultAfcSocket is positive this returns at once, so the retry pass in
        /// blnLockdowndConnect does not reopen services that already succeeded.
        /// </summary>
        private void InternalAboutGetSpringboardService()
        {
            if (this.defaultAfcSocket > 0)
            {
                return;
            }

            //获取Springboard服务
            if (this.StartSpringboardservices())
            {

                object objIconState = GetIcon();
                if (objIconState != null)
                {
                    // The icon state is kept as plist text, and only its text content is tested
                    // further down.
                    this.iconStatePlist = CoreFoundation.CreatePlistString(objIconState);
                }
            }
            // Getting this socket sets isJailbroken and installCydia to 1, and opens the default
            // AFC handle and records it in serviceHandles.
            if (StartServiceSocket("com.apple.afc", ref defaultAfcSocket, false))
            {
                isJailbroken = true;
                installCydia = 1;
                defaultAfcHandle = OpenAFCConnection(defaultAfcSocket, true);
            }
            else
            {
                isJailbroken = false;
                // Without the socket, installCydia becomes 1 only when the saved icon-state text
                // contains ActiveBlacklistedApp.
                if (iconStatePlist.Contains("ActiveBlacklistedApp"))
                {
                    installCydia = 1;
                }
                else
                {
                    installCydia = 0;
                }
            }
        }

        /// <summary>
        /// This opens a second AFC connection into mobileAfcSocket and mobileAfcHandle. A positive
        /// mobileAfcSocket is what lets blnLockdowndConnect leave its retry loop after the first
        /// pass.
        /// </summary>
        private void InternalAboutGetFromiTunesAFCService()
        {
            if (this.mobileAfcSocket > 0)
            {
                return;
            }

            if (StartServiceSocket("com.apple.afc", ref mobileAfcSocket, false))
            {
                mobileAfcHandle = OpenAFCConnection(mobileAfcSocket, true);
            }
        }


        /// <summary>
        /// Returns true when iTunesHelper.iTunesVersion is below a minimum picked from
        /// VersionNumber, OSHelper.OverWin7 and productType. The first matching branch sets the
        /// minimum.
        /// </summary>
        private bool blnIOS12AbovevOS()
        {
            bool blnTooLow = false;
            Version currentVersion = null;
            if (VersionNumber < 500)
            {
                currentVersion = new Version("9");
            }
            else if (VersionNumber < 600)
            {
                currentVersion = new Version("9.2.1.1");
            }
            else if (VersionNumber < 700)
            {
                currentVersion = new Version("12.2.0");
            }
            else if (OSHelper.OverWin7 && productType.StartsWith("iPhone4,1", StringComparison.OrdinalIgnoreCase))
            {
                currentVersion = new Version("12.0.1");
            }
            else if (OSHelper.OverWin7 && productType.StartsWith("iPhone5,", StringComparison.OrdinalIgnoreCase))
            {
                currentVersion = new Version("12.2.1");
            }
            else if (OSHelper.OverWin7 && VersionNumber >= 1000)
            {
                currentVersion = new Version("12.17.6.83");
            }
            else
            {
                currentVersion = new Version("12.4.1");
            }

            // LanguageInterface.Instance() is called only when the version is too low.
            if (iTunesHelper.iTunesVersion < currentVersion)
            {
                LanguageInterface.Instance();
                blnTooLow = true;
            }
            return blnTooLow;
        }
        /// <summary>
        /// 开始连接
        /// </summary>
        /// <returns></returns>
        internal bool blnLockdowndConnect()
        {
            // success turns true only in the block after the loop. Every early return and every
            // failed break leaves it false.
            bool success = false;
            bool blnTmp = false;
            bool blnSessionFailed = false;
            kAMDError error = kAMDError.kAMDUndefinedError;
            try
            {
                // The loop runs at most twice, because blnTmp is set at the end of the first pass
                // and the second pass always breaks.
                while (true)
                {
                    // Resetting lastError each pass makes ConnectError describe only the latest
                    // attempt.
                    this.lastError = kAMDError.kAMDSuccess;
                    error = this.Connect();
                    if (error != kAMDError.kAMDSuccess)
                    {
                        return success;
                    }
                    isSessionStarted = true;

                    InternalAboutInitDeviceInfo();

                    // A too-low host version ends the attempt: lastError is set, the session flag
                    // is cleared, and the connection is dropped before returning false.
                    if (blnIOS12AbovevOS())
                    {
                        this.lastError = kAMDError.kAMDiTunesVersionTooLow;
                        isSessionStarted = false;
                        this.Disconnect();
                        return success;
                    }

                    blnEnableMobileUpdate();

                    // If the transaction cannot begin, one recovery call is tried. With fP1suh8Iii
                    // set it writes an ActivationState=true value; otherwise it stops the session.
                    // The attempt fails only if that call also fails.
                    error = (kAMDError)MobileDeviceMethod.TransactionBegin(deviceHandle);
                    if (error != kAMDError.kAMDSuccess)
                    {
                        if (fP1suh8Iii)
                        {
                            Dictionary<object, object> hostTmp = new Dictionary<object, object>();
                            hostTmp.Add("ActivationState", true);

                            nint ptrHostAttachedInfo = CoreFoundation.CFTypeFromManagedType(hostTmp);

                            error = (kAMDError)MobileDeviceMethod.lockdownSetValue(deviceHandle,
                                     ptrHostAttachedInfo);
                        }
                        else
                        {
                            error = (kAMDError)MobileDeviceMethod.lockdownStopSession(deviceHandle);
                        }
                        if (error != kAMDError.kAMDSuccess)
                        {
                            this.lastError = error;
                            blnSessionFailed = true;
                            break;
                        }
                    }


                    isSessionStarted = false;
                    // A session failure breaks out with blnSessionFailed, so service setup and the
                    // success block are skipped.
                    error = this.StartSession(false);
                    if (error != kAMDError.kAMDSuccess)
                    {
                        blnSessionFailed = true;
                        break;
                    }
                    DetermineDeviceTypeEx();

                    // Wi-Fi connections get a heartbeat thread. IsBackground keeps it from holding
                    // the process open.
                    if (connectMode == ConnectMode.WIFI)
                    {
                        heartbeatThread = new Thread(new ThreadStart(this.heartbeatThreadProc));
                        heartbeatThread.IsBackground = true;
                        heartbeatThread.Start();
                    }


                    // Springboard and the default AFC service are tried first, then the mobile AFC
                    // service. Both skip themselves when their socket is already positive.
                    this.InternalAboutGetSpringboardService();
                    this.InternalAboutGetFromiTunesAFCService();

                    // The iPad flag comes from a lowercase "ipad" substring test on productType.
                    devicePath = new iPhonePath(this, this.versionNumber, isJailbroken,
                        Convert.ToBoolean(productType.ToLower().Contains("ipad")));

                    // Without a mobile AFC socket, the first pass stops the session, disconnects
                    // and waits one second before reconnecting. The second pass ends the loop
                    // whatever the result.
                    if (mobileAfcSocket > 0 || blnTmp == true)
                    {
                        break;
                    }

                    blnTmp = true;
                    this.StopSession();
                    this.Disconnect();
                    Utility.WaitSeconds(1d);
                }

                // This block runs only when the loop ended without a transaction or session
                // failure, including the case where the second pass still has no mobile AFC
                // socket.
                if (!blnSessionFailed)
                {
                    //获取设备重启服务
                    if (this.StartServiceSocket("com.apple.mobile.diagnostics_relay", ref this.diagnosticsRelaySocket, false))
                    {
                        MobileDeviceMethod.lockdown_goodbye(diagnosticsRelaySocket,
                            CoreFoundation.StringToCFString("DiagnosticsRelay"));
                        MobileDeviceMethod.lockdown_goodbye(diagnosticsRelaySocket,
                            CoreFoundation.StringToCFString("Goodbye"));
                        // Keeping the callback in a field keeps the delegate alive as long as this
                        // object, so native code can still call it.
                        subscriptionCallback = new kAMDSubscriptionCallback(connectionCallback);
                        MobileDeviceMethod.RemoveDeviceCallback(diagnosticsRelaySocket,
                            subscriptionCallback, nint.Zero);
                    }

                    // The transaction begun inside the loop ends here, before the connection is
                    // marked connected and the session is stopped.
                    error = (kAMDError)MobileDeviceMethod.TransactionEnd(nint.Zero);
                    this.isConnected = true;
                    success = true;
                    //代码优雅的退出
                    this.StopSession();
                }

                //代码优雅的退出
                isSessionStarted = false;
                // Disconnect runs on both the success and the session-failure paths, while the AFC
                // handles opened earlier stay in their fields.
                this.Disconnect();
                // If the default AFC socket never opened, the mobile AFC handle stands in for it,
                // so later code has an AFC handle whenever either service came up.
                if (this.defaultAfcHandle == nint.Zero)
                {
                    this.defaultAfcHandle = mobileAfcHandle;
                }
            }
            catch (Exception exp)
            {
                // An exception is logged and whatever success holds is returned, so it is still
                // true if the throw came after the success block set it.
                Common.LogException(exp.ToString(), nameof(blnLockdowndConnect));
            }

            return success;
        }
    }
}
