/*
 * Keeps a SQLite database file of devices, the app packages recorded for each device, and a
 * per-device list of ignored app identifiers. One lazily created instance owns a single shared
 * connection. Construction builds the file and all tables when the file is missing; then Reload
 * opens the connection and upgrades the schema by comparing a version row in t_db_info with a
 * built-in target version. Package rows are keyed to t_devices ids, while the ignore list in
 * t_white_list is keyed to t_my_device ids, so a device id is registered separately in each table
 * on first use. Bulk writes join up to 100 statements into one string and run each batch in its
 * own transaction.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace quameVik.CoreFoundation
{
    public class AppDeviceDB
    {
        /// <summary>
        /// Full path of the database file: the document folder joined directly with the file name,
        /// with no separator added here.
        /// </summary>
        private readonly string _path;

        /// <summary>
        /// The one connection that every query after construction goes through. Reload replaces it,
        /// and Dispose closes it.
        /// </summary>
        private SqliteConnection m_sqliteConn;

        /// <summary>
        /// Schema version this code expects. UpdateDataBase compares the stored version against it.
        /// </summary>
        private Version m_dbVersion;

        /// <summary>
        /// Shared instance. It is created once by GetInstance and is never reset after that, not
        /// even by Dispose.
        /// </summary>
        private static AppDeviceDB m_instance;

        private static readonly object m_lockHelper;

        /// <summary>
        /// Double-checked locking. The outer null test skips the lock once the instance exists. The
        /// inner test stops two threads that both passed the outer test from each building an
        /// instance.
        /// </summary>
        public static AppDeviceDB GetInstance()
        {
            if (AppDeviceDB.m_instance == null)
            {
                lock (AppDeviceDB.m_lockHelper)
                {
                    if (AppDeviceDB.m_instance == null)
                    {
                        AppDeviceDB.m_instance = new AppDeviceDB();
                    }
                }
            }
            return AppDeviceDB.m_instance;
        }

        private AppDeviceDB()
        {
            // The file name is appended as-is, so DocumentFolder must already end with a path
            // separator for the file to land inside that folder.
            this._path = Folder.DocumentFolder + "app_device.sqlite";
            this.m_dbVersion = new Version("1.2.1");
            // The folder has to exist before CreateDataBase can create the file inside it.
            Folder.CheckFolder(Folder.DocumentFolder);
            // Opens the connection and runs schema upgrades. A failure here is swallowed by
            // Reload, so the constructor still returns an instance.
            this.Reload();
        }

        /// <summary>
        /// Closes the shared connection if it is open and ignores any error. A later Reload reopens
        /// it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this.m_sqliteConn != null && this.m_sqliteConn.State == ConnectionState.Open)
                {
                    this.m_sqliteConn.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true only when the file exists or was created, the connection was reopened and
        /// the upgrade step ran without throwing. Any exception yields false.
        /// </summary>
        public bool Reload()
        {
            bool result = false;
            try
            {
                // A brand new file gets every table and a version row through a separate temporary
                // connection.
                if (!File.Exists(this._path))
                {
                    this.CreateDataBase(this._path);
                }
                // Closes the previous connection before replacing it, so repeated reloads do not
                // leave open handles behind.
                if (this.m_sqliteConn != null && this.m_sqliteConn.State == ConnectionState.Open)
                {
                    this.m_sqliteConn.Close();
                }
                this.m_sqliteConn = SQLiteClass.CreateConnectionFromFile(this._path);
                // Runs on every reload, so upgrade steps must tolerate being applied to a database
                // that already has them.
                this.UpdateDataBase();
                result = true;
            }
            catch
            {
            }
            return result;
        }

        private void UpdateDataBase()
        {
            // Despite its name, CheckFileExists tests whether the t_db_info table exists in the
            // open database.
            if (!this.CheckFileExists())
            {
                this.CreateTable_DBInfo(this.m_sqliteConn);
            }
            Version version = this.GetCurrDataBaseVersion();
            // The version is stored as ToString(2), for example "1.2", and parses back as 1.2.
            // Version 1.2 has no build part and so compares below 1.2.1, which means this branch
            // runs on each reload. The IF NOT EXISTS clauses make the repeated table creation a
            // no-op.
            if (version < this.m_dbVersion)
            {
                if (version < new Version("1.2.1"))
                {
                    this.CreateTable_WhiteList(this.m_sqliteConn);
                }
                // Uses UPDATE, which changes nothing when t_db_info has no version row yet.
                this.UpdateDBInfoFieldOfVersion(this.m_dbVersion);
            }
        }

        /// <summary>
        /// Creates all five tables and the version row on a connection of its own, which the
        /// finally block always closes. The &amp;&amp; chain stops at the first table that reports
        /// failure. The version insert runs regardless, and its result is not included in the
        /// return value.
        /// </summary>
        private bool CreateDataBase(string filePath)
        {
            bool result = true;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(filePath);
            bool result2;
            try
            {
                result = (result && this.CreateTable_DBInfo(conn));
                result = (result && this.CreateTable_MyDevices(conn));
                result = (result && this.CreateTable_Apps(conn));
                result = (result && this.CreateTable_Devices(conn));
                result = (result && this.CreateTable_WhiteList(conn));
                // Passes the temporary connection explicitly, because m_sqliteConn is not yet open
                // on the first construction.
                this.InsertDBInfo(this.m_dbVersion, conn);
            }
            catch
            {
                result = false;
            }
            finally
            {
                conn.Close();
            }
            result2 = result;
            return result2;
        }

        /// <summary>
        /// Key/value table for database metadata. Callers write v_key explicitly using the numeric
        /// value of a DBInfoKey instead of relying on AUTOINCREMENT.
        /// </summary>
        private bool CreateTable_DBInfo(SqliteConnection conn)
        {
            string SQL_CREATE_DB_INFO = "CREATE TABLE IF NOT EXISTS t_db_info (v_key INTEGER PRIMARY KEY AUTOINCREMENT, v_info varchar );";
            try
            {
                string msgStr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(SQL_CREATE_DB_INFO, conn, null, null, out msgStr);
                // Success is judged only by the helper leaving its message string empty. An
                // exception counts as failure.
                return string.IsNullOrEmpty(msgStr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Devices registered for the ignore list. Its id becomes device_key in t_white_list.
        /// </summary>
        private bool CreateTable_MyDevices(SqliteConnection conn)
        {
            string SQL_CREATE_Apps = "CREATE TABLE IF NOT EXISTS t_my_device (id integer primary key autoincrement, device_id varchar);";
            try
            {
                string msgStr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(SQL_CREATE_Apps, conn, null, null, out msgStr);
                return string.IsNullOrEmpty(msgStr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// One row per recorded package. device_key refers to t_devices.id, and last_change_time is
        /// written as text in "yyyy-MM-dd HH:mm:ss" form.
        /// </summary>
        private bool CreateTable_Apps(SqliteConnection conn)
        {
            string SQL_CREATE_Apps = "CREATE TABLE IF NOT EXISTS t_app (id integer primary key autoincrement, device_key integer,identifier varchar, version varchar,store_id varchar,item_id varchar,version_id varchar,apple_id varchar,last_change_time datetime);";
            try
            {
                string msgStr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(SQL_CREATE_Apps, conn, null, null, out msgStr);
                return string.IsNullOrEmpty(msgStr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Devices registered for package records. Its id becomes device_key in t_app.
        /// </summary>
        private bool CreateTable_Devices(SqliteConnection conn)
        {
            string SQL_CREATE_Devices = "CREATE TABLE IF NOT EXISTS t_devices (id integer PRIMARY KEY AUTOINCREMENT,deviceID varchar);";
            try
            {
                string msgStr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(SQL_CREATE_Devices, conn, null, null, out msgStr);
                return string.IsNullOrEmpty(msgStr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Ignored app identifiers for each device. device_key refers to t_my_device.id, not
        /// t_devices.id.
        /// </summary>
        private bool CreateTable_WhiteList(SqliteConnection conn)
        {
            string SQL_CREATE_Apps = "CREATE TABLE IF NOT EXISTS t_white_list (id integer primary key autoincrement, device_key integer,identifier varchar, app_name varchar, enable int, display_order int, category int, create_time datetime);";
            try
            {
                string msgStr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(SQL_CREATE_Apps, conn, null, null, out msgStr);
                return string.IsNullOrEmpty(msgStr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the helper whether the sqlite_master count query finds the t_db_info table on the
        /// shared connection.
        /// </summary>
        private bool CheckFileExists()
        {
            string msg = string.Empty;
            return SQLiteClass.CheckExistData("SELECT COUNT(1) AS TableCountFrom_SQLite_master FROM sqlite_master WHERE type='table' and name='t_db_info'", this.m_sqliteConn, out msg);
        }

        /// <summary>
        /// new Version throws on text it cannot parse. That exception propagates up to Reload,
        /// which then returns false.
        /// </summary>
        private Version GetCurrDataBaseVersion()
        {
            Version result = new Version("1.0.0.0");
            string strVersion = this.Get_DBInfo(DBInfoKey.key_Version);
            if (strVersion.Length > 0)
            {
                result = new Version(strVersion);
            }
            return result;
        }

        public string Get_DBInfo(DBInfoKey key)
        {
            string result = "";
            try
            {
                // The key's numeric value is used as v_key. On any failure the exception is
                // swallowed and "" is returned, which callers treat as "not set".
                string sqlString = string.Format("SELECT v_info from t_db_info where v_key={0}", Convert.ToInt32(key));
                DataTable dataTable = SQLiteClass.ExecuteSQL(sqlString, this.m_sqliteConn);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    result = dataTable.Rows[0][0].ToString();
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Writes a metadata row on the shared connection. A second insert with the same key
        /// violates the v_key primary key.
        /// </summary>
        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            return this.InsertDBInfo(key, value, null);
        }

        /// <summary>
        /// Stores only major.minor. For example, 1.2.1 is saved as "1.2".
        /// </summary>
        private bool InsertDBInfo(Version version, SqliteConnection conn)
        {
            return this.InsertDBInfo(DBInfoKey.key_Version, version.ToString(2), conn);
        }

        private bool InsertDBInfo(DBInfoKey key, string value, SqliteConnection conn)
        {
            bool result2 = false;
            // A null connection means the shared one. Only schema creation passes its own
            // temporary connection.
            if (conn == null)
            {
                conn = this.m_sqliteConn;
            }
            try
            {
                string msgStr = string.Empty;
                // The value goes through ReplaceSqlStr before being placed inside the quotes of
                // the SQL text. A null value is stored as empty text.
                SQLiteClass.ExecuteNoneQuery(string.Format("insert into t_db_info(v_key,v_info) values({0},'{1}')", Convert.ToInt32(key), SQLiteClass.ReplaceSqlStr(value ?? string.Empty)), conn, null, null, out msgStr);
                result2 = (msgStr.Length == 0);
            }
            catch
            {
            }
            return result2;
        }

        /// <summary>
        /// Writes major.minor only, matching the format used when the row is first inserted.
        /// </summary>
        private bool UpdateDBInfoFieldOfVersion(Version version)
        {
            return this.UpdateDBInfoValue(DBInfoKey.key_Version, version.ToString(2));
        }

        private bool UpdateDBInfoValue(DBInfoKey key, string value)
        {
            bool result = false;
            try
            {
                string msgStr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(string.Format("update t_db_info set v_info='{0}' where v_key={1}", SQLiteClass.ReplaceSqlStr(value ?? string.Empty), Convert.ToInt32(key)), this.m_sqliteConn, null, null, out msgStr);
                result = (msgStr.Length == 0);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Registers the device in t_devices if it is unknown, then appends one t_app row per
        /// package. Existing rows are not replaced, so calling this twice with the same packages
        /// stores duplicates. An empty list writes nothing and returns true.
        /// </summary>
        public bool Insert_Package_Info(List<PackageInfo> listPackageInfo, string strDeviceId)
        {
            bool result;
            if (strDeviceId.Length == 0)
            {
                result = false;
                return result;
            }
            // Get_DeviceKey returns -1 when the device is unknown. After the insert, the lookup is
            // repeated to read the new id.
            int deviceKey = this.Get_DeviceKey(strDeviceId);
            if (deviceKey < 0)
            {
                this.InsertDeviceInfo(strDeviceId);
                deviceKey = this.Get_DeviceKey(strDeviceId);
            }
            // Still negative here means the device row could not be inserted or read back, so
            // nothing is written.
            if (deviceKey < 0)
            {
                result = false;
                return result;
            }
            result = true;
            IDbTransaction tran = null;
            try
            {
                int i = 0;
                string errStr = string.Empty;
                StringBuilder sqlStrings = new StringBuilder(1024);
                // Statements end with ';' so they can be joined into a single multi-statement
                // command. Dates use the invariant culture so the text format does not depend on
                // the machine locale.
                string format = "insert into t_app (device_key,identifier,version,store_id,item_id,version_id,apple_id,last_change_time) values({0},'{1}','{2}','{3}','{4}','{5}','{6}','{7}');";
                foreach (PackageInfo info in listPackageInfo)
                {
                    i++;
                    sqlStrings.Append(string.Format(format, new object[]
                    {
                        deviceKey,
                        SQLiteClass.ReplaceSqlStr(info.Identifier),
                        SQLiteClass.ReplaceSqlStr(info.Version),
                        SQLiteClass.ReplaceSqlStr(info.StoreId),
                        SQLiteClass.ReplaceSqlStr(info.ItemId),
                        SQLiteClass.ReplaceSqlStr(info.VersionId.ToString()),
                        SQLiteClass.ReplaceSqlStr(info.AppleId),
                        SQLiteClass.ReplaceSqlStr(info.LastModifyDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture))
                    }));
                    // Flushes every 100 statements. For example, 250 packages run as batches of
                    // 100, 100 and 50, each committed in its own transaction. An earlier batch
                    // stays committed even if a later one fails.
                    if (i == 100)
                    {
                        tran = this.m_sqliteConn.BeginTransaction();
                        SQLiteClass.ExecuteNoneQuery(sqlStrings.ToString(), this.m_sqliteConn, null, tran, out errStr);
                        tran.Commit();
                        i = 0;
                        sqlStrings.Length = 0;
                    }
                }
                // Flushes the remainder that did not fill a full batch of 100.
                if (i > 0)
                {
                    tran = this.m_sqliteConn.BeginTransaction();
                    SQLiteClass.ExecuteNoneQuery(sqlStrings.ToString(), this.m_sqliteConn, null, tran, out errStr);
                    tran.Commit();
                }
                // errStr is overwritten by each batch, so the result reflects the last batch that
                // ran.
                result = (errStr.Length == 0);
            }
            catch
            {
                result = false;
            }
            if (tran != null)
            {
                tran.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Wraps the single package in a one-element list for the batch method.
        /// </summary>
        public bool Insert_Package_Info(PackageInfo info, string strDeviceId)
        {
            List<PackageInfo> list = new List<PackageInfo>
            {
                info
            };
            return this.Insert_Package_Info(list, strDeviceId);
        }

        /// <summary>
        /// Returns the packages stored for the device, keyed by Identifier concatenated with
        /// Version, for example "com.x" and "2.0" give "com.x2.0". An unknown device yields an
        /// empty dictionary.
        /// </summary>
        public Dictionary<string, PackageInfo> Get_Package_Info(string strDeviceId)
        {
            Dictionary<string, PackageInfo> dicPackage = new Dictionary<string, PackageInfo>();
            int device_key = this.Get_DeviceKey(strDeviceId);
            if (device_key < 0)
            {
                return dicPackage;
            }
            DataTable dt = SQLiteClass.ExecuteSQL(string.Format("select * from t_app where device_key={0}", device_key), this.m_sqliteConn);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                        PackageInfo info = new PackageInfo();
                        info.Identifier = Common.GetValue<string>(row["identifier"], string.Empty);
                        info.Version = Common.GetValue<string>(row["version"], string.Empty);
                        info.StoreId = Common.GetValue<string>(row["store_id"], string.Empty);
                        info.ItemId = Common.GetValue<string>(row["item_id"], string.Empty);
                        info.VersionId = Common.GetValue<int>(row["version_id"], 0);
                        info.AppleId = Common.GetValue<string>(row["apple_id"], string.Empty);
                        // Falls back to 1 January 1753 when the stored time is missing or
                        // unreadable.
                        info.LastModifyDate = Common.GetValue<DateTime>(row["last_change_time"], Convert.ToDateTime("1753-1-1 00:00:00"));
                        // Assigning through the indexer lets a later row with the same identifier
                        // and version replace an earlier one instead of throwing.
                        dicPackage[info.Identifier + info.Version] = info;
                    }
                    catch (Exception ex)
                    {
                        // A row that fails to convert is logged and skipped; the remaining rows
                        // are still read.
                        Debug.WriteLine(ex.ToString());
                    }
                }
            }
            return dicPackage;
        }

        /// <summary>
        /// Looks up the id in t_devices for the given device id. Returns -1 when there is no row or
        /// the id cannot be read.
        /// </summary>
        private int Get_DeviceKey(string strDeviceId)
        {
            int result = -1;
            DataTable dt = SQLiteClass.ExecuteSQL(string.Format("select id from t_devices where deviceID='{0}' limit 0,1", SQLiteClass.ReplaceSqlStr(strDeviceId ?? string.Empty)), this.m_sqliteConn);
            if (dt != null && dt.Rows.Count > 0)
            {
                result = Common.GetValue<int>(dt.Rows[0]["id"], -1);
            }
            return result;
        }

        public bool InsertDeviceInfo(string strDeviceId, bool blnCheckExist)
        {
            // Short-circuits: returns true at once when blnCheckExist is true. Otherwise it
            // returns true when a positive id already exists, and inserts a new row only when the
            // device is absent.
            return blnCheckExist || this.Get_DeviceKey(strDeviceId) > 0 || this.InsertDeviceInfo(strDeviceId);
        }

        /// <summary>
        /// Inserts without checking for an existing row, so calling it twice stores the same device
        /// id twice; the lookups then read only the first match.
        /// </summary>
        public bool InsertDeviceInfo(string strDeviceId)
        {
            string msgStr = string.Empty;
            SQLiteClass.ExecuteNoneQuery(string.Format("insert into t_devices (deviceID) values ('{0}');", SQLiteClass.ReplaceSqlStr(strDeviceId ?? string.Empty)), this.m_sqliteConn, null, null, out msgStr);
            return msgStr.Length == 0;
        }

        /// <summary>
        /// Returns -1 when the count cannot be read.
        /// </summary>
        public int GetDeviceCount()
        {
            int result = -1;
            DataTable dt = SQLiteClass.ExecuteSQL("select count(1) from t_devices", this.m_sqliteConn);
            if (dt != null && dt.Rows.Count > 0)
            {
                result = Common.GetValue<int>(dt.Rows[0][0], -1);
            }
            return result;
        }

        /// <summary>
        /// Same batching as Insert_Package_Info, but the rows go into t_white_list with app_name
        /// empty, enable 1, display_order 0, category 0 and the local creation time. The device is
        /// keyed through t_my_device, not t_devices.
        /// </summary>
        public bool Insert_Ignore_Package_Info(List<string> lstIdentifier, string strDeviceId)
        {
            bool result;
            if (strDeviceId.Length == 0)
            {
                result = false;
                return result;
            }
            // Registers the device in t_my_device on first use, then repeats the lookup to get the
            // new id.
            int nDeviceId = this.Get_MyDeviceId(strDeviceId);
            if (nDeviceId < 0)
            {
                this.InsertIgnoreDeviceInfo(strDeviceId);
                nDeviceId = this.Get_MyDeviceId(strDeviceId);
            }
            if (nDeviceId < 0)
            {
                result = false;
                return result;
            }
            result = true;
            IDbTransaction tran = null;
            try
            {
                int i = 0;
                string errStr = string.Empty;
                StringBuilder sqlStrings = new StringBuilder(1024);
                string format = "insert into t_white_list (device_key,identifier,app_name,enable,display_order,category,create_time) values({0},'{1}','',1,0,0,datetime('now', 'localtime'));";
                foreach (string identifier in lstIdentifier)
                {
                    i++;
                    sqlStrings.Append(string.Format(format, nDeviceId, SQLiteClass.ReplaceSqlStr(identifier)));
                    if (i == 100)
                    {
                        tran = this.m_sqliteConn.BeginTransaction();
                        SQLiteClass.ExecuteNoneQuery(sqlStrings.ToString(), this.m_sqliteConn, null, tran, out errStr);
                        tran.Commit();
                        i = 0;
                        sqlStrings.Length = 0;
                    }
                }
                if (i > 0)
                {
                    tran = this.m_sqliteConn.BeginTransaction();
                    SQLiteClass.ExecuteNoneQuery(sqlStrings.ToString(), this.m_sqliteConn, null, tran, out errStr);
                    tran.Commit();
                }
                // Reports only the message from the last batch executed. An empty identifier list
                // leaves errStr empty and returns true.
                result = (errStr.Length == 0);
            }
            catch
            {
                result = false;
            }
            if (tran != null)
            {
                tran.Dispose();
            }
            return result;
        }

        public bool Insert_Ignore_Package_Info(string strIdentifier, string strDeviceId)
        {
            List<string> list = new List<string>
            {
                strIdentifier
            };
            return this.Insert_Ignore_Package_Info(list, strDeviceId);
        }

        /// <summary>
        /// Deletes the given identifiers for the device in batches of 100 transactions. An unknown
        /// device returns false without touching the database. An empty list returns true.
        /// </summary>
        public bool Remove_Ignore_Package_Info(List<string> lstIdentifier, string strDeviceId)
        {
            bool result = false;
            IDbTransaction tran = null;
            int nDeviceId = this.Get_MyDeviceId(strDeviceId);
            // The device is not registered here, unlike in the insert path, because there is
            // nothing to delete for an unknown device.
            if (nDeviceId >= 0)
            {
                try
                {
                    int i = 0;
                    string errStr = string.Empty;
                    StringBuilder sqlStrings = new StringBuilder(1024);
                    string format = "delete from t_white_list where device_key={0} and identifier='{1}';";
                    foreach (string identifier in lstIdentifier)
                    {
                        i++;
                        sqlStrings.Append(string.Format(format, nDeviceId, SQLiteClass.ReplaceSqlStr(identifier)));
                        if (i == 100)
                        {
                            tran = this.m_sqliteConn.BeginTransaction();
                            SQLiteClass.ExecuteNoneQuery(sqlStrings.ToString(), this.m_sqliteConn, null, tran, out errStr);
                            tran.Commit();
                            i = 0;
                            sqlStrings.Length = 0;
                        }
                    }
                    if (i > 0)
                    {
                        tran = this.m_sqliteConn.BeginTransaction();
                        SQLiteClass.ExecuteNoneQuery(sqlStrings.ToString(), this.m_sqliteConn, null, tran, out errStr);
                        tran.Commit();
                    }
                    // Identifiers with no matching row delete nothing, and the result still
                    // reports success as long as the helper left errStr empty.
                    result = (errStr.Length == 0);
                }
                catch
                {
                }
            }
            if (tran != null)
            {
                tran.Dispose();
            }
            return result;
        }

        public bool Remove_Ignore_Package_Info(string strIdentifier, string strDeviceId)
        {
            List<string> list = new List<string>
            {
                strIdentifier
            };
            return this.Remove_Ignore_Package_Info(list, strDeviceId);
        }

        /// <summary>
        /// Returns the ignored identifiers for the device in row order, with empty and repeated
        /// identifiers dropped. An unknown device yields an empty list.
        /// </summary>
        public List<string> Get_Ignore_Package_Info(string strDeviceId)
        {
            List<string> list_strIdentifier = new List<string>();
            int nDeviceId = this.Get_MyDeviceId(strDeviceId);
            if (nDeviceId < 0)
            {
                return list_strIdentifier;
            }
            DataTable dt = SQLiteClass.ExecuteSQL(string.Format("select * from t_white_list where device_key={0}", nDeviceId), this.m_sqliteConn);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    string strIdentifier = Common.GetValue<string>(row["identifier"], string.Empty);
                    // List.Contains makes this check linear, so deduplication costs grow with the
                    // square of the row count.
                    if (strIdentifier.Length > 0 && !list_strIdentifier.Contains(strIdentifier))
                    {
                        list_strIdentifier.Add(strIdentifier);
                    }
                }
            }
            return list_strIdentifier;
        }

        /// <summary>
        /// Same lookup as Get_DeviceKey but against t_my_device. It returns -1 when the device is
        /// absent.
        /// </summary>
        private int Get_MyDeviceId(string strDeviceId)
        {
            int result = -1;
            DataTable dt = SQLiteClass.ExecuteSQL(string.Format("select id from t_my_device where device_id='{0}' limit 0,1", SQLiteClass.ReplaceSqlStr(strDeviceId ?? string.Empty)), this.m_sqliteConn);
            if (dt != null && dt.Rows.Count > 0)
            {
                result = Common.GetValue<int>(dt.Rows[0]["id"], -1);
            }
            return result;
        }

        /// <summary>
        /// Inserts without checking for an existing row. Insert_Ignore_Package_Info calls it only
        /// after a failed lookup.
        /// </summary>
        public bool InsertIgnoreDeviceInfo(string strDeviceId)
        {
            string msgStr = string.Empty;
            SQLiteClass.ExecuteNoneQuery(string.Format("insert into t_my_device (device_id) values ('{0}');", SQLiteClass.ReplaceSqlStr(strDeviceId ?? string.Empty)), this.m_sqliteConn, null, null, out msgStr);
            return msgStr.Length == 0;
        }

        /// <summary>
        /// Runs before the first use of the type, so the lock object already exists when
        /// GetInstance first takes the lock.
        /// </summary>
        static AppDeviceDB()
        {
            AppDeviceDB.m_instance = null;
            AppDeviceDB.m_lockHelper = new object();
        }
    }
}
