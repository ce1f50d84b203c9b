/*
 * Holds version and usage records in one DataTable, shared through a lazily created singleton and
 * written by Common.Serialize to the Folder.CrashLogPCInfo file. Beside ordinary records added
 * through AddCacheData, rows keyed by UPLOADTIMEKEY and SOFTUSESTATEKEY hold the last upload time
 * and the last run count with its function mapping. Writers take the static _locker, which
 * GetInstanse also uses, and changes reach disk only when Save is called. tbVersionInfo is the row
 * shape, and each record can upload itself with the main screen size prefixed to its OS type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;

namespace quameVik.CoreFoundation
{
    public class tbVersionInfoCache
    {
        private DataTable versionInfoDataTable;
        
        /// <summary>
        /// Converts the table on every read, so callers get a fresh list whose changes do not reach
        /// the table.
        /// </summary>
        public List<tbVersionInfo> Datas { get { return XmlTool(versionInfoDataTable); } }


        private string sFileLog = "";

        private static tbVersionInfoCache _instanse = null;
        private static readonly object _locker = new object();

        public string UPLOADTIMEKEY;
        public string SOFTUSESTATEKEY;

        /// <summary>
        /// The outer null check skips locking once built; the inner one stops two threads that both
        /// saw null from each creating an instance.
        /// </summary>
        public static tbVersionInfoCache GetInstanse()
        {
            if (_instanse == null)
            {
                lock (_locker)
                {
                    if (_instanse == null)
                    {
                        _instanse = new tbVersionInfoCache(Folder.CrashLogPCInfo);
                    }
                }
            }
            return _instanse;
        }

        private tbVersionInfoCache(string fileLog)
        {
            sFileLog = "";
            UPLOADTIMEKEY = "_pcosvermaxtesthistime";
            SOFTUSESTATEKEY = "_pcosvermaxsoftusestate";
            sFileLog = fileLog;
            Load();
        }

        /// <summary>
        /// A saved table is accepted only if it has rows and a soft91Status column. One lacking
        /// FunctionMapping has the older layout, so its rows are copied into a new table from init
        /// with FunctionMapping empty. A read failure or rejected table leaves the field null, and
        /// the final check starts an empty table.
        /// </summary>
        private void Load()
        {
            if (File.Exists(sFileLog))
            {
                try
                {
                    DataTable dt = Common.Deserialize<DataTable>(sFileLog);
                    if ((dt != null) && (dt.Rows.Count > 0) && dt.Columns.Contains("soft91Status"))
                    {
                        if (!dt.Columns.Contains("FunctionMapping"))
                        {
                            init();
                            List<tbVersionInfo> temp = XmlTool(dt);
                            for (int i = 0; i < temp.Count; i++)
                            {
                                AddCacheData(temp[i]);
                            }
                                       
                        }
                        else
                            versionInfoDataTable = dt;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
            }
            if(versionInfoDataTable == null)
            {
                init();
            }
        }

        /// <summary>
        /// Defines the columns that AddCacheData, XmlTool and the key lookups index by name;
        /// FunctionMapping is the column Load uses to tell this layout from the older one.
        /// </summary>
        private void init()
        {
            versionInfoDataTable = new DataTable();
            versionInfoDataTable.Columns.Add("_key", Type.GetType("System.String"));
            versionInfoDataTable.Columns.Add("softId", Type.GetType("System.Int32"));
            versionInfoDataTable.Columns.Add("mac", Type.GetType("System.String"));
            versionInfoDataTable.Columns.Add("ver", Type.GetType("System.String"));
            versionInfoDataTable.Columns.Add("osType", Type.GetType("System.String"));
            versionInfoDataTable.Columns.Add("uid", Type.GetType("System.Int32"));
            versionInfoDataTable.Columns.Add("startTime", Type.GetType("System.DateTime"));
            versionInfoDataTable.Columns.Add("runTimes", Type.GetType("System.Int32"));
            versionInfoDataTable.Columns.Add("soft91Status", Type.GetType("System.Int32"));
            versionInfoDataTable.Columns.Add(@"FunctionMapping", Type.GetType("System.String"));
        }

        //Stats
        public void AddUploadTime(DateTime time)
        {
            tbVersionInfo tbinfo = new tbVersionInfo();
            tbinfo.Key = UPLOADTIMEKEY;
            tbinfo.startTime = time;
            // MinValue means no row with the upload key was found, so a new row is added instead
            // of updated.
            if(GetUploadTime() == DateTime.MinValue)
            {
                AddCacheData(tbinfo);
                return;
            }
            lock(_locker)
            {
                try
                {
                    DataRowCollection dr = versionInfoDataTable.Rows;
                    foreach (DataRow dataRow in dr)
                    {
                        // String.Concat turns a DBNull key into an empty string, so the comparison
                        // never meets null.
                        string key = String.Concat(dataRow["_key"]);
                        if (key.ToString().ToLower() == UPLOADTIMEKEY.ToLower())
                        {
                            dataRow["startTime"] = time;
                            break;
                        }
                    }
                }
                catch { }

            }
        }

        /// <summary>
        /// Returns DateTime.MinValue when no row has the upload key; this lookup matches the key
        /// case-sensitively, while AddUploadTime lowercases both sides.
        /// </summary>
        public DateTime GetUploadTime()
        {
            DateTime result = DateTime.MinValue;
            DataRowCollection dr = versionInfoDataTable.Rows;
            foreach(DataRow dataRow in dr)
            {
                if(Common.GetValue<string>(dataRow["_key"], "") == UPLOADTIMEKEY)
                {
                    result = Common.GetValue<DateTime>(dataRow["startTime"], DateTime.MinValue);
                    break;
                }
            }
            return result;
        }

        //SoftUseState
        public void AddLastSoftUseState(int runTime)
        {
            // The mapping is read before the lock; the existing state row is then updated in place
            // or, if none matched, a new row is added through AddCacheData, which takes the same
            // lock again, as Monitor allows on one thread.
            string functionMapping = FunctionMapping.GetInstanse().FunctionUsed;
            tbVersionInfo tbinfo = new tbVersionInfo();
            tbinfo.Key = SOFTUSESTATEKEY;
            tbinfo.runTimes = runTime;
            tbinfo.FunctionMapping = functionMapping;
            lock (_locker)
            {
                bool isExist = false;
                try
                {
                    DataRowCollection dr = versionInfoDataTable.Rows;                
                    foreach (DataRow dataRow in dr)
                    {
                        string key = String.Concat(dataRow["_key"]);
                        if (key.ToString().ToLower() == SOFTUSESTATEKEY.ToLower())
                        {
                            dataRow["runTimes"] = runTime;
                            dataRow["FunctionMapping"] = functionMapping;
                            isExist = true;
                            break;
                        }
                    }
                }
                catch { }
                if (!isExist)
                {
                    AddCacheData(tbinfo);
                }
            }

        }

        /// <summary>
        /// When no row has the state key, both ref arguments keep their incoming values; a matching
        /// row whose run count cannot be read gives -1, the default passed to GetValue.
        /// </summary>
        public void GetLastSoftUseState(ref int runTime, ref string functionMapping)
        {
            DataRowCollection dr = versionInfoDataTable.Rows;
            foreach (DataRow dataRow in dr)
            {
                if (Common.GetValue<string>(dataRow["_key"], "") == SOFTUSESTATEKEY)
                {
                    runTime = Common.GetValue<int>(dataRow["runTimes"], -1);
                    functionMapping = Common.GetValue<string>(dataRow["FunctionMapping"], "");
                    break;
                }
            }
        }

        //Cache
        public void AddCacheData(tbVersionInfo info)
        {
            lock (_locker)
            {
                try
                {
                    DataRow dr = versionInfoDataTable.NewRow();
                    dr["_key"] = info.Key;
                    dr["softId"] = info.softId;
                    dr["mac"] = info.mac;
                    dr["ver"] = info.Version;
                    dr["osType"] = info.osType;
                    dr["uid"] = info.uid;
                    dr["startTime"] = info.startTime;
                    dr["runTimes"] = info.runTimes;
                    dr["soft91Status"] = info.Soft91Status;
                    dr["FunctionMapping"] = info.FunctionMapping;
                    versionInfoDataTable.Rows.Add(dr);
                }
                catch { }
            }
        }

        public bool RemoveCacheData(string key)
        {
            lock (_locker)
            {
                try
                {
                    DataRowCollection dr = versionInfoDataTable.Rows;
                    foreach (DataRow dataRow in dr)
                    {
                        string localKey = String.Concat(dataRow["_key"]);
                        if (localKey.ToString().ToLower() == key.ToLower())
                        {
                            // Breaking right after Remove is needed because continuing to
                            // enumerate a modified DataRowCollection throws; only the first
                            // case-insensitive match is removed.
                            versionInfoDataTable.Rows.Remove(dataRow);
                            break;
                        }
                    }
                }
                catch { }

            }
            // Returns true whether or not a row was removed.
            return true;
        }
        
        public void Save()
        {
            lock (_locker)
            {
                try
                {
                    // An empty table is not written, so the file keeps its earlier contents; Clear
                    // is what deletes it.
                    if ((versionInfoDataTable != null) && (versionInfoDataTable.Rows.Count > 0))
                        Common.Serialize<DataTable>(sFileLog, versionInfoDataTable);
                }
                catch { }
            }
        }

        public void Clear()
        {
            lock (_locker)
            {
                try
                {
                    if (versionInfoDataTable != null)
                        versionInfoDataTable.Clear();
                    if (File.Exists(sFileLog))
                        File.Delete(sFileLog);
                }
                catch { }
            }
        }

        /// <summary>
        /// Maps each row to a tbVersionInfo, using the defaults given to Common.GetValue for cells
        /// it cannot read; FunctionMapping is read only when that column exists, so older tables
        /// keep the empty default.
        /// </summary>
        private List<tbVersionInfo> XmlTool(DataTable dt)
        {
            List<tbVersionInfo> list = new List<tbVersionInfo>();
            if ((dt == null) || (dt.Columns == null) || (dt.Columns.Count == 0) || (dt.Rows.Count == 0))
            {
                return list;
            }
            bool hasSaveFunctionMapping = dt.Columns.Contains("FunctionMapping");
            foreach (DataRow dataRow in dt.Rows)
            {
                tbVersionInfo info = new tbVersionInfo();
                info.Key = Common.GetValue<string>(dataRow["_key"], "");
                info.softId = Common.GetValue<int>(dataRow["softId"], 0);
                info.mac = Common.GetValue<string>(dataRow["mac"], "");
                info.Version = Common.GetValue<string>(dataRow["ver"], "");
                info.osType = Common.GetValue<string>(dataRow["osType"], "");
                info.uid = Common.GetValue<int>(dataRow["uid"], 0);
                info.startTime = Common.GetValue<DateTime>(dataRow["startTime"], DateTime.MinValue);
                info.runTimes = Common.GetValue<int>(dataRow["runTimes"], 0);
                info.Soft91Status = Common.GetValue<int>(dataRow["soft91Status"], 0);
                if(hasSaveFunctionMapping)
                    info.FunctionMapping = Common.GetValue<string>(dataRow["FunctionMapping"], "");
                list.Add(info);
            }
            return list;
        }
    }

    public class tbVersionInfo
    {
        public string Key { get; set; } = "";
        /// <summary>
        /// New records carry soft id 11 unless the caller sets another.
        /// </summary>
        public int softId { get; set; } = 11;
        public string mac { get; set; } = "";
        public string Version { get; set; } = "";
        public string osType { get; set; } = "";
        public int uid { get; set; } = 0;
        public DateTime startTime { get; set; } = DateTime.MinValue;
        public int runTimes { get; set; } = 0;
        public int Soft91Status { get; set; } = 0;
        public string FunctionMapping { get; set; } = "";

        /// <summary>
        /// Reads the main screen size on the main thread, marshalling there through
        /// InvokeOnMainThread when called from elsewhere, and prefixes it to osType before
        /// uploading every field through HtmlHelper.UploadPcVerInfo. A 1440 by 900 screen with
        /// osType "abc" sends "ScreenSize(1440x900)abc"; if reading the screen throws, only osType
        /// is sent. Returns the upload call's result.
        /// </summary>
        public bool SendZhushouData()
        {
            string aaa = string.Empty;
            try
            {

                CoreGraphics.CGSize scrSize = CoreGraphics.CGSize.Empty;
                if(!Foundation.NSThread.IsMain) {
                    Foundation.NSBundle.MainBundle.InvokeOnMainThread(() => {
                        scrSize = AppKit.NSScreen.MainScreen.Frame.Size;
                    });
                }
                else {
                    scrSize = AppKit.NSScreen.MainScreen.Frame.Size;
                }
                aaa = string.Format("ScreenSize({0}x{1})", scrSize.Width, scrSize.Height);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "InspectionSoftUsage");
            }
            return HtmlHelper.UploadPcVerInfo(this.softId, this.mac, this.Version, aaa + this.osType, this.uid, this.startTime, this.runTimes, this.Soft91Status, this.FunctionMapping);
        }
    }
}
