/*
 * Stores chat-style messages in a local SQLite file through one shared, lazily created instance.
 * On first access the constructor moves any legacy database file into the database folder and
 * calls Reload, which creates the file if it is missing, opens the single connection and brings
 * the schema and version row up to date. Message methods then reuse that connection through
 * getCon, build SQL text by string formatting, and pass text values through EscapeSql. Content and
 * Tag are DES-encrypted before insert and decrypted when rows are read back.
 */
using System;
using System.Data;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace GarroVik
{
    public class AirMsgDB : IDisposable
    {
        /// <summary>
        /// Overwritten by the constructor, so this initial value is only a default.
        /// </summary>
        string DbPath = Path.Combine(Folder.DocumentFolder, "MessageInfo.db3");
        SqliteConnection con;
        /// <summary>
        /// Schema version this code expects, compared with the value stored in the DBInfo table.
        /// </summary>
        Version dbVersion = new Version("1.2");//数据库版本
        /// <summary>
        /// Passed as both the key and the IV argument to every EncryptDES and DecryptDES call.
        /// </summary>
        string desKey = Common.DB_DES_KEY;

        #region 单例模式
        private static AirMsgDB _instance = null;
        private static readonly object _instanceLock = new object();
        private AirMsgDB()
        {
            // The legacy file sits in the documents folder with a .db3 extension, and the current
            // file sits in the database folder with a .db extension.
            string oldPath = Path.Combine(Folder.DocumentFolder, "MessageInfo.db3");
            string newPath = Path.Combine(Folder.DBFolder, "MessageInfo.db");
            DbPath = newPath;
            if (File.Exists(oldPath)) // move
            {
                try
                {
                    File.Move(oldPath, newPath);
                }
                catch (Exception)
                {
                    // If the move failed and nothing exists at the new location, the class keeps
                    // using the legacy file in place so no stored messages are lost.
                    if (!File.Exists(newPath))
                    {
                        DbPath = oldPath;
                    }
                }
            }
            // Makes sure the database folder exists before Reload creates or opens a file there.
            Folder.CheckFolder(Folder.DBFolder);
            Reload();
        }
        public static AirMsgDB Shares
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once the instance
                // exists, and the test inside the lock stops two racing threads from each
                // constructing one.
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new AirMsgDB();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion


        /// <summary>
        /// Only closes an open connection and swallows any error; the con field keeps its object
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (con != null)
                {
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
            }
            catch { }
        }

        //检查表是否存在
        private void CheckDatabase()
        {
            // Creates the MSG table on the shared connection when the existence check reports it
            // missing.
            if (!CheckExist())
            {
                CreateMsgTable(getCon());
            }

            Version ver = GetDBVersion();
            // GetDBVersion returns 1.2 when no version row exists, so a missing row never triggers
            // an update; only a stored value lower than 1.2, such as 1.0, is rewritten.
            if (ver.CompareTo(dbVersion) < 0)
            {
                UpdateDBVersion(dbVersion);
            }
        }

        /// <summary>
        /// 获取数据库链接
        /// </summary>
        /// <returns>The connection.</returns>
        SqliteConnection getCon()
        {
            // Lazily creates the shared connection; every later call returns the same object.
            if (con == null)
            {
                con = SqlClass.CreateConnectionFromFile(DbPath);
            }
            return con;
        }

        public bool Reload()
        {
            bool ret = false;
            try
            {
                // A new file gets both tables and its version row from CreateDBFile before the
                // shared connection is opened.
                if (!File.Exists(DbPath))
                {
                    CreateDBFile(DbPath);
                }

                if (con != null)
                {
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
                // Replaces the shared connection so later calls through getCon use the reopened
                // file.
                con = SqlClass.CreateConnectionFromFile(DbPath);
                // Any exception here, including a stored version string that Version cannot parse,
                // is caught and makes Reload return false.
                CheckDatabase();
                ret = true;
            }
            catch { }
            return ret;
        }

        #region 创建消息数据库操作

        //建消息数据表
        bool CreateMsgTable(SqliteConnection sqlCon)
        {
            // From is bracketed so it is read as a column name rather than the keyword. PID is
            // AUTOINCREMENT, so inserts pass null and SQLite assigns the id.
            string strSql = @"CREATE TABLE MSG (PID integer primary key AUTOINCREMENT,PType nvarchar(20), AccountID nvarchar(100),  Date bigint, Content nvarchar(1024) ,Tag nvarchar(1024) , [From] nvarchar(1024))";

            try
            {
                string conError = string.Empty;
                SqlClass.ExecuteNoneQuery(strSql, sqlCon, null, null, ref conError);
                // Success means the helper reported no error text.
                return string.IsNullOrEmpty(conError);
            }
            catch
            {
                return false;
            }
        }

        //create dbinfo
        bool CreateDBInfoTable(SqliteConnection sqlCon)
        {
            string strSql = @"CREATE TABLE DBInfo ( PID  int , ValueInfo nvarchar(100))";

            try
            {
                string conError = string.Empty;
                SqlClass.ExecuteNoneQuery(strSql, sqlCon, null, null, ref conError);
                return string.IsNullOrEmpty(conError);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses its own connection and closes it in finally, separate from the shared one.
        /// </summary>
        bool CreateDBFile(string path)
        {
            bool ret = true;
            SqliteConnection sqlCon = SqlClass.CreateConnectionFromFile(path);
            try
            {
                // The && chain short-circuits, so DBInfo is not created if MSG creation fails. The
                // version insert runs regardless, and its result is not counted.
                ret = ret && CreateMsgTable(sqlCon);
                ret = ret && CreateDBInfoTable(sqlCon);
                Insert_DatabaseVersion(dbVersion, sqlCon);
            }
            catch
            {
                ret = false;
            }
            finally
            {
                sqlCon.Close();
            }

            return ret;
        }

        bool CheckExist()
        {
            string strSql = SQL_MsgStore.CheckMsg();
            string conError = string.Empty;
            return SqlClass.CheckExistData(strSql, getCon(), ref conError);
        }

        //获取数据库版本
        Version GetDBVersion()
        {
            Version ver = new Version("1.2");
            // An empty string means either no row or a read error, because Get_DBInfo returns an
            // empty string in both cases.
            string str = Get_DBInfo(DBInfoKey.key_Version);
            if (str.Length > 0)
            {
                ver = new Version(str);
            }
            return ver;
        }

        /// <summary>
        /// 获取数据库信息
        /// </summary>
        /// <returns>The D bI nfo.</returns>
        /// <param name="key">DBInfo Key</param>
        public string Get_DBInfo(DBInfoKey key)
        {
            string ret = "";
            try
            {
                // key.ToString("d") yields the enum's numeric value as text, which is converted to
                // int and used as the PID to look up.
                DataTable dt = SqlClass.ExecuteSQL($"select ValueInfo from DBInfo where PID = {Convert.ToInt32(key.ToString("d"))} ", getCon());
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first matching row's value is used.
                    ret = dt.Rows[0][0].ToString();
                }
            }
            catch { }
            return ret;

        }

        bool Insert_DatabaseVersion(Version ver, SqliteConnection sqlCon)
        {
            // ToString(2) keeps major and minor only, so 1.2 is stored as "1.2".
            return Insert_DBInfo(DBInfoKey.key_Version, ver.ToString(2), sqlCon);
        }

        /// <summary>
        /// 插入一个数据库信息键值（如果已经存在会更新值）
        /// </summary>
        /// <returns><c>true</c>, if D binfo was inserted, <c>false</c> otherwise.</returns>
        /// <param name="key">key</param>
        /// <param name="value">value</param>
        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            return Insert_DBInfo(key, value, null);
        }

        bool Insert_DBInfo(DBInfoKey key, string value, SqliteConnection sqlCon)
        {
            bool ret = false;

            if (sqlCon == null)
            {
                // With no connection passed, the shared field is used as it currently stands,
                // without going through getCon.
                sqlCon = con;
            }
            try
            {
                string conerror = string.Empty;

                SqlClass.ExecuteNoneQuery($"replace into DBInfo ( PID, ValueInfo ) values   ({Convert.ToInt32(key.ToString("d"))},'{EscapeSql(value)}') ", sqlCon, null, null, ref conerror);
                // Returns true only when the helper reports no error text; exceptions leave the
                // result false.
                ret = conerror.Length == 0;
            }
            catch { }
            return ret;
        }

        bool UpdateDBVersion(Version ver)
        {
            return _Update_DBInfo(DBInfoKey.key_Version, ver.ToString(2));
        }
        bool _Update_DBInfo(DBInfoKey key, string value)
        {
            bool ret = false;
            try
            {
                string conError = string.Empty;
                // Changes only an existing row with this PID, so nothing is written when no row
                // exists.
                SqlClass.ExecuteNoneQuery($"Update  DBInfo set ValueInfo = '{value}' where PID ={Convert.ToInt32(key.ToString("d"))} ", con, null, null, ref conError);
                ret = conError.Length == 0;
            }
            catch { }
            return ret;
        }

        static string EscapeSql(string value)
        {
            // Doubles single quotes so the value stays inside a quoted SQL literal, turning O'Neil
            // into O''Neil; null becomes an empty string.
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        #endregion



        #region 消息数据操作

        /// <summary>
        /// 增加消息
        /// </summary>
        /// <param name="info">消息对象</param>
        /// <returns>true表示成功返回</returns>
        public bool InsertMsg(AirMsgBase info)
        {
            string conError = string.Empty;
            string strSql = SQL_MsgStore.Insert();
            StringBuilder strColums = new StringBuilder(100);
            StringBuilder strValues = new StringBuilder(100);


            string key = string.Empty;
            SqliteConnection sqlCon = getCon();
            try
            {
                strColums.Length = 0;
                strValues.Length = 0;

                // Each column constant is appended as is, and TrimStart removes a leading comma
                // from the finished column list. Every value ends with a comma except the final
                // null, so the two lists line up.
                strColums.Append(SQL_MsgStore.Field_From);
                strValues.Append("'" + EscapeSql(info.From) + "',");
                strColums.Append(SQL_MsgStore.Field_PType);
                strValues.Append("'" + EscapeSql(info.PType) + "',");
                strColums.Append(SQL_MsgStore.Field_AccountID);
                strValues.Append("'" + EscapeSql(info.AccountID) + "',");
                strColums.Append(SQL_MsgStore.Field_Content);
                // Content is always encrypted. Tag is encrypted only when it is not empty, so an
                // empty Tag is stored as an empty string.
                strValues.Append("'" + Common.EncryptDES(info.Content, desKey, desKey) + "',");
                strColums.Append(SQL_MsgStore.Field_Tag);
                strValues.Append("'" + (info.Tag.IsEmpty() ? "" : Common.EncryptDES(info.Tag, desKey, desKey)) + "',");
                strColums.Append(SQL_MsgStore.Field_Date);
                // The date is stored as whole seconds since DateTime.MinValue.
                strValues.Append($"'{DateTimeToTimestamp(info.Date)}',");
                strColums.Append(SQL_MsgStore.Field_PID);
                // A null PID lets AUTOINCREMENT assign the id.
                strValues.Append("null");
                key = key + string.Format(strSql, strColums.ToString().TrimStart(','), strValues.ToString().TrimStart(','));
                SqlClass.ExecuteNoneQuery(key, sqlCon, null, null, ref conError);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into error text, so the method returns false
                // without throwing.
                Log.Warning(ex, "");
                conError = ex.ToString();
            }
            strColums = null;
            strValues = null;
            if (conError.Length > 0) { return false; }
            return true;
        }



        /// <summary>
        /// 清理所有消息
        /// </summary>
        /// <returns>The all.</returns>
        /// <param name="accountId">Account identifier. Empty will remove all</param>
        public bool RemoveAll(string accountId)
        {
            bool ret = false;
            try
            {
                // Matches AccountID exactly, so an empty accountId deletes only rows whose
                // AccountID is empty. The method returns true only when at least one row was
                // removed.
                int retValue = SqlClass.ExecuteNoneQuery(string.Format("delete from  MSG where AccountID = '{0}'", EscapeSql(accountId)), getCon());
                ret = retValue > 0 ? true : false;
            }
            catch (Exception)
            {
            }
            return ret;
        }

        AirMsgBase DRToTLItem(DataRow dr)
        {
            // If any field fails to convert or decrypt, the catch returns the object with only the
            // fields assigned before the failure.
            AirMsgBase obj = new AirMsgBase(null);
            try
            {
                obj.PID = ObjectExtension.GetValue<int>(dr[SQL_MsgStore.Field_PID]);
                obj.PType = Common.GetValue<string>(dr[SQL_MsgStore.Field_PType], string.Empty);
                obj.From = Common.GetValue<string>(dr[SQL_MsgStore.Field_From], string.Empty);
                obj.AccountID = Common.GetValue<string>(dr[SQL_MsgStore.Field_AccountID], string.Empty);
                obj.Content = Common.DecryptDES(Common.GetValue<string>(dr[SQL_MsgStore.Field_Content], string.Empty), desKey, desKey);
                obj.Tag = Common.DecryptDES(Common.GetValue<string>(dr[SQL_MsgStore.Field_Tag], string.Empty), desKey, desKey);
                obj.Date = TimestempToDateTime(Common.GetValue<long>(dr[SQL_MsgStore.Field_Date]));
            }
            catch
            {
            }
            return obj;

        }

        /// <summary>
        /// 时间戳
        /// </summary>
        /// <returns>The to time stamp.</returns>
        /// <param name="date">Date.</param>
        long DateTimeToTimestamp(DateTime date)
        {
            // Subtracting DateTime.MinValue gives elapsed seconds, and the cast drops any
            // fraction; DateTime.MinValue.AddSeconds(90.7) becomes 90.
            TimeSpan ts = date.Subtract(DateTime.MinValue);
            return (long)ts.TotalSeconds;
        }

        /// <summary>
        /// 时间戳转为C#格式时间
        /// </summary>
        /// <returns>The to date time.</returns>
        /// <param name="time">Time.</param>
        DateTime TimestempToDateTime(long time)
        {
            DateTime dt = DateTime.MinValue;
            // Inverse of DateTimeToTimestamp. A round trip loses sub-second precision, and the
            // result carries no DateTimeKind information.
            return dt.AddSeconds(time);
        }

        /// <summary>
        /// 删除消息
        /// </summary>
        /// <returns>The msg.</returns>
        /// <param name="strId">操作</param>
        public bool DeleteMsg(string strId)
        {
            bool ret = false;
            try
            {
                string conError = string.Empty;

                long pid;
                // Text that does not parse as an invariant-culture integer returns false without
                // touching the database; " 42" parses to 42 because NumberStyles.Integer allows
                // surrounding whitespace and a sign.
                if (!long.TryParse(strId, NumberStyles.Integer, CultureInfo.InvariantCulture, out pid))
                {
                    return ret;
                }

                string sql = SQL_MsgStore.Delete();
                // The parsed number, not the raw string, is formatted into the delete statement.
                SqlClass.ExecuteNoneQuery(string.Empty + string.Format(sql, pid.ToString(CultureInfo.InvariantCulture)), getCon(), null, null, ref conError);
                return conError.Length == 0;
            }
            catch { }
            return ret;
        }


        /// <summary>
        /// 获取消息
        /// </summary>
        /// <returns>The MSG.</returns>
        /// <param name="accountId">UserAccount identifier.</param>
        public List<AirMsgBase> GetAllMsg(string accountId)
        {
            List<AirMsgBase> listInfo = new List<AirMsgBase>();
            string sql = SQL_MsgStore.Select();
            // " 1 = 1 " is always true, so the account filter can be appended with AND, and with
            // no filter every row is returned.
            StringBuilder strCondition = new StringBuilder(" 1 = 1 ");

            // An empty accountId returns messages for all accounts; a null accountId throws here.
            if (accountId.Length > 0)
            {
                strCondition.Append(string.Format(" AND {0} = '{1}' ", "AccountID", EscapeSql(accountId)));
            }

            // Unlike the other operations, this query is not wrapped in try, so errors from
            // ExecuteSQL reach the caller.
            DataTable dt = SqlClass.ExecuteSQL(string.Format(sql, strCondition.ToString()), getCon());
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow item in dt.Rows)
                {
                    // Rows are converted in the order the query returns them; no rows yields an
                    // empty list.
                    listInfo.Add(DRToTLItem(item));
                }
            }
            return listInfo;
        }
        #endregion
    }
}
