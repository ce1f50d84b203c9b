/*
 * Keeps a local SQLite catalogue of firmware records (version, product type, size, hashes,
 * download path and status), plus a small AppInfo key/value table that holds the schema version. A
 * single lazily created instance owns one long-lived connection. Reload opens that connection
 * after creating the database file and its tables if they are missing. Reads and AppInfo writes go
 * through this shared connection. Insert, update and delete each open their own connection to the
 * same file, join many SQL statements into one string and run them in transactions of at most 100
 * records. Rows come back as FirmwareInfo objects, either as a list or keyed by Version plus
 * ProductType.
 */
using Foundation;
using System;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Reach it through GetInstance, because the constructor is private; building it opens the
    /// database as a side effect.
    /// </summary>
    public class FlashFirmwareDB
    {
        /// <summary>
        /// Public default text. In this class its only use is as the argument to string.Format when
        /// the firmware table is created.
        /// </summary>
        public static string NOVALUE = "未知";
        /// <summary>
        /// Full path of the SQLite file, fixed in the constructor. Every connection in this class,
        /// both shared and per-call, opens this one file.
        /// </summary>
        readonly string _ConfigDBFile;
        /// <summary>
        /// Long-lived connection used by Reload, the AppInfo helpers and both Get_ methods. Reload
        /// replaces it, and Dispose closes it.
        /// </summary>
        private SqliteConnection _Connection;
        /// <summary>
        /// Version stamped into a newly created database, and also the threshold below which
        /// checkDBTable rewrites the stored version.
        /// </summary>
        private Version _MinAccpetDBVersion;
        #region Single
        static FlashFirmwareDB _instance = null;
        static readonly object objLock = new object();
        /// <summary>
        /// Double-checked locking. The unlocked null test skips the lock once the instance exists.
        /// The second test inside the lock stops two threads that both saw null from each building
        /// an instance and each opening the database.
        /// </summary>
        public static FlashFirmwareDB GetInstance()
        {
            if (_instance == null)
            {
                lock(objLock)
                {
                    if(_instance == null)
                    {
                        _instance = new FlashFirmwareDB();
                    }
                }
            }
            return _instance;
        }
        #endregion
        #region Builder
        /// <summary>
        /// The document folder is checked before Reload runs, so the database file can be created
        /// there on first use.
        /// </summary>
        private FlashFirmwareDB()
        {
            _ConfigDBFile = string.Concat(Folder.DocumentFolder, "/ConsoleLogRecord.db");
            _MinAccpetDBVersion = new Version("1.0.0");
            Folder.CheckFolder(Folder.DocumentFolder);
            Reload();
        }

        /// <summary>
        /// Closes only the shared connection. The per-call connections opened by insert, update and
        /// delete are closed inside those methods. Errors while closing are swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_Connection != null && _Connection.State == ConnectionState.Open)
                {
                    _Connection.Close();
                }
            }
            catch { }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns false if any step throws, including a stored version string that Version cannot
        /// parse. In that case the shared connection may be left closed or unset.
        /// </summary>
        public bool Reload()
        {
            bool result = false;
            try
            {
                // A missing file is built and stamped through a separate short-lived connection in
                // createDB, before the shared connection is opened on it.
                if (!System.IO.File.Exists(_ConfigDBFile))
                {
                    createDB(_ConfigDBFile);
                }
                // Any open shared connection is closed before it is replaced, so that calling
                // Reload again does not leave the old one open.
                if (_Connection != null && _Connection.State == ConnectionState.Open)
                {
                    _Connection.Close();
                }
                _Connection = SQLiteClass.CreateConnectionFromFile(_ConfigDBFile);

                // The table check runs on every load, so an existing file that lacks the AppInfo
                // table gets it added here.
                checkDBTable();
                result = true;
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Needs _Connection to be open already. isExistAppInfoTable, getDBVersion and
        /// Set_DBVersion all use the shared connection.
        /// </summary>
        private void checkDBTable()
        {
            if (!isExistAppInfoTable())
            {
                createAppInfoTable(_Connection);
            }
            // A file with no stored version reads as 1.0.0 (see getDBVersion), so it is treated as
            // current rather than as older.
            Version dbVer = getDBVersion();
            if (dbVer < _MinAccpetDBVersion)
            {
                // The version is stamped before the upgrade statements run, and their results are
                // not checked. Set_DBVersion stores only major and minor, so 1.0.0 is written as
                // "1.0".
                Set_DBVersion(_MinAccpetDBVersion);
                //升级更新SQL

                if (dbVer < new Version("1.0.1"))
                {
                    upgradeConsolTable(_Connection);
                }

                if (dbVer < new Version("1.0.0"))
                {
                    altertConsolTable(_Connection);
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; chain short-circuits: if the AppInfo table fails, the firmware table is
        /// not attempted and the method returns false. The connection is closed in finally whether
        /// or not a step throws.
        /// </summary>
        private bool createDB(string file)
        {
            bool result = true;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(file);
            try
            {
                result = result && createAppInfoTable(conn);
                result = result && createConsolTable(conn);
                // Passes the new local connection explicitly, because on first run the shared
                // connection has not been opened yet.
                Set_DBVersion(_MinAccpetDBVersion, conn);
            }
            catch
            {
                result = false;
            }
            finally
            {
                conn.Close();
            }
            return result;
        }


        /// <summary>
        /// ID is the primary key, so the table holds at most one row per DBInfoKey. Set_DBInfo
        /// relies on this for its INSERT OR REPLACE.
        /// </summary>
        private bool createAppInfoTable(SqliteConnection conn)
        {

            string sql = @"Create Table AppInfo 
                          (
                            ID           NVARCHAR2(32)   NOT NULL,  
                            Version      NVARCHAR2( 20 ) ,        
                            PRIMARY KEY (ID)
                          );";
            try
            {
                string strErr = string.Empty; ;
                SQLiteClass.ExecuteNoneQuery(sql, conn, null, null, out strErr);
                // Success means the helper reported no error text. Exceptions are also mapped to
                // false.
                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// An INTEGER column declared as the primary key acts as SQLite's rowid alias. Inserts that
        /// leave ID out therefore get a new number, so nothing stops two rows with the same Version
        /// and ProductType. CreateDate fills itself from CURRENT_TIMESTAMP when a row is inserted.
        /// </summary>
        private bool createConsolTable(SqliteConnection conn)
        {
            string strSQL = @" CREATE TABLE [FlashFirmwareVersion](
	                        [ID] INTEGER NOT NULL,
	                        [Version] [nvarchar](50) NULL,
	                        [Name] [nvarchar](100) NULL,
	                        [Size] [bigint] NULL,
	                        [SizeDescription] [nvarchar](50) NULL,
	                        [FirmwarePath] [nvarchar](255) NULL,
	                        [ProductVersion] [nvarchar](50) NULL,
	                        [Status] [int] NULL,
	                        [DowmloadUrl] [nvarchar](255) NULL,
	                        [ProductType] [nvarchar](50) NULL,
	                        [IsBeta] [blob] NULL,
	                        [Md5] [nvarchar](50) NULL,
	                        [Product] [nvarchar](50) NULL,
	                        [DeviceName] [nvarchar](100) NULL,
	                        [CanRestore] [blob] NULL,
	                        [CanJailbreak] [blob] NULL,
	                        [BuildVersion] [nvarchar](50) NULL,
	                        [Sha1] [nvarchar](50) NULL,
	                        [CreateDate] [datetime] NOT NULL CONSTRAINT [DF_Table1_CreateDateTime]  DEFAULT (CURRENT_TIMESTAMP),
                            CONSTRAINT [PK_Table1] PRIMARY KEY(ID)
                        );";
            try
            {
                strSQL = string.Format(strSQL, NOVALUE);
                string strErr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(strSQL, conn, null, null, out strErr);
                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Called from checkDBTable when the stored version is below 1.0.1. It reports success by
        /// whether the helper returned error text.
        /// </summary>
        private bool upgradeConsolTable(SqliteConnection conn)
        {
            string strSQL = "";
            try
            {
                string strErr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(strSQL, conn, null, null, out strErr);
                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Called from checkDBTable when the stored version is below 1.0.0. It uses the same
        /// success rule as the method above.
        /// </summary>
        private bool altertConsolTable(SqliteConnection conn)
        {
            string strSQL = "";
            try
            {
                string strErr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(strSQL, conn, null, null, out strErr);
                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up the table's entry in SQLite's schema catalogue through the shared connection.
        /// The result is whatever CheckExistData reports for that query.
        /// </summary>
        private bool isExistAppInfoTable()
        {
            string sql = @"select * from sqlite_master where type='Table' AND name='AppInfo'";

            string strErr = string.Empty;
            return SQLiteClass.CheckExistData(sql, _Connection, out strErr);
        }

        /// <summary>
        /// An empty result from Get_DBInfo, meaning no row or a failed read, falls back to 1.0.0.
        /// Text that is not a valid version makes the Version constructor throw, and this method
        /// does not catch that.
        /// </summary>
        private Version getDBVersion()
        {
            Version result = new Version("1.0.0");
            string ver = Get_DBInfo(DBInfoKey.key_Version);
            if (ver.Length > 0)
            {
                result = new Version(ver);
            }
            return result;
        }

        #endregion


        #region -AppInfo-
        /// <summary>
        /// The key is written into the SQL as the enum's numeric value: ToString("d") gives the
        /// digits, and they are converted to int. Returns "" when there is no row or when the query
        /// throws.
        /// </summary>
        public string Get_DBInfo(DBInfoKey key)
        {
            string result = "";
            try
            {
                System.Data.DataTable dt = SQLiteClass.ExecuteSQL($"SELECT Version FROM AppInfo where ID = { Convert.ToInt32(key.ToString("d")) }", _Connection);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = dt.Rows[0][0].ToString();
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Public write through the shared connection. Passing null for the connection makes
        /// Set_DBInfo fall back to _Connection.
        /// </summary>
        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            return Set_DBInfo(key, value, null);
        }

        /// <summary>
        /// Keeps two components only, so a version of 1.0.1 would be stored as "1.0".
        /// </summary>
        private bool Set_DBVersion(Version version, SqliteConnection conn)
        {
            return Set_DBInfo(DBInfoKey.key_Version, version.ToString(2), conn);
        }

        /// <summary>
        /// A null connection means the shared one. createDB passes its own connection because the
        /// shared one is not open yet at that point. INSERT OR REPLACE on the ID key overwrites any
        /// earlier value for the same key.
        /// </summary>
        private bool Set_DBInfo(DBInfoKey key, string value, SqliteConnection conn)
        {
            bool result = false;
            if (conn == null)
            {
                conn = _Connection;
            }
            try
            {
                string strErr = string.Empty;
                SQLiteClass.ExecuteNoneQuery($"INSERT OR REPLACE INTO AppInfo(ID, Version) VALUES({Convert.ToInt32(key.ToString("d"))}, '{SQLiteClass.ReplaceSqlStr(value)}')", conn, null, null, out strErr);
                // Only the error text decides the result. An exception leaves result false.
                result = strErr.Length == 0;
            }
            catch { }
            return result;
        }

        /// <summary>
        /// This overload always writes through the shared connection. checkDBTable uses it after
        /// Reload has opened that connection.
        /// </summary>
        private bool Set_DBVersion(Version version)
        {
            return Set_DBInfo(DBInfoKey.key_Version, version.ToString(2));
        }

        private bool Set_DBInfo(DBInfoKey key, string value)
        {
            bool result = false;
            try
            {
                string strErr = string.Empty;
                SQLiteClass.ExecuteNoneQuery($"INSERT OR REPLACE INTO AppInfo(ID, Version) VALUES({Convert.ToInt32(key.ToString("d"))}, '{SQLiteClass.ReplaceSqlStr(value)}')", _Connection, null, null, out strErr);
                result = strErr.Length == 0;
            }
            catch { }
            return result;
        }

        #endregion

        #region -FlashFirmwareVersion-
        /// <summary>
        /// Turns query rows into a map keyed by Version concatenated with ProductType; for example,
        /// "9.3.5" and "iPad2,1" give the key "9.3.52,1" with "iPad" in between, that is
        /// "9.3.5iPad2,1". A row whose conversion throws is written to the debug output and
        /// skipped. The rest of the rows are still processed.
        /// </summary>
        private Dictionary<string, FirmwareInfo> getDictFirmwareInfo(System.Data.DataTable dt)
        {
            var listResult = new Dictionary<string, FirmwareInfo>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow item in dt.Rows)
                {
                    try
                    {
                        FirmwareInfo model = new FirmwareInfo();
                        model.Version = Common.GetValue<string>(item["Version"], string.Empty);
                        model.Name = Common.GetValue<string>(item["Name"], string.Empty);
                        model.Size = Common.GetValue<long>(item["Size"], 0);
                        model.SizeDescription = Common.GetValue<string>(item["SizeDescription"], string.Empty);
                        model.FirmwarePath = Common.GetValue<string>(item["FirmwarePath"], string.Empty);
                        model.ProductVersion = Common.GetValue<string>(item["ProductVersion"], string.Empty);

                        // A null Status falls back to "none", which parses case-insensitively to
                        // FirmwareStatus.None.
                        string strStatus = Common.GetValue<string>(item["Status"], "none");
                        model.Status = parseFirmwareStatus(strStatus);
                        model.DowmloadUrl = Common.GetValue<string>(item["DowmloadUrl"], string.Empty);
                        model.ProductType = Common.GetValue<string>(item["ProductType"], string.Empty);
                        // The flag columns are read as byte arrays, decoded with the default
                        // encoding and compared against "true" in lower case. This matches the
                        // text of bool.ToString() ("True") written on insert. A value that is not
                        // a byte array makes the cast throw, and the row is skipped.
                        string isBeta = System.Text.Encoding.Default.GetString((byte[])item["IsBeta"]).ToLower();
                        model.IsBata = isBeta == "true";
                        model.Md5 = Common.GetValue<string>(item["Md5"], string.Empty);
                        model.Category = Common.GetValue<string>(item["Product"], string.Empty);
                        model.DeviceName = Common.GetValue<string>(item["DeviceName"], string.Empty);
                        string strCanRestore = System.Text.Encoding.Default.GetString((byte[])item["CanRestore"]).ToLower();
                        model.CanRestore = strCanRestore == "true";
                        string strCanJailbreak = System.Text.Encoding.Default.GetString((byte[])item["CanJailbreak"]).ToLower();
                        model.CanJailbreak = strCanJailbreak == "true";
                        model.BuildVersion = Common.GetValue<string>(item["BuildVersion"], string.Empty);
                        model.Sha1 = Common.GetValue<string>(item["Sha1"], string.Empty);
                        // Only the first row for each key is kept. The query orders rows by
                        // ProductType and then Version descending, and that order decides which
                        // duplicate wins.
                        if (!listResult.ContainsKey(model.Version + model.ProductType))
                        {
                            listResult.Add(model.Version + model.ProductType, model);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine(ex.ToString());
                    }
                }
            }
            return listResult;
        }

        /// <summary>
        /// Same row mapping as the dictionary version, but returns a list. Unlike there, Status is
        /// read with ToString() and has no "none" fallback.
        /// </summary>
        private List<FirmwareInfo> getFirmwareInfo(System.Data.DataTable dt)
        {
            var listResult = new List<FirmwareInfo>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow item in dt.Rows)
                {
                    try
                    {
                        FirmwareInfo model = new FirmwareInfo();
                        model.Version = Common.GetValue<string>(item["Version"], string.Empty);
                        model.Name = Common.GetValue<string>(item["Name"], string.Empty);
                        model.Size = Common.GetValue<long>(item["Size"], 0);
                        model.SizeDescription = Common.GetValue<string>(item["SizeDescription"], string.Empty);
                        model.FirmwarePath = Common.GetValue<string>(item["FirmwarePath"], string.Empty);
                        model.ProductVersion = Common.GetValue<string>(item["ProductVersion"], string.Empty);
                        string strStatus = item["Status"].ToString();
                        model.Status = parseFirmwareStatus(strStatus);
                        model.DowmloadUrl = Common.GetValue<string>(item["DowmloadUrl"], string.Empty);
                        model.ProductType = Common.GetValue<string>(item["ProductType"], string.Empty);
                        string isBeta = System.Text.Encoding.Default.GetString((byte[])item["IsBeta"]).ToLower();
                        model.IsBata = isBeta == "true";
                        model.Md5 = Common.GetValue<string>(item["Md5"], string.Empty);
                        model.BuildVersion = Common.GetValue<string>(item["BuildVersion"], string.Empty);
                        model.Sha1 = Common.GetValue<string>(item["Sha1"], string.Empty);

                        model.Category = Common.GetValue<string>(item["Product"], string.Empty);
                        model.DeviceName = Common.GetValue<string>(item["DeviceName"], string.Empty);
                        string strCanRestore = System.Text.Encoding.Default.GetString((byte[])item["CanRestore"]).ToLower();
                        model.CanRestore = strCanRestore == "true";
                        string strCanJailbreak = System.Text.Encoding.Default.GetString((byte[])item["CanJailbreak"]).ToLower();
                        model.CanJailbreak = strCanJailbreak == "true";

                        // Contains uses FirmwareInfo's own equality, so what counts as a duplicate
                        // here depends on that type.
                        if (!listResult.Contains(model))
                        {
                            listResult.Add(model);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine(ex.ToString());
                    }
                }
            }
            return listResult;
        }

        /// <summary>
        /// Matches enum names case-insensitively, so "downloaded" and "Downloaded" both parse. Any
        /// text that is not a name, such as an empty string, is logged and becomes None.
        /// </summary>
        private FirmwareStatus parseFirmwareStatus(string str)
        {
            FirmwareStatus result = FirmwareStatus.None;
            try
            {
                result = (FirmwareStatus)Enum.Parse(typeof(FirmwareStatus), str, true);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// strWhere is placed verbatim between the table name and the ORDER BY. The caller must
        /// pass a whole clause, such as "where ProductType = 'x'", or an empty string.
        /// </summary>
        public Dictionary<string, FirmwareInfo> Get_AllFirmware_Info(string strWhere)
        {
            var dictResult = new Dictionary<string, FirmwareInfo>();
            System.Data.DataTable dt = SQLiteClass.ExecuteSQL($"select Version,Name,Status,Size,SizeDescription,FirmwarePath,ProductVersion,DowmloadUrl,ProductType,IsBeta,Md5,Product,DeviceName,CanRestore,CanJailbreak,BuildVersion,Sha1 from FlashFirmwareVersion { strWhere } order by ProductType,Version desc", _Connection);
            return getDictFirmwareInfo(dt);
        }

        /// <summary>
        /// Same query and ordering as Get_AllFirmware_Info, but rows are mapped by getFirmwareInfo
        /// into a list.
        /// </summary>
        public List<FirmwareInfo> Get_Firmware_Info(string strWhere)
        {
            var listResult = new List<FirmwareInfo>();
            System.Data.DataTable dt = SQLiteClass.ExecuteSQL($"select Version,Name,Status,Size,SizeDescription,FirmwarePath,ProductVersion,DowmloadUrl,ProductType,IsBeta,Md5,Product,DeviceName,CanRestore,CanJailbreak,BuildVersion,Sha1 from FlashFirmwareVersion { strWhere } order by ProductType,Version desc", _Connection);
            return getFirmwareInfo(dt);
        }

        /// <summary>
        /// Wraps a single record so that it goes through the batched path.
        /// </summary>
        public bool Insert_Firmware_Info(FirmwareInfo info)
        {
            var list = new List<FirmwareInfo>();
            list.Add(info);
            return Insert_Firmware_Info(list);
        }

        /// <summary>
        /// Opens its own connection to the file rather than using the shared one. All statements
        /// are appended into one string and sent as one batch per transaction.
        /// </summary>
        public bool Insert_Firmware_Info(List<FirmwareInfo> listPackageInfo)
        {
            bool result = true;
            IDbTransaction trans = null;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(_ConfigDBFile);
            try
            {
                int idx = 0;
                string strErr = string.Empty; ;
                System.Text.StringBuilder SQLValues = new System.Text.StringBuilder(1024);
                // ID is left out, so each insert gets a new rowid. Status, the flags and Size are
                // written as their ToString() text inside quotes.
                string strInsert = "insert into main.FlashFirmwareVersion(Version,Name,Size,SizeDescription,FirmwarePath,ProductVersion,Status,DowmloadUrl,ProductType,IsBeta,Md5,Product,DeviceName,CanRestore,CanJailbreak,BuildVersion,Sha1) values('{0}', '{1}','{2}', '{3}','{4}', '{5}','{6}', '{7}','{8}', '{9}', '{10}', '{11}', '{12}', '{13}', '{14}', '{15}', '{16}');";
                foreach (FirmwareInfo model in listPackageInfo)
                {
                    idx++;
                    SQLValues.Append(string.Format(strInsert,
                        SQLiteClass.ReplaceSqlStr(model.Version), SQLiteClass.ReplaceSqlStr(model.Name), model.Size, SQLiteClass.ReplaceSqlStr(model.SizeDescription), SQLiteClass.ReplaceSqlStr(model.FirmwarePath), SQLiteClass.ReplaceSqlStr(model.ProductVersion), model.Status.ToString(), SQLiteClass.ReplaceSqlStr(model.DowmloadUrl), SQLiteClass.ReplaceSqlStr(model.ProductType), model.IsBata.ToString(), SQLiteClass.ReplaceSqlStr(model.Md5), SQLiteClass.ReplaceSqlStr(model.Category), SQLiteClass.ReplaceSqlStr(model.DeviceName), model.CanRestore.ToString(), model.CanJailbreak.ToString(), SQLiteClass.ReplaceSqlStr(model.BuildVersion.ToString()), SQLiteClass.ReplaceSqlStr(model.Sha1.ToString())));
                    // Every 100 records the accumulated statements run in one transaction. Then
                    // the counter and the builder are reset. For example, 250 records run as
                    // batches of 100, 100 and 50.
                    if (idx == 100)
                    {
                        trans = conn.BeginTransaction();
                        SQLiteClass.ExecuteNoneQuery(SQLValues.ToString(), conn, null, trans, out strErr);
                        if (strErr.Length == 0)
                        {
                            trans.Commit();
                        }
                        // A failed batch is rolled back and logged together with its SQL. strErr
                        // is then cleared, so the later batches still run.
                        if (strErr.Length > 0)
                        {
                            trans.Rollback();
                            Common.LogException($"SQL执行失败 { strErr }\n - SQL:{ SQLValues.ToString() }");
                            strErr = string.Empty;
                        }
                        idx = 0;
                        SQLValues.Length = 0;
                    }
                }
                // Runs the remainder that did not fill a batch of 100. An empty list reaches
                // neither branch and returns true.
                if (idx > 0)
                {
                    trans = conn.BeginTransaction();
                    SQLiteClass.ExecuteNoneQuery(SQLValues.ToString(), conn, null, trans, out strErr);
                    if (strErr.Length == 0)
                    {
                        trans.Commit();
                    }
                    if (strErr.Length > 0)
                    {

                        trans.Rollback();
                        Common.LogException($"SQL执行失败 { strErr }\n - SQL:{ SQLValues.ToString() }");
                        strErr = string.Empty;
                    }
                }

                // Because strErr is cleared after each logged failure, the result here depends on
                // the final state of strErr, and is false only when an exception is caught.
                result = strErr.Length == 0;
            }
            catch
            {
                result = false;
            }
            // Disposes the transaction from the last batch. Each batch assigns a new one to this
            // variable.
            if (trans != null)
            {
                trans.Dispose();
            }
            // The per-call connection is closed and disposed only if it is still open.
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            return result;
        }

        public bool Update_Firmware_Info(FirmwareInfo info)
        {
            var list = new List<FirmwareInfo>();
            list.Add(info);
            return Update_Firmware_Info(list);
        }

        /// <summary>
        /// Same batching scheme as the insert path. Each record becomes a parameterised DELETE
        /// followed by a REPLACE, so a record replaces its existing row rather than adding a
        /// duplicate.
        /// </summary>
        public bool Update_Firmware_Info(List<FirmwareInfo> listPackageInfo)
        {
            bool result = true;
            IDbTransaction trans = null;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(_ConfigDBFile);
            try
            {
                int idx = 0;
                string strErr = string.Empty; ;
                System.Text.StringBuilder SQLValues = new System.Text.StringBuilder();
                List<SqliteParameter> paras = new List<SqliteParameter>();
                // The table is keyed by ID only, so REPLACE alone would add a second row; the row
                // with the same Version and ProductType is deleted first.
                string strReplace = "DELETE FROM FlashFirmwareVersion WHERE Version = @Version{17} AND ProductType = @ProductType{17}; REPLACE INTO FlashFirmwareVersion(Version, Name, Size, SizeDescription, FirmwarePath, ProductVersion, Status,DowmloadUrl,ProductType,IsBeta,Md5,Product,DeviceName,CanRestore,CanJailbreak,BuildVersion,Sha1) VALUES('{0}', '{1}', {2}, '{3}', '{4}', '{5}', '{6}','{7}','{8}','{9}','{10}','{11}', '{12}', '{13}', '{14}', '{15}', '{16}');";
                foreach (FirmwareInfo model in listPackageInfo)
                {
                    // Maps Downloaded and Import to themselves and every other status to
                    // UnDownload.
                    int iStatus;
                    if (model.Status == FirmwareStatus.Downloaded)
                    {
                        iStatus = Convert.ToInt32(FirmwareStatus.Downloaded);
                    }
                    else if (model.Status == FirmwareStatus.Import)
                    {
                        iStatus = Convert.ToInt32(FirmwareStatus.Import);
                    }
                    else
                    {
                        iStatus = Convert.ToInt32(FirmwareStatus.UnDownload);
                    }
                    idx++;
                    // The last format argument, idx, fills {17}. This gives each statement in a
                    // batch its own parameter names: the first record uses @Version1 and
                    // @ProductType1, the second @Version2, and so on. The numbers restart at 1
                    // after each batch.
                    SQLValues.Append(string.Format(strReplace,
                        SQLiteClass.ReplaceSqlStr(model.Version), SQLiteClass.ReplaceSqlStr(model.Name), model.Size, SQLiteClass.ReplaceSqlStr(model.SizeDescription), SQLiteClass.ReplaceSqlStr(model.FirmwarePath), SQLiteClass.ReplaceSqlStr(model.ProductVersion), model.Status, SQLiteClass.ReplaceSqlStr(model.DowmloadUrl), SQLiteClass.ReplaceSqlStr(model.ProductType), model.IsBata.ToString(), SQLiteClass.ReplaceSqlStr(model.Md5), SQLiteClass.ReplaceSqlStr(model.Category), SQLiteClass.ReplaceSqlStr(model.DeviceName), model.CanRestore.ToString(), model.CanJailbreak.ToString(), SQLiteClass.ReplaceSqlStr(model.BuildVersion.ToString()), SQLiteClass.ReplaceSqlStr(model.Sha1.ToString()), idx));
                    // The DELETE matches on these parameters rather than on quoted text. A null
                    // Version or ProductType is bound as an empty string.
                    paras.Add(new SqliteParameter("@Version" + idx, model.Version ?? string.Empty));
                    paras.Add(new SqliteParameter("@ProductType" + idx, model.ProductType ?? string.Empty));
                    if (idx == 100)
                    {
                        trans = conn.BeginTransaction();
                        SQLiteClass.ExecuteNoneQuery(SQLValues.ToString(), conn, paras.ToArray(), trans, out strErr);
                        if (strErr.Length == 0)
                        {
                            trans.Commit();
                        }
                        if (strErr.Length > 0)
                        {
                            trans.Rollback();
                            Common.LogException("SQL执行失败" + strErr + "\n - SQL:" + SQLValues.ToString());
                        }
                        idx = 0;
                        SQLValues.Length = 0;
                        // Parameters are cleared together with the SQL text, so the next batch
                        // binds only its own names.
                        paras.Clear();
                    }
                }
                if (idx > 0)
                {
                    trans = conn.BeginTransaction();
                    SQLiteClass.ExecuteNoneQuery(SQLValues.ToString(), conn, paras.ToArray(), trans, out strErr);
                    if (strErr.Length == 0)
                    {
                        trans.Commit();
                    }
                    if (strErr.Length > 0)
                    {
                        trans.Rollback();
                        Common.LogException("SQL执行失败" + strErr + "\n - SQL:" + SQLValues.ToString());
                    }
                }

                // strErr is not cleared after a failure here, so the result reflects the last
                // batch that was executed.
                result = strErr.Length == 0;
            }
            catch
            {
                result = false;
            }
            if (trans != null)
            {
                trans.Dispose();
            }
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            return result;
        }

        /// <summary>
        /// Removes every firmware row in one transaction on its own connection. An exception is
        /// logged and leaves the result false.
        /// </summary>
        public bool Delete_Firmware_Info_All()
        {
            bool result = false;
            IDbTransaction trans = null;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(_ConfigDBFile);
            try
            {
                string strErr = string.Empty; ;
                string sql = $"Delete from FlashFirmwareVersion ";
                trans = conn.BeginTransaction();
                SQLiteClass.ExecuteNoneQuery(sql, conn, null, trans, out strErr);
                if (strErr.Length == 0)
                {
                    trans.Commit();
                }
                if (strErr.Length > 0)
                {
                    trans.Rollback();
                    Common.LogException("SQL执行失败" + strErr + "\n - SQL:" + sql.ToString());
                }
                result = strErr.Length == 0;
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), $"Delete_Firmware_Info");
            }
            if (trans != null)
            {
                trans.Dispose();
            }
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            return result;
        }

        /// <summary>
        /// Deletes each record by Version and ProductType, batching 100 statements per transaction
        /// as the insert and update paths do.
        /// </summary>
        public bool Delete_Firmware_Info(List<FirmwareInfo> listPackageInfo)
        {
            bool result = false;
            IDbTransaction trans = null;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(_ConfigDBFile);
            try
            {
                string strErr = string.Empty; ;
                // The doubled braces come out of interpolation as {0} and {1}, which string.Format
                // then fills for each record.
                string SQLDelete = $"Delete from FlashFirmwareVersion Where Version = '{{0}}' and ProductType = '{{1}}';";
                System.Text.StringBuilder sql = new System.Text.StringBuilder();
                int idx = 0;
                foreach (FirmwareInfo model in listPackageInfo)
                {
                    idx++;
                    sql.Append(string.Format(SQLDelete, SQLiteClass.ReplaceSqlStr(model.Version), SQLiteClass.ReplaceSqlStr(model.ProductType)));
                    // Batch boundary: after 100 statements the batch is executed and the builder
                    // is emptied. Any remainder runs after the loop.
                    if (idx == 100)
                    {
                        trans = conn.BeginTransaction();
                        SQLiteClass.ExecuteNoneQuery(sql.ToString(), conn, null, trans, out strErr);
                        if (strErr.Length == 0)
                        {
                            trans.Commit();
                        }
                        if (strErr.Length > 0)
                        {
                            trans.Rollback();
                            Common.LogException("SQL执行失败" + strErr + "\n - SQL:" + sql.ToString());
                        }
                        idx = 0;
                        sql.Length = 0;
                    }
                }
                if (idx > 0)
                {
                    trans = conn.BeginTransaction();
                    SQLiteClass.ExecuteNoneQuery(sql.ToString(), conn, null, trans, out strErr);
                    if (strErr.Length == 0)
                    {
                        trans.Commit();
                    }
                    if (strErr.Length > 0)
                    {
                        trans.Rollback();
                        Common.LogException("SQL执行失败" + strErr + "\n - SQL:" + sql.ToString());
                    }
                }
                // strErr is not cleared after a logged failure, so the result reflects the last
                // batch that ran. An exception skips this line, and the method returns false.
                result = strErr.Length == 0;
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), $"Delete_Firmware_Info");
            }
            if (trans != null)
            {
                trans.Dispose();
            }
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            return result;
        }

        #endregion
    }

}
