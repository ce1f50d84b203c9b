/*
 * Runs a request-and-reply exchange with the device over the connection held in atHostConnection.
 * The reader loop in LmulitBackup_Callback turns each incoming message into a dictionary and
 * records what it learned as flags and values on the shared atHostMessage object. The public
 * methods send a request and then poll those flags every 50 ms until one is set or a timeout
 * passes. ATHostConnection opens the connection and waits for permission to sync; the metrics and
 * sync methods call it first. The isSyncing flag, guarded by syncingLock, keeps sync requests from
 * overlapping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using quameVik.CoreFoundation;
using quameVik.OS;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
    {
        /// <summary>
        /// Reads messages until a read returns a zero pointer, a terminating failure command
        /// arrives, or an exception is thrown. The command string in each message selects which
        /// atHostMessage fields are set. All three exits reach ReleaseThreadLoop, because
        /// exceptions are caught before that call.
        /// </summary>
        private void LmulitBackup_Callback()
        {
            try
            {
                // Spins in 10 ms steps until another caller has stored a connection handle; if no
                // handle is ever stored, this loop does not end.
                while (atHostConnection == IntPtr.Zero)
                {
                    Thread.Sleep(10);
                }
                while (true)
                {
                    // A zero pointer means no further message, and it ends the loop so that the
                    // connection is released.
                    IntPtr dictPointer = ATHostClientAdditions.ReadMessage(atHostConnection);
                    if (dictPointer == IntPtr.Zero)
                        break;
                    var dictOut = CoreFoundation.ManagedTypeFromCFType(dictPointer) as Dictionary<object, object>;

                    // The command entry is required: a message without it makes the indexer throw,
                    // and the outer catch then logs the error and ends the loop.
                    string command = dictOut[StringTable.Get(136434)].ToString();

                    // Every message is written as plist text to both the console and the log
                    // before it is dispatched.
                    string RFCxML = CoreFoundation.CreatePlistString(dictOut);
                    Console.WriteLine(RFCxML);
                    Common.Log(RFCxML);

                    if (command == StringTable.Get(167428))
                    {
                        atHostMessage.SyncAllowed = true;
                    }
                    else if (command == StringTable.Get(167454))
                    {
                        atHostMessage.ReadyForSync = true;
                        var arrayProgress = dictOut[StringTable.Get(158610)] as Dictionary<object, object>;
                        // Only the SyncStatus value is null-checked. The enclosing dictionary and
                        // its key must be present, or the indexers throw and end the reader loop.
                        var syncStatus = arrayProgress["SyncStatus"] as Dictionary<object, object>;
                        if (syncStatus != null && syncStatus.ContainsKey(StringTable.Get(167926)))
                        {
                            // The value is cast straight to byte[], so it must decode as binary
                            // data or the cast throws.
                            atHostMessage.GrappaData = (byte[])syncStatus[StringTable.Get(167926)];
                        }
                        var dicSyncDataTypeSizeBytes = arrayProgress[StringTable.Get(167942)] as Dictionary<object, object>;
                        if (dicSyncDataTypeSizeBytes != null)
                        {
                            // Sizes above int.MaxValue (2,147,483,647 bytes) are capped at that
                            // value.
                            if (dicSyncDataTypeSizeBytes.ContainsKey("Media"))
                                atHostMessage.Media = (int)Math.Min(Convert.ToInt64(dicSyncDataTypeSizeBytes["Media"]), int.MaxValue);
                            if (dicSyncDataTypeSizeBytes.ContainsKey("Ringtone"))
                                atHostMessage.Ringtone = (int)Math.Min(Convert.ToInt64(dicSyncDataTypeSizeBytes["Ringtone"]), int.MaxValue);
                            if (dicSyncDataTypeSizeBytes.ContainsKey("VoiceMemo"))
                                atHostMessage.VoiceMemo = (int)Math.Min(Convert.ToInt64(dicSyncDataTypeSizeBytes["VoiceMemo"]), int.MaxValue);
                            if (dicSyncDataTypeSizeBytes.ContainsKey("Photo"))
                                atHostMessage.Photo = (int)Math.Min(Convert.ToInt64(dicSyncDataTypeSizeBytes["Photo"]), int.MaxValue);
                        }
                    }
                    else if (command == StringTable.Get(167482))
                    {
                        // Makes two lookups: first the same sub-dictionary read by the
                        // ready-for-sync branch, then an entry keyed by the command string itself.
                        // Each entry maps a key to an array of dictionaries.
                        var dicInfo = (dictOut[StringTable.Get(158610)] as Dictionary<object, object>)[StringTable.Get(167482)] as Dictionary<object, object>;
                        // Errors while walking the manifest are logged here and do not end the
                        // reader loop, and AssetManifest is set afterwards either way.
                        try
                        {
                            if (dicInfo != null)
                            {
                                foreach (KeyValuePair<object, object> kvp in dicInfo)
                                {
                                    // The typed foreach casts each element, so a non-dictionary
                                    // element throws; entries recorded before that point stay in
                                    // DictAssetID.
                                    foreach (Dictionary<object, object> i1 in (Array)kvp.Value)
                                    {
                                        if (i1.ContainsKey("AssetID"))
                                        {
                                            // Maps AssetID to the entry's key, so a repeated
                                            // AssetID keeps only the last key seen.
                                            atHostMessage.DictAssetID[i1["AssetID"].ToString()] = kvp.Key.ToString();
                                        }
                                    }

                                }
                            }
                        }
                        catch (Exception exception12)
                        {
                            Common.LogException(exception12.ToString(), StringTable.Get(167996));
                        }
                        atHostMessage.AssetManifest = true;
                    }
                    else if (command == StringTable.Get(167512))
                    {
                        // This failure command sets the flag and also ends the reader loop, which
                        // releases the connection. The next failure command only sets the flag and
                        // keeps reading.
                        atHostMessage.SyncFailed = true;
                        break;
                    }
                    else if (command == StringTable.Get(167550))
                    {
                        atHostMessage.SyncFailed = true;
                    }
                    else if (command == StringTable.Get(167574))
                    {
                        atHostMessage.AssetMetrics = true;
                        LmulitBackup_Metrics(dictOut);
                    }

                    CoreFoundation.CFRelease(dictPointer);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.Get(168094) + ex);
                Common.LogException(ex.ToString(), StringTable.Get(168138));
            }
            // Runs after a normal exit and after a caught exception alike.
            ReleaseThreadLoop();
        }
        /// <summary>
        /// Releases the shared handle and zeroes it under atHostConnectionLock, so a later
        /// ATHostConnection call opens a fresh connection. Exceptions thrown during the release are
        /// swallowed.
        /// </summary>
        private void ReleaseThreadLoop()
        {
            try
            {
                lock (atHostConnectionLock)
                {
                    if (atHostConnection != IntPtr.Zero)
                    {
                        ATHostClientAdditions.ReleaseConnection(atHostConnection);
                        atHostConnection = IntPtr.Zero;
                    }
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// A non-zero handle returns true at once, without rechecking SyncAllowed. Otherwise it
        /// creates a connection, sends host info between two power-assertion calls, and waits for
        /// the reader to set SyncAllowed. It returns that flag, which is false after a failed
        /// connect, a refused assertion or a timeout.
        /// </summary>
        public bool ATHostConnection(ATHostSyncType syncType)
        {
            if (atHostConnection != IntPtr.Zero)
                return true;

            bool bSyncAllowed = false;
            Common.Log(StringTable.Get(168176));

            hostName = GetHostName();
            atHostConnection = ATHostClientAdditions.CreateConnection(hostName, Identifier);
            if (atHostConnection != IntPtr.Zero)
            {
                // Reset before the loop starts, so a true left over from an earlier connection
                // cannot end the wait early.
                atHostMessage.SyncAllowed = false;
                StartThreadLoop();
                if (ATHostConnectionSendPowerAssertion(true))
                {
                    IntPtr ptrSyncType = CoreFoundation.CFTypeFromManagedType(ATHostConnectionRequestHostInfo(null, syncType));

                    ATHostClientAdditions.SendHostInfo(atHostConnection, ptrSyncType);
                    ATHostConnectionSendPowerAssertion(false);

                    var dtimeStartSync = DateTime.Now;
                    TimeSpan dDiff2;
                    // The flag is checked before the elapsed time, so at least one 50 ms wait
                    // always happens. With 60 seconds at 0.05 s per step, that is about 1,200
                    // checks at most.
                    do
                    {
                        Utility.WaitSeconds(0.05);
                        if (atHostMessage.SyncAllowed)
                            break;
                        dDiff2 = DateTime.Now.Subtract(dtimeStartSync);
                    }
                    while (dDiff2.TotalSeconds < 60); //1 minute
                    Debug.Print(StringTable.Get(168224) + (DateTime.Now.Subtract(dtimeStartSync).TotalSeconds));
                }
            }

            bSyncAllowed = atHostMessage.SyncAllowed;

            Common.Log(StringTable.Get(168252) + bSyncAllowed);
            return bSyncAllowed;
        }
        /// <summary>
        /// Sends a request naming seven data types, but only when a connection exists and no sync
        /// is in progress. It then waits up to 30 seconds for AssetMetrics or SyncFailed. It
        /// returns true only when AssetMetrics was set; a failure, a timeout or an exception gives
        /// false.
        /// </summary>
        public bool ATHostSendAssetMetricsRequest()
        {
            bool bResult = false;
            try
            {
                // Cleared before the connection check, so they are emptied even when no request is
                // sent.
                capacitySizes.Clear();
                capacityCounts.Clear();
                if (ATHostConnection(ATHostSyncType.None) && !IsSyncing(""))
                {
                    // Both flags are reset before sending, so only a reply to this request can end
                    // the wait.
                    atHostMessage.SyncFailed = false;
                    atHostMessage.AssetMetrics = false;
                    if (ATHostConnectionSendPowerAssertion(true))
                    {
                        var lstParam = new List<object>();
                        lstParam.Add(StringTable.Get(158678));
                        lstParam.Add(StringTable.Get(158704));
                        lstParam.Add("Ringtone");
                        lstParam.Add(StringTable.Get(158736));
                        lstParam.Add("VoiceMemo");
                        lstParam.Add("Media");
                        lstParam.Add("Photo");

                        IntPtr param = CoreFoundation.CFTypeFromManagedType(lstParam);
                        ATHostClientAdditions.SendAssetMetricsRequest(atHostConnection, param);

                        StartThreadLoop();
                        var dtimeStartSync = DateTime.Now;
                        TimeSpan dDiff2;
                        do
                        {
                            Utility.WaitSeconds(0.05);
                            if (atHostMessage.SyncFailed || atHostMessage.AssetMetrics)
                                break;
                            dDiff2 = DateTime.Now.Subtract(dtimeStartSync);
                        }
                        while (dDiff2.TotalSeconds < 30); //0.5 minute
                        if (atHostMessage.AssetMetrics)
                        {
                            bResult = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Common.LogException(exception.ToString(), StringTable.Get(168292));
            }

            return bResult;
        }
        public bool ATHostSendSyncRequest()
        {
            return ATHostSendSyncRequest(ATHostSyncType.All);
        }


        /// <summary>
        /// Reads isSyncing under syncingLock, and writes it first when the argument is non-empty. A
        /// null or empty argument only reads. Any other text is parsed by bool.TryParse straight
        /// into isSyncing: "true" sets it, while "false" or unparsable text clears it.
        /// </summary>
        private bool IsSyncing(string bSyncing)
        {
            bool bResult = false;
            lock (syncingLock)
            {
                if (!string.IsNullOrEmpty(bSyncing))
                {
                    bool.TryParse(bSyncing, out isSyncing);
                }
                bResult = isSyncing;
            }
            return bResult;
        }
        /// <summary>
        /// Checks the version and the connection, then waits up to 10 minutes for any running sync
        /// to finish. It then marks a sync in progress, sends the request, and waits up to 90
        /// seconds for ReadyForSync or SyncFailed. Returns before the marking leave isSyncing
        /// untouched; after the marking, only success leaves it true.
        /// </summary>
        public bool ATHostSendSyncRequest(ATHostSyncType syncType)
        {
            bool bResult = false;
            try
            {
                if (!AuthHelper.CheckiTunesVersion())
                {
                    Common.Log(StringTable.Get(168750) + bResult);
                    return bResult;
                }

                if (!ATHostConnection(syncType))
                {
                    Common.Log(StringTable.Get(168750) + bResult);
                    return bResult;
                }


                var dtimeStartSync = DateTime.Now;
                // Polls every half second. After more than 10 minutes it gives up and returns
                // false without changing isSyncing.
                while (IsSyncing(""))
                {
                    Utility.WaitSeconds(0.5);
                    var dDiff1 = DateTime.Now.Subtract(dtimeStartSync);
                    if (dDiff1.TotalMinutes > 10)
                    {
                        Common.LogException(StringTable.Get(168354));
                        Common.Log(StringTable.Get(168750) + bResult);
                        return bResult;
                    }
                }
                // Marks this request as the running sync. The flag is cleared at the end of this
                // method only when the request fails.
                IsSyncing("true");


                Common.Log(StringTable.Get(168458));
                atHostMessage.ReadyForSync = false;
                atHostMessage.SyncFailed = false;
                string tempPath = StringTable.Get(168516);
                // Deletes the file at this device path first, if it exists.
                if (ExistsByAFC(tempPath))
                    DeleteFileByAFC(tempPath);

                if (ATHostConnectionSendPowerAssertion(true))
                {
                    Dictionary<object, object> dictInfo = new Dictionary<object, object>();
                    List<object> lstSyncDataTypes = new List<object>();

                    // The Application type sends one Media entry and two fixed type names. Any
                    // other type adds the name of each non-None enum value whose bits all lie
                    // within syncType. For example, a single flag adds its own name plus any other
                    // value made only of bits inside that flag.
                    if (syncType == ATHostSyncType.Application)
                    {
                        dictInfo.Add("Media", StringTable.Get(70752));
                        lstSyncDataTypes.Add(StringTable.Get(158678));
                        lstSyncDataTypes.Add(StringTable.Get(88894));
                    }
                    else
                    {
                        foreach (ATHostSyncType type in Enum.GetValues(typeof(ATHostSyncType)))
                        {
                            if ((type != ATHostSyncType.None) && ((syncType & type) == type))
                            {
                                dictInfo.Add(type.ToString(), StringTable.Get(70770));
                                lstSyncDataTypes.Add(type.ToString());
                            }
                        }
                    }
                    // For Application, one extra key is added with value 0. Add throws if that key
                    // is already present, and the outer catch logs the error.
                    var sessionInfo = ATHostConnectionRequestHostInfo(lstSyncDataTypes, syncType) as Dictionary<object, object>;
                    if (syncType == ATHostSyncType.Application)
                    {
                        sessionInfo.Add(StringTable.Get(168566), 0);
                    }

                    IntPtr ptrClassAndHost = CoreFoundation.CFTypeFromManagedType(dictInfo);
                    IntPtr ptrProtocolVersion = CoreFoundation.CFTypeFromManagedType(lstSyncDataTypes);

                    IntPtr ptrSessionInfo = CoreFoundation.CFTypeFromManagedType(sessionInfo);
                    // The return code is used only in the failure log below.
                    int iRet = ATHostClientAdditions.SendSyncRequest(atHostConnection, ptrProtocolVersion, ptrClassAndHost, ptrSessionInfo);

                    StartThreadLoop();
                    dtimeStartSync = DateTime.Now;
                    TimeSpan dDiff2;
                    do
                    {
                        Utility.WaitSeconds(0.05);
                        if (atHostMessage.SyncFailed || atHostMessage.ReadyForSync)
                            break;
                        dDiff2 = DateTime.Now.Subtract(dtimeStartSync);
                    }
                    while (dDiff2.TotalSeconds < 90);
                    // The result is the ReadyForSync flag, so both SyncFailed and a timeout give
                    // false. In either case the three request objects and the return code are
                    // logged.
                    bResult = atHostMessage.ReadyForSync;
                    if (bResult)
                    {
                        // The session id is fetched only after the device reports it is ready.
                        atHostMessage.GrappaID = ATHostClientAdditions.GetGrappaSessionId(atHostConnection);
                        Console.WriteLine(string.Format(StringTable.Get(168586), atHostMessage.GrappaID));
                    }
                    else
                    {
                        Common.LogException(CoreFoundation.CreatePlistString(dictInfo));
                        Common.LogException(CoreFoundation.CreatePlistString(lstSyncDataTypes));
                        Common.LogException(CoreFoundation.CreatePlistString(sessionInfo));
                        Common.LogException(StringTable.Get(168620) + iRet);

                    }
                }
            }
            catch (Exception exception)
            {
                Common.LogException(exception.ToString(), "ATHostSendSyncRequest");
            }

            // Clears the syncing mark after a failure or a caught exception, so later requests are
            // not held back for 10 minutes.
            if (!bResult)
                IsSyncing("false");

            Common.Log(StringTable.Get(168750) + bResult);
            return bResult;
        }
    }
}
