using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using Mono.Data.Sqlite;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// The download queue's store: one row per task in a SQLite file, so that tasks and their
    /// progress survive a restart. Each column is named after the MultiThreadDownloadItemInfo
    /// property it keeps; every value goes in as a parameter.
    /// </summary>
    public class MultiThreadDownloadDB
    {
        private static MultiThreadDownloadDB sInstance;
        private static readonly object sLock = new object();

        // The properties kept, besides TaskID (the row id), ListUrl and Cookies. Enums, bools and
        // times are stored as integers (times as ticks).
        private static readonly string[] Columns = {
            "Class", "Type", "Status", "Source", "Category", "Name", "SaveFolder", "MergeFolder",
            "Url", "SourceUrl", "ReferenceUrl", "BeforeRedirectUrl", "IconUrl", "DownloadPath",
            "ResourceSize", "ReceiveSize", "FileCreate", "IsDeleted", "Sort",
            "CreateTime", "ModifyTime", "CompletedTime", "UpdateTime",
            "Identifier", "Version", "ItemId", "AppleId", "StoreId", "DeviceId", "VersionId",
            "AppleMetadata", "UrlId", "LoadId", "MD5", "IsFree", "IsUpdate", "IsNeedTryDown",
            "CanUseHead", "IsWelmeroZB"
        };

        private readonly string mDbFile;
        private readonly object mLock = new object();

        public static MultiThreadDownloadDB GetInstance()
        {
            if (sInstance == null)
            {
                lock (sLock)
                {
                    if (sInstance == null)
                    {
                        Folder.CheckFolder(Folder.DocumentFolder);
                        sInstance = new MultiThreadDownloadDB(Path.Combine(Folder.DocumentFolder, "MultiThreadDownload.db"));
                    }
                }
            }
            return sInstance;
        }

        /// <summary>
        /// Opens, or creates, the store in dbFile.
        /// </summary>
        public MultiThreadDownloadDB(string dbFile)
        {
            mDbFile = dbFile;
            StringBuilder sql = new StringBuilder("CREATE TABLE IF NOT EXISTS [Task] ([TaskID] INTEGER PRIMARY KEY AUTOINCREMENT, [ListUrl] TEXT, [Cookies] TEXT");
            foreach (string column in Columns)
            {
                sql.AppendFormat(", [{0}] {1}", column, Property(column).PropertyType == typeof(string) ? "TEXT" : "INTEGER");
            }
            sql.Append(")");
            Execute(sql.ToString(), null);
        }

        public bool Insert_Task(MultiThreadDownloadItemInfo info)
        {
            StringBuilder names = new StringBuilder("[ListUrl], [Cookies]");
            StringBuilder values = new StringBuilder("@ListUrl, @Cookies");
            foreach (string column in Columns)
            {
                names.AppendFormat(", [{0}]", column);
                values.AppendFormat(", @{0}", column);
            }
            lock (mLock)
            {
                using (SqliteConnection conn = Open())
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = string.Format("INSERT INTO [Task] ({0}) VALUES ({1})", names, values);
                    AddValues(cmd, info);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "SELECT last_insert_rowid()";
                    cmd.Parameters.Clear();
                    info.TaskID = Convert.ToInt64(cmd.ExecuteScalar());
                    return true;
                }
            }
        }

        public bool Update_Task(MultiThreadDownloadItemInfo info)
        {
            return Update_Task(new List<MultiThreadDownloadItemInfo> { info });
        }

        /// <summary>
        /// Writes every kept property of the tasks back to their rows, in one transaction.
        /// </summary>
        public bool Update_Task(List<MultiThreadDownloadItemInfo> infos)
        {
            StringBuilder sets = new StringBuilder("[ListUrl] = @ListUrl, [Cookies] = @Cookies");
            foreach (string column in Columns)
            {
                sets.AppendFormat(", [{0}] = @{0}", column);
            }
            string sql = string.Format("UPDATE [Task] SET {0} WHERE [TaskID] = @TaskID", sets);
            lock (mLock)
            {
                using (SqliteConnection conn = Open())
                using (SqliteTransaction transaction = conn.BeginTransaction())
                {
                    foreach (MultiThreadDownloadItemInfo info in infos)
                    {
                        using (SqliteCommand cmd = conn.CreateCommand())
                        {
                            cmd.Transaction = transaction;
                            cmd.CommandText = sql;
                            AddValues(cmd, info);
                            cmd.Parameters.AddWithValue("@TaskID", info.TaskID);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            return true;
        }

        public bool Update_Task_ResourceSize(MultiThreadDownloadItemInfo info)
        {
            return Execute("UPDATE [Task] SET [ResourceSize] = @ResourceSize WHERE [TaskID] = @TaskID",
                new Dictionary<string, object> { { "@ResourceSize", info.ResourceSize }, { "@TaskID", info.TaskID } }) > 0;
        }

        public bool Delete_Task(MultiThreadDownloadItemInfo info)
        {
            return Execute("DELETE FROM [Task] WHERE [TaskID] = @TaskID", new Dictionary<string, object> { { "@TaskID", info.TaskID } }) > 0;
        }

        /// <summary>
        /// Whether a stored task downloads to filePath.
        /// </summary>
        public bool CheckFileExist(string filePath)
        {
            return Query("WHERE [DownloadPath] = @DownloadPath", new Dictionary<string, object> { { "@DownloadPath", filePath } }).Count > 0;
        }

        public MultiThreadDownloadItemInfo Get_Task(MultiThreadDownloadItemInfo info, string downloadPath)
        {
            return Get_Task(info, downloadPath, false);
        }

        /// <summary>
        /// The stored task of the same class for info: a store download (or, with byItem, any task)
        /// is the same when its ItemId matches (its Identifier when it has no ItemId), another
        /// task when its address matches. A non-empty downloadPath must match as well. Null when
        /// there is none.
        /// </summary>
        public MultiThreadDownloadItemInfo Get_Task(MultiThreadDownloadItemInfo info, string downloadPath, bool byItem)
        {
            Dictionary<string, object> values = new Dictionary<string, object> { { "@Class", (long)info.Class } };
            string where = "WHERE [Class] = @Class";
            if (byItem || info.Source == TaskSource.AppleDownload)
            {
                if (info.ItemId.Length > 0)
                {
                    where += " AND [ItemId] = @ItemId";
                    values["@ItemId"] = info.ItemId;
                }
                else
                {
                    where += " AND [Identifier] = @Identifier";
                    values["@Identifier"] = info.Identifier;
                }
            }
            else
            {
                where += " AND [Url] = @Url";
                values["@Url"] = info.Url;
            }
            if (!string.IsNullOrEmpty(downloadPath))
            {
                where += " AND [DownloadPath] = @DownloadPath";
                values["@DownloadPath"] = downloadPath;
            }
            List<MultiThreadDownloadItemInfo> found = Query(where + " ORDER BY [TaskID] DESC", values);
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>
        /// The stored tasks that match: All (or an empty text) leaves that part open, and the
        /// states list, unless it holds All, gives the states wanted. In queue order: by Sort, then
        /// by age.
        /// </summary>
        public List<MultiThreadDownloadItemInfo> GetAll_Task(ResourceClass resClass, ResourceType resType, List<TaskState> states, string category, string deviceId, TaskSource source)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            List<string> conditions = new List<string>();
            if (resClass != ResourceClass.All)
            {
                conditions.Add("[Class] = @Class");
                values["@Class"] = (long)resClass;
            }
            if (resType != ResourceType.All)
            {
                conditions.Add("[Type] = @Type");
                values["@Type"] = (long)resType;
            }
            if (source != TaskSource.All)
            {
                conditions.Add("[Source] = @Source");
                values["@Source"] = (long)source;
            }
            if (!string.IsNullOrEmpty(category))
            {
                conditions.Add("[Category] = @Category");
                values["@Category"] = category;
            }
            if (!string.IsNullOrEmpty(deviceId))
            {
                conditions.Add("[DeviceId] = @DeviceId");
                values["@DeviceId"] = deviceId;
            }
            if (states != null && states.Count > 0 && !states.Contains(TaskState.All))
            {
                List<string> names = new List<string>();
                for (int i = 0; i < states.Count; i++)
                {
                    names.Add("@Status" + i);
                    values["@Status" + i] = (long)states[i];
                }
                conditions.Add(string.Format("[Status] IN ({0})", string.Join(", ", names)));
            }
            string where = conditions.Count > 0 ? "WHERE " + string.Join(" AND ", conditions) : string.Empty;
            return Query(where + " ORDER BY [Sort], [TaskID]", values);
        }

        private SqliteConnection Open()
        {
            SqliteConnection conn = new SqliteConnection("Data Source=" + mDbFile);
            conn.Open();
            return conn;
        }

        private int Execute(string sql, Dictionary<string, object> values)
        {
            lock (mLock)
            {
                using (SqliteConnection conn = Open())
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    if (values != null)
                    {
                        foreach (KeyValuePair<string, object> value in values)
                        {
                            cmd.Parameters.AddWithValue(value.Key, value.Value);
                        }
                    }
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        private List<MultiThreadDownloadItemInfo> Query(string where, Dictionary<string, object> values)
        {
            List<MultiThreadDownloadItemInfo> result = new List<MultiThreadDownloadItemInfo>();
            lock (mLock)
            {
                using (SqliteConnection conn = Open())
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM [Task] " + where;
                    foreach (KeyValuePair<string, object> value in values)
                    {
                        cmd.Parameters.AddWithValue(value.Key, value.Value);
                    }
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(Read(reader));
                        }
                    }
                }
            }
            return result;
        }

        private static PropertyInfo Property(string name)
        {
            return typeof(MultiThreadDownloadItemInfo).GetProperty(name);
        }

        private static void AddValues(SqliteCommand cmd, MultiThreadDownloadItemInfo info)
        {
            StringBuilder urls = new StringBuilder();
            foreach (KeyValuePair<string, string> url in info.ListUrl)
            {
                urls.Append(url.Key).Append('\t').Append(url.Value).Append('\n');
            }
            StringBuilder cookies = new StringBuilder();
            foreach (KeyValuePair<string, string> cookie in info.Cookies)
            {
                cookies.Append(cookie.Key).Append('\t').Append(cookie.Value).Append('\n');
            }
            cmd.Parameters.AddWithValue("@ListUrl", urls.ToString());
            cmd.Parameters.AddWithValue("@Cookies", cookies.ToString());
            foreach (string column in Columns)
            {
                object value = Property(column).GetValue(info, null);
                if (value is DateTime)
                {
                    value = ((DateTime)value).Ticks;
                }
                else if (value is bool)
                {
                    value = (bool)value ? 1L : 0L;
                }
                else if (value is Enum)
                {
                    value = Convert.ToInt64(value);
                }
                cmd.Parameters.AddWithValue("@" + column, value ?? string.Empty);
            }
        }

        private static MultiThreadDownloadItemInfo Read(IDataReader reader)
        {
            MultiThreadDownloadItemInfo info = new MultiThreadDownloadItemInfo();
            // Source first: the Url setter fills ListUrl by it when the list is empty.
            info.Source = (TaskSource)Convert.ToInt32(reader["Source"]);
            foreach (string line in Convert.ToString(reader["ListUrl"]).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split('\t');
                info.ListUrl.Add(new KeyValuePair<string, string>(parts[0], parts.Length > 1 ? parts[1] : string.Empty));
            }
            foreach (string line in Convert.ToString(reader["Cookies"]).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split('\t');
                info.Cookies[parts[0]] = parts.Length > 1 ? parts[1] : string.Empty;
            }
            info.TaskID = Convert.ToInt64(reader["TaskID"]);
            foreach (string column in Columns)
            {
                PropertyInfo property = Property(column);
                object value = reader[column];
                if (!property.CanWrite || value == null || value is DBNull)
                {
                    continue;
                }
                Type type = property.PropertyType;
                if (type == typeof(DateTime))
                {
                    value = new DateTime(Convert.ToInt64(value));
                }
                else if (type == typeof(bool))
                {
                    value = Convert.ToInt64(value) != 0;
                }
                else if (type.IsEnum)
                {
                    value = Enum.ToObject(type, Convert.ToInt64(value));
                }
                else
                {
                    value = Convert.ChangeType(value, type);
                }
                property.SetValue(info, value, null);
            }
            return info;
        }
    }
}
