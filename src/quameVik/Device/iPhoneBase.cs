/*
 * Syncs one kind of device data through the mobile sync service on an iPhoneDevice. Subclasses
 * supply DomainName and EntityNames, and CreateMessage wraps content into a Response array naming
 * the domain and data classes. Sync and Write each open a sync session if none is running, start
 * the entity, run the record and change calls in a fixed order, and close the session only if they
 * opened it. CheckOpeniCloud reads the device's cloud backup settings and caches the result in
 * OpeniCloud.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quameVik.CoreFoundation;
using DataUsbLib;

namespace quameVik.Device
{
    public abstract class iPhoneBase
    {
        protected iPhoneDevice mDevice;
        protected bool mCanSync;
        protected bool mOpeniCloud;

        public abstract string DomainName
        {get;}
        public abstract List<object> EntityNames
        {get;}

        public iPhoneDevice Device
        {
            get { return mDevice; }
        }

        public bool CanSync
        {
            get { return mCanSync; }
        }

        public bool OpeniCloud
        {
            get { return mOpeniCloud; }
        }

        protected iPhoneBase()
        {
            mCanSync = true;
        }


        /// <summary>
        /// Maps the item type to one data class name, or to all of EntityNames for Main. Unlisted
        /// types yield an empty list. Each EntityNames element must be a string, because the loop
        /// casts it.
        /// </summary>
        protected object CreateMessage(object dictContent, ItemType type)
        {
            List<object> msg = new List<object>();

            switch (type)
            {
                case ItemType.Address:
                    msg.Add("com.apple.AddressBook");
                    break;
                case ItemType.Date:
                    msg.Add("com.apple.Calendars");
                    break;
                case ItemType.Email:
                    msg.Add("com.apple.Accounts");
                    break;
                case ItemType.IM:
                    msg.Add("com.apple.Notes");
                    break;
                case ItemType.Main:
                    {
                        foreach (string item in EntityNames)
                        {
                            msg.Add(item);
                        }
                    }
                    break;
                case ItemType.PhoneNumber:
                    msg.Add("com.apple.Reminders");
                    break;
                case ItemType.URL:
                    msg.Add("com.apple.Bookmarks");
                    break;
                case ItemType.Related:
                    msg.Add("com.apple.Photos");
                    break;
            }

            return this.CreateMessage(dictContent, msg);
            
        }

        /// <summary>
        /// Builds the array ["Response", DomainName, content, true, backupInfo], where backupInfo
        /// maps the backup-info key to the name list and marks the message as the last one.
        /// </summary>
        protected object CreateMessage(object dictContent, List<object> msg)
        {
            Dictionary<object, object> backupInfo = new Dictionary<object, object>();
            backupInfo.Add(SyncContants.BackupInfoKey, msg);
            backupInfo.Add(SyncContants.IsLast, true);

            List<object> arryMessage = new List<object>();
            arryMessage.Add("Response");
            arryMessage.Add(this.DomainName);
            arryMessage.Add(dictContent);
            arryMessage.Add(true);
            arryMessage.Add(backupInfo);

            return arryMessage;
        }


        public virtual bool CheckOpeniCloud()
        {
            return false;
        }

        /// <summary>
        /// Looks under the cloud backup device value for strFuncName. Returns true only if that
        /// entry's Status is an array containing CloudBackupDisabled, and also stores the result in
        /// mOpeniCloud.
        /// </summary>
        protected bool CheckOpeniCloud(string strFuncName)
        {
            bool ret = false;
            try
            {
                // Devices with a VersionNumber below 500 skip the lookup and yield false.
                if (this.Device.VersionNumber >= 500)
                {

                    object objValue = this.Device.GetDeviceValue(SyncContants.COM_APPLE_CLOUD_BACKUP, null);

                    Console.WriteLine(CoreFoundation.CreatePlistString(objValue));

                    if (objValue != null && objValue is Dictionary<object, object>)
                    {
                        Dictionary<object, object> dict = (objValue as Dictionary<object, object>);

                        if (dict.ContainsKey(strFuncName))
                        {
                            if (dict[strFuncName] is Dictionary<object, object>)
                            {
                                var d = (dict[strFuncName] as Dictionary<object, object>);
                                if (d.ContainsKey("Status"))
                                {
                                    // BaseType is Array only for single-dimension arrays such as
                                    // object[], so a Status held in another collection type is not
                                    // scanned.
                                    if (d["Status"].GetType().BaseType == typeof(Array))
                                    {
                                        var statuses = d["Status"] as Array;

                                        foreach (var item in statuses)
                                        {
                                            if (item.ToString() == "CloudBackupDisabled")
                                            {
                                                ret = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The error is logged, and false is still returned and cached.
                Common.LogException(ex.ToString(), "CheckOpeniCloud");
            }


            this.mOpeniCloud = ret;

            return ret;

        }

        /// <summary>
        /// Returns [all records, changes] for the entity, or null when no sync port can be
        /// obtained. The changes in objchange are sent only after the device's records and changes
        /// have been read.
        /// </summary>
        internal object[] Sync(string entityName, List<object> objchange)
        {
            object[] ret = null;

            bool isNeedStopSync = false;

            int syncPort = this.Device.iSyncPort;
            List<object> retObjects = new List<object>();


            // The last dot-separated part of DomainName names the agent: for example, a.b.Notes
            // starts Notes. A name with no non-empty parts throws here.
            string[] modelParas = this.DomainName.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            Device.StartDatasUsbAgent(modelParas[modelParas.Length - 1]);

            // Opens a session only when none is running and remembers to close it afterwards, so
            // an existing session stays open.
            if (this.Device.iSyncPort <= 0)
            {
                isNeedStopSync = true;
                this.Device.StartMobileSync(100);
                syncPort = this.Device.iSyncPort;
            }

            if (syncPort <= 0)
            {
                return null;
            }


            #region 开启权限            

            object[] reply = this.Device.MobileSyncStart(syncPort, entityName) as object[];

            if (reply != null)
            {
                try
                {
                    // mCanSync becomes true on a process-changes reply or a request-another-sync
                    // status, and false on a disconnected status; otherwise it keeps its value. A
                    // reply that is too short throws, and the error is logged.
                    if (reply[0].ToString() == "SDMessageProcessChanges")
                    {
                        this.mCanSync = true;
                    }
                    else if (reply[0].ToString() == "SDMessageAcknowledgeChanges")
                    {
                        if (reply[2].ToString() == "SDStatusDeviceDisconnected")
                        {
                            this.mCanSync = false;
                        }
                        else if (reply[2].ToString() == "SDStatusRequestAnotherSync")
                        {
                            this.mCanSync = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "Sync");
                }
            }
            #endregion

            // Records and changes are read before MobileSyncFinished, and objchange is pushed
            // last.
            retObjects.Add(this.Device.MobileSyncGetAllRecords(syncPort, entityName));
            retObjects.Add(this.Device.MobileSyncGetChanges(syncPort, entityName));
            this.Device.MobileSyncFinished(syncPort, entityName);
            this.Device.MobileSyncProcessChanges(syncPort, entityName, objchange);

            if (isNeedStopSync)
                this.Device.CloseMobileSync();

            ret = retObjects.ToArray();

            return ret;
        }

        /// <summary>
        /// Replaces the entity's records. It clears them, runs the same read and finish steps as
        /// Sync while discarding their results, then pushes objchange. Returns false only when no
        /// sync port is available.
        /// </summary>
        internal bool Write(string entityName, List<object> objchange)
        {
            bool isNeedStopSync = false;
            int syncPort = this.Device.iSyncPort;
            if (this.Device.iSyncPort <= 0)
            {
                isNeedStopSync = true;
                this.Device.StartMobileSync(100);                
                syncPort = this.Device.iSyncPort;
            }

            if (syncPort <= 0)
            {
                return false;
            }


            #region 开启权限            

            this.Device.MobileSyncStart(syncPort, entityName);
            #endregion

            this.Device.MobileSyncClearAllRecords(syncPort, entityName);
            this.Device.MobileSyncGetAllRecords(syncPort, entityName);
            this.Device.MobileSyncGetChanges(syncPort, entityName);
            this.Device.MobileSyncFinished(syncPort, entityName);
            this.Device.MobileSyncProcessChanges(syncPort, entityName, objchange);

            if (isNeedStopSync)
                this.Device.CloseMobileSync();

            return true;
        }

    }
}
