/*
 * Stores file-transfer task records in a local SQLite file, airfiletransfer.db under
 * Folder.DBFolder, through one lazily created shared instance. Construction makes sure the folder
 * exists, builds the fileTransfer and tb_info tables when the file is missing, opens a connection
 * and runs the version step. Most later calls reach the database through the conn property, which
 * opens a new connection if Dispose cleared the old one. TaskInfo objects are written as
 * hand-built SQL strings and read back through MakeTask. Several text columns pass through
 * Common.EncryptDES on write and Common.DecryptDES on read with m_key. Device-scoped queries also
 * match on the encrypted current account id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace GarroVik
{
	public class AirFileTransferDB : IDisposable
	{
		/// <summary>
		/// Full path of the database file, fixed in the constructor; Reload checks it for existence
		/// and reopens it.
		/// </summary>
		private readonly string m_dbpath;
		/// <summary>
		/// Shared connection for this instance; Dispose can set it to null, and the conn property
		/// recreates it on the next access.
		/// </summary>
		private SqliteConnection m_conn;
		private Version newDBVersion;
        /// <summary>
        /// Passed as both the key and the second argument to Common.EncryptDES and
        /// Common.DecryptDES, so one value must serve both calls for stored columns to decrypt.
        /// </summary>
        private readonly string m_key;

        /// <summary>
        /// Single instance returned by Shares; nothing in this class sets it back to null, not even
        /// Dispose.
        /// </summary>
        private static AirFileTransferDB shareInstance = null;
        private static readonly object locker = new object();
        /// <summary>
        /// Creates the instance on first access while holding locker, so concurrent first callers
        /// get the same object and the constructor runs only once.
        /// </summary>
        public static AirFileTransferDB Shares
		{
			get
			{
                lock (locker)
                {
                    if (null == shareInstance)
                    {
                        if (null == shareInstance)
                        {
                            shareInstance = new AirFileTransferDB();
                        }
                    }
                }

                return shareInstance;
			}
		}

		/// <summary>
		/// Private, so Shares is the only way to obtain an instance.
		/// </summary>
		private AirFileTransferDB()
		{
			m_dbpath = System.IO.Path.Combine(Folder.DBFolder, "airfiletransfer.db");
			m_key = Common.DB_DES_KEY;

            newDBVersion = new Version("1.0.1.0");

			// The folder must exist before InitDB or the connection can create the file inside it.
			Folder.CheckFolder(Folder.DBFolder);
			// Reload's return value is not checked, so construction completes even when the
			// database could not be opened.
			Reload();
		}

        public void Dispose()
        {
            try
            {
                // Only an open connection is closed and released; a non-null connection in another
                // state stays in the field.
                if (m_conn != null && m_conn.State == ConnectionState.Open)
                {
                    m_conn.Close();
                    m_conn.Dispose();
                    // Clearing the field lets the conn property build a fresh connection if the
                    // shared instance is used after Dispose.
                    m_conn = null;
                }
            }
            catch { }
        }

        private void ExcuteScript()
		{
			// Runs the fileTransfer CREATE TABLE IF NOT EXISTS, which leaves an existing table
			// untouched if it runs again.
			if (!IsExistData())
			{
				CreateTableFileTransfer(conn);
			}

			if (GetDBVersion().CompareTo(newDBVersion) < 0)
			{
				UpdateDBVersion(newDBVersion);
			}
		}

		/// <summary>
		/// Lazily opens a connection to m_dbpath when the field is null and stores it for reuse.
		/// </summary>
		private SqliteConnection conn
		{
			get
			{
                if (null == m_conn)
				{
                    m_conn = SqlClass.CreateConnectionFromFile(m_dbpath);
				}

                return m_conn;
			}
		}

        /// <summary>  
        /// 重置。
        /// </summary>  
        public bool Reload()
		{
			// Stays false if any step throws, since the catch block swallows the exception.
			bool ret = false;
			try
			{				
				// A missing file gets its tables and version row through InitDB, which uses its
				// own short-lived connection.
				if (!File.Exists(m_dbpath))
                {
                    InitDB(m_dbpath);
                }

				// The previous connection is closed before the field is overwritten, so a second
				// Reload does not leave two open handles to the file.
				if (m_conn != null && m_conn.State == ConnectionState.Open)
				{
					m_conn.Close();
				}
				
                m_conn = SqlClass.CreateConnectionFromFile(m_dbpath);

				// Needs m_conn already set, because ExcuteScript and its helpers query through
				// conn.
				ExcuteScript();

				ret = true;
			}
			catch
			{
			}
			return ret;
		}

		// 创建表：文件传输记录
		private bool CreateTableFileTransfer(SqliteConnection conn)
		{
			// InsertFileTransfer fills most columns. task_isupload is set only by
			// UpdateFileTransferCommit and task_authcosttime only by UpdateFileTransfer. MakeTask
			// does not read task_isupload, task_isforword, task_isforword_type or
			// task_authcosttime.
			string szSql_CreateTable = @"CREATE TABLE IF NOT EXISTS [fileTransfer] (
                                        [task_identity] INTEGER NOT NULL PRIMARY KEY, 
                                        [task_type] INTEGER, 
                                        [task_filename] TEXT, 
                                        [task_body] TEXT, 
                                        [task_state] INTEGER, 
                                        [task_createtime] INTEGER, 
                                        [task_completedtime] INTEGER, 
                                        [task_filepath] TEXT, 
                                        [task_url] TEXT, 
                                        [task_filesize] INTEGER, 
                                        [task_completedsize] INTEGER, 
                                        [task_cloudtype] TEXT, 
                                        [task_cloudkey] TEXT, 
                                        [task_token] TEXT, 
                                        [task_expiretime] INTEGER, 
                                        [task_cloudid] INTEGER, 
                                        [task_iscloud] INTEGER, 
                                        [task_deviceid] TEXT, 
                                        [task_isdownload] INTEGER, 
                                        [task_isupload] INTEGER, 
                                        [task_isforword] INTEGER, 
                                        [task_isforword_type] INTEGER, 
                                        [task_transferfrom] INTEGER, 
                                        [task_ownerid] TEXT, 
                                        [task_devicetype] INTEGER, 
                                        [task_download_url] TEXT, 
                                        [task_thumb_url] TEXT, 
                                        [task_filetype] INTEGER, 
                                        [task_duration] INTEGER, 
                                        [task_authcosttime] INTEGER, 
                                        [task_isread] INTEGER
                                        )";
			try
			{
				string strError = string.Empty;

				// The error text comes back through strError; an empty string afterwards counts as
				// success.
				SqlClass.ExecuteNoneQuery(szSql_CreateTable, conn, null, null, ref strError);

				return string.IsNullOrEmpty(strError);
			}
			catch
			{
				return false;
			}
		}

		// 创建表：基本信息
        private bool CreateTableInfo(SqliteConnection conn)
		{
			// Key-value table: id holds the numeric value of a DBInfoKey member, value holds its
			// text.
			string szSql_CreateTable = @"CREATE TABLE IF NOT EXISTS [tb_info] ([id] INTEGER NOT NULL PRIMARY KEY, [value] TEXT)";

			try
			{
				string strError = string.Empty;

				SqlClass.ExecuteNoneQuery(szSql_CreateTable, conn, null, null, ref strError);

				return string.IsNullOrEmpty(strError);
			}
			catch
			{
				return false;
			}
		}

        //初始化数据库
        private bool InitDB(string dbpath)
        {
            // sqlite数据库文件不存在
            // 创建数据表

            // 文件列表
            bool ret = true;
            // A separate connection is used because m_conn is not yet pointing at the new file
            // when Reload calls this; the finally block closes it.
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(dbpath);

            try
            {
                // The && chain skips CreateTableInfo once CreateTableFileTransfer has failed.
                ret = ret && CreateTableFileTransfer(conn);
                ret = ret && CreateTableInfo(conn);

                InsertDBInfo(DBInfoKey.key_Version, newDBVersion.ToString(2), conn);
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

        private bool IsExistData()
		{
			string strError = string.Empty;
            // Looks up tb_info by name in sqlite_master; SqlClass.CheckExistData decides how the
            // count result maps to true or false.
            return SqlClass.CheckExistData(@"select count(*) from sqlite_master  where name = 'tb_info'", conn, ref strError);
		}

		private Version GetDBVersion()
		{
			// Default used when tb_info has no version row.
			Version ret = new Version("1.0.0.0");

            // Get value from database
			string ver = Get_DBInfo(DBInfoKey.key_Version);
			if (ver.Length > 0)
				ret = new Version(ver);

			return ret;
		}

        public string Get_DBInfo(DBInfoKey key)
		{
			string ret = "";
			try
			{
                // ToString("D") gives the enum member's number as decimal text, so the id column
                // is matched against that integer.
                var table = SqlClass.ExecuteSQL(string.Format("select value from tb_info where id = {0}", Convert.ToInt32(key.ToString("D"))), conn);
				if (table != null && table.Rows.Count > 0)
				{
					// Only the first column of the first row is used; any further matching rows
					// are ignored.
					ret = table.Rows[0][0].ToString();
				}
			}
			catch
			{ }

			return ret;
		}

		private bool UpdateDBVersion(Version ver)
		{
			// ToString(2) keeps only major and minor, the same format InitDB writes.
			return UpdateDBInfo(DBInfoKey.key_Version, ver.ToString(2));
		}

        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            // Passing null makes InsertDBInfo use the instance connection.
            return InsertDBInfo(key, value, null);
        }

		private bool InsertDBInfo(DBInfoKey key, string value, SqliteConnection conn)
		{
			bool ret = false;			
			if (conn == null)
			{
				// Uses the m_conn field directly, not the conn property, so no connection is
				// created here if the field is null.
				conn = m_conn;
			}
			try
			{
				string strError = string.Empty;
                // insert or replace on the primary key id overwrites an existing entry for the
                // key; a null value is stored as empty text.
                SqlClass.ExecuteNoneQuery(string.Format("insert or replace into tb_info (id, value) values ({0}, '{1}')", Convert.ToInt32(key.ToString("D")), SqlClass.ReplaceSqlStr(value ?? string.Empty)), conn, null, null, ref strError);
				ret = strError.Length <= 0 ? true : false;
			}
			catch
			{ }
			return ret;
		}

		private bool UpdateDBInfo(DBInfoKey key, string value)
		{
			bool ret = false;
			try
			{
				string strError = string.Empty;
                // Changes only an existing row; unlike InsertDBInfo it creates no entry when the
                // key is absent.
                SqlClass.ExecuteNoneQuery(string.Format("update tb_info set value = '{0}' where id = {1}", SqlClass.ReplaceSqlStr(value ?? string.Empty), Convert.ToInt32(key.ToString("D"))), conn, null, null, ref strError);
				ret = strError.Length <= 0 ? true : false;
			}
			catch
			{ }
			return ret;
		}
		
        /// <summary>
        /// With removeOldData false an existing row is never overwritten and the call returns
        /// false; with true the old row is deleted and the task written again in one script.
        /// </summary>
        public bool InsertFileTransfer(TaskInfo task, bool removeOldData = false)
        {
            string insertSql = string.Empty;
            string strError = string.Empty;

            if (!removeOldData)
            {
                // task_identity is an INTEGER PRIMARY KEY, so Identify has to be integer text for
                // SQLite to store it.
                insertSql = string.Format("select * from fileTransfer where task_identity = '{0}'", SqlClass.ReplaceSqlStr(task.Identify));
                var table = SqlClass.ExecuteSQL(insertSql, conn);
                if (table != null && table.Rows.Count > 0)
                {
                    return false;
                }
            }

            SqliteConnection connection = conn;
			StringBuilder sb = new StringBuilder(100);
			StringBuilder ss = new StringBuilder(100);

            //清除之前数据
            if (removeOldData)
            {
                // The delete and the insert template run as one statement string; the {0} and {1}
                // placeholders are filled once the column and value lists are built.
                insertSql = string.Format("delete from fileTransfer where task_identity  = '{0}';", SqlClass.ReplaceSqlStr(task.Identify)) + "insert or replace into fileTransfer ({0}) values ({1});";// 插入任务格式化串
            }
            else
            {
                insertSql = "insert or replace into fileTransfer ({0}) values ({1});";// 插入任务格式化串
            }

			try
			{
				sb.Length = 0;
				ss.Length = 0;

				// Column names go into sb and values into ss in the same order, each value
				// prefixed by a comma that is trimmed at the end.
				sb.Append("task_identity");
				ss.Append(",'" + SqlClass.ReplaceSqlStr(task.Identify) + "'");

				sb.Append(",task_type");
				// Numbers are written as quoted text; the INTEGER affinity of these columns makes
				// SQLite store integer-looking text as integers.
				ss.Append(",'" + (int)task.Type + "'");

				sb.Append(",task_filename");
				// File name, body, paths, URLs and owner id are stored encrypted; MakeTask
				// reverses this with SecurityFilePath.
				ss.Append(",'" + SecureFilePath(task.FileName) + "'");

				sb.Append(",task_body");
				ss.Append(",'" + SecureFilePath(task.Body) + "'");

				sb.Append(",task_state");
				ss.Append(",'" + task.GetState() + "'");

				sb.Append(",task_createtime");
				ss.Append(",'" + DateToInt(task.CreateTime) + "'");

				sb.Append(",task_completedtime");
				ss.Append(",'" + DateToInt(task.CompletedTime) + "'");

				sb.Append(",task_filepath");
				ss.Append(",'" + SecureFilePath(task.FilePath) + "'");

				sb.Append(",task_url");
				ss.Append(",'" + SecureFilePath(task.Url) + "'");

				sb.Append(",task_iscloud");
				ss.Append(",'" + (task.IsCloud ? 1 : 0) + "'");

				sb.Append(",task_cloudtype");
				// Cloud fields are stored as plain text, and MakeTask reads them back without
				// decryption.
				ss.Append(",'" + SqlClass.ReplaceSqlStr(task.CloudType) + "'");

				sb.Append(",task_cloudkey");
				ss.Append(",'" + SqlClass.ReplaceSqlStr(task.CloudKey) + "'");

				sb.Append(",task_token");
				ss.Append(",'" + SqlClass.ReplaceSqlStr(task.CloudToken) + "'");

				sb.Append(",task_filesize");
				ss.Append(",'" + task.FileSize + "'");

				sb.Append(",task_completedsize");
				// A new record starts with zero completed bytes whatever the task's own progress
				// is; UpdateFileTransfer writes the real value later.
				ss.Append(",'" + 0 + "'");// 已经完成

				sb.Append(",task_deviceid");
				// task.Device must be non-null, since both the device id and device type are read
				// from it.
				ss.Append(",'" + SqlClass.ReplaceSqlStr(task.Device.Target_DeviceID) + "'");

				sb.Append(",task_isdownload");
				ss.Append(",'" + (task.IsDownload ? 1 : 0) + "'");

				sb.Append(",task_isforword");
				// New records start as not committed, which makes them candidates for
				// GetFileTransfersNotCommit.
				ss.Append(",'" + 0 + "'");

				sb.Append(",task_isforword_type");
				ss.Append(",'" + 0 + "'");


				sb.Append(",task_expiretime");
				ss.Append(",'" + DateToInt(task.ExpireTime) + "'");

				sb.Append(",task_cloudid");
				ss.Append(",'" + task.CloudID + "'");

				sb.Append(",task_transferfrom");
				ss.Append(",'" + (int)task.TransferFrom + "'");

				sb.Append(",task_ownerid");
				// The owner column holds the encrypted current account id, and the device-scoped
				// queries compare against the same encrypted value.
				ss.Append(",'" + SecureFilePath(GetCurAccountId()) + "'");

				sb.Append(",task_devicetype");
				ss.Append(",'" + (int)task.Device.DeviceType + "'");


				sb.Append(",task_download_url");
                ss.Append(",'" + SecureFilePath(task.Download_Url) + "'");
	

                sb.Append(",task_thumb_url");
                ss.Append(",'" + SecureFilePath(task.Thumb_Url) + "'");


                sb.Append(",task_filetype");
                ss.Append(",'" + (int)task.FileType + "'");


				sb.Append(",task_duration");
				ss.Append(",'" + task.Duration + "'");


				sb.Append(",task_isread");
				ss.Append(",'" + (task.IsRead?"1":"0") + "'");


                // TrimStart removes the single leading comma from the value list; the column list
                // begins without one, so it is unchanged.
                insertSql = string.Format(insertSql, sb.ToString().TrimStart(','), ss.ToString().TrimStart(','));
                SqlClass.ExecuteNoneQuery(insertSql, connection, null, null, ref strError);
            }
			catch (Exception ex)
			{
                // Exceptions are logged rather than rethrown; the return value depends only on
                // strError.
                Log.Warning(ex, "185003");
			}
            finally
            {
                if (strError.IsNotEmpty())
                {
                    Log.Warning(strError, "error");
                }
            }

			// Success means SqlClass reported no error text.
			if (strError.Length == 0)
				return true;
			return false;
		}

        /// <summary>
        /// 路径需要加密
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        string SecureFilePath(string path)
        {
            // An empty input returns "" without calling the encryptor, so empty fields stay empty
            // in the table.
            string desFile = "";
            if (path.IsNotEmpty())
            {
                // Stored ciphertext can only be matched in WHERE clauses if this call gives the
                // same output for the same input each time.
                desFile = Common.EncryptDES(path, m_key, m_key);
            }
            return desFile;
        }

        public bool UpdateFileTransfer(TaskInfo taskInfo)
        {
            string strError = string.Empty;
			SqliteConnection conn = this.conn;
			try
			{
				// Only the columns appended below change; a row with no matching task_identity is
				// left untouched.
				string szUpdateForm = "update fileTransfer set {0} where task_identity = '{1}';";

				StringBuilder updateSetSql = new StringBuilder(100);
				updateSetSql.Length = 0;
				// 状态
				updateSetSql.Append(string.Format("task_state = {0}", taskInfo.GetState().ToString()));

				// 完成时间
				updateSetSql.Append(string.Format(",task_completedtime = {0}", DateToInt(taskInfo.CompletedTime).ToString()));

				// 完成大小
				updateSetSql.Append(string.Format(",task_completedsize = {0}", taskInfo.CompletedSize.ToString()));

				// 是否走云存储
				if (taskInfo.IsCloud)
				{
					// Cloud fields are written only when IsCloud is true, so a task that stops
					// being cloud keeps its earlier cloud values.
					updateSetSql.Append(string.Format(
                        ",task_iscloud = {0},task_cloudtype = '{1}',task_cloudkey = '{2}',task_token = '{3}'", 
                        new object[] { taskInfo.IsCloud ? 1 : 0, SqlClass.ReplaceSqlStr(taskInfo.CloudType), SqlClass.ReplaceSqlStr(taskInfo.CloudKey), SqlClass.ReplaceSqlStr(taskInfo.CloudToken) }));
				}

                // Numeric values here are written without quotes, unlike InsertFileTransfer.
                updateSetSql.Append(string.Format(",task_authcosttime = {0}", taskInfo.AuthCostTime));
				                
                //是否已读
                updateSetSql.Append(string.Format(",task_isread = {0}",  taskInfo.IsRead ? 1 : 0));

				// The expiry time is refreshed only for a completed cloud upload; in every other
				// case the inserted value remains.
				if (taskInfo.IsCloud && taskInfo.IsUpload && taskInfo.Status == TaskStatusEnum.Completed)
				{
					updateSetSql.Append(string.Format(",task_expiretime = {0}", DateToInt(taskInfo.ExpireTime)));
				}

				// The SET list starts with task_state, so it needs no leading-comma trimming.
				string szUpdateSQL = string.Format(szUpdateForm, updateSetSql.ToString(), SqlClass.ReplaceSqlStr(taskInfo.Identify));

				SqlClass.ExecuteNoneQuery(szUpdateSQL, conn, null, null, ref strError);
			}
			catch (Exception ex)
			{
                Log.Warning(ex, "186001");
			}
            finally
            {
                if (strError.IsNotEmpty())
                {
                    Log.Warning(strError, "error");
                }
            }

			if (strError.Length == 0)
				return true;
			return false;
		}


        public bool UpdateFileTransferCommit(string identity)
        {
            string strError = string.Empty;
			// Sets task_isforword to 1, which removes the row from GetFileTransfersNotCommit, and
			// clears task_isupload.
			SqliteConnection conn = this.conn;
			try
			{
				//更新提交时间，及修改上传状态
                string sql = string.Format(@" update fileTransfer set task_isforword = 1, task_isupload = 0 where task_identity ='{0}'", SQLite3Class.ReplaceSqlStr(identity));

                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref strError);
            }
			catch (Exception ex)
			{
                Log.Warning(ex, "update error");
			}
            finally
            {
                if (strError.IsNotEmpty())
                {
                    Log.Warning(strError, "error");
                }
            }

			if (strError.Length == 0)
				return true;
			return false;
		}

		public bool DeleteFileTransfer(string identity)
		{
			string strError = string.Empty;
			try
			{
                // Removes at most the one row whose primary key matches the identity.
                string sql = string.Format(@" delete from fileTransfer where task_identity ='{0}'", SQLite3Class.ReplaceSqlStr(identity));
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref strError);
            }
			catch (Exception ex)
			{
                Log.Warning(ex, "187001");
			}
            finally
            {
                if (strError.IsNotEmpty())
                {
                    Log.Warning(strError, "error");
                }
            }

			if (strError.Length == 0)
                return true;
			return false;
		}

        string GetCurAccountId()
        {
            // When the shared socket reports itself invalid, the literal "0" stands in as the
            // owner id.
            if (AirSocket.Shares.Invalid())
            {
                return "0";
            }

            // With no BizUser the null-conditional yields null instead of throwing.
            return AirSocket.Shares.BizUser?.AccountId;
        }

		public bool ClearFileTransfer(string strDeviceId)
		{
			string strError = string.Empty;
			try
			{
                // Deletes only the current account's rows for the given device; other owners' rows
                // for that device stay.
                string sql = string.Format(@" delete from fileTransfer where task_ownerid = '{0}' and task_deviceid ='{1}'", SecureFilePath(GetCurAccountId()), SQLite3Class.ReplaceSqlStr(strDeviceId));
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref strError);
            }
			catch (Exception ex)
			{
                Log.Warning(ex, "187003");
			}
            finally
            {
                if (strError.IsNotEmpty())
                {
                    Log.Warning(strError, "error");
                }
            }

			if (strError.Length == 0)
				return true;
			return false;
		}

		public List<TaskInfo> GetFileTransfers(string deviceid)
		{
            List<TaskInfo> tasks = new List<TaskInfo>();

            // Results are ordered newest first by creation time.
            string query = "select * from fileTransfer {0} order by task_createtime desc";

            // "where 1=1" lets each optional filter be appended with a leading " and".
            StringBuilder sb = new StringBuilder("where 1=1");
            // An empty deviceid applies no owner or device filter and returns every row; a null
            // deviceid throws on Length.
            if (deviceid.Length > 0)
                sb.Append(string.Format(" and task_ownerid = '{0}' and task_deviceid = '{1}'", SecureFilePath(GetCurAccountId()), SqlClass.ReplaceSqlStr(deviceid)));
            var table = SqlClass.ExecuteSQL(string.Format(query, sb.ToString()), conn);
            if (table != null && table.Rows.Count > 0)
            {
                foreach (DataRow dr in table.Rows)
                {
                    // With no device passed in, MakeTask builds a device object from the row's
                    // stored id and type.
                    tasks.Add(MakeTask(dr, null));
                }
            }

			return tasks;
		}

		// 获取数据
		public int GetFileTransferCount(string deviceId)
		{
			int ret = 0;
            // Same filtering as GetFileTransfers(string), but the empty check uses IsNotEmpty
            // rather than Length.
            string query = "select count(*) from fileTransfer {0}";

            StringBuilder sb = new StringBuilder("where 1=1");

            if (deviceId.IsNotEmpty())
                sb.Append(string.Format(" and task_ownerid = '{0}' and task_deviceid ='{1}'", SecureFilePath(GetCurAccountId()), SqlClass.ReplaceSqlStr(deviceId)));
            var table = SqlClass.ExecuteSQL(string.Format(query, sb.ToString()), conn);
            if (table != null && table.Rows.Count > 0)
			{
                // SQLite names the result column after the expression text, so it is read back as
                // "count(*)"; a missing value becomes 0.
                ret = Common.GetValue<int>(table.Rows[0]["count(*)"], 0);
			}

			return ret;
		}

        public List<TaskInfo> GetFileTransfersWithDate(AirDevice device, string date, int limit, long minTaskIndex)
        {
            List<TaskInfo> tasks = new List<TaskInfo>();
            // Returns a page of at most limit rows, picked newest first so the page ends just
            // before the date cutoff.
            string query = "select * from fileTransfer {0} order by task_createtime desc limit 0,{1}";

            StringBuilder sb = new StringBuilder("where 1=1");
            if (device.Target_DeviceID.Length > 0)
                sb.Append(string.Format(" and task_ownerid = '{0}' and task_deviceid = '{1}'", SecureFilePath(GetCurAccountId()), SqlClass.ReplaceSqlStr(device.Target_DeviceID)));

            // date is a creation-time value in the stored millisecond unit; text that does not
            // parse as a long applies no cutoff.
            if (!string.IsNullOrEmpty(date))
            {
                long createTime;
                if (long.TryParse(date, out createTime))
                    sb.Append(string.Format(" and task_createtime < {0}", createTime));
            }

            var table = SqlClass.ExecuteSQL(string.Format(query, sb.ToString(), limit), conn);
            if (table != null && table.Rows.Count > 0)
            {
                // Indexes count down from minTaskIndex: with minTaskIndex 100 and three rows, the
                // newest gets 99, the next 98 and the oldest 97.
                int index = 1;
                foreach (DataRow dr in table.Rows)
                {
                    var transfer = MakeTask(dr, device);
                    transfer.TaskIndex = minTaskIndex - index;
                    tasks.Add(transfer);
                    ++index;
                }
            }
            // Reversing puts the page in oldest-first order, so in the example the indexes read
            // 97, 98, 99 and stay below the caller's previous minimum.
            tasks.Reverse();

            return tasks;
        }

        public List<TaskInfo> GetFileTransfers(AirDevice device)
        {
            List<TaskInfo> tasks = new List<TaskInfo>();

            string query = "select * from fileTransfer {0} order by task_createtime desc";

            StringBuilder sb = new StringBuilder("where 1=1");
            // Same owner and device filter as the string overload, but every returned task gets
            // the supplied device object.
            if (device.Target_DeviceID.Length > 0)
                sb.Append(string.Format(" and task_ownerid = '{0}' and task_deviceid = '{1}'", SecureFilePath(GetCurAccountId()), SqlClass.ReplaceSqlStr(device.Target_DeviceID)));

            var table = SqlClass.ExecuteSQL(string.Format(query, sb.ToString()), conn);
            if (table != null && table.Rows.Count > 0)
            {
                foreach (DataRow dr in table.Rows)
                {
                    // Every task in the list shares the same AirDevice instance passed in.
                    tasks.Add(MakeTask(dr, device));
                }
            }
			
            return tasks;
        }

        /// 获取没有提交过的传输记录
        public List<TaskInfo> GetFileTransfersNotCommit()
        {
            List<TaskInfo> tasks = new List<TaskInfo>();

            // strftime('%s','now') gives current Unix seconds; subtracting 7200 goes back two
            // hours, and multiplying by 1000 matches the stored millisecond times. For example, at
            // 1,000,000 seconds the cutoff is 992,800,000 ms.
            string query = "select * from fileTransfer where task_isforword = 0 and task_ownerid = '{0}' and task_createtime >(strftime('%s','now')-7200)*1000";
            
            // Only the current account's uncommitted rows from the last two hours are returned,
            // each with a device built from the row.
            var table = SqlClass.ExecuteSQL(string.Format(query, SecureFilePath(GetCurAccountId())), conn);
            if (table != null && table.Rows.Count > 0)
            {
                foreach (DataRow dr in table.Rows)
                {
                    tasks.Add(MakeTask(dr, null));
                }
            }
            return tasks;
        }

        public bool RepairFileTransferState()
        {
            string strError = string.Empty;
            // Per MakeTask's mapping, states 1 (Start), 4 (Connecting) and 6 (Wait) become 2
            // (Failed), so interrupted transfers read as failed.
            string query = "update fileTransfer set task_state = 2 where task_state = 1 or task_state = 4 or task_state = 6";
            // No try block here, so an exception from SqlClass reaches the caller.
            SqlClass.ExecuteNoneQuery(query, conn, null, null, ref strError);

            if (strError.Length == 0)
                return true;
            return false;
        }

		// 安全的解密文件路径
        string SecurityFilePath(string path)
        {
            // Inverse of SecureFilePath; an empty stored value returns "" without calling the
            // decryptor.
            string desFile = "";
            if(path.IsNotEmpty())
            {
                desFile = Common.DecryptDES(path, m_key, m_key);
            }
            return desFile;
        }

		private TaskInfo MakeTask(DataRow dr, AirDevice device)
		{
			// If reading a column throws, the partly filled task is still returned after the
			// exception is logged.
			TaskInfo task = new TaskInfo();
			try
			{
                task.Identify = ObjectExtension.GetValue<string>(dr["task_identity"], "");
				task.Type = (TaskTypeEnum)Common.GetValue<int>(dr["task_type"], 0);
                task.FileName = SecurityFilePath(Common.GetValue<string>(dr["task_filename"], ""));
                task.Body = SecurityFilePath(Common.GetValue<string>(dr["task_body"], ""));
				// The raw state number is kept here and mapped to TaskStatusEnum further down.
				int nState = Common.GetValue<int>(dr["task_state"], 0);
				task.CreateTime = IntToDate(Common.GetValue<long>(dr["task_createtime"], 0L));
				task.CompletedTime = IntToDate(Common.GetValue<long>(dr["task_completedtime"], 0L));
				task.FilePath = SecurityFilePath(Common.GetValue<string>(dr["task_filepath"], ""));
                task.Url = SecurityFilePath(Common.GetValue<string>(dr["task_url"], ""));
				task.FileSize = Common.GetValue<long>(dr["task_filesize"], 0L);
				task.ProgressSize = Common.GetValue<long>(dr["task_completedsize"], 0L);
				task.CloudType = Common.GetValue<string>(dr["task_cloudtype"], "");
				task.CloudKey = Common.GetValue<string>(dr["task_cloudkey"], "");
                task.CloudToken = Common.GetValue<string>(dr["task_token"], "");
				task.ExpireTime = IntToDate(Common.GetValue<long>(dr["task_expiretime"], 0L));
				task.CloudID = Common.GetValue<int>(dr["task_cloudid"], 0);
                // A missing value falls back to -1 before the cast, not 0 as for the other enum
                // columns.
                task.TransferFrom = (AirTransferFrom)Common.GetValue<int>(dr["task_transferfrom"], -1);
                task.Download_Url = SecurityFilePath(Common.GetValue<string>(dr["task_download_url"], ""));
                task.Thumb_Url = SecurityFilePath(Common.GetValue<string>(dr["task_thumb_url"], ""));
                task.FileType = (TaskFileTypeEnum)Common.GetValue<int>(dr["task_filetype"], 0);
                task.Duration = Common.GetValue<int>(dr["task_duration"], 0);
                task.IsRead = (Common.GetValue<int>(dr["task_isread"], 0) == 1);

                // Only the value 1 counts as true for these flag columns.
                int nIsCloud = Common.GetValue<int>(dr["task_iscloud"], 0);
                task.IsCloud = nIsCloud == 1;

                int nIsDownload = Common.GetValue<int>(dr["task_isdownload"], 0);
                task.IsDownload = nIsDownload == 1;


                var state = TaskStatusEnum.Wait;
				// Maps stored state numbers to statuses. Values 12 and 13 also set IsRead,
				// overriding the task_isread column, and 8 forces IsDownload true. Unlisted
				// numbers keep Wait.
				switch (nState)
				{
					case 1:
                        state = TaskStatusEnum.Start;
						break;
					case 2:
                          state = TaskStatusEnum.Failed;
						break;
					case 3:
                           state = TaskStatusEnum.Completed;
						break;
					case 4:
                        state = TaskStatusEnum.Connecting;
						break;
					case 5:
                        state = TaskStatusEnum.Cancel;
						break;
					case 6:
                        state = TaskStatusEnum.Wait;
						break;
					case 8:
                        state = TaskStatusEnum.Wait;
                        task.IsDownload = true;
						break;
					case 9:
                        state = TaskStatusEnum.Refused;
						break;
					case 11:
                        state = TaskStatusEnum.CancelledByOther;
						break;
                    case 12:
                        state = TaskStatusEnum.Completed;
                        task.IsRead = true;
                        break;
                    case 13:
                        state = TaskStatusEnum.Completed;
                        task.IsRead = false;
                        break;
                    default:
						break;
				}

                // Only Completed and Cancel survive; every other status, such as Start, Wait or
                // Refused, loads as Failed. For example, stored state 8 maps to Wait and then to
                // Failed, though IsDownload stays true.
                switch (state)
                {
                    case TaskStatusEnum.Completed:
                        break;
                    case TaskStatusEnum.Cancel:
                        break;
                    default:
                        state = TaskStatusEnum.Failed;
                        break;
                }

                task.Status = state;

                if (task.Type == TaskTypeEnum.Directory)
				{
					task.IsDirectory = true;
                    // Directory tasks can be retried only when they did not go through cloud
                    // storage.
                    task.AllowsRetry = !task.IsCloud;
				}

				// Without a supplied device, a placeholder is built from the row's device id and
				// type, with a single-space name.
				var dvc = device ?? new AirDevice
				{
					DeviceID = Common.GetValue<string>(dr["task_deviceid"], string.Empty),
					Name = " ",
					DeviceType = (AirDeviceType)Common.GetValue<int>(dr["task_devicetype"], 0),
				};
				task.Device = dvc;
			}
			catch (Exception ex)
			{
                // The warning is logged and the task built so far is still returned.
                Log.Warning(ex, "188001");
			}
			return task;
		}

		// 日期 -> int64
		private long DateToInt(DateTime dt)
		{
			// Stored times are the millisecond values from DateTimeHelper.ToUnixMilliseconds, the
			// unit the two-hour cutoff in GetFileTransfersNotCommit relies on.
			return DateTimeHelper.ToUnixMilliseconds(dt);
		}

		// int64 -> 日期
		private DateTime IntToDate(long value)
		{
			// Converts the stored milliseconds back with DateTimeHelper and returns the result in
			// local time.
			return DateTimeHelper.FromMilliseconds(value).ToLocalTime();
		}
	}
}
