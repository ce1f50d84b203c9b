/*
 * Keeps a local SQLite store of notifications received from devices, plus a per-account app
 * blacklist, behind a lazily created singleton. The private constructor moves an older database
 * file into the DB folder. It then calls Reload, which creates the tables and version row on first
 * use and opens the long-lived connection mConn. Queries, DBInfo updates and single-notification
 * or per-device deletes go through mConn, while notification inserts and blacklist writes open and
 * close their own connection to the same file. ApkID, Title, Content and AppInfo are encrypted
 * with Common.EncryptDES before storage and decrypted on read, so any lookup on those columns must
 * compare encrypted text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;
namespace GarroVik
{
    public class AirNotifyDB : IDisposable
    {
        #region 方法

        /// <summary>
        /// Shared connection opened by Reload and used by every method that does not open its own;
        /// Dispose closes it and leaves it null until Reload reopens it.
        /// </summary>
        private SqliteConnection mConn;
        /// <summary>
        /// Schema version this code expects: CreateDB writes it into a new database, and
        /// Check_DBVersion raises a lower stored version to it.
        /// </summary>
        private System.Version mDbVersion;
        private static AirNotifyDB instance = null;
        private static readonly object locker = new object();
        /// <summary>
        /// Alias for ShareInstance; both return the same object.
        /// </summary>
        public static AirNotifyDB Shares => ShareInstance;
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test under locker stops two threads that both saw null from each running the
        /// constructor.
        /// </summary>
        public static AirNotifyDB ShareInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                        {
                            instance = new AirNotifyDB();
                        }
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// Closes and releases mConn only when it is open, and swallows any exception. The static
        /// instance is kept, so ShareInstance keeps returning this object with a null mConn unless
        /// Reload is called again.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (mConn != null && mConn.State == ConnectionState.Open)
                {
                    mConn.Close();
                    mConn.Dispose();
                    mConn = null;
                }
            }
            catch
            {
            }
        }
        #endregion
        #region 数据库相关操作
        /// <summary>
        /// Initial path in the documents folder; the constructor replaces it with the DB-folder
        /// path and returns to the old path only when the move fails and nothing exists at the new
        /// one.
        /// </summary>
        private string mAirNotifyDbFile = Path.Combine(Folder.DocumentFolder, "AirNotify.db"); //保存Notify数据库
        /// <summary>
        /// Passed as both key arguments to every EncryptDES and DecryptDES call, so stored values
        /// can only be read back with this same value.
        /// </summary>
        private readonly string mDesKey = Common.DB_DES_KEY;
        private AirNotifyDB()
        {
            //DB目录修改，移动DB文件到Library
            string oldDbPath = Path.Combine(Folder.DocumentFolder, "AirNotify.db");
            string newDbPath = Path.Combine(Folder.DBFolder, "AirNotify.db");

            // The new location is assumed first and reverted only in the failure branch below.
            mAirNotifyDbFile = newDbPath;

            if (File.Exists(oldDbPath))
            {
                try
                {
                    // File.Move throws when the destination already exists, so if both files are
                    // present the catch keeps the new path and the old file stays where it is.
                    File.Move(oldDbPath, newDbPath);
                }
                catch (Exception)
                {
                    // Falling back only when the new file is absent means a failed move never
                    // leaves the class pointing at a location with no database.
                    if (!File.Exists(newDbPath))
                    {
                        mAirNotifyDbFile = oldDbPath;
                    }
                }
            }

            // Get_DBInfo_Version also defaults to 0.9, so a database with no version row compares
            // equal and is left unchanged.
            mDbVersion = new System.Version("0.9");
            // Makes sure the DB folder exists before Reload creates or opens the file there.
            Folder.CheckFolder(Folder.DBFolder);
            Reload();
        }

        /// <summary>
        /// 重新Load通知数据库
        /// </summary>
        public bool Reload()
        {
            // Any exception in the steps below makes Reload return false; callers get no other
            // error detail.
            bool ret = false;
            try
            {
                // The schema is built only for a missing file; an existing file keeps its tables
                // and only has its DBInfo table and version checked.
                if (!File.Exists(mAirNotifyDbFile))
                {
                    CreateDB(mAirNotifyDbFile);
                }
                // The previous connection is closed before the field is replaced, so two open
                // connections are not kept from the same instance.
                if (mConn != null && mConn.State == ConnectionState.Open)
                {
                    mConn.Close();
                }

                mConn = SqlClass.CreateConnectionFromFile(mAirNotifyDbFile);
                // Must run after mConn is assigned, because the version checks query through
                // mConn.
                Check_DBVersion();
                ret = true;
            }
            catch { }

            return ret;
        }

        /// <summary>
        /// Ensures the DBInfo table exists, then raises the stored version if it is lower. When the
        /// table has just been created it has no rows, so the version read falls back to 0.9, which
        /// equals mDbVersion, and nothing is written.
        /// </summary>
        private void Check_DBVersion()
        {
            // DBInfo
            if (!Check_DBInfo_Exist())
            {
                CreateTable_DBInfo(mConn);
            }

            // Example: a stored "0.8" compares below 0.9 and is updated to "0.9"; a stored "1.0"
            // compares higher and is left as it is.
            if (Get_DBInfo_Version().CompareTo(mDbVersion) < 0)
            {
                Update_DBInfo_Version(mDbVersion);
            }
        }

        /// <summary>
        /// Drops any existing DBInfo table first, so calling this wipes every stored key; success
        /// means no exception and an empty error string.
        /// </summary>
        private bool CreateTable_DBInfo(SqliteConnection conn)
        {
            string sql = @"
Drop Table IF Exists [DBInfo];
CREATE TABLE [DBInfo] ( 
[keystate] INTEGER,
[value] TEXT
);
";
            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);
                return string.IsNullOrEmpty(error);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Drops and recreates the blacklist; the State column holds the 0 or 1 value that the
        /// blacklist methods filter and write on.
        /// </summary>
        private bool CreateTable_Blacklist(SqliteConnection conn)
        {
            string sql = @"
 Drop Table IF Exists [Blacklist];
 CREATE TABLE [Blacklist](
 [ROWID] INTEGER PRIMARY KEY AUTOINCREMENT
,[AccID] TEXT
,[ApkID] TEXT
,[Title] TEXT
,[State] INTEGER
)";
            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);
                return string.IsNullOrEmpty(error);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Drops and recreates the notification table; MsgDate holds whole seconds since
        /// DateTime.MinValue and IsRead is written as 0 by InsertNotify.
        /// </summary>
        private bool CreateTable_AirNotify(SqliteConnection conn)
        {
            string sql = @"
 Drop Table IF Exists [AirNotify];
 CREATE TABLE AirNotify(
 [ROWID] INTEGER PRIMARY KEY AUTOINCREMENT
,[ApkID] TEXT
,[Title] TEXT
,[Content] TEXT
,[MsgID] TEXT
,[MsgDate] INTEGER
,[MsgFrom] TEXT
,[PType] TEXT
,[AppInfo] TEXT
,[IsRead] INTEGER
)";
            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);
                return string.IsNullOrEmpty(error);

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the schema on a temporary connection separate from mConn and closes it in
        /// finally. The &amp;&amp; chain stops creating later tables once one fails, but the
        /// version row is still inserted and its result is not included in bSuccess. Reload ignores
        /// the returned value.
        /// </summary>
        private bool CreateDB(string path)
        {
            bool bSuccess = true;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(path);
            try
            {
                bSuccess = bSuccess && CreateTable_DBInfo(conn);
                bSuccess = bSuccess && CreateTable_AirNotify(conn);
                bSuccess = bSuccess && CreateTable_Blacklist(conn);
                Insert_DBInfo_Version(mDbVersion, conn);
            }
            catch
            {
                bSuccess = false;
            }
            finally
            {
                conn.Close();
            }
            return bSuccess;
        }

        /// <summary>
        /// Looks in SQLite's sqlite_master catalog for a table named DBInfo.
        /// </summary>
        private bool Check_DBInfo_Exist()
        {
            string error = string.Empty;
            bool result = SqlClass.CheckExistData(@"
SELECT 
  name 
FROM 
  [sqlite_master] 
WHERE 
  type = 'table' AND 
  name = 'DBInfo' ;", mConn, ref error);

            return result;
        }

        /// <summary>
        /// Defaults to 0.9 when no value is stored. A malformed stored string makes the Version
        /// constructor throw; nothing here catches it, so Reload catches it and returns false.
        /// </summary>
        private System.Version Get_DBInfo_Version()
        {
            System.Version result = new System.Version("0.9");
            string verStr = Get_DBInfo(DBInfoKey.key_Version);
            if (verStr.Length > 0)
            {
                result = new System.Version(verStr);
            }
            return result;
        }

        /// <summary>
        /// key.ToString("d") renders the enum's underlying number, so a member whose value is 3
        /// produces keystate=3. Returns the value of the first matching row, or an empty string
        /// when there is none or the query throws.
        /// </summary>
        public string Get_DBInfo(DBInfoKey key)
        {
            string result = "";
            try
            {
                string strSql = string.Format("Select value from [DBInfo] where keystate={0};", Convert.ToInt32(key.ToString("d")));
                DataTable table = SqlClass.ExecuteSQL(strSql, mConn);
                if (table != null && table.Rows.Count > 0)
                {
                    result = table.Rows[0][0].ToString();
                }
            }
            catch { }

            return result;
        }

        private bool Insert_DBInfo_Version(System.Version ver, SqliteConnection conn)
        {
            // ToString(2) keeps only Major.Minor, so version 0.9 is stored as "0.9".
            return this.Insert_DBInfo(DBInfoKey.key_Version, ver.ToString(2), conn);
        }

        /// <summary>
        /// 增加DBInfo
        /// </summary>
        /// <returns>是否成功</returns>
        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            // Passing null makes the private overload use mConn.
            return this.Insert_DBInfo(key, value, null);
        }
        /// <summary>
        /// Uses mConn when no connection is given, which lets CreateDB write through its temporary
        /// connection. This is a plain INSERT, so a second insert with the same key adds another
        /// row, and Get_DBInfo reads whichever row comes first.
        /// </summary>
        private bool Insert_DBInfo(DBInfoKey key, string value, SqliteConnection conn)
        {
            bool result = false;
            if (conn == null)
            {
                conn = mConn;
            }

            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(string.Format("INSERT INTO [DBInfo](keystate,value) VALUES({0},'{1}')", Convert.ToInt32(key.ToString("d")), EscapeSql(value)), conn, null, null, ref error);
                result = error.Length == 0 ? true : false;
            }
            catch { }

            return result;
        }

        private bool Update_DBInfo_Version(System.Version ver)
        {
            // Stored as Major.Minor, the same form Insert_DBInfo_Version writes.
            return this.Update_DBInfo(DBInfoKey.key_Version, ver.ToString(2));
        }

        /// <summary>
        /// 更新DBInfo
        /// </summary>
        /// <returns>是否成功</returns>
        private bool Update_DBInfo(DBInfoKey key, string value)
        {
            bool result = false;
            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(string.Format("UPDATE [DBInfo] SET  value= '{0}' where keystate= {1}", EscapeSql(value), Convert.ToInt32(key.ToString("d"))), mConn, null, null, ref error);
                result = error.Length == 0 ? true : false;
            }

            catch { }

            return result;
        }

        /// <summary>
        ///  插入记录
        /// </summary>
        /// <returns>是否成功</returns>
        public bool InsertNotify(AirNotify info)
        {
            string error = string.Empty;
            string sql = "insert into [AirNotify]({0}) values({1});\r\n";
            StringBuilder sField = new StringBuilder(100); //字段*
            StringBuilder sValue = new StringBuilder(100); //Values
            string allsql = string.Empty;

            SqliteConnection conn = SqlClass.CreateConnectionFromFile(this.mAirNotifyDbFile);
            try
            {
                sField.Length = 0;
                sValue.Length = 0;

                // Example of the trimming: ",ApkID,Title" becomes "ApkID,Title" when passed to
                // string.Format.
                sField.Append(",ApkID");
                sValue.Append(",'" + Common.EncryptDES(info.ApkID, mDesKey, mDesKey) + "'");

                sField.Append(",Title");
                sValue.Append(",'" + Common.EncryptDES(info.Title, mDesKey, mDesKey) + "'");

                sField.Append(",Content");
                sValue.Append(",'" + Common.EncryptDES(info.Content, mDesKey, mDesKey) + "'");

                sField.Append(",MsgID");
                // Unencrypted text fields are escaped by doubling single quotes; encrypted fields
                // are inserted as returned by EncryptDES.
                sValue.Append(",'" + EscapeSql(info.MsgID) + "'");

                sField.Append(",MsgDate");
                // The seconds are quoted, but SQLite's INTEGER column affinity stores numeric text
                // as an integer, so ORDER BY MsgDate sorts numerically.
                sValue.Append(",'" + GetNumberTime(info.Date) + "'");

                sField.Append(",MsgFrom");
                // The sending device's ID is stored as MsgFrom, which GetNotify and RemoveAll
                // filter on.
                sValue.Append(",'" + EscapeSql(info.Device.DeviceID) + "'");

                sField.Append(",PType");
                sValue.Append(",'" + EscapeSql(info.PType) + "'");

                sField.Append(",AppInfo");
                // AppInfo is stored as its encrypted ToString text; InitTaskFromDataRow decrypts
                // it and passes it to ConvertAppInfo.
                sValue.Append(",'" + Common.EncryptDES(info.AppInfo.ToString(), mDesKey, mDesKey) + "'");

                sField.Append(",IsRead");
                sValue.Append(",0");

                allsql += string.Format(sql, sField.ToString().TrimStart(','), sValue.ToString().TrimStart(','));
                if (SqlClass.ExecuteNoneQuery(allsql, conn, null, null, ref error) > 0)
                {
                    // The ID is found by matching encrypted title and content. When several rows
                    // match, the one with the latest MsgDate is taken. This lookup runs on mConn,
                    // not on the connection used for the insert.
                    info.PID = GetLastInsertNotifyId(info.Title, info.Content);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirNotifyDB.InsertNotify");
            }

            // The per-call connection is closed and disposed only when it is still open.
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            sField = null;
            sValue = null;


            return error.Length == 0 ? true : false;
        }

        /// <summary>
        /// 获取通知id
        /// </summary>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        private string GetLastInsertNotifyId(string title, string content)
        {
            string strPID = string.Empty;
            string sql = "SELECT ROWID FROM [AirNotify] where Title='{0}' and Content='{1}' order by MsgDate desc limit 1;";

            string strSql = string.Format(sql, Common.EncryptDES(title, mDesKey, mDesKey), Common.EncryptDES(content, mDesKey, mDesKey));
            DataTable table = SqlClass.ExecuteSQL(strSql, mConn);
            if (table != null && table.Rows.Count > 0)
            {
                strPID = Common.GetValue<string>(table.Rows[0]["ROWID"], string.Empty);
            }

            return strPID;
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <returns>是否成功</returns>
        public bool DeleteNotify(string strId)
        {
            bool result = false;
            try
            {
                string error = string.Empty;
                string sql = "DELETE FROM [AirNotify] where ROWID='{0}';";

                string allsql = string.Empty;

                allsql = allsql + string.Format(sql, EscapeSql(strId));
                SqlClass.ExecuteNoneQuery(allsql, mConn, null, null, ref error);
                return error.Length == 0 ? true : false;
            }
            catch { }

            return result;
        }

        /// <summary>
        /// 获取某个设备的通知列表
        /// </summary>
        /// <param name="deviceid">设备的ID</param>
        /// <returns>包含文件列表</returns>
        public List<AirNotify> GetNotify(string deviceid)
        {
            List<AirNotify> result = new List<AirNotify>();

            string sql = "SELECT * FROM [AirNotify] {0} order by MsgDate desc;";
            StringBuilder sb = new StringBuilder("WHERE 1=1 ");
            // A null deviceid throws NullReferenceException here, because nothing in this method
            // catches it.
            if (deviceid.Length > 0)
            {
                sb.Append(string.Format(" AND MsgFrom='{0}'", EscapeSql(deviceid)));
            }

            string strSql = string.Format(sql, sb.ToString());
            DataTable table = SqlClass.ExecuteSQL(strSql, mConn);
            if (table != null && table.Rows.Count > 0)
            {
                foreach (DataRow row in table.Rows)
                {
                    result.Add(this.InitTaskFromDataRow(row, null));
                }
            }
            return result;
        }

        /// <summary>
        /// 获取黑名单列表
        /// </summary>
        /// <param name="state">0:阻止 1:全部</param>
        /// <returns></returns>
        public Dictionary<string, AirNotify> GetBlacklistFromLocal(string accID, int state)
        {
            Dictionary<string, AirNotify> blacklist = new Dictionary<string, AirNotify>();
            try
            {
                DataTable dt = SqlClass.ExecuteSQL(string.Format("SELECT * FROM [Blacklist] Where AccID = '{0}' And (State = {1});",
                                                                    accID.Replace("'", "''"), state),
                                                                    this.mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string apkId = Common.GetValue<string>(dr["ApkID"], "");
                        string title = Common.GetValue<string>(dr["Title"], "");
                        // The row's State is passed as the fifth AirNotify constructor argument,
                        // so callers can tell blocked entries from the rest.
                        int notify = Common.GetValue<int>(dr["State"], 0);
                        if (string.IsNullOrEmpty(apkId))
                        {
                            continue;
                        }

                        // Decryption happens after the empty check, so the dictionary key is the
                        // plain package ID, not the stored ciphertext.
                        apkId = Common.DecryptDES(apkId, mDesKey, mDesKey);
                        title = Common.DecryptDES(title, mDesKey, mDesKey);
                        //这里采用NoNotify来判断阻止与全部，无其他用途
                        AirNotify aNotifyInfo = new AirNotify(apkId, title, null, true, notify);
                        if (!blacklist.ContainsKey(apkId))
                        {
                            blacklist.Add(apkId, aNotifyInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirNotifyDB.GetBlacklistFromLocal");
            }

            return blacklist;
        }

        /// <summary>
        /// 获取阻止黑名单列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, AirNotify> GetBlacklistFromLocal(string accID)
        {
            Dictionary<string, AirNotify> blacklist = new Dictionary<string, AirNotify>();
            try
            {
                DataTable dt = SqlClass.ExecuteSQL(string.Format("SELECT * FROM [Blacklist] Where AccID = '{0}' And (State = 0 Or State = 1);",
                                                                    accID.Replace("'", "''")),
                                                                    this.mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string apkId = Common.GetValue<string>(dr["ApkID"], "");
                        string title = Common.GetValue<string>(dr["Title"], "");
                        if (string.IsNullOrEmpty(apkId))
                        {
                            continue;
                        }

                        apkId = Common.DecryptDES(apkId, mDesKey, mDesKey);
                        title = Common.DecryptDES(title, mDesKey, mDesKey);
                        //这里采用NoNotify来判断阻止，无其他用途
                        AirNotify aNotifyInfo = new AirNotify(apkId, title, null, true);
                        if (!blacklist.ContainsKey(apkId))
                        {
                            blacklist.Add(apkId, aNotifyInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirNotifyDB.GetBlacklistFromLocal");
            }

            return blacklist;
        }

        /// <summary>
        /// 通知清空某设备的消息列表
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public bool RemoveAll(string deviceId)
        {
            bool result = false;
            try
            {
                result = SqlClass.ExecuteNoneQuery(string.Format("DELETE FROM [AirNotify] Where MsgFrom ='{0}';", EscapeSql(deviceId)), mConn) > 0;
            }

            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// 更新黑名单列表
        /// </summary>
        /// <param name="blackList"></param>
        /// <param name="state">0:阻止 1:全部</param>
        public bool UpdateBlacklist(List<AirNotify> blackList, string accid, int state)
        {
            string error = string.Empty;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(this.mAirNotifyDbFile);
            try
            {
                //全部或阻止全删
                SqlClass.ExecuteNoneQuery(string.Format("delete from [Blacklist] where AccID = '{0}' And State = {1};\r\n", accid.Replace("'", "''"), state), conn, null, null, ref error);
                if (blackList.Count > 0)
                {
                    string insertSql = "insert into [Blacklist](AccID,ApkID,Title,State) values('{0}','{1}','{2}',{3});\r\n";
                    string values = "";
                    foreach (var item in blackList)
                    {
                        if (!string.IsNullOrEmpty(item.ApkID))
                        {
                            // ApkID and Title are encrypted before their quotes are doubled, so
                            // the stored text is the same ciphertext that GetBlacklistFromLocal
                            // decrypts.
                            values += string.Format(insertSql, EscapeSql(accid),
                                                               Common.EncryptDES(item.ApkID, this.mDesKey, this.mDesKey).Replace("'", "''"),
                                                               Common.EncryptDES(item.Title, this.mDesKey, this.mDesKey).Replace("'", "''"),
                                                               state);
                        }
                    }
                    // Skips the second call when every item had an empty ApkID.
                    if (!string.IsNullOrEmpty(values))
                    {
                        SqlClass.ExecuteNoneQuery(values, conn, null, null, ref error);
                    }
                }
            }
            catch { }

            if (conn != null && conn.State == System.Data.ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }

            return error.Length == 0 ? true : false;
        }

        /// <summary>
        /// 更新阻止黑名单列表
        /// </summary>
        /// <param name="blackList"></param>
        public bool UpdateBlacklist(List<AirNotify> blackList, string accid)
        {
            string error = string.Empty;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(this.mAirNotifyDbFile);
            try
            {
                SqlClass.ExecuteNoneQuery(string.Format("delete from [Blacklist] where AccID = '{0}' And State = {1};\r\n", accid.Replace("'", "''"), 0), conn, null, null, ref error);

                string insertSql = "insert into [Blacklist](AccID,ApkID,Title,State) values('{0}','{1}','{2}',{3});\r\n";
                string values = "";
                foreach (var item in blackList)
                {
                    if (!string.IsNullOrEmpty(item.ApkID))
                    {
                        values += string.Format(insertSql, EscapeSql(accid),
                                                           Common.EncryptDES(item.ApkID, this.mDesKey, this.mDesKey).Replace("'", "''"),
                                                           Common.EncryptDES(item.Title, this.mDesKey, this.mDesKey).Replace("'", "''"),
                                                           0);
                    }
                }

                SqlClass.ExecuteNoneQuery(values, conn, null, null, ref error);
            }
            catch { }

            if (conn != null && conn.State == System.Data.ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }

            return error.Length == 0 ? true : false;
        }

        /// <summary>
        /// 添加应用到黑名单
        /// </summary>
        /// <returns>是否成功</returns>
        public bool InsertBlacklist(string apkId, string title, string accid)
        {
            string error = string.Empty;
            string sql = "insert into [Blacklist]({0}) values({1});\r\n";
            StringBuilder sField = new StringBuilder(100); //字段*
            StringBuilder sValue = new StringBuilder(100); //Values
            string allsql = string.Empty;

            SqliteConnection conn = SqlClass.CreateConnectionFromFile(this.mAirNotifyDbFile);
            try
            {
                sField.Length = 0;
                sValue.Length = 0;

                sField.Append(",AccID");
                sValue.Append(",@AccID");

                sField.Append(",ApkID");
                sValue.Append(",'" + Common.EncryptDES(apkId, mDesKey, mDesKey) + "'");

                sField.Append(",Title");
                sValue.Append(",'" + Common.EncryptDES(title, mDesKey, mDesKey) + "'");

                sField.Append(",State");
                sValue.Append(",0");

                allsql += string.Format(sql, sField.ToString().TrimStart(','), sValue.ToString().TrimStart(','));
                SqlClass.ExecuteNoneQuery(allsql, conn, new SqliteParameter[] { new SqliteParameter("@AccID", accid) }, null, ref error);
            }
            catch { }

            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            sField = null;
            sValue = null;


            return error.Length == 0 ? true : false;
        }

        /// <summary>
        /// 获取某个设备的通知列表
        /// </summary>
        /// <param name="device">设备</param>
        /// <returns>包含文件列表</returns>
        public List<AirNotify> GetNotify(AirDevice device)
        {
            List<AirNotify> result = new List<AirNotify>();

            string sql = "SELECT * FROM [AirNotify] {0} order by MsgDate desc;";
            StringBuilder sb = new StringBuilder("WHERE 1=1 ");
            // Matches on the device's ID; an empty ID returns notifications from all devices.
            if (device.DeviceID.Length > 0)
            {
                sb.Append(string.Format(" AND MsgFrom='{0}'", EscapeSql(device.DeviceID)));
            }

            string strSql = string.Format(sql, sb.ToString());
            DataTable table = SqlClass.ExecuteSQL(strSql, mConn);
            if (table != null && table.Rows.Count > 0)
            {
                foreach (DataRow row in table.Rows)
                {
                    result.Add(this.InitTaskFromDataRow(row, device));
                }
            }
            return result;
        }

        /// <summary>
        /// Maps one AirNotify row back to an object, decrypting the encrypted columns. Any
        /// exception stops the mapping, and the partly filled object is still returned; PID
        /// defaults to "0" when ROWID is null.
        /// </summary>
        private AirNotify InitTaskFromDataRow(DataRow dr, AirDevice device)
        {
            AirNotify notify = new AirNotify();
            try
            {
                notify.PID = Common.GetValue<string>(dr["ROWID"], "0");
                notify.ApkID = Common.DecryptDES(Common.GetValue<string>(dr["ApkID"], string.Empty), mDesKey, mDesKey);
                notify.Title = Common.DecryptDES(Common.GetValue<string>(dr["Title"], string.Empty), mDesKey, mDesKey);
                notify.Content = Common.DecryptDES(Common.GetValue<string>(dr["Content"], string.Empty), mDesKey, mDesKey);
                notify.MsgID = Common.GetValue<string>(dr["MsgID"], string.Empty);
                // Converts stored seconds back to a DateTime with GetNormalTime, the inverse of
                // GetNumberTime.
                notify.Date = this.GetNormalTime(Common.GetValue<long>(dr["MsgDate"], 0));

                string appInfoStr = Common.DecryptDES(Common.GetValue<string>(dr["AppInfo"], string.Empty), mDesKey, mDesKey);
                // ConvertAppInfo is skipped when the column was empty or decrypted to an empty
                // string.
                if (!string.IsNullOrEmpty(appInfoStr))
                {
                    notify.ConvertAppInfo(appInfoStr);
                }

                // With no device given, a new AirDevice holding only the MsgFrom ID is attached.
                notify.Device = device == null ? new AirDevice() { DeviceID = Common.GetValue<string>(dr["MsgFrom"], string.Empty) } : device;
                notify.PType = Common.GetValue<string>(dr["PType"], string.Empty);
            }
            catch { }

            return notify;
        }

        // Start Utility
        private long GetNumberTime(DateTime dt)
        {
            return (long)dt.Subtract(DateTime.MinValue).TotalSeconds;
        }

        /// <summary>
        /// Inverse of GetNumberTime: 90 gives 00:01:30 on 0001-01-01.
        /// </summary>
        private DateTime GetNormalTime(long seconds)
        {
            DateTime dt = DateTime.MinValue;
            return dt.AddSeconds(seconds);
        }

        /// <summary>
        /// Doubles single quotes so the text fits inside a quoted SQL literal, for example O'Neil
        /// becomes O''Neil. Null stays null, which string.Format renders as an empty string.
        /// </summary>
        private static string EscapeSql(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }
        #endregion
    }
}
