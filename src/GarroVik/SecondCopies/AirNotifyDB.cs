/*
 * Keeps app notifications and per-account blacklist entries in a local SQLite file, reached
 * through one shared instance. The first read of Shares runs the constructor, which picks the file
 * path, moves an older file from the document folder into the database folder when it can, and
 * calls Reload. Reload creates the file and its three tables if the file is missing, opens the
 * shared connection and brings the INFO version row up to the current version. Notification and
 * blacklist methods all go through the lazily created Connection. They encrypt APKID, TITLE,
 * CONTENT and APPINFO with Common.EncryptDES, using DES_KEY as both key arguments, and decrypt
 * them again on read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;
using Serilog;

namespace GarroVik
{
    public partial class AirNotifyDB: IDisposable
    {
        /// <summary>
        /// Final file path, set in the constructor: the database-folder path, or the
        /// document-folder path if moving the old file failed and nothing sits at the new path.
        /// </summary>
        private readonly string DB_PATH;
        /// <summary>
        /// Shared connection for every query. Connection creates it on first use, Reload replaces
        /// it, and Dispose sets it back to null.
        /// </summary>
        private SqliteConnection m_Connection;

        /// <summary>
        /// Schema version this code writes into INFO. OnDBVersionChanged raises the stored value to
        /// it when the stored value is lower.
        /// </summary>
        private Version m_CurrentDBVersion;

        /// <summary>
        /// Lazily built single instance that Shares returns.
        /// </summary>
        private static AirNotifyDB m_Obj = null;
        static readonly object m_Lock = new object();
        /// <summary>
        /// Used as both the key and the second argument of every EncryptDES and DecryptDES call, so
        /// stored ciphertext can only be read back with the same value.
        /// </summary>
        private readonly string DES_KEY;

        #region 单例
        /// <summary>
        /// Double-checked creation: the outer null test skips the lock once the instance exists,
        /// and the inner test stops two threads that both passed the outer test from building two
        /// instances.
        /// </summary>
        public static AirNotifyDB Shares
        {
            get
            {
                if (m_Obj == null)
                {
                    lock (m_Lock)
                    {
                        if (m_Obj == null)
                        {
                            // Building the instance also runs Reload, so the first access may
                            // create the database file.
                            m_Obj = new AirNotifyDB();
                        }
                    }
                }
                return m_Obj;
            }
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// Builds the path, moves an older file to the database folder when one exists, then loads
        /// the database through Reload.
        /// </summary>
        private AirNotifyDB()
        {
            // Set from the document folder first, then replaced by the database-folder path below.
            DB_PATH = Path.Combine(Folder.DocumentFolder, DB_NAME);
            DES_KEY = Common.DB_DES_KEY;

            var oldFile = Path.Combine(Folder.DocumentFolder, DB_NAME);
            var newFile = Path.Combine(Folder.DBFolder, DB_NAME);
            DB_PATH = newFile;
            // An old file in the document folder is moved so existing data follows the new
            // location.
            if (File.Exists(oldFile))
            {
                try
                {
                    File.Move(oldFile, newFile);
                }
                catch (Exception)
                {
                    // File.Move throws when the target file already exists. In that case the new
                    // file is kept. Only when no file exists at the new path does the code fall
                    // back to the old one.
                    if (!File.Exists(newFile))
                    {
                        DB_PATH = oldFile;
                    }
                }
            }
            m_CurrentDBVersion = new Version("1.3");
            // Makes sure the database folder exists before Reload creates or opens a file there.
            Folder.CheckFolder(Folder.DBFolder);
            Reload();
        }
        #endregion
        #region 析构函数

        /// <summary>
        /// Closes and releases the connection only when it is open. Any exception is swallowed.
        /// Once m_Connection is null, a later use of Connection builds a new connection.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_Connection != null && m_Connection.State == System.Data.ConnectionState.Open)
                {
                    m_Connection.Close();
                    m_Connection.Dispose();
                    m_Connection = null;
                }
            }
            catch { }
        }
        #endregion

        #region 数据库

        #region 发布升级

        /// <summary>
        /// Run by Reload after it opens the connection. It adds the INFO table when the check query
        /// finds no schema, then raises the stored version when it is lower.
        /// </summary>
        void OnDBVersionChanged()
        {
            if (!ExistTable())
            {
                CreateDbInfo(Connection);
            }

            // Example: a stored "1.2" parses to a Version that compares below 1.3, so the INFO row
            // is rewritten to "1.3". An empty or missing value counts as 1.3 in DBVersion and
            // leaves the row as it is.
            if (DBVersion.CompareTo(m_CurrentDBVersion) < 0)
            {
                InsertNewKeyToDBInfo(m_CurrentDBVersion);
            }
        }
        #endregion

        /// <summary>
        /// Creates the connection from DB_PATH on first use and returns the same object until
        /// Reload or Dispose replaces it.
        /// </summary>
        SqliteConnection Connection
        {
            get
            {
                if (m_Connection == null)
                {
                    m_Connection = SqlClass.CreateConnectionFromFile(DB_PATH);
                }

                return m_Connection;
            }
        }
        /// <summary>
        /// Returns true only when every step finishes without an exception. Any failure, whether
        /// creating the file, opening it or checking the version, gives false with nothing logged.
        /// </summary>
        public bool Reload()
        {
            bool ret = false;
            try
            {
                if (!File.Exists(DB_PATH))
                {
                    // A missing file gets all three tables and a version row through a separate
                    // connection before the shared one is opened.
                    CreateDatabase(DB_PATH);
                }
                if (m_Connection != null && m_Connection.State == System.Data.ConnectionState.Open)
                {
                    // The old connection is closed before the field is overwritten with a new one
                    // for the same path.
                    m_Connection.Close();
                }
                m_Connection = SqlClass.CreateConnectionFromFile(DB_PATH);
                OnDBVersionChanged();
                ret = true;
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// 创建DB_Info Table
        /// </summary>
        /// <returns>成功与否</returns>
        private bool CreateDbInfo(SqliteConnection con)
        {
            // KEY holds the numeric value of a DBInfoKey member and VALUE holds its text, for
            // example the version string.
            string strSql = "CREATE TABLE INFO (KEY INTEGER NOT NULL, VALUE TEXT);";
            try
            {
                string m_strErrorInfo = string.Empty;
                // SqlClass reports failure through the error text rather than an exception, so a
                // non-empty message is treated as failure.
                SqlClass.ExecuteNoneQuery(strSql, con, null, null, out m_strErrorInfo);
                if (!string.IsNullOrEmpty(m_strErrorInfo))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建DB_TV_Notify数据库
        /// </summary>
        /// <returns>成功与否</returns>
        private bool CreateNotify(SqliteConnection con)
        {
            // DATE holds seconds counted from DateTime.MinValue, written by DateTime2Tamp. APKID,
            // TITLE, CONTENT and APPINFO hold DES ciphertext.
            string strSql = "CREATE TABLE T_NOTIFY (ID INTEGER PRIMARY KEY AUTOINCREMENT, APKID TEXT, TITLE TEXT, CONTENT TEXT, MSGID TEXT, DATE INTEGER, DEVICEID TEXT, PTYPE TEXT, APPINFO TEXT);";
            try
            {
                string m_strErrorInfo = string.Empty;
                SqlClass.ExecuteNoneQuery(strSql, con, null, null, out m_strErrorInfo);
                if (!string.IsNullOrEmpty(m_strErrorInfo))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建黑名单表
        /// </summary>
        /// <returns>成功与否</returns>
        private bool CreateBlacklistTable(SqliteConnection con)
        {
            // Rows are grouped by ACCID. ENABLED holds the state number passed by the callers (0,
            // 1 or 2 per the comments). DATE is set by the insert statements in UpdateBlacklist.
            string strSql = "CREATE TABLE T_BLACKLIST (ID INTEGER PRIMARY KEY AUTOINCREMENT, APKID TEXT, TITLE TEXT, ACCID TEXT, DATE INTEGER,ENABLED INTEGER);";
            try
            {
                string m_strErrorInfo = string.Empty;
                SqlClass.ExecuteNoneQuery(strSql, con, null, null, out m_strErrorInfo);
                if (!string.IsNullOrEmpty(m_strErrorInfo))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="strFile">文件</param>
        /// <returns>成功与否</returns>
        private bool CreateDatabase(string strFile)
        {
            bool bResult = true;
            SqliteConnection con = SqlClass.CreateConnectionFromFile(strFile);
            try
            {
                // The && chain short-circuits: if INFO cannot be created, the blacklist and notify
                // tables are not attempted and the result is false.
                bResult = bResult && CreateDbInfo(con);
                bResult = bResult && CreateBlacklistTable(con);
                bResult = bResult && CreateNotify(con);
                // The version row is inserted whatever the table results were, and its success
                // does not change bResult. ToString(2) writes "1.3" for the current version.
                InsertNewKeyToDBInfo(m_CurrentDBVersion, con);
            }
            catch
            {
                bResult = false;
            }
            finally
            {
                con.Close();
            }
            return bResult;
        }
        /// <summary>
        /// 数据库结构是否已经存在
        /// </summary>
        bool ExistTable()
        {
            string strError = string.Empty;
            return SqlClass.CheckExistData(ExistTableSql, Connection, out strError);
        }
        /// <summary>
        /// Reads the stored version and falls back to 1.3 when INFO has no version value. A stored
        /// text that Version cannot parse throws here.
        /// </summary>
        Version DBVersion
        {
            get
            {
                var vsn = new Version("1.3");
                var current = Get_DBInfo(DBInfoKey.key_Version);
                if (current.Length > 0)
                {
                    vsn = new Version(current);
                }
                return vsn;
            }
        }
        /// <summary>
        /// 取得信息
        /// </summary>
        /// <param name="key">实体类</param>
        public string Get_DBInfo(DBInfoKey key)
        {
            string value = "";
            try
            {
                // ToString("d") gives the enum member's number as text, and it is placed in the
                // query as an integer.
                var sql = string.Format(@"SELECT  VALUE  from INFO  where KEY={0}", (Convert.ToInt32(key.ToString("d"))));
                DataTable dt = SqlClass.ExecuteSQL(sql, Connection);
                if (dt != null && dt.Rows.Count > 0)
                {
                    value = dt.Rows[0][0].ToString();
                }
            }
            catch
            {
            }
            return value;
        }

        /// <summary>
        /// Writes the version as major.minor through the connection passed in. CreateDatabase uses
        /// this to write to its own temporary connection.
        /// </summary>
        bool InsertNewKeyToDBInfo(Version ver, SqliteConnection con)
        {
            return InsertNewDBInfo(DBInfoKey.key_Version, ver.ToString(2), con);
        }

        /// <summary>
        /// 向DBInfo中添加数据
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="value">value</param>
        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            return InsertNewDBInfo(key, value, null);
        }
        /// <summary>
        /// A null connection falls back to the m_Connection field directly, not to the Connection
        /// property, so nothing is created lazily here.
        /// </summary>
        private bool InsertNewDBInfo(DBInfoKey key, string value, SqliteConnection con)
        {
            bool ret = false;
            if (con == null) con = m_Connection;

            try
            {
                string error = string.Empty;
                // The value is quote-doubled by EscapeSql before being placed inside the
                // single-quoted literal.
                SqlClass.ExecuteNoneQuery(string.Format(@"INSERT INTO INFO (KEY, VALUE) VALUES ({0},'{1}');", (Convert.ToInt32(key.ToString("d"))), EscapeSql(value)), con, null, null, out error);
                ret = (error.Length == 0);
            }
            catch { }
            return ret;
        }
        /// <summary>
        /// 向DBInfo中升级数据
        /// </summary>
        private bool InsertNewKeyToDBInfo(Version ver)
        {
            return UpdateDBInfo(DBInfoKey.key_Version, ver.ToString(2));
        }
        /// <summary>
        /// 修改DBInfo中的数据
        /// </summary>
        private bool UpdateDBInfo(DBInfoKey key, string value)
        {
            bool ret = false;
            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(string.Format(@"UPDATE INFO SET VALUE='{0}' WHERE KEY={1}", EscapeSql(value), (Convert.ToInt32(key.ToString("d")))), Connection, null, null, out error);
                ret = (error.Length == 0);
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Doubles every single quote so the text stays inside a SQL string literal, for example
        /// it's becomes it''s. Null comes back as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion

        #region 提醒

        /// <summary>
        /// 插入通知
        /// </summary>
        /// <param name="info">AirNotify</param>
        /// <returns>T/F</returns>
        public bool InsertNotify(AirNotify info)
        {
            string errorInfo = string.Empty;

            string strSql = @"INSERT INTO T_NOTIFY ({0}) VALUES ({1}";
            StringBuilder sbField = new StringBuilder(100);
            StringBuilder sbValue = new StringBuilder(100);
            string sql = string.Empty;

            var m_dbConnection = Connection;
            try
            {
                sbField.Length = 0;
                sbValue.Length = 0;
                sbField.Append(@",[APKID]");
                // The four encrypted fields are placed between quotes without EscapeSql. The
                // plain-text fields below are quote-doubled.
                sbValue.Append(@",'" + Common.EncryptDES(info.ApkID, DES_KEY,DES_KEY) + @"'");
                sbField.Append(@",[TITLE]");
                sbValue.Append(@",'" + Common.EncryptDES(info.Title, DES_KEY,DES_KEY) + @"'");
                sbField.Append(@",[CONTENT]");
                sbValue.Append(@",'" + Common.EncryptDES(info.Content, DES_KEY,DES_KEY) + @"'");
                sbField.Append(@",[MSGID]");
                sbValue.Append(@",'" + EscapeSql(info.MsgID) + @"'");
                sbField.Append(@",[DATE]");
                // The date is written as a quoted count of seconds from DateTime.MinValue,
                // produced by DateTime2Tamp.
                sbValue.Append(@",'" + DateTime2Tamp(info.Date) + @"'");
                sbField.Append(@",[DEVICEID]");
                sbValue.Append(@",'" + EscapeSql(info.Device.DeviceID) + @"'");
                sbField.Append(@",[PTYPE]");
                sbValue.Append(@",'" + EscapeSql(info.PType) + @"'");
                sbField.Append(@",[APPINFO]");
                // AppInfo is turned into text with ToString before encryption, so it must not be
                // null. GetNotifyFromData turns the text back through ConvertAppInfo.
                sbValue.Append(@",'" + Common.EncryptDES(info.AppInfo.ToString(),DES_KEY,DES_KEY) + @"'");


                sbField.Append(@"");
                // This closing parenthesis completes the "VALUES ({1}" in strSql.
                sbValue.Append(@")");

                // Each list starts with a comma, and TrimStart removes only that first one. For
                // example ",[APKID],[TITLE]" becomes "[APKID],[TITLE]".
                sql += string.Format(strSql, sbField.ToString().TrimStart(','), sbValue.ToString().TrimStart(','));
                if (SqlClass.ExecuteNoneQuery(sql, m_dbConnection, null, null, out errorInfo) > 0)
                {
                    // The ID is found afterwards by matching encrypted title and content and
                    // taking the highest ID, so the newest row with the same title and content is
                    // returned.
                    info.PID = GetNotify(info.Title, info.Content);
                }
            }
            catch (Exception ex)
            {
                // An exception is logged here, and the result below depends only on errorInfo,
                // which keeps whatever value it had when the exception happened.
                Log.Warning(ex,"数据库插入数据错误");
            }
            sbField = null;
            sbValue = null;

            if (errorInfo.Length != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Encrypts the title and content again and compares the ciphertext, so a match needs
        /// encryption of the same text to give the same output. Returns the highest matching ID as
        /// text, or an empty string.
        /// </summary>
        string GetNotify(string title,string content)
        {
            string ret = "";
            var sqlquery = string.Format(@"select ID from T_NOTIFY where Title='{0}' and CONTENT='{1}' order by ID desc", Common.EncryptDES(title,DES_KEY,DES_KEY),Common.EncryptDES(content,DES_KEY,DES_KEY));
            DataTable dt = SqlClass.ExecuteSQL(sqlquery,Connection);
            if (dt != null && dt.Rows.Count > 0)
            {
                ret = Common.GetValue(dt.Rows[0]["ID"], string.Empty);
            }
            return ret;
        }

        /// <summary>
        /// 删除应用提醒
        /// </summary>
        /// <param name="strId">通知ID</param>
        /// <returns>成功与否</returns>
        public bool DeleteNotify(string strId)
        {
            bool ret = false;
            try
            {
                string error = string.Empty;
                long id;
                if (!long.TryParse(strId, out id))
                {
                    return ret;
                }
                string strWhere = string.Format(@" ID={0}", id);
                string sql = string.Empty;
                sql += string.Format(@"DELETE FROM T_NOTIFY WHERE {0} ;", strWhere);
                SqlClass.ExecuteNoneQuery(sql, Connection, null, null, out error);
                // True means no error text came back, even if no row had that ID.
                return error.Length == 0;
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// 取得当前活跃设备的所有提醒
        /// </summary>
        /// <param name="deviceid">设备Id</param>
        /// <returns>通知集合</returns>
        public List<AirNotify> GetNotify(string deviceid)
        {
            List<AirNotify> lstAirNotify = new List<AirNotify>();

            // "1=1" lets the optional " AND ..." clause be appended with no special case for the
            // first condition.
            string sql = @"SELECT * FROM T_NOTIFY WHERE 1=1 {0}";

            StringBuilder strWhere = new StringBuilder(@"");
            if (deviceid.Length > 0)
            {
                strWhere.Append(string.Format(@" AND DEVICEID='{0}' ", EscapeSql(deviceid)));
            }

            DataTable dtNotify = SqlClass.ExecuteSQL(string.Format(sql, strWhere.ToString()),Connection);

            if (dtNotify != null && dtNotify.Rows.Count > 0)
            {
                foreach (DataRow oDataRow in dtNotify.Rows)
                {
                    lstAirNotify.Add(GetNotifyFromData(oDataRow, null));
                }
            }

            return lstAirNotify;
        }

        /// <summary>
        /// 取本地黑名单列表
        /// </summary>
        /// <param name="accID">账号ID</param>
        /// <param name="state">黑名单状态 0禁止下载;1禁止推送;2全部:0|1</param>
        /// <returns></returns>
        public Dictionary<string, AirNotify> GetBlacklistFromLocal(string accID, int state)
        {
            Dictionary<string, AirNotify> lstAirNotify = new Dictionary<string, AirNotify>();
            try
            {
                // The state number is compared with a quoted literal. An empty account id matches
                // only rows whose ACCID is empty.
                DataTable dtNotify = SqlClass.ExecuteSQL(string.Format(@"SELECT APKID, TITLE,DATE,ENABLED FROM T_BLACKLIST WHERE ACCID = '{0}'  AND ENABLED = '{1}' ORDER BY DATE DESC ", accID.Replace("'", "''"), state.ToString()),Connection);
                if (dtNotify != null && dtNotify.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtNotify.Rows)
                    {
                        string apkid = Common.GetValue(dr["APKID"], "");
                        string title = Common.GetValue(dr["TITLE"], "");
                        int time = Common.GetValue(dr["DATE"], 0);
                        // Rows with no APKID are skipped, and TITLE is decrypted only for rows
                        // that are kept.
                        if (!string.IsNullOrEmpty(apkid))
                        {
                            apkid = Common.DecryptDES(apkid, DES_KEY, DES_KEY);
                            title = Common.DecryptDES(title, DES_KEY, DES_KEY);
                            AirNotify item = new AirNotify(apkid, title, (AppInfo)null, true,time);
                            // When APKID repeats, the first row wins. Because of the DATE DESC
                            // ordering, that is the newest entry.
                            if (!lstAirNotify.ContainsKey(apkid))
                            {
                                lstAirNotify.Add(apkid, item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "数据库获取黑名单数据错误");
            }
            return lstAirNotify;
        }

        /// <summary>
        /// 取本地黑名单列表
        /// </summary>
        /// <param name="accID">账号ID</param>
        /// <returns></returns>
        public Dictionary<string, AirNotify> GetBlacklistFromLocal(string accID)
        {
            Dictionary<string, AirNotify> lstAirNotify = new Dictionary<string, AirNotify>();
            try
            {
                DataTable dtNotify = SqlClass.ExecuteSQL(string.Format(@"SELECT APKID, TITLE FROM T_BLACKLIST WHERE ACCID = '{0}' ORDER BY DATE DESC ", accID.Replace("'", "''") ),Connection);
                if (dtNotify != null && dtNotify.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtNotify.Rows)
                    {
                        string apkid = Common.GetValue(dr["APKID"], "");
                        string title = Common.GetValue(dr["TITLE"], "");
                        if (!string.IsNullOrEmpty(apkid))
                        {
                            apkid = Common.DecryptDES(apkid, DES_KEY, DES_KEY);
                            title = Common.DecryptDES(title, DES_KEY, DES_KEY);
                            AirNotify item = new AirNotify(apkid, title,(AppInfo)null,true);
                            if (!lstAirNotify.ContainsKey(apkid))
                            {
                                lstAirNotify.Add(apkid, item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "数据库获取黑名单数据错误");
            }
            return lstAirNotify;
        }

        /// <summary>
        /// 清除设备的所有通知数据
        /// </summary>
        /// <returns>T/F</returns>
        public bool RemoveAll(string deviceId)
        {
            bool isOk = false;
            try
            {
                isOk = (SqlClass.ExecuteNoneQuery(string.Format(@"DELETE FROM T_NOTIFY WHERE DEVICEID = '{0}'", EscapeSql(deviceId)),Connection) > 0);
            }
            catch (Exception)
            {
            }
            return isOk;

        }

        /// <summary>
        /// 更新本地黑名单数据
        /// </summary>
        /// <param name="blackList">黑名单列表</param>
        /// <param name="accid">账户UUID</param>
        /// <param name="state">0禁止下载;1禁止推送;2全部:0|</param>
        /// <returns>T/F</returns>
        public bool UpdateBlacklist(List<AirNotify> blackList, string accid, int state)
        {
             string errorInfo = string.Empty;
             var m_dbConnection = Connection;

             try
             {
                 // 删除原有数据
                 SqlClass.ExecuteNoneQuery(string.Format(@"DELETE FROM T_BLACKLIST WHERE ACCID='{0}' AND ENABLED={1}", accid.Replace("'", "''"), state),m_dbConnection, null, null, out errorInfo);
                 // 更新后台数据
                 if (blackList.Count > 0)
                 {
                     // strftime('%s','now') stores Unix seconds. T_NOTIFY.DATE, by contrast,
                     // counts from DateTime.MinValue.
                     string sql = @"INSERT INTO T_BLACKLIST (ACCID,APKID,TITLE,DATE,ENABLED) VALUES('{0}','{1}','{2}',strftime('%s','now'),{3});";

                     string allSql = "";
                     foreach (AirNotify item in blackList)
                     {
                         if (!String.IsNullOrEmpty(item.ApkID))
                         {
                           // Unlike InsertNotify, the ciphertext is quote-doubled here before it
                           // is placed in quotes.
                           allSql += string.Format(sql, EscapeSql(accid), Common.EncryptDES(item.ApkID, DES_KEY, DES_KEY).Replace("'", "''"), Common.EncryptDES(item.Title, DES_KEY, DES_KEY).Replace("'", "''"), state);
                         }
                     }
                     // If every item lacks an ApkID, no insert runs and only the delete takes
                     // effect.
                     if (!String.IsNullOrEmpty(allSql))
                     {
                         SqlClass.ExecuteNoneQuery(allSql, m_dbConnection, null, null, out errorInfo);
                     }

                 }
             }
             catch { }
             if (errorInfo.Length != 0)
             {
                 return false;
             }
             return true;
            
        }

        /// <summary>
        /// 更新本地黑名单数据
        /// </summary>
        /// <param name="blackList">黑名单列表</param>
        /// <param name="accid">账户UUID</param>
        /// <returns>T/F</returns>
        public bool UpdateBlacklist(List<AirNotify> blackList, string accid)
        {
            string errorInfo = string.Empty;
            var m_dbConnection = Connection;

            try
            {
                // 删除原有数据
                SqlClass.ExecuteNoneQuery(string.Format(@"DELETE FROM T_BLACKLIST WHERE ACCID='{0}'", accid.Replace("'", "''")), m_dbConnection, null, null, out errorInfo);
                // 更新后台数据
                string sql = @"INSERT INTO T_BLACKLIST (ACCID,APKID,TITLE,DATE,ENABLED) VALUES('{0}','{1}','{2}',strftime('%s','now'),{3});";

                string allSql = "";
                foreach (AirNotify item in blackList)
                {
                    if (!String.IsNullOrEmpty(item.ApkID))
                    {
                        allSql += string.Format(sql, EscapeSql(accid), Common.EncryptDES(item.ApkID, DES_KEY, DES_KEY).Replace("'", "''"), Common.EncryptDES(item.Title, DES_KEY, DES_KEY).Replace("'", "''"), 0);
                    }
                }
                // Runs even when allSql is empty, which happens when the list is empty or no item
                // has an ApkID.
                SqlClass.ExecuteNoneQuery(allSql, m_dbConnection, null, null, out errorInfo);

            }
            catch { }
            if (errorInfo.Length != 0)
            {
                return false;
            }
            return true;

        }


        /// <summary>
        /// 插入新黑名单
        /// </summary>
        /// <param name="apkId">应用ID</param>
        /// <param name="title">应用标题</param>
        /// <param name="accid">账户UUID</param>
        /// <returns>T/F</returns>
        public bool InsertBlacklist(string apkId, string title, string accid)
        {
            string errorInfo = string.Empty;

            string strSql = @"INSERT INTO T_BLACKLIST ({0}) VALUES ({1}";
            StringBuilder sbField = new StringBuilder(100);
            StringBuilder sbValue = new StringBuilder(100);
            string sql = string.Empty;

            var m_dbConnection = Connection;
            try
            {
                sbField.Length = 0;
                sbValue.Length = 0;
                sbField.Append(@",[ACCID]");
                sbValue.Append(@",@ACCID");
                sbField.Append(@",[APKID]");
                sbValue.Append(@",'" + Common.EncryptDES(apkId, DES_KEY, DES_KEY) + @"'");
                sbField.Append(@",[TITLE]");
                sbValue.Append(@",'" + Common.EncryptDES(title, DES_KEY, DES_KEY) + @"'");


                sbField.Append(@"");
                sbValue.Append(@")");

                sql += string.Format(strSql, sbField.ToString().TrimStart(','), sbValue.ToString().TrimStart(','));
                // The parameter array carries the value for @ACCID, which appears in the value
                // list above.
                SqlClass.ExecuteNoneQuery(sql, m_dbConnection, new SqliteParameter[] { new SqliteParameter("@ACCID", accid) }, null, out errorInfo);
            }
            catch { }
            sbField = null;
            sbValue = null;

            if (errorInfo.Length != 0)
            {
                return false;
            }
            return true;
        }
		/// <summary>
		/// 取当前设备的所有提醒
		/// </summary>
		/// <returns>通知集合</returns>
		public List<AirNotify> GetNotify(AirDevice device)
		{
		    List<AirNotify> lstAirNotify = new List<AirNotify>();

		    string sql = @"SELECT * FROM T_NOTIFY WHERE 1=1 {0}";

		    StringBuilder strWhere = new StringBuilder(@"");
		    if (device.DeviceID.Length > 0)
		    {
		        strWhere.Append(string.Format(@" AND DEVICEID='{0}' ", EscapeSql(device.DeviceID)));
		    }

		    DataTable dtNotify = SqlClass.ExecuteSQL(string.Format(sql, strWhere.ToString()),Connection);

		    if (dtNotify != null && dtNotify.Rows.Count > 0)
		    {
		        foreach (DataRow oDataRow in dtNotify.Rows)
		        {
		            lstAirNotify.Add(GetNotifyFromData(oDataRow, device));
		        }
		    }

		    return lstAirNotify;
		}

        /// <summary>
        /// Turns one T_NOTIFY row back into an AirNotify by decrypting the four encrypted columns.
        /// If any step throws, the partly filled item is returned and no error is reported.
        /// </summary>
        private AirNotify GetNotifyFromData(DataRow oDataRow, AirDevice oDevice)
        {
            AirNotify item = new AirNotify();
            try
            {
                item.PID = Common.GetValue(oDataRow["ID"], "0");
                item.ApkID = Common.DecryptDES(Common.GetValue(oDataRow["APKID"], string.Empty), DES_KEY, DES_KEY);
                item.Title = Common.DecryptDES(Common.GetValue(oDataRow["TITLE"], string.Empty), DES_KEY, DES_KEY);
                item.Content = Common.DecryptDES(Common.GetValue(oDataRow["CONTENT"], string.Empty), DES_KEY, DES_KEY);
                item.MsgID = Common.GetValue(oDataRow["MSGID"], string.Empty);
                // A missing DATE becomes 0, which TampToDateTime turns into DateTime.MinValue.
                item.Date = TampToDateTime(Common.GetValue(oDataRow["DATE"], (long)0));
                string appinfo = Common.DecryptDES(Common.GetValue(oDataRow["APPINFO"], string.Empty), DES_KEY, DES_KEY);
                if (!string.IsNullOrEmpty(appinfo))
                {
                    item.ConvertAppInfo(appinfo);
                }

                // When a device is passed in, that same object is shared by every item built from
                // it. Otherwise each item gets its own AirDevice carrying only the stored
                // DEVICEID.
                AirDevice device = oDevice;
                if (device == null)
                {
                    device = new AirDevice();
                    device.DeviceID = Common.GetValue(oDataRow["DEVICEID"], string.Empty);
                }
                item.Device = device;
                item.PType = Common.GetValue(oDataRow["PTYPE"], string.Empty);
            }
            catch
            {
            }
            return item;
        }

        /// <summary>
        /// Counts whole seconds from DateTime.MinValue, and the cast drops fractions. For example,
        /// one day and 30.7 seconds after MinValue gives 86430. Kind is ignored.
        /// </summary>
        long DateTime2Tamp(DateTime dt)
        {
            return ((long)(dt.Subtract(DateTime.MinValue).TotalSeconds));
        }
        /// <summary>
        /// Inverse of DateTime2Tamp. Adding 86430 seconds to MinValue gives one day and 30 seconds
        /// after it, with Kind Unspecified and no fractional part.
        /// </summary>
        DateTime TampToDateTime(long theTime)
        {
            DateTime startTime = DateTime.MinValue;
            return startTime.AddSeconds(theTime);
        }
        #endregion
    }
}
