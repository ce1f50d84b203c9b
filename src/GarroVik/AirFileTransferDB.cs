/*
 * Keeps a local SQLite database of file-transfer task records and exposes it through one lazily
 * created shared instance. On construction the database file is created if absent (DBInfo and
 * FileTransfer tables plus a version row). A long-lived connection is then opened, and the stored
 * version is raised to the code's version if it is lower. TaskInfo objects are written as
 * FileTransfer rows with several text fields DES-encrypted under one key, and initTaskFromDataRow
 * reads them back by decrypting those fields, converting the numeric timestamps and mapping stored
 * state codes to TaskStatusEnum. Reads, deletes and DBInfo work use the shared connection mConn,
 * while insert and update operations open and close their own connection to the same file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

using System.Data;
using Mono.Data.Sqlite;
using Serilog;

namespace GarroVik
{
    public class AirFileTransferDB : IDisposable
    {
        /// <summary>
        /// Created on the first read of ShareInstance or Shares and kept for the life of the
        /// process.
        /// </summary>
        private static AirFileTransferDB instance = null;
        private static readonly object locker = new object();
        /// <summary>
        /// Alias of ShareInstance, so both names return the same object.
        /// </summary>
        public static AirFileTransferDB Shares => ShareInstance;
        public static AirFileTransferDB ShareInstance
        {
            get
            {
                // The null check runs inside the lock, so threads that race on first access all
                // receive the single instance built by whichever thread enters first.
                lock (locker)
                {
                    if (instance == null && instance == null)
                    {
                        instance = new AirFileTransferDB();
                    }
                }
                // Dispose does not clear this field, so callers after a Dispose get the same
                // object; Reload can give it a new connection.
                return instance;
            }
        }

        /// <summary>
        /// Shared connection used by the reads, deletes and DBInfo helpers; Reload closes it if
        /// open and replaces it.
        /// </summary>
        private SqliteConnection mConn = null;
        /// <summary>
        /// Version this code writes into DBInfo; a database reporting a lower version has only its
        /// DBInfo version row rewritten, with no table changes.
        /// </summary>
        private Version mDbVersion;
        /// <summary>
        /// Field initializers run before the constructor body, so Folder.DBFolder is read when the
        /// single instance is first built.
        /// </summary>
        private string mAirFileTransferDBFile = Path.Combine(Folder.DBFolder, "AirRSTransfer.db");
        /// <summary>
        /// The same value is passed as both key and IV to Common.EncryptDES and Common.DecryptDES,
        /// so every row written and read must use this one key.
        /// </summary>
        private readonly string mDesKey = Common.DB_DES_KEY;

        /// <summary>
        /// mDbVersion must be set before Reload, because CreateDB writes it and Check_DBVersion
        /// compares against it; the folder is ensured first so the file can be created inside it.
        /// </summary>
        private AirFileTransferDB()
        {
            mDbVersion = new Version("1.0");
            Folder.CheckFolder(Folder.DBFolder);
            Reload();
        }


        /// <summary>
        /// Only an open connection is closed and released; exceptions are swallowed so disposing
        /// never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (mConn != null
                    && mConn.State == System.Data.ConnectionState.Open)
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

        /// <summary>
        /// Runs after mConn is assigned. A missing DBInfo table is recreated empty; then a stored
        /// version below mDbVersion is overwritten, while an equal or higher one is left alone.
        /// </summary>
        private void Check_DBVersion()
        {
            //Check DBInfo
            if (!Check_DBInfo_Exist())
            {
                CreateTable_DBInfo(mConn);
            }

            //Check Version
            if (Get_DBInfo_Version().CompareTo(mDbVersion) < 0)
            {
                Update_DBInfo_Version(mDbVersion);
            }
        }

        /// <summary>
        /// Creates the file if needed using a separate connection that CreateDB closes, then swaps
        /// mConn for a fresh connection and checks the version. Any exception, including a
        /// malformed stored version, is swallowed and reported as false, possibly after mConn has
        /// already been replaced.
        /// </summary>
        public bool Reload()
        {
            bool ret = false;
            try
            {
                if (!File.Exists(mAirFileTransferDBFile))
                {
                    //Create
                    CreateDB(mAirFileTransferDBFile);
                }

                if (mConn != null && mConn.State == ConnectionState.Open)
                {
                    mConn.Close();
                }
                mConn = SqlClass.CreateConnectionFromFile(mAirFileTransferDBFile);

                Check_DBVersion();
                ret = true;
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// DROP before CREATE means calling this on an existing database erases every DBInfo row.
        /// Success is judged by the executor leaving its message empty.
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
                string message = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref message);
                return string.IsNullOrEmpty(message);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Also drops first, so any existing transfer history is lost. Columns left out of an
        /// INSERT take the defaults here, for example TransferFrom 2 and Commit 0.
        /// </summary>
        private bool CreateTable_FileTransfer(SqliteConnection conn)
        {
            string sql = @"
 Drop Table IF Exists [FileTransfer];
 CREATE TABLE FileTransfer(
 [ROWID] INTEGER PRIMARY KEY AUTOINCREMENT
,[Identity] TEXT
,[Type] INTEGER DEFAULT 0
,[Name] TEXT
,[Body] TEXT
,[State] INTEGER DEFAULT 0
,[Create_Time] INTEGER
,[Completed_Time] INTEGER
,[Save_Path] TEXT
,[Url] TEXT
,[Resource_Size] INTEGER DEFAULT 0
,[Receive_Size] INTEGER DEFAULT 0
,[DeviceID] TEXT
,[From] INTEGER DEFAULT 0
,[IsCloud] INTEGER DEFAULT 0
,[CloudType] TEXT
,[CloudKey] TEXT
,[CloudToken] TEXT
,[Commit] INTEGER DEFAULT 0
,[AuthCostTime] INTEGER
,[Expire_Time] INTEGER
,[CloudID] INTEGER DEFAULT 0
,[TransferFrom] INTEGER DEFAULT 2
,[UID] TEXT
,[DevType] INTEGER DEFAULT 0
,[DownloadUrl] TEXT
,[ThumbUrl] TEXT
,[FileType] INTEGER
,[Duration] INTEGER
,[IsRead] INTEGER
)";
            try
            {
                string message = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref message);
                return string.IsNullOrEmpty(message);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The &amp;&amp; chain short-circuits: if DBInfo creation fails, FileTransfer is not
        /// attempted. The version row is inserted either way, and its result does not affect the
        /// return value. The connection is closed in finally on every path.
        /// </summary>
        private bool CreateDB(string path)
        {
            bool ret = true;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(path);
            try
            {
                //create sql table
                ret = ret && CreateTable_DBInfo(conn);
                ret = ret && CreateTable_FileTransfer(conn);

                Insert_DBInfo_Version(mDbVersion, conn);
            }
            catch
            {
                ret = false;
            }
            finally
            {
                conn.Close();
            }

            return ret;
        }

        /// <summary>
        /// Looks up the table name in sqlite_master, the catalog SQLite keeps of its own schema
        /// objects.
        /// </summary>
        private bool Check_DBInfo_Exist()
        {
            string error = string.Empty;
            return SqlClass.CheckExistData(@"
SELECT 
  name 
FROM 
  [sqlite_master] 
WHERE 
  type = 'table' AND 
  name = 'DBInfo' ;", mConn, ref error);
        }

        /// <summary>
        /// Falls back to 0.9, below mDbVersion, when no value is stored. A stored string that
        /// Version cannot parse throws here; the exception is not caught until Reload.
        /// </summary>
        private Version Get_DBInfo_Version()
        {
            Version ver = new Version("0.9");
            string value = Get_DBInfo(DBInfoKey.key_Version);
            if (value.Length > 0)
            {
                ver = new Version(value);
            }
            return ver;
        }

        /// <summary>
        /// key.ToString("d") renders the enum as its underlying number, so a member with value 3
        /// becomes keystate=3. Returns the first matching row's value, or an empty string when
        /// there is no row or the query throws; with duplicate keys, whichever row SQLite returns
        /// first wins.
        /// </summary>
        public string Get_DBInfo(DBInfoKey key)
        {
            string value = "";
            try
            {
                DataTable dt = SqlClass.ExecuteSQL(string.Format(@"Select value from [DBInfo] where keystate={0};", Convert.ToInt32(key.ToString("d"))), mConn);
                if (null != dt && dt.Rows.Count > 0)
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
        /// ToString(2) keeps major and minor only, so Version 1.0 is stored as "1.0".
        /// </summary>
        private bool Insert_DBInfo_Version(Version ver, SqliteConnection conn)
        {
            return Insert_DBInfo(DBInfoKey.key_Version, ver.ToString(2), conn);
        }
        /// <summary>
        /// Public overload that always writes through the shared connection mConn.
        /// </summary>
        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            return Insert_DBInfo(key, value, null);
        }

        /// <summary>
        /// A null conn means the shared mConn; CreateDB passes its own connection because mConn
        /// does not exist yet at that point. This is a plain INSERT, so inserting a key twice
        /// leaves two rows.
        /// </summary>
        private bool Insert_DBInfo(DBInfoKey key, string value, SqliteConnection conn)
        {
            bool ret = false;
            if (null == conn)
            {
                conn = mConn;
            }

            try
            {
                string message = string.Empty;
                SqlClass.ExecuteNoneQuery(string.Format("INSERT INTO [DBInfo](keystate,value) VALUES({0},'{1}')",
                    Convert.ToInt32(key.ToString("d")), SqlClass.ReplaceSqlStr(value)), conn, null, null, ref message);
                ret = message.Length == 0;
            }
            catch
            {
            }
            return ret;
        }

        private bool Update_DBInfo_Version(Version ver)
        {
            return Update_DBInfo(DBInfoKey.key_Version, ver.ToString(2));
        }

        /// <summary>
        /// Changes every row carrying the key. Matching zero rows still counts as success when the
        /// executor reports no message.
        /// </summary>
        private bool Update_DBInfo(DBInfoKey key, string value)
        {
            bool ret = false;
            try
            {
                string message = string.Empty;
                SqlClass.ExecuteNoneQuery(string.Format(@"UPDATE [DBInfo] SET  value= '{0}' where keystate= {1}", SqlClass.ReplaceSqlStr(value), Convert.ToInt32(key.ToString("d"))),
                       mConn, null, null, ref message);
                ret = message.Length == 0;
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Without removeOldData, an existing row with the same Identity aborts with false and
        /// nothing is written. With removeOldData, the old row is deleted and the new one inserted
        /// in one batch. The write uses a private connection that is closed afterwards, and the
        /// method returns true when the executor reported no error text.
        /// </summary>
        public bool InsertFileTransfer(TaskInfo task, bool removeOldData = false)
        {
            string sql = "";
            string error = string.Empty;
            //1.Check data exist
            if (!removeOldData)
            {
                sql = string.Format(@"select * from [FileTransfer] where Identity='{0}';", SqlClass.ReplaceSqlStr(task.Identify));
                DataTable dt = SqlClass.ExecuteSQL(sql, mConn);
                if (null != dt && dt.Rows.Count > 0)
                {
                    return false;
                }
            }

            SqliteConnection conn = SqlClass.CreateConnectionFromFile(mAirFileTransferDBFile);
            StringBuilder sbfield = new StringBuilder(100);
            StringBuilder sbdata = new StringBuilder(100);
            string strsql = string.Empty;
            try
            {
                if (removeOldData)
                {
                    // The DELETE text is fully formatted here, while the INSERT keeps its {0} and
                    // {1} slots for the column and value lists filled in below.
                    sql = string.Format(@"delete from [FileTransfer] where Identity='{0}';", SqlClass.ReplaceSqlStr(task.Identify)) +
                          "insert into [FileTransfer]({0}) values({1});\r\n";
                }
                else
                {
                    sql = "insert into [FileTransfer]({0}) values({1});\r\n";
                }
                
                //Identify
                sbfield.Length = 0;
                sbdata.Length = 0;
                // Each column and its value are appended in the same order, each with a leading
                // comma that TrimStart removes later, so the two lists stay aligned. Every value,
                // numeric ones included, is written as a quoted literal.
                sbfield.Append(",Identity"); sbdata.Append(@",'" + SqlClass.ReplaceSqlStr(task.Identify) + @"'");
                sbfield.Append(",Type"); sbdata.Append(@",'" + ((int)(task.Type)).ToString() + @"'");
                // Body, Name, Save_Path, Url, UID, DownloadUrl and ThumbUrl are stored
                // DES-encrypted; Identity, the cloud fields and DeviceID are stored as escaped
                // plain text.
                sbfield.Append(",Body"); sbdata.Append(@",'" + encryptDES(task.Body) + "'"); 
                sbfield.Append(",Name"); sbdata.Append(@",'" + encryptDES(task.FileName) + "'");
                sbfield.Append(",State"); sbdata.Append(@",'" + task.GetState().ToString() + "'");
                sbfield.Append(",Create_Time"); sbdata.Append(@",'" + GetNumberTime(task.CreateTime).ToString() + "'");
                sbfield.Append(",Completed_Time"); sbdata.Append(@",'" + GetNumberTime(task.CompletedTime).ToString() + "'");
                sbfield.Append(",Save_Path"); sbdata.Append(@",'" + encryptDES(task.FilePath) + "'");
                sbfield.Append(",Url"); sbdata.Append(@",'" + encryptDES(task.Url) + "'");
                sbfield.Append(",IsCloud"); sbdata.Append(@",'" + (task.IsCloud ? 1 : 0) + "'");
                sbfield.Append(",CloudType"); sbdata.Append(@",'" + SqlClass.ReplaceSqlStr(task.CloudType) + "'");
                sbfield.Append(",CloudKey"); sbdata.Append(@",'" + SqlClass.ReplaceSqlStr(task.CloudKey) + "'");
                sbfield.Append(",CloudToken"); sbdata.Append(@",'" + SqlClass.ReplaceSqlStr(task.CloudToken) + "'");
                sbfield.Append(",Resource_Size"); sbdata.Append(@",'" + task.FileSize.ToString() + "'");
                // Progress always starts at 0 here; UpdateFileTransfer later writes the task's
                // CompletedSize into this column.
                sbfield.Append(",Receive_Size"); sbdata.Append(@",'" + (0).ToString() + "'");
                sbfield.Append(",DeviceID"); sbdata.Append(@",'" + SqlClass.ReplaceSqlStr(task.Device.DeviceID) + "'");
                // From and Commit are SQL keywords, and quoting them lets SQLite accept them as
                // column names in this list. From holds 1 for downloads and 0 otherwise, which
                // initTaskFromDataRow maps back to IsDownload.
                sbfield.Append(",'From'"); sbdata.Append(@",'" + (task.IsDownload ? 1 : 0).ToString() + "'");

                // New rows start uncommitted; GetFileTransfersNotCommit returns them until
                // UpdateFileTransferCommit sets the flag to 1.
                sbfield.Append(",'Commit'"); sbdata.Append(@",'" + 0 + "'");
                sbfield.Append(",'AuthCostTime'"); sbdata.Append(@",'" + 0 + "'");
                sbfield.Append(",'Expire_Time'"); sbdata.Append(@",'" + GetNumberTime(task.ExpireTime) + "'");
                sbfield.Append(",CloudID"); sbdata.Append(@",'" + task.CloudID + "'");
                sbfield.Append(",TransferFrom"); sbdata.Append(@",'" + (int)(task.TransferFrom) + "'");

                // The account ID is stored encrypted. The per-user filters compare UID against
                // encryptDES(UserID), so they match only if the same plaintext encrypts to the
                // same text each time.
                sbfield.Append(",'UID'"); sbdata.Append(@",'" + encryptDES(this.UserID) + "'");
                sbfield.Append(",DevType"); sbdata.Append(@",'" + (int)(task.Device.DeviceType) + "'");
                sbfield.Append(",DownloadUrl"); sbdata.Append(@",'" + encryptDES(task.Download_Url) + "'");
                sbfield.Append(",ThumbUrl"); sbdata.Append(@",'" + encryptDES(task.Thumb_Url) + "'");
                sbfield.Append(",FileType"); sbdata.Append(@",'" + (int)task.FileType + "'");
                sbfield.Append(",Duration"); sbdata.Append(@",'" + task.Duration + "'");
                sbfield.Append(",IsRead"); sbdata.Append(@",'" + (task.IsRead ? "1" : "0") + "'");

                // Example: the field list ",Identity,Type,..." becomes "Identity,Type,..." once
                // the first comma is trimmed, and the value list is trimmed the same way.
                strsql += string.Format(sql,
                    sbfield.ToString().TrimStart(','),
                    sbdata.ToString().TrimStart(','));

                SqlClass.ExecuteNoneQuery(strsql, conn, null, null, ref error);
            }
            catch (Exception err)
            {
                Log.Warning(err,"AirHelper.AirFileTransferDB.InsertFileTransfer");
            }
            finally
            {
                if (error.IsNotEmpty())
                {
                    Log.Warning(error, "AirFileTransferDB.InserFileTransfer");
                }
            }
            // The private connection is closed after the finally block, once the error text has
            // been logged.
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            sbfield = null;
            sbdata = null;

            return error.Length == 0;
        }

        /// <summary>
        /// Values that IsNotEmpty rejects are stored as an empty string rather than encrypted;
        /// decryptDES applies the same rule in reverse.
        /// </summary>
        private string encryptDES(string value)
        {
            var sourceTxt = "";
            if (value.IsNotEmpty())
            {
                sourceTxt = Common.EncryptDES(value, mDesKey, mDesKey);
            }
            return sourceTxt;
        }

        /// <summary>
        /// Rewrites only the progress-related columns of the row whose Identity matches; names,
        /// paths and URLs stay as inserted. An unmatched Identity changes nothing. The private
        /// connection is closed in finally.
        /// </summary>
        public bool UpdateFileTransfer(TaskInfo taskInfo)
        {
            var errorInfo = string.Empty;
            var conn = SqlClass.CreateConnectionFromFile(mAirFileTransferDBFile);
            try
            {
                string sql = "update [FileTransfer] set {0} where Identity='{1}';\r\n";
                StringBuilder sb = new StringBuilder(100);
                sb.Length = 0;
                // State, Completed_Time, Receive_Size, AuthCostTime and IsRead are written on
                // every update.
                sb.Append(String.Format("State='{0}', Completed_Time='{1}', Receive_Size='{2}'",
                    taskInfo.GetState().ToString(),
                    GetNumberTime(taskInfo.CompletedTime).ToString(),
                    taskInfo.CompletedSize.ToString()));
                if (taskInfo.IsCloud)
                {
                    // This branch runs only for cloud tasks, so IsCloud is always written as 1; a
                    // task whose IsCloud is false leaves any stored cloud columns unchanged.
                    sb.Append(String.Format(", IsCloud='{0}', CloudType='{1}', CloudKey='{2}', CloudToken='{3}'",
                        taskInfo.IsCloud ? "1" : "0",
                        SqlClass.ReplaceSqlStr(taskInfo.CloudType),
                        SqlClass.ReplaceSqlStr(taskInfo.CloudKey),
                        SqlClass.ReplaceSqlStr(taskInfo.CloudToken)));
                }
                sb.Append(String.Format(", AuthCostTime='{0}'", taskInfo.AuthCostTime));
                sb.Append(String.Format(", IsRead='{0}'", (taskInfo.IsRead ? "1" : "0")));
                // Expire_Time is rewritten only once a cloud upload has completed; otherwise the
                // value stored at insert time is kept.
                if (taskInfo.IsCloud && taskInfo.IsUpload && taskInfo.Status == TaskStatusEnum.Completed)
                {
                    sb.Append(String.Format(", Expire_Time='{0}'", GetNumberTime(taskInfo.ExpireTime)));
                }

                SqlClass.ExecuteNoneQuery(String.Format(sql, sb.ToString(), SqlClass.ReplaceSqlStr(taskInfo.Identify)), conn, null, null, ref errorInfo);
            }
            catch (Exception err)
            {
                Log.Warning(err,"Airhelper.AirFileTransferDB.UpdateFileTransfer");
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }

                if (errorInfo.IsNotEmpty())
                {
                    Log.Warning(errorInfo, "AirFileTransferDB.InserFileTransfer");
                }
            }
            
            return errorInfo.Length == 0;
        }

        /// <summary>
        /// Marks the row committed so GetFileTransfersNotCommit stops returning it; it runs on its
        /// own connection, which is closed in finally.
        /// </summary>
        public bool UpdateFileTransferCommit(string identity)
        {
            var errorInfo = string.Empty;
            var conn = SqlClass.CreateConnectionFromFile(mAirFileTransferDBFile);
            try
            {
                SqlClass.ExecuteNoneQuery(String.Format("update [FileTransfer] set 'Commit'=1 where Identity='{0}';\r\n", SQLite3Class.ReplaceSqlStr(identity)), conn, null, null, ref errorInfo);
            }
            catch (Exception err)
            {
                Log.Warning(err, "AirHelper.AirFileTransferDB.UpdateFileTransferCommit");
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }

                if (errorInfo.IsNotEmpty())
                {
                    Log.Warning(errorInfo, "AirFileTransferDB.UpdateFileTransferCommit");
                }
            }
            return errorInfo.Length == 0;
        }

        /// <summary>
        /// Removes the matching row through the shared connection; an unknown identity deletes
        /// nothing and still returns true.
        /// </summary>
        public bool DeleteFileTransfer(string identity)
        {
            var errorInfo = string.Empty;
            try
            {
                SqlClass.ExecuteNoneQuery(String.Format("delete from [FileTransfer] where Identity='{0}';\r\n", SQLite3Class.ReplaceSqlStr(identity)), mConn, null, null, ref errorInfo);
            }
            catch (Exception err)
            {
                Log.Warning(err, "AirHelper.AirFileTransferDB.DeleteFileTransfer");
            }
            finally
            {
                if (errorInfo.IsNotEmpty())
                {
                    Log.Warning(errorInfo, "AirFileTransferDB.DeleteFileTransfer");
                }
            }
            return errorInfo.Length == 0;
        }

        /// <summary>
        /// Returns "0" when the socket reports Invalid, otherwise the account ID, which is null
        /// when no user is set; callers pass the result through encryptDES before storing or
        /// comparing.
        /// </summary>
        private string UserID
        {
            get
            {
                if (AirSocket.ShareInstance.Invalid())
                {
                    return "0";
                }
                return AirSocket.ShareInstance.User?.AccountId;
            }
        }

        //ClearFileTransfer
        public bool ClearFileTransfer(string strDeviceId)
        {
            // Deletes the device's rows that belong to the current account or have no UID, and
            // only those whose State is 2, 3, 5, 9 or 11; rows in any other state remain.
            var errorInfo = string.Empty;
            try
            {
                SqlClass.ExecuteNoneQuery(String.Format("delete from [FileTransfer] where (UID is NULL or UID='{0}') AND DeviceID='{1}' and (State=2 or State=3 or State=5 or State=9 or State=11);\r\n", encryptDES(this.UserID), SQLite3Class.ReplaceSqlStr(strDeviceId)), mConn, null, null, ref errorInfo);
            }
            catch (Exception err)
            {
                Log.Warning(err, "AirHelper.AirFileTransferDB.ClearFileTransfer");
            }
            finally
            {
                if (errorInfo.IsNotEmpty())
                {
                    Log.Warning(errorInfo, "AirFileTransferDB.ClearFileTransfer");
                }
            }
            return errorInfo.Length == 0;
        }

        /// <summary>
        /// An empty deviceid applies no filter at all, returning every row of every account and
        /// device, newest first, each with a placeholder device built from its row.
        /// </summary>
        public List<TaskInfo> GetFileTransfers(string deviceid)
        {
            List<TaskInfo> ret = new List<TaskInfo>();
            string sql = @"SELECT * FROM [FileTransfer] {0} order by Create_Time desc;";

            // Starting with the always-true 1=1 lets each condition be appended with a leading AND
            // without checking whether one came before.
            StringBuilder sbWhere = new StringBuilder("WHERE 1=1 ");
            if (deviceid.Length > 0)
            {
                sbWhere.Append(String.Format(" AND (UID is NULL or UID='{0}') AND DeviceID='{1}'", encryptDES(this.UserID), SqlClass.ReplaceSqlStr(deviceid)));
            }

            DataTable dt = SqlClass.ExecuteSQL(String.Format(sql, sbWhere.ToString()), mConn);
            if (null != dt && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ret.Add(initTaskFromDataRow(dr, null));
                }
            }
            return ret;
        }

        //GetFileTransfer Count
        public int GetFileTransferCount(string deviceId)
        {
            int ret = 0;
            string sql = @"SELECT COUNT(DeviceID) AS Count1 FROM [FileTransfer] {0};";

            StringBuilder sbWhere = new StringBuilder("WHERE 1=1 ");
            if (deviceId.IsNotEmpty())
            {
                sbWhere.Append(String.Format(" AND (UID is NULL or UID='{0}') AND DeviceID='{1}'", encryptDES(this.UserID), SqlClass.ReplaceSqlStr(deviceId)));
            }

            DataTable dt = SqlClass.ExecuteSQL(String.Format(sql, sbWhere.ToString()), mConn);
            if (null != dt && dt.Rows.Count > 0)
            {
                ret = Common.GetValue<int>(dt.Rows[0]["Count1"], 0);
            }
            return ret;
        }

        //GetFileTransfer With date and limit count
        public List<TaskInfo> GetFileTransfersWithDate(AirDevice device, string date, int limit, long minTaskIndex)
        {
            List<TaskInfo> ret = new List<TaskInfo>();
            string sql = @"SELECT * FROM [FileTransfer] {0} order by Create_Time desc limit {1};";

            StringBuilder sbWhere = new StringBuilder("WHERE 1=1 ");
            if (device.DeviceID.Length > 0)
            {
                sbWhere.Append(String.Format(" AND (UID is NULL or UID='{0}') AND DeviceID='{1}'", encryptDES(this.UserID), SqlClass.ReplaceSqlStr(device.DeviceID)));
            }
            if (!string.IsNullOrEmpty(date))
            {
                // Create_Time has INTEGER affinity, so SQLite converts a numeric date string
                // before comparing; the value must be in the same millisecond form GetNumberTime
                // stores.
                sbWhere.Append(String.Format(" AND Create_Time<'{0}'", SqlClass.ReplaceSqlStr(date)));
            }

            DataTable dt = SqlClass.ExecuteSQL(String.Format(sql, sbWhere.ToString(), limit), mConn);
            if (null != dt && dt.Rows.Count > 0)
            {
                int index = 1;
                foreach (DataRow dr in dt.Rows)
                {
                    TaskInfo task = initTaskFromDataRow(dr, device);
                    // Rows arrive newest first, so with minTaskIndex 100 three rows get 99, 98 and
                    // 97; after the reversal below the list reads 97, 98, 99 in creation order.
                    task.TaskIndex = minTaskIndex - index;
                    ret.Add(task);
                    index++;
                }
            }
            ret.Reverse();
            return ret;
        }

        /// <summary>
        /// Same filter as the date-paged query but with no limit and in ascending order, and every
        /// task shares the passed device object instead of a placeholder.
        /// </summary>
        public List<TaskInfo> GetFileTransfers(AirDevice device)
        {
            List<TaskInfo> ret = new List<TaskInfo>();
            string sql = @"SELECT * FROM [FileTransfer] {0} order by Create_Time asc;";

            StringBuilder sbWhere = new StringBuilder("WHERE 1=1 ");
            if (device.DeviceID.Length > 0)
            {
                sbWhere.Append(String.Format(" AND (UID is NULL or UID='{0}') AND DeviceID='{1}'", encryptDES(this.UserID), SqlClass.ReplaceSqlStr(device.DeviceID)));
            }

            DataTable dt = SqlClass.ExecuteSQL(String.Format(sql, sbWhere.ToString()), mConn);
            if (null != dt && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ret.Add(initTaskFromDataRow(dr, device));
                }
            }
            return ret;
        }

        public List<TaskInfo> GetFileTransfersNotCommit()
        {
            List<TaskInfo> ret = new List<TaskInfo>();
            // Selects uncommitted rows with Type 1 for the current account or with no UID, across
            // all devices; "Commit" is double-quoted because it is a keyword.
            string sql = @"SELECT * FROM [FileTransfer] where (UID is NULL or UID='{0}') and ""Commit""=0 and Type=1 order by Create_Time desc;";

            DataTable dt = SqlClass.ExecuteSQL(String.Format(sql, encryptDES(this.UserID)), mConn);
            if (null != dt && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ret.Add(initTaskFromDataRow(dr, null));
                }
            }
            return ret;
        }

        /// <summary>
        /// Rewrites every row in State 0, 1, 4 or 6 to State 2, across all accounts and devices.
        /// Unlike most writers here, exceptions from the executor are not caught.
        /// </summary>
        public bool RepairFileTransferState()
        {
            var errorInfo = string.Empty;
            SqlClass.ExecuteNoneQuery(@"update [FileTransfer] set State=2 where State=0 or State=1 or State=4 or State=6;",
            mConn, null, null, ref errorInfo);
            return errorInfo.Length == 0;
        }

        private string decryptDES(string value)
        {
            var sourceTxt = "";
            if (value.IsNotEmpty())
            {
                sourceTxt = Common.DecryptDES(value, mDesKey, mDesKey);
            }
            return sourceTxt;
        }

        /// <summary>
        /// Fills a new TaskInfo column by column. If any read throws, the exception is logged and
        /// the partly filled task is returned instead of being dropped.
        /// </summary>
        private TaskInfo initTaskFromDataRow(DataRow dr,AirDevice device)
        {
            TaskInfo ret = new TaskInfo();
            try
            {
                ret.Identify = ObjectExtension.GetValue<string>(dr["Identity"], "");
                ret.Type = (TaskTypeEnum)Common.GetValue<int>(dr["Type"]);
                ret.FileName = decryptDES(Common.GetValue<string>(dr["Name"]));
                ret.Body = decryptDES(Common.GetValue<string>(dr["Body"]));
                ret.CreateTime = GetNormalTime(Common.GetValue<long>(dr["Create_Time"]));
                ret.CompletedTime = GetNormalTime(Common.GetValue<long>(dr["Completed_Time"]));
                ret.FilePath = decryptDES(Common.GetValue<string>(dr["Save_Path"]));
                ret.Url = decryptDES(Common.GetValue<string>(dr["Url"]));
                ret.FileSize = Common.GetValue<long>(dr["Resource_Size"]);
                ret.ProgressSize = Common.GetValue<long>(dr["Receive_Size"]);
                ret.CloudType = Common.GetValue<string>(dr["CloudType"]);
                ret.CloudKey = Common.GetValue<string>(dr["CloudKey"]);
                ret.CloudToken = Common.GetValue<string>(dr["CloudToken"]);
                ret.ExpireTime = GetNormalTime(Common.GetValue<long>(dr["Expire_Time"]));
                ret.CloudID = Common.GetValue<int>(dr["CloudID"]);
                ret.TransferFrom = (AirTransferFrom)Common.GetValue<int>(dr["TransferFrom"], -1);
                ret.Download_Url = decryptDES(Common.GetValue<string>(dr["DownloadUrl"]));
                ret.Thumb_Url = decryptDES(Common.GetValue<string>(dr["ThumbUrl"]));
                ret.FileType = (TaskFileTypeEnum)Common.GetValue<int>(dr["FileType"]);
                ret.Duration = Common.GetValue<int>(dr["Duration"]);
                ret.IsRead = (Common.GetValue<int>(dr["IsRead"]) == 1 ? true : false);

                //IsCloud
                var isCloud = Common.GetValue<int>(dr["IsCloud"]);
                ret.IsCloud = isCloud == 1;

                //From
                var from = Common.GetValue<int>(dr["From"]);
                // Inverse of the insert, where downloads were stored with From 1.
                ret.IsDownload = from == 1;

                //Status
                var status = Common.GetValue<int>(dr["State"]);
                // Codes without a case keep the initial Wait. READY_DOWN also forces IsDownload,
                // and the two web codes override the IsRead value read from its column.
                TaskStatusEnum taskStatus = TaskStatusEnum.Wait;
                switch (status)
                {
                    case (int)TaskStatus.START:
                        {
                            taskStatus = TaskStatusEnum.Start;
                        }
                        break;
                    case (int)TaskStatus.FAILED:
                        {
                            taskStatus = TaskStatusEnum.Failed;
                        }
                        break;
                    case (int)TaskStatus.COMPLETED:
                        {
                            taskStatus = TaskStatusEnum.Completed;
                        }
                        break;
                    case (int)TaskStatus.CONNECTING:
                        {
                            taskStatus = TaskStatusEnum.Connecting;
                        }
                        break;
                    case (int)TaskStatus.CANCELED:
                        {
                            taskStatus = TaskStatusEnum.Cancel;
                        }
                        break;
                    case (int)TaskStatus.READY:
                        {
                            taskStatus = TaskStatusEnum.Wait;
                        }
                        break;
                    case (int)TaskStatus.READY_DOWN:
                        {
                            taskStatus = TaskStatusEnum.Wait;
                            ret.IsDownload = true;
                        }
                        break;
                    case (int)TaskStatus.REFUSED:
                        {
                            taskStatus = TaskStatusEnum.Refused;
                        }
                        break;
                    case (int)TaskStatus.CancelledByOther:
                        taskStatus = TaskStatusEnum.CancelledByOther;
                        break;
                    case (int)TaskStatus.WEB_READED:
                        {
                            taskStatus = TaskStatusEnum.Completed;
                            ret.IsRead = true;
                        }
                        break;
                    case (int)TaskStatus.WEB_NO_READ:
                        {
                            taskStatus = TaskStatusEnum.Completed;
                            ret.IsRead = false;
                        }
                        break;
                    default:
                        break;
                }
                // Everything except Completed and Cancel collapses to Failed, so a loaded task is
                // only ever Completed, Cancel or Failed. For example a row stored as START, READY,
                // REFUSED or an unknown code comes back Failed.
                switch (taskStatus)
                {
                    case TaskStatusEnum.Completed:
                    case TaskStatusEnum.Cancel:
                        break;
                    default:
                        taskStatus = TaskStatusEnum.Failed;
                        break;
                }
                ret.Status = taskStatus;

                //Directory
                if (ret.Type == TaskTypeEnum.Directory)
                {
                    ret.IsDirectory = true;
                    // Cloud directory transfers are marked as not retryable; local ones may be
                    // retried.
                    ret.AllowsRetry = !ret.IsCloud;
                }

                //Device
                var dev = device;
                // Without a caller-supplied device, a placeholder named "UnKnow" is built from the
                // row's DeviceID and DevType, so every returned task has a non-null Device.
                if (null == dev)
                {
                    //get device
                    string deviceId = Common.GetValue<string>(dr["DeviceID"]);
                    dev = new AirDevice()
                    {
                        DeviceID = deviceId,
                        Name = "UnKnow",
                        DeviceType = (AirDeviceType)Common.GetValue<int>(dr["DevType"]),
                    };
                }
                ret.Device = dev;
            }
            catch (Exception ex)
            {
                Log.Warning(ex,"AirHelper.AirFileTransferDB.InitTaskFromDataRow.ex");
            }

            return ret;
        }

        private long GetNumberTime(DateTime dt)
        {
            // Inverse of GetNormalTime: Create_Time, Completed_Time and Expire_Time are stored as
            // the number this helper returns.
            return DateTimeHelper.ToUnixMilliseconds(dt);
        }

        private DateTime GetNormalTime(long seconds)
        {
            // Despite the parameter name, the stored number is passed to
            // DateTimeHelper.FromMilliseconds, and the result is converted to local time.
            return DateTimeHelper.FromMilliseconds(seconds).ToLocalTime();
        }
    }
}
