/*
 * Keeps a local SQLite file of package records, favourites, identifier-to-item mappings and a
 * schema-version row, and upgrades older files when first opened. GetInstance builds one shared
 * object whose constructor calls Reload: this creates the file with every table when it is
 * missing, then opens the shared connection and runs Update_DB. Update_DB compares the stored
 * version with the app version and applies each column-adding step the file has not yet had. Reads
 * use the shared connection. The batch writers for packages, SKU rows, status and favourites each
 * open their own connection and commit groups of up to 100 statements in separate transactions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Mono.Data.Sqlite;
using System.Data;
using System.Text;
using System.Diagnostics;
namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Each member's numeric value is the [ID] of its row in AD_DBInfo: key_Version is ID 0, and
    /// that row holds the schema version as text.
    /// </summary>
    public enum DBInfoKey//数据库备注方式
    {
        key_Version=0, //数据库版本
    }

    public class SoftManageDB
    {
        /// <summary>
        /// Fallback text for optional text columns read in ProcessAppInfo. Create_SoftInfoTable
        /// also passes it to string.Format.
        /// </summary>
        public static string NOVALUE = "";
        /// <summary>
        /// Full path of the database file, fixed in the constructor. Every connection this class
        /// opens points at this file.
        /// </summary>
        readonly string DBPath;
        /// <summary>
        /// Shared connection used for reads and for the version-row writes. Reload replaces it and
        /// Dispose closes it. The batch writers use their own short-lived connections instead.
        /// </summary>
        SqliteConnection m_connection;
       
        /// <summary>
        /// App schema version, hard-coded as 2.3.2. It is written to AD_DBInfo with two components
        /// only, so "2.3.2" is stored as "2.3".
        /// </summary>
        System.Version m_appVersion;
        /// <summary>
        /// 信息数据库已经成功更新的事件
        /// </summary>
        public event EventHandler<PackageUpdatedArgs> PackageUpdated;
        
        /// <summary>
        /// Lazily created single instance. GetInstance only assigns it inside the lock.
        /// </summary>
        private static SoftManageDB instance = null;
        private static readonly object objLock = new object();
        /// <summary>
        /// Double-checked locking. The outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both passed the outer test from each building an
        /// instance.
        /// </summary>
        public static SoftManageDB GetInstance()
        {
            if (instance == null)
            {
                lock (objLock)
                {
                    if (instance == null)
                    {
                        instance = new SoftManageDB();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Private so that GetInstance is the only way to build the object. Construction never
        /// throws for database problems, because Reload catches them and only returns false, and
        /// the constructor discards that value.
        /// </summary>
        private SoftManageDB()
        {
            DBPath = Folder.DocumentFolder + @"/soft.db";
            m_appVersion = new Version("2.3.2");
            // Runs before Reload, which creates soft.db inside this folder when the file is
            // missing.
            Folder.CheckFolder(Folder.DocumentFolder);
            Reload();
        }

        /// <summary>
        /// Closes the shared connection only when it is open. Any exception from Close is
        /// swallowed. Reload can open a new one later.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_connection != null && m_connection.State == ConnectionState.Open)
                    m_connection.Close();
            }
            catch{}
        }

        /// <summary>
        /// 重新建立数据库文件(如果文件不存在的话)
        /// 重新加载数据库
        /// </summary>
        /// <returns></returns>
        public bool Reload()
        {
            bool bResult = false;
            try
            {
                // A missing file is first built by CreateDBFile with all tables and the current
                // version row, on a separate connection that is closed again. Only then is the
                // shared connection opened.
                if (!File.Exists(DBPath))
                {
                    CreateDBFile(DBPath);
                }

                // The old shared connection is closed before the field is replaced. Without this,
                // reloading would leave an open handle on the same file.
                if (m_connection != null && m_connection.State == ConnectionState.Open)
                    m_connection.Close();
                m_connection = SQLiteClass.CreateConnectionFromFile(DBPath);
                // Runs the schema upgrade on the fresh connection. Any exception here, such as an
                // unparsable stored version, is caught below, and Reload returns false with
                // m_connection already replaced.
                Update_DB();
                bResult = true;
            }
            catch
            {}
            return bResult;
        }
        
        /// <summary>
        /// 更新数据库版本
        /// </summary>
        private void Update_DB()
        {            
            //表不存在则创建
            if (!CheckTableExist_DI_Info())
                Create_TableDBInfo(m_connection);
            //数据库版本小于目前应用版本
            System.Version dbVersion = GetDBVersion();
            // The AD_DBInfo table has already been ensured just above, because GetDBVersion needs
            // it. A file with no version row reads as 0.0.0, so every step below runs. The steps
            // are cumulative thresholds, not an else-chain: a file at 2.0.3 runs the 2.0.4, 2.0.5,
            // 2.1.1, 2.3.1 and 2.3.2 steps, in that order. System.Version treats a missing build
            // number as lower than any given one, so a stored "2.3" also compares below 2.3.2.
            if (dbVersion < m_appVersion)
            {
                // Files older than 2.0.1 predate AD_UpdateInfo. Its CREATE uses IF NOT EXISTS, so
                // running it again has no effect.
                if (dbVersion < new System.Version("2.0.1"))
                {
                    Create_TableUpdateInfo(m_connection);
                }
				// Tracks whether the version row may be written here. The 2.0.2 step works on a
				// background thread, and that thread writes the version itself when it finishes.
				bool bNotUpdate = true;
                if (dbVersion < new System.Version("2.0.2"))
                {
                    bNotUpdate = false;
                    // Returns immediately after starting the worker thread, so the later ALTER
                    // steps run on this thread while the cracked-state check is still in progress.
                    Update_CrakedInfo_2_0_2();
                }
                if (dbVersion < new System.Version("2.0.3"))
                {
                    Update_UIDeviceFamily_2_0_3(m_connection);
                }
                if (dbVersion < new System.Version("2.0.4"))
                {
                    Update_CosignedName_2_0_4(m_connection);
                }
                if (dbVersion < new System.Version("2.0.5"))
                {
                    Update_VersionId_2_0_5(m_connection);
                }
                if (dbVersion < new System.Version("2.1.1"))
                {
                    Update_Favorite_2_1_1(m_connection);
                }
                if (dbVersion < new System.Version("2.3.1"))
                {
                    Update_SoftwareType_2_3_1(m_connection);
                }
                if (dbVersion < new System.Version("2.3.2"))
                {
                    Update_ProvisionedDevices_2_3_2(m_connection);
                }
                // The return values of the ALTER steps are not checked, so the version is written
                // even when a step reported an error. When the 2.0.2 step ran, this write is
                // skipped and the thread does it instead. If that thread fails, the version stays
                // below 2.0.2 and the whole chain repeats on the next Reload.
                if (bNotUpdate)
                    Update_DBInfo(m_appVersion);
            }
        }

        /// <summary>
        /// 创建数据库文件
        /// </summary>
        /// <param name="dbPath"></param>
        private bool CreateDBFile(string dbPath)
        {
            // Each Create_ call is chained with &&. Once one fails, the later table creations are
            // skipped, but Insert_DBInfo still runs, and the method returns false.
            bool bResult = true;
            // Opening a connection on the missing path is what brings the file into existence
            // here. The shared connection is not used, because Reload only opens it after this
            // method returns.
            SqliteConnection newConn = SQLiteClass.CreateConnectionFromFile(dbPath);
            try
            {
                //创建 备注方式表
                bResult = bResult && Create_TableDBInfo(newConn);

                bResult = bResult && Create_TableUpdateInfo(newConn);

                //创建表    
                bResult = bResult && Create_SoftInfoTable(newConn);

                bResult = bResult && Create_SKU_ITEM_Table(newConn);
                

                bResult = bResult && Create_Favorites_Table(newConn);

                // 创建收藏列表之后会更新版本号到当前版本
                Insert_DBInfo(m_appVersion, newConn);
            }
            catch
            {
                // An exception from any step only turns the result false. The finally block still
                // closes the connection, so a half-built file can remain on disk and Reload
                // carries on with it.
                bResult = false;
            }
            finally
            {
                newConn.Close();
            }
            return bResult;
        }

        /// <summary>
        /// 创建APP信息库备注表
        /// </summary>
        /// <returns></returns>
        private bool Create_TableDBInfo(SqliteConnection conn)
        {
            // A single key/value table keyed by the numeric DBInfoKey. IF NOT EXISTS lets
            // Update_DB call this on files that already have the table.
            string createTable = @"CREATE TABLE IF NOT EXISTS [AD_DBInfo]( 
                                [ID]           integer PRIMARY KEY,             
                                [Value]        text               
                                );";
            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(createTable, conn, null, null, ref errMsg);

                // Success is read only from errMsg staying empty after ExecuteNoneQuery. A thrown
                // exception also yields false.
                return string.IsNullOrEmpty(errMsg);
            }
            catch { return false; }
        }

         /// <summary>
        /// 创建GarroVikUtility version Update 表
        /// </summary>
        /// <returns></returns>
        private bool Create_TableUpdateInfo(SqliteConnection conn)
        {
            // A one-column table with no key. Nothing else in this class reads or writes it after
            // creation.
            string createTable = @"CREATE TABLE IF NOT EXISTS [AD_UpdateInfo](                                
                                [Value]        text               
                                );";
            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(createTable, conn, null, null, ref errMsg);

                return string.IsNullOrEmpty(errMsg);
            }
            catch { return false; }
        }
        /// <summary>
        /// 创建App信息表
        /// </summary>
        /// <returns></returns>
        private bool Create_SoftInfoTable(SqliteConnection conn)
        {
            // The full current layout of the package table, with one row per PackagePath (the
            // primary key). A newly created file already has every column that the later ALTER
            // steps add. When a column is added here, a matching Update_ step and a new version
            // threshold are needed for existing files.
            string createTable = @"CREATE TABLE IF NOT EXISTS [AD_SoftInfo](
                                [PackagePath]            text     without null, 
                                [FileSize]               bigint              , 
                                [LastModifyDate]         datetime            , 
                                [Name]                   text                , 
                                [Version]                text                , 
                                [Identifier]             text                , 
                                [Description]            text                , 
                                [AppIconUrl]             text                , 
                                [AppleId]                text                , 
                                [ArtistName]             text                , 
                                [ArtistId]               text                , 
                                [Genre]                  text                , 
                                [GenreId]                text                , 
                                [ItemId]                 text                , 
                                [Price]                  text                , 
                                [MinimumOSVersion]       text                , 
                                [UIDeviceFamily]         tinyint             , 
                                [PackageType]            tinyint             , 
                                [PurchaseDate]           datetime            , 
                                [PinyinSort]             text                , 
                                [CrackedInfo]            tinyint             ,
                                [ExecutableName]         text                ,
                                [UrlSchemes]             text                ,
                                [SoftWatchState]         integer             ,
                                [VersionNumber]          integer             ,
                                [StoreId]                text                ,
                                [VersionId]              text                ,
                                [TuiType]                tinyint             ,
                                [UIFileSharingEnabled]   integer             ,   
                                [CosignedName]           text                ,
                                [SoftwareType]           text                ,
                                [ProvisionedDevices]     text                ,
                                [ProvisionedExpirationDate] datetime         ,
                           PRIMARY KEY([PackagePath])
                                );";
            try
            {
                // The template contains no {n} placeholders, so this Format call returns the text
                // unchanged.
                createTable = string.Format(createTable, SoftManageDB.NOVALUE);
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(createTable, conn, null, null, ref errMsg);

                return string.IsNullOrEmpty(errMsg);
            }
            catch { return false; }
        }

        /// <summary>
        /// Starts from 0.0.0, so a missing or empty version row makes every upgrade step in
        /// Update_DB apply.
        /// </summary>
        private System.Version GetDBVersion()
        {
            System.Version dbVersion = new System.Version("0.0.0");
            string nowDBVersion = Get_DBInfo(DBInfoKey.key_Version);
            if (nowDBVersion.Length > 0)
            {
                // Throws on text that System.Version cannot parse. The exception reaches Reload's
                // catch, because GetDBVersion is called from Update_DB within Reload.
                dbVersion = new Version(nowDBVersion);
            }
            return dbVersion;
        }

        /// <summary>
        /// Runs the cracked-state recheck on a background thread, so that Reload, and with it the
        /// constructor, does not wait for package files to be examined. The thread object is kept
        /// in thSoftWatch.
        /// </summary>
        private void Update_CrakedInfo_2_0_2()
        {
            // Skips starting a second worker while Utility.CheckThreadIsAlive reports the previous
            // one as alive.
            if (Utility.CheckThreadIsAlive(thSoftWatch))
            {
                return;
            }
            thSoftWatch = new Thread(ThreadUpdate_CrakedInfo_2_0_2);
            thSoftWatch.IsBackground = true;
            thSoftWatch.Start();
        }

        /// <summary>
        /// Runs on the worker thread. It reads and writes through the same shared connection and
        /// singleton as the caller's thread.
        /// </summary>
        private void ThreadUpdate_CrakedInfo_2_0_2()
        {
            try
            {
                // Reads only non-Android rows whose watch state has the FolderWatch or UserAdd bit
                // set.
                var ipaList = Get_AllSoft_info(SoftWatchState.FolderWatch | SoftWatchState.UserAdd, false);
                if (ipaList == null || ipaList.Count == 0)
                {
                    // With nothing to check, the version row is written at once, and this
                    // completes the deferred part of Update_DB.
                    Update_DBInfo(m_appVersion);
                    return;
                }
                List<PackageInfo> lstToUpdate = new List<PackageInfo>();
                foreach (PackageInfo tmpInfo in ipaList.Values)
                {
                    // Only rows stored as Craked are examined again. Each one is passed to
                    // Utility.CheckIPAFileIsCracked, and a different result replaces the stored
                    // value.
                    if (tmpInfo.CrackedInfo == CrakedInfo.Craked)
                    {
                        var result = Utility.CheckIPAFileIsCracked(tmpInfo, true);
                        if (result !=CrakedInfo.Craked)
                        {
                            tmpInfo.CrackedInfo = result;
                            lstToUpdate.Add(tmpInfo);
                            // The event is raised on this worker thread, once per changed package
                            // and before the database write below, so handlers see the new value
                            // before it is saved.
                            if (PackageUpdated != null)
                                PackageUpdated(this, new PackageUpdatedArgs(tmpInfo));
                        }
                    }
                }
                if (lstToUpdate.Count > 0)
                {
                    // All changed rows go through Update_soft_info in one call. That call rewrites
                    // the whole row for each PackagePath and commits in groups of 100.
                    Update_soft_info(lstToUpdate);
                    lstToUpdate.Clear();
                }
                // The version is written only after the updates. An exception skips this line, so
                // the next Reload runs the 2.0.2 step again.
                Update_DBInfo(m_appVersion);
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than rethrown, because nothing above a thread entry
                // point could catch them.
                Common.LogException(ex.ToString(), "UpdateDB2_0_2 error.");
            }
        }

        /// <summary>
        /// Uses the shared connection, so Reload must have assigned m_connection first. The result
        /// decides whether Update_DB creates AD_DBInfo.
        /// </summary>
        private bool CheckTableExist_DI_Info()
        {
            string strError = string.Empty;
            return SQLiteClass.CheckExistData("AD_DBInfo", m_connection, ref strError);
        }
        /// <summary>
        /// 创建SKU 对应的信息
        /// </summary>
        private bool Create_SKU_ITEM_Table(SqliteConnection conn)
        {
             //以前是直接从Identifier 获取 itemid 生成链接，现在把这两个对应在本地数据库保留，防止识别号发生变化，则需重新年级。
            string createTable = @"CREATE TABLE IF NOT EXISTS [AD_SKU_ITEM](
                                [Identifier]      text          without null, 
                                [ItemId]          text                      , 
                                [GenreId]         text                      , 
                                [Genre]           text                      ,                                  
                                [SoftwareType]    text                      ,
                           PRIMARY KEY([Identifier])
                                );";
            // AD_SKU_ITEM holds one row per Identifier, its primary key. Insert_SKU_ITEM writes it
            // with REPLACE, so rewriting an identifier replaces its whole row.
            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(createTable, conn, null, null, ref errMsg);

                return string.IsNullOrEmpty(errMsg);
            }
            catch { return false; }
        }

                /// <summary>
        /// 创建收藏表
        /// </summary>
        /// <returns></returns>
        private bool Create_Favorites_Table(SqliteConnection conn)
        {
            // This table declares no key, so one identifier may appear in several rows with
            // different paths or VersionNumber values. GetAllFavouritePaths picks the highest
            // VersionNumber per identifier.
            string createTable = @"CREATE TABLE IF NOT EXISTS [AD_Favorite](
                                [identifier]  text     without null, 
                                [VersionNumber]      bigint          ,
                                [PackagePath]   text          
                                );";
            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(createTable, conn, null, null, ref errMsg);

                return string.IsNullOrEmpty(errMsg);
            }
            catch { return false; }
        }

        #region 旧版本数据兼容处理
        /// <summary>
        /// Each ALTER TABLE step adds one column to an existing table. Existing rows read NULL in
        /// the new column. Update_DB ignores the returned flag.
        /// </summary>
        private bool Update_UIDeviceFamily_2_0_3(SqliteConnection conn)
        {
            string alterTable = @"ALTER TABLE [AD_SoftInfo] ADD COLUMN [UIDeviceFamily] tinyint;";
            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(alterTable, conn, null, null, ref errMsg);

                return string.IsNullOrEmpty(errMsg);
            }
            catch { return false; }
        }

        private bool Update_CosignedName_2_0_4(SqliteConnection conn)
        {
            string alterTable = @"ALTER TABLE [AD_SoftInfo] ADD COLUMN [CosignedName] text;";
            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(alterTable, conn, null, null, ref errMsg);

                return string.IsNullOrEmpty(errMsg);
            }
            catch { return false; }
        }

        private bool Update_VersionId_2_0_5(SqliteConnection conn)
        {
            string alterTable = @"ALTER TABLE [AD_SoftInfo] ADD COLUMN [VersionId] text;";
            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(alterTable, conn, null, null, ref errMsg);

                return string.IsNullOrEmpty(errMsg);
            }
            catch { return false; }
        }

        private bool Update_Favorite_2_1_1(SqliteConnection conn)
        {
            string alterTable = @"ALTER TABLE [AD_Favorite] ADD COLUMN [VersionNumber] bigint;";
            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(alterTable, conn, null, null, ref errMsg);

                return string.IsNullOrEmpty(errMsg);
            }
            catch { return false; }
        }

        /// <summary>
        /// Both ALTER statements travel in one string through a single ExecuteNoneQuery call, one
        /// for the package table and one for the SKU table.
        /// </summary>
        private bool Update_SoftwareType_2_3_1(SqliteConnection conn)
        {
            string alterTable = @"ALTER TABLE [AD_SoftInfo] ADD COLUMN [SoftwareType] text;
                                  ALTER TABLE [AD_SKU_ITEM] ADD COLUMN [SoftwareType] text;";
            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(alterTable, conn, null, null, ref errMsg);

                return string.IsNullOrEmpty(errMsg);
            }
            catch { return false; }
        }

        /// <summary>
        /// Adds the two provisioning columns. ProcessAppInfo reads them with defaults: an empty
        /// list and DateTime.MinValue.
        /// </summary>
        private bool Update_ProvisionedDevices_2_3_2(SqliteConnection conn)
        {
            string alterTable = @"ALTER TABLE [AD_SoftInfo] ADD COLUMN [ProvisionedDevices] text;
                                  ALTER TABLE [AD_SoftInfo] ADD COLUMN [ProvisionedExpirationDate] datetime;";
            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(alterTable, conn, null, null, ref errMsg);

                return string.IsNullOrEmpty(errMsg);
            }
            catch { return false; }
        }
        #endregion

        /// <summary>
        /// 获取表备注信息
        /// </summary>
        public string Get_DBInfo(DBInfoKey key)
        {
            string strValue = string.Empty;
            try
            {
                // ToString("d") gives the enum's decimal value, so key_Version becomes "0" and the
                // query selects ID 0. Returns an empty string when there is no row or the query
                // throws.
                DataTable RetTable = SQLiteClass.ExecuteSQL(string.Format(@"Select [Value] from [AD_DBInfo] where [ID] = {0}", Convert.ToInt32(key.ToString("d"))), m_connection);

                if (RetTable != null && RetTable.Rows.Count > 0)
                {
                    strValue = RetTable.Rows[0][0].ToString();
                }
            }
            catch { }

            return strValue;
        }
        /// <summary>
        /// 插入表备注信息
        /// </summary>
        /// <param name="key">类型(DBInfoKey)</param>
        /// <param name="value">值</param>
        /// <returns>返回值</returns>
        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            // The public entry point writes through the shared connection. Passing null selects
            // m_connection in the three-argument overload.
            return Insert_DBInfo(key, value, null);
        }

        private bool Insert_DBInfo(System.Version version, SqliteConnection conn)
        {
            // ToString(2) keeps major and minor only: Version 2.3.2 is written as "2.3".
            return Insert_DBInfo(DBInfoKey.key_Version, version.ToString(2), conn);
        }
        /// <summary>
        /// A null conn means the shared connection. CreateDBFile passes its own connection, because
        /// m_connection does not exist yet when a new file is built.
        /// </summary>
        private bool Insert_DBInfo(DBInfoKey key, string value, SqliteConnection conn)
        {
            bool bResult = false;
            if (conn == null)
            {
                conn = m_connection;
            }
            try
            {
                string errMsg = string.Empty;
                // INSERT OR IGNORE leaves an existing row with the same ID unchanged, so this only
                // creates the row. Changes to an existing row go through Update_DBInfo. A null
                // value is stored as an empty string.
                SQLiteClass.ExecuteNoneQuery(string.Format(@"INSERT OR IGNORE INTO [AD_DBInfo] ([ID], [Value])
                                                            VALUES ({0}, '{1}')", Convert.ToInt32(key.ToString("d")), SQLiteClass.ReplaceSqlStr(value ?? string.Empty)), conn, null, null, ref errMsg);

                bResult = errMsg.Length == 0;
            }
            catch
            { }

            return bResult;
        }


        /// <summary>
        /// Writes the app version in the same two-component form that Insert_DBInfo uses.
        /// </summary>
        private bool Update_DBInfo(System.Version version)
        {
            return Update_DBInfo(DBInfoKey.key_Version, version.ToString(2));
        }
        /// <summary>
        /// 修改表备注信息
        /// </summary>
        /// <param name="key">类型(DBInfoKey)</param>
        /// <param name="value">值</param>
        /// <returns>返回值</returns>
        private bool Update_DBInfo(DBInfoKey key, string value)
        {
            bool bResult = false;

            try
            {
                string errMsg = string.Empty;
                // UPDATE changes only an existing row with this ID. When no row has been inserted
                // for the key, the statement succeeds and leaves the table unchanged.
                SQLiteClass.ExecuteNoneQuery(string.Format(@"UPDATE [AD_DBInfo] SET [Value] = '{0}' WHERE [ID] = {1}", SQLiteClass.ReplaceSqlStr(value ?? string.Empty), Convert.ToInt32(key.ToString("d"))), m_connection, null, null, ref errMsg);

                bResult = errMsg.Length == 0;
            }
            catch
            { }

            return bResult;
        }

        /// <summary>
        /// 整理字段Genre
        /// Genre_A3 sku = Mobile Software Applications，语言跟着所操作系统走
        /// 根据genreid获取Genre 游戏、财务、体育等
        /// </summary>
        /// <param name="genreid">genreid</param>
        /// <param name="info">当前语言环境</param>
        /// <returns>Genre</returns>
        public string Get_GenreText_by_GenreId(string genreid, LangInfo info)
        {
            string strResult = "";
            string strTable = "";
            // Maps the language name, compared in lowercase, to a per-language genre table. For
            // example, "zh-TW" becomes "zh-tw" and selects Genre_TW, while any unlisted name such
            // as "fr" falls back to Genre_US.
            switch (info.LangName.ToLower())
            {
                case "zh-cn":
                    strTable = "Genre_CN";
                    break;
                case "zh-tw":
                    strTable = "Genre_TW";
                    break;
                case "en-us":
                    strTable = "Genre_US";
                    break;
                case "ja":
                    strTable = "Genre_JP";
                    break;
                default:
                    strTable = "Genre_US";
                    break;
            }

            // The table name comes only from the switch above, and the id goes through
            // SqlClass.ReplaceSqlStr. Returns an empty string when the id has no row.
            DataTable RetTable = SQLiteClass.ExecuteSQL(string.Format(@"SELECT [Genre] FROM [{0}] WHERE [GenreId] = '{1}'", strTable, SqlClass.ReplaceSqlStr(genreid)), m_connection);

            if (RetTable != null && RetTable.Rows.Count > 0)
            {
                strResult = Common.GetValue<string>(RetTable.Rows[0][0], string.Empty);
            }
            return strResult;
        }


        /// <summary>
        /// 获取关于App类型的描述（与语言有关）备注表
        /// </summary>
        /// <param name="info">语言环境</param>
        /// <returns>关于App类型的描述（与语言有关）备注表</returns>
        public Dictionary<string, string> Get_AllGenreType(LangInfo info)
        {
            Dictionary<string, string> dicResult = new Dictionary<string, string>();

            string strTable = "";

            // Uses the same language-to-table mapping as Get_GenreText_by_GenreId. A change to one
            // switch needs the same change in the other.
            switch (info.LangName.ToLower())
            {
                case "zh-cn":
                    strTable = "Genre_CN";
                    break;
                case "zh-tw":
                    strTable = "Genre_TW";
                    break;
                case "en-us":
                    strTable = "Genre_US";
                    break;
                case "ja":
                    strTable = "Genre_JP";
                    break;
                default:
                    strTable = "Genre_US";
                    break;
            }
            DataTable RetTable = SQLiteClass.ExecuteSQL(string.Format(@"SELECT [GenreId], [Genre] FROM [{0}]", strTable), m_connection);

            if (RetTable != null && RetTable.Rows.Count > 0)
            {
                string strKey="";
                foreach (DataRow item in RetTable.Rows)
                {
                    strKey = Common.GetValue<string>(item["GenreId"], string.Empty);

                    // When a GenreId appears twice, the first row's text is kept and later
                    // duplicates are dropped.
                    if (!dicResult.ContainsKey(strKey))
                    {
                        dicResult.Add(strKey, Common.GetValue<string>(item[1], string.Empty));
                    }
                }
            }
            return dicResult;
        }

        /// <summary>
        /// Turns each row of AD_SoftInfo into a PackageInfo, keyed by the lowercased PackagePath. A
        /// row that throws while being read is written to debug output and skipped, or left
        /// half-filled if the throw comes after it was added.
        /// </summary>
        private Dictionary<string, PackageInfo> ProcessAppInfo(DataTable RetTable)
        {
            Dictionary<string, PackageInfo> dicResult = new Dictionary<string, PackageInfo>();
            if (RetTable != null && RetTable.Rows.Count > 0)
            {
                foreach (DataRow item in RetTable.Rows)
                {
                    try
                    {
                        PackageInfo newPackageInfo = new PackageInfo();
                        newPackageInfo.PackagePath        = Common.GetValue<string>(item["PackagePath"], string.Empty);
                        newPackageInfo.FileSize           = Common.GetValue<long>(item["FileSize"], 0);
                        newPackageInfo.LastModifyDate     = Common.GetValue<DateTime>(item["LastModifyDate"], DateTime.MinValue);
                        newPackageInfo.PackageType        = (PackageType)Common.GetValue<int>(item["PackageType"], (int)PackageType.Unknow);
                        newPackageInfo.PinyinSort         = Common.GetValue<string>(item["PinyinSort"], string.Empty);
                        newPackageInfo.Name               = Common.GetValue<string>(item["Name"], string.Empty);
                        newPackageInfo.Version            = Common.GetValue<string>(item["Version"], string.Empty);
                        newPackageInfo.Identifier         = Common.GetValue<string>(item["Identifier"], string.Empty);
                        newPackageInfo.Description        = Common.GetValue<string>(item["Description"], string.Empty);
                        newPackageInfo.AppIconUrl         = Common.GetValue<string>(item["AppIconUrl"], string.Empty);
                        newPackageInfo.AppleId            = Common.GetValue<string>(item["AppleId"], string.Empty);
                        newPackageInfo.ArtistName         = Common.GetValue<string>(item["ArtistName"], string.Empty);
                        newPackageInfo.ArtistId           = Common.GetValue<string>(item["ArtistId"], string.Empty);
                        newPackageInfo.Genre              = Common.GetValue<string>(item["Genre"], string.Empty);
                        newPackageInfo.GenreId            = Common.GetValue<string>(item["GenreId"], string.Empty);
                        newPackageInfo.ItemId             = Common.GetValue<string>(item["ItemId"], string.Empty);
                        newPackageInfo.Price              = Common.GetValue<string>(item["Price"], string.Empty);
                        newPackageInfo.MinimumOSVersion = Common.GetValue<string>(item["MinimumOSVersion"], string.Empty);
                        // The stored integer goes back through GetUIDeviceFamilyFlags(int): 1, 2
                        // and 3 map to iPhone, iPad and both, and any other value gives Unknow.
                        newPackageInfo.UIDeviceFamily     = GetUIDeviceFamilyFlags(Common.GetValue<int>(item["UIDeviceFamily"], (int)UIDeviceFamily.Unknow));
                        newPackageInfo.PurchaseDate       = Common.GetValue<DateTime>(item["PurchaseDate"], DateTime.MinValue);
                        newPackageInfo.CrackedInfo        = (CrakedInfo)Common.GetValue<int>(item["CrackedInfo"], (int)CrakedInfo.UnKnown);
                        newPackageInfo.ExecutableName     = Common.GetValue<string>(item["ExecutableName"], SoftManageDB.NOVALUE);
                        newPackageInfo.UrlSchemes         = Common.GetValue<string>(item["UrlSchemes"], SoftManageDB.NOVALUE);
                        newPackageInfo.SoftWatchState     = (SoftWatchState)Common.GetValue<int>(item["SoftWatchState"], (int)SoftWatchState.FileNotExist);
                        newPackageInfo.VersionNumber      = Common.GetValue<long>(item["VersionNumber"], 0);
                        newPackageInfo.StoreId            = Common.GetValue<string>(item["StoreId"], SoftManageDB.NOVALUE);
                        newPackageInfo.VersionId          = Common.GetValue<int>(item["VersionId"], -1);
                        newPackageInfo.TuiType            = (tbTuiType)Common.GetValue<int>(item["TuiType"], (int)tbTuiType.NoneTui);
                        newPackageInfo.UIFileSharingEnabled = Common.GetValue<bool>(item["UIFileSharingEnabled"], false);
                        newPackageInfo.CosignedName       = Common.GetValue<string>(item["CosignedName"], string.Empty);
                        newPackageInfo.SoftwareType = Common.GetValue<string>(item["SoftwareType"], string.Empty);


                        // Keys are lowercased, so two paths that differ only in case share one
                        // entry and the first row read wins.
                        if (!dicResult.ContainsKey(newPackageInfo.PackagePath.ToLower()))
                        {
                            dicResult.Add(newPackageInfo.PackagePath.ToLower(), newPackageInfo);
                        }

                        // Runs after the object is already in the dictionary. This is harmless
                        // because the dictionary holds the same reference, so the cleared AppleId
                        // and the device list set below are still seen there.
                        if (!newPackageInfo.AppleId.Contains("@"))
                        {
                            newPackageInfo.AppleId = string.Empty;
                        }

                        
                        // Split always returns at least one element. An empty column gives an array
                        // holding one empty string. A stored "b,a," gives "b", "a" and a trailing
                        // "".
                        string[] strDevices = Common.GetValue<string>(item["ProvisionedDevices"], SoftManageDB.NOVALUE).Split(',');
                        List<string> provisionedDevices = new List<string>();
                        // The text is stored in reverse list order, so each part goes to the front;
                        // empty parts are skipped.
                        foreach (string strDevice in strDevices)
                        {
                            if (strDevice.Length > 0)
                                provisionedDevices.Insert(0, strDevice);
                        }
                        newPackageInfo.ProvisionedDevices = provisionedDevices;

                        newPackageInfo.ProvisionedExpirationDate = Common.GetValue<DateTime>(item["ProvisionedExpirationDate"], DateTime.MinValue);
                    }
                    catch (Exception ex)
                    {
                        // Only this row is lost. The loop continues with the next row.
                        Debug.WriteLine(ex.ToString());
                    }
                }
            }
            return dicResult;
        }
        /// <summary>
        /// 获取GarroVikUtility信息库的所有GarroVikUtility
        /// </summary>
        /// <returns>GarroVikUtility信息库</returns>
        public Dictionary<string, PackageInfo> Get_AllSoft_info(bool isApk)
        {
            string str = @"SELECT * FROM [AD_SoftInfo] {0}";
                            
            string strFileter = string.Empty;
            // Android rows and all other rows are kept apart, so a caller receives one package
            // family or the other, never both.
            if (isApk)
            {
                strFileter = string.Format("WHERE [PackageType] = {0}", (int)PackageType.Android);
            }
            else
            {
                strFileter = string.Format("WHERE [PackageType] != {0}", (int)PackageType.Android);
            }

            DataTable RetTable = SQLiteClass.ExecuteSQL(string.Format(str, strFileter), m_connection);
            
            return this.ProcessAppInfo(RetTable);
        }

        /// <summary>
        /// 获取GarroVikUtility信息库的所有GarroVikUtility
        /// </summary>
        /// <returns>GarroVikUtility信息库</returns>
        public Dictionary<string, PackageInfo> Get_AllSoft_info(SoftWatchState state, bool isApk)
        {
            string str = @"SELECT * FROM [AD_SoftInfo] WHERE {0}";

            if (isApk)
            {
                str = string.Format(str, string.Format("  [PackageType] = {0} and ( ", (int)PackageType.Android));
            }
            else
            {
                str = string.Format(str, string.Format("  [PackageType] != {0} and ( ", (int)PackageType.Android));
            }
            // The 0=1 seed gives the OR chain a valid start. When no wanted flag is set, the
            // condition stays false and no rows come back.
            str += "  ( 0=1";
            if ((state & SoftWatchState.FileNotExist) == SoftWatchState.FileNotExist)
            {
                str += string.Format(" OR [SoftWatchState] & {0} <> 0 ", (int)SoftWatchState.FileNotExist);
            }
            if ((state & SoftWatchState.FolderWatch) == SoftWatchState.FolderWatch)
            {
                str += string.Format(" OR [SoftWatchState] & {0} <> 0 ", (int)SoftWatchState.FolderWatch);
            }
            if ((state & SoftWatchState.UserAdd) == SoftWatchState.UserAdd)
            {
                str += string.Format(" OR [SoftWatchState] & {0} <> 0 ", (int)SoftWatchState.UserAdd);
            }
            if ((state & SoftWatchState.UserRemove) == SoftWatchState.UserRemove)
            {
                str += string.Format(" OR [SoftWatchState] & {0} <> 0 ", (int)SoftWatchState.UserRemove);
            }
            // TrimEnd with a char array strips any trailing ' ', 'O' or 'R' characters, not the
            // word " OR ". The string always ends in "<> 0 " or "0=1", so only the trailing space
            // goes. For example, FolderWatch|UserAdd with isApk false gives "[PackageType] !=
            // Android and ( ( 0=1 OR ...FolderWatch... OR ...UserAdd... ) )".
            str = str.TrimEnd(" OR ".ToCharArray()) + " ) )";    

            DataTable RetTable = SQLiteClass.ExecuteSQL(str, m_connection);

            return this.ProcessAppInfo(RetTable);
        }
        /// <summary>
        /// 获取用户删除的安装文件路径列表
        /// </summary>
        /// <returns></returns>
        public List<string> Get_UserRemoveSoft_FilePaths(bool isApk)
        {
            List<string> userPath = new List<string>();

            // Matches rows whose watch state has the UserRemove bit among others, since it tests
            // the bit with & and not equality. The trailing "and" is completed by the package-type
            // filter appended below.
            string str = string.Format(@"SELECT PackagePath FROM [AD_SoftInfo] WHERE [SoftWatchState] & {0} <> 0 and  "
                                                       ,Convert.ToInt32(SoftWatchState.UserRemove));

            if (isApk)
            {
                str += string.Format(" [PackageType] = {0}"
                                                , (int)PackageType.Android);
            }
            else
            {
                str += string.Format(" [PackageType] != {0}"
                                                , (int)PackageType.Android);
            }

            DataTable RetTable = SQLiteClass.ExecuteSQL(str, m_connection);

            if (RetTable != null && RetTable.Rows.Count > 0)
            {
                foreach (DataRow item in RetTable.Rows)
                {
                    try
                    {
                        // Paths are lowercased, so entries that differ only in case collapse into
                        // one, and empty paths are skipped.
                        string strPath = Common.GetValue<string>(item["PackagePath"], string.Empty).ToLower();
                        if (strPath.Length > 0 && !userPath.Contains(strPath))
                        {
                            userPath.Add(strPath);
                        }

                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.ToString());
                    }
                }
            }
            return userPath;
        }
        
        /// <summary>
        /// Converts the enum to the stored integer: iPhone is 1, iPad is 2 and iPhoneAndiPad is 3.
        /// Any other value is stored as 0, which reads back as Unknow.
        /// </summary>
        private int GetUIDeviceFamilyFlags(UIDeviceFamily device)
        {
            int nFlags = 0;
            switch(device)
            {
                case UIDeviceFamily.iPhone:nFlags = 1;break;
                case UIDeviceFamily.iPad:nFlags = 2;break;
                case UIDeviceFamily.iPhoneAndiPad:nFlags = 3;break;
            }
            return nFlags;
        }
        /// <summary>
        /// The reverse of the overload above. ProcessAppInfo uses it so that stored values outside
        /// 1 to 3 become Unknow.
        /// </summary>
        private UIDeviceFamily GetUIDeviceFamilyFlags(int intValue)
        {
            UIDeviceFamily devices = UIDeviceFamily.Unknow;
            switch(intValue)
            {
                case 1:devices = UIDeviceFamily.iPhone;break;
                case 2:devices = UIDeviceFamily.iPad;break;
                case 3:devices = UIDeviceFamily.iPhoneAndiPad;break;
            }
            return devices;
        }
       
        /// <summary>
        /// Wraps one package in a list so that it follows the same batched path and SKU update as
        /// bulk inserts.
        /// </summary>
        public bool Insert_soft_info(PackageInfo info)
        {
            var list = new List<PackageInfo>();
            list.Add(info);
            return Insert_soft_info(list);
        }
        /// <summary>
        /// 批量插入GarroVikUtility信息
        /// 100条提交一次
        /// </summary>
        /// <param name="listPackageInfo">GarroVikUtility信息列表</param>
        /// <returns></returns>
        public bool Insert_soft_info(List<PackageInfo> listPackageInfo)
        {
            bool bResult = true;

            IDbTransaction dbTrans = null;
            // Opens a separate connection instead of the shared one, so batches run in their own
            // transactions. The connection is closed after the try block whether or not an
            // exception occurred.
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(DBPath);
            try
            {
                int nCount = 0;

                string errMsg = string.Empty;

                StringBuilder strBuilder = new StringBuilder(1024);

                // INSERT OR IGNORE keeps any row whose PackagePath already exists, so this call
                // only adds new packages. Update_soft_info is the path that overwrites rows. The
                // numbered placeholders match the column order, and numeric columns are left
                // unquoted.
                string str = @"INSERT OR ignore INTO [AD_SoftInfo] 
                         ([PackagePath], [FileSize], [LastModifyDate], [Name], [Version], [Identifier], [Description], [AppIconUrl], [AppleId], [ArtistName], 
                                [ArtistId], [Genre], [GenreId], [ItemId], [Price], [MinimumOSVersion], [UIDeviceFamily], [PackageType], [PurchaseDate],[PinyinSort],
                                    [CrackedInfo],[ExecutableName],[UrlSchemes],[SoftWatchState],[VersionNumber],[StoreId],[VersionId],[TuiType],[UIFileSharingEnabled],[CosignedName],[SoftwareType],[ProvisionedDevices],[ProvisionedExpirationDate])
                                    VALUES(
                                    '{0}', 
                                     {1}, 
                                    '{2}',                                     
                                    '{3}', 
                                    '{4}', 
                                    '{5}', 
                                    '{6}', 
                                    '{7}', 
                                    '{8}', 
                                    '{9}',    
                                    '{10}', 
                                    '{11}', 
                                    '{12}', 
                                    '{13}', 
                                    '{14}',
                                    '{15}', 
                                     {16},  
                                     {17}, 
                                    '{18}',  
                                    '{19}',  
                                     {20},                               
                                    '{21}',                              
                                    '{22}',                                             
                                     {23},                        
                                     {24},
                                    '{25}', 
                                    '{26}',                                                
                                     {27},  
                                     {28},
                                    '{29}',
                                    '{30}',
                                    '{31}',
                                    '{32}'
                                    )";
                // Statements are collected in strBuilder and run every 100 items. For example, 250
                // packages commit at the 100th and 200th item, and the remaining 50 commit after
                // the loop.
                foreach (PackageInfo item in listPackageInfo)
                {
                    // A VersionNumber of 0 is filled in from the Version text. This changes the
                    // caller's PackageInfo as well as the stored row.
                    if (item.VersionNumber == 0)
                        item.VersionNumber = VersionFormation.FormatVersion(item.Version);
                    nCount++;
                    string strDevices = string.Empty;
                    // Each device is put in front of the text so far, so ["a","b"] becomes "a,"
                    // and then "b,a,". ProcessAppInfo reverses this when reading, giving ["a","b"]
                    // again.
                    foreach (string strDevice in item.ProvisionedDevices)
                    {
                        strDevices = strDevice + "," + strDevices;
                    }

                    strBuilder.Append(string.Format(str, SQLiteClass.ReplaceSqlStr(item.PackagePath), // [PackagePath] 
                                                          item.FileSize,                  // [FileSize]      
                                                          SQLiteClass.ReplaceSqlStr(item.LastModifyDate.ToString("yyyy-MM-dd HH:mm:ss")),          // [LastModifyDate]
                                                          SQLiteClass.ReplaceSqlStr(item.Name),                      // [Name] 
                                                          SQLiteClass.ReplaceSqlStr(item.Version),                   // [Version]                
                                                          SQLiteClass.ReplaceSqlStr(item.Identifier),                // [Identifier]             
                                                          SQLiteClass.ReplaceSqlStr(item.Description),               // [Description]            
                                                          SQLiteClass.ReplaceSqlStr(item.AppIconUrl),                // [AppIconUrl]             
                                                          SQLiteClass.ReplaceSqlStr(item.AppleId),                   // [AppleId]                
                                                          SQLiteClass.ReplaceSqlStr(item.ArtistName),                // [ArtistName]             
                                                          SQLiteClass.ReplaceSqlStr(item.ArtistId),                  // [ArtistId]               
                                                          SQLiteClass.ReplaceSqlStr(item.Genre),                     // [Genre]                  
                                                          SQLiteClass.ReplaceSqlStr(item.GenreId),                   // [GenreId]                
                                                          SQLiteClass.ReplaceSqlStr(item.ItemId),                    // [ItemId]                 
                                                          SQLiteClass.ReplaceSqlStr(item.Price),                     // [Price]                  
                                                          SQLiteClass.ReplaceSqlStr(item.MinimumOSVersion),          // [MinimumOSVersion]               
                                                          (int)GetUIDeviceFamilyFlags(item.UIDeviceFamily),                // [UIDeviceFamily]         
                                                          (int)item.PackageType,                    // [PackageType]            
                                                          SQLiteClass.ReplaceSqlStr(item.PurchaseDate.ToString("yyyy-MM-dd HH:mm:ss")),           // [PurchaseDate]           
                                                          SQLiteClass.ReplaceSqlStr(item.PinyinSort),                // [PinyinSort]             
                                                          (int)item.CrackedInfo,
                                                          SQLiteClass.ReplaceSqlStr(item.ExecutableName),            // [ExecutableName]
                                                          SQLiteClass.ReplaceSqlStr(item.UrlSchemes),                // [UrlSchemes]
                                                          (int)item.SoftWatchState,
                                                          item.VersionNumber,
                                                          SQLiteClass.ReplaceSqlStr(item.StoreId), 
                                                          SQLiteClass.ReplaceSqlStr(item.VersionId.ToString()), 
                                                          (int)item.TuiType, 
                                                          Convert.ToInt32(item.UIFileSharingEnabled),
                                                          SQLiteClass.ReplaceSqlStr(item.CosignedName),
                                                          SQLiteClass.ReplaceSqlStr(item.SoftwareType),
                                                          SQLiteClass.ReplaceSqlStr(strDevices),
                                                          SQLiteClass.ReplaceSqlStr(item.ProvisionedExpirationDate.ToString("yyyy-MM-dd HH:mm:ss"))));

                    // Each full batch runs in its own transaction. A failed batch is rolled back
                    // and logged with its SQL, and the result becomes false, but later batches
                    // still run.
                    if (nCount == 100)
                    {
                        dbTrans = conn.BeginTransaction();

                        SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                        if (errMsg.Length == 0)
                            dbTrans.Commit();

                        // errMsg is reset after logging, so one failed batch does not make later
                        // batches look failed. bResult keeps the earlier failure.
                        if (errMsg.Length > 0)
                        {
                            dbTrans.Rollback();
                            Common.LogException("Insert Error:" + errMsg + "\r\n" + strBuilder.ToString());
                            errMsg = String.Empty;
                            bResult = false;
                        }

                        nCount = 0;
                        strBuilder.Length = 0;
                    }
                }

                // Sends the leftover statements when the count was not a multiple of 100. Nothing
                // runs for an empty list.
                if (nCount > 0)
                {
                    dbTrans = conn.BeginTransaction();

                    SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                    if (errMsg.Length == 0)
                        dbTrans.Commit();

                    if (errMsg.Length > 0)
                    {
                        dbTrans.Rollback();
                        Common.LogException("Insert Error:" + errMsg + "\r\n" + strBuilder.ToString());
                        errMsg = String.Empty;
                        bResult = false;
                    }
                }

                // An exception thrown anywhere in the try block skips this line and is swallowed.
                // The method then returns whatever bResult held at that point.
                bResult = bResult && errMsg.Length == 0;
            }
            catch { }

            if (dbTrans != null)
            {
                dbTrans.Dispose();
            }

            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }

            // Runs after the connection is closed, whether the insert succeeded or not. It writes
            // identifier-to-item rows on yet another connection, and its result does not affect
            // the returned value.
            Insert_SKU_ITEM(listPackageInfo, true);
            
            return bResult;
        }

        public bool Update_soft_info(PackageInfo info)
        {
            var list = new List<PackageInfo>();
            list.Add(info);
            return Update_soft_info(list);
        }
        /// <summary>
        /// 批量更新GarroVikUtility信息
        /// 100条提交一次
        /// </summary>
        /// <param name="listPackageInfo">GarroVikUtility信息列表</param>
        /// <returns></returns>
        public bool Update_soft_info(List<PackageInfo> listPackageInfo)
        {
            bool bResult = true;

            IDbTransaction dbTrans = null;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(DBPath);
            try
            {
                int nCount = 0;

                string errMsg = string.Empty;

                StringBuilder strBuilder = new StringBuilder(1024);

                // REPLACE deletes and rewrites the row with the same PackagePath, or adds it when
                // absent. Every column is rewritten from the PackageInfo, so the caller must pass
                // fully filled objects.
                string str = @"REPLACE INTO [AD_SoftInfo] 
                         ([PackagePath], [FileSize], [LastModifyDate], [Name], [Version], [Identifier], [Description], [AppIconUrl], [AppleId], [ArtistName], 
                                [ArtistId], [Genre], [GenreId], [ItemId], [Price], [MinimumOSVersion], [UIDeviceFamily], [PackageType], [PurchaseDate],[PinyinSort], 
                                [CrackedInfo],[ExecutableName],[UrlSchemes],[SoftWatchState],[VersionNumber],[StoreId],[VersionId],[TuiType],[UIFileSharingEnabled],[CosignedName],[SoftwareType],[ProvisionedDevices],[ProvisionedExpirationDate])
                                    VALUES(
                                    '{0}', 
                                     {1}, 
                                    '{2}', 
                                    '{3}', 
                                    '{4}', 
                                    '{5}', 
                                    '{6}', 
                                    '{7}', 
                                    '{8}', 
                                    '{9}',    
                                    '{10}', 
                                    '{11}', 
                                    '{12}', 
                                    '{13}', 
                                    '{14}', 
                                    '{15}', 
                                     {16},  
                                     {17}, 
                                    '{18}', 
                                    '{19}',  
                                     {20},      
                                    '{21}',
                                    '{22}',
                                     {23},
                                     {24},
                                    '{25}',
                                    '{26}',
                                     {27},  
                                     {28},
                                    '{29}',   
                                    '{30}',
                                    '{31}',
                                    '{32}'
                                    )";
                foreach (PackageInfo item in listPackageInfo)
                {
                    // Same preparation as in Insert_soft_info: VersionNumber is filled in on the
                    // caller's object, and devices are joined in reverse order so that
                    // ProcessAppInfo reads them back in list order.
                    if (item.VersionNumber == 0)
                        item.VersionNumber = VersionFormation.FormatVersion(item.Version);
                    string strDevices = string.Empty;
                    foreach (string strDevice in item.ProvisionedDevices)
                    {
                        strDevices = strDevice + "," + strDevices;
                    }
                    nCount++;
                    strBuilder.Append(string.Format(str, SQLiteClass.ReplaceSqlStr(item.PackagePath), // [PackagePath]       
                                                          item.FileSize,                  // [FileSize]      
                                                          SQLiteClass.ReplaceSqlStr(item.LastModifyDate.ToString("yyyy-MM-dd HH:mm:ss")),          // [LastModifyDate]
                                                          SQLiteClass.ReplaceSqlStr(item.Name),                      // [Name] 
                                                          SQLiteClass.ReplaceSqlStr(item.Version),                   // [Version]                
                                                          SQLiteClass.ReplaceSqlStr(item.Identifier),                // [Identifier]             
                                                          SQLiteClass.ReplaceSqlStr(item.Description),               // [Description]            
                                                          SQLiteClass.ReplaceSqlStr(item.AppIconUrl),                // [AppIconUrl]             
                                                          SQLiteClass.ReplaceSqlStr(item.AppleId),                   // [AppleId]                
                                                          SQLiteClass.ReplaceSqlStr(item.ArtistName),                // [ArtistName]             
                                                          SQLiteClass.ReplaceSqlStr(item.ArtistId),                  // [ArtistId]               
                                                          SQLiteClass.ReplaceSqlStr(item.Genre),                     // [Genre]                  
                                                          SQLiteClass.ReplaceSqlStr(item.GenreId),                   // [GenreId]                
                                                          SQLiteClass.ReplaceSqlStr(item.ItemId),                    // [ItemId]                 
                                                          SQLiteClass.ReplaceSqlStr(item.Price),                     // [Price]                  
                                                          SQLiteClass.ReplaceSqlStr(item.MinimumOSVersion),          // [MinimumOSVersion]               
                                                          (int)GetUIDeviceFamilyFlags(item.UIDeviceFamily),               // [UIDeviceFamily]         
                                                          (int)item.PackageType,                    // [PackageType]            
                                                          SQLiteClass.ReplaceSqlStr(item.PurchaseDate.ToString("yyyy-MM-dd HH:mm:ss")),           // [PurchaseDate]           
                                                          SQLiteClass.ReplaceSqlStr(item.PinyinSort),                // [PinyinSort]
                                                          (int)item.CrackedInfo,
                                                          SQLiteClass.ReplaceSqlStr(item.ExecutableName),            // [ExecutableName]
                                                          SQLiteClass.ReplaceSqlStr(item.UrlSchemes),                 // [UrlSchemes]
                                                          (int)item.SoftWatchState,
                                                          item.VersionNumber,
                                                          SQLiteClass.ReplaceSqlStr(item.StoreId), 
                                                          SQLiteClass.ReplaceSqlStr(item.VersionId.ToString()), 
                                                          (int)item.TuiType, 
                                                          Convert.ToInt32(item.UIFileSharingEnabled),
                                                          SQLiteClass.ReplaceSqlStr(item.CosignedName),
                                                          SQLiteClass.ReplaceSqlStr(item.SoftwareType),
                                                          SQLiteClass.ReplaceSqlStr(strDevices),
                                                          SQLiteClass.ReplaceSqlStr(item.ProvisionedExpirationDate.ToString("yyyy-MM-dd HH:mm:ss"))));

                    // Batching, rollback and logging work exactly as in Insert_soft_info: up to
                    // 100 statements per transaction, and a failing batch makes the result false
                    // without stopping later batches.
                    if (nCount == 100)
                    {
                        dbTrans = conn.BeginTransaction();

                        SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                        if (errMsg.Length == 0)
                            dbTrans.Commit();

                        if (errMsg.Length > 0)
                        {
                            dbTrans.Rollback();
                            Common.LogException("Insert Error:" + errMsg + "\r\n" + strBuilder.ToString());
                            errMsg = String.Empty;
                            bResult = false;
                        }

                        nCount = 0;
                        strBuilder.Length = 0;
                    }
                }

                if (nCount > 0)
                {
                    dbTrans = conn.BeginTransaction();

                    SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                    if (errMsg.Length == 0)
                        dbTrans.Commit();

                    if (errMsg.Length > 0)
                    {
                        dbTrans.Rollback();
                        Common.LogException("Insert Error:" + errMsg + "\r\n" + strBuilder.ToString());
                        errMsg = String.Empty;
                        bResult = false;
                    }
                }

                bResult = bResult && errMsg.Length == 0;

            }
            catch
            { }

            if (dbTrans != null)
            {
                dbTrans.Dispose();
            }

            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            // Also refreshes AD_SKU_ITEM for every package passed in, independent of whether the
            // REPLACE batches succeeded.
            Insert_SKU_ITEM(listPackageInfo, true);
            return bResult;
        }

        /// <summary>
        /// Forwards to the list overload of Insert_SKU_ITEM.
        /// </summary>
        private bool Insert_SKU_ITEM(List<PackageInfo> lstInfo, bool bApk)
        {
            return Insert_SKU_ITEM(lstInfo);
        }
       /// <summary>
        /// 跟新App状态
        /// </summary>
        /// <param name="state"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool Update_SoftInfo_Status(SoftWatchState state, string filePath)
        {
            var list = new List<string>();
            list.Add(filePath);
            return Update_SoftInfo_Status(state, list);
        }
        /// <summary>
        /// 跟新App状态
        /// </summary>
        /// <param name="state"></param>
        /// <param name="lstPaths"></param>
        /// <returns></returns>
        public bool Update_SoftInfo_Status(SoftWatchState state, List<string> lstPaths)
        {
            bool bResult = false;

            IDbTransaction dbTrans = null;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(DBPath);
            try
            {
                string errMsg = string.Empty;
                // Sets SoftWatchState to exactly the given value, so any other state bits on the
                // row are replaced, not combined with it. Paths are matched as stored, without
                // lowercasing.
                string strTemp = @"UPDATE [AD_SoftInfo] SET [SoftWatchState] = {0}  WHERE [PackagePath] = '{1}';";
                StringBuilder strBuilder = new StringBuilder();
                int nCount = 0;

                foreach (string item in lstPaths)
                {
                    nCount++;

                    strBuilder.Append(string.Format(strTemp, Convert.ToInt32(state), SqlClass.ReplaceSqlStr(item)));
                    if (nCount == 100)
                    {
                        dbTrans = conn.BeginTransaction();

                        SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                        dbTrans.Commit();

                        if (errMsg.Length > 0)
                        {
                            dbTrans.Rollback();
                            Common.LogException("Insert Error:" + errMsg + "\r\n" + strBuilder.ToString());
                        }

                        nCount = 0;
                        strBuilder.Length = 0;
                    }
                }

                if (nCount > 0)
                {
                    dbTrans = conn.BeginTransaction();

                    SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                    dbTrans.Commit();

                    if (errMsg.Length > 0)
                    {
                        dbTrans.Rollback();
                        Common.LogException("Insert Error:" + errMsg + "\r\n" + strBuilder.ToString());
                    }
                }

                // The result is read only from errMsg after the last batch.
                bResult = errMsg.Length == 0;
            }
            catch (Exception ex)
            {
                // The log entry includes every path in the call, so the affected rows can be found
                // from it.
                Common.LogException(ex.ToString() + "\r\n" + string.Join("\r\n", lstPaths.ToArray()),
                    "cGarroVikUtilityCore.User_Remove:Update_SoftInfo_Status");
            }

            if (dbTrans != null)
            {
                dbTrans.Dispose();
            }

            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }

            return bResult;
        }

        /// <summary>
        /// Returns true only when exactly two rows match the two SKUs from Common.GetTuiAppSKU and
        /// both recorded package files exist on disk. One row, three rows or one missing file all
        /// give false.
        /// </summary>
        public bool CheckTuiExist()
        {
            bool bRet = false;
            try
            {
                string str = "SELECT * FROM [AD_SoftInfo] WHERE [Identifier]='{0}' or [Identifier]='{1}'";

                DataTable RetTable = SQLiteClass.ExecuteSQL(string.Format(str, Common.GetTuiAppSKU(true), Common.GetTuiAppSKU(false)), m_connection);
                // Rows are keyed by PackagePath, not Identifier, so one SKU can match several
                // rows. The count must be exactly 2 for the file check to run.
                if (RetTable != null && RetTable.Rows.Count == 2)
                {
                    bool bAllExist = true;
                    foreach (DataRow item in RetTable.Rows)
                    {
                        if (!File.Exists(Common.GetValue<string>(item["PackagePath"], string.Empty)))
                        {
                            bAllExist = false;
                            break;
                        }
                    }
                    bRet = bAllExist;
                }
            }
            catch
            {}
            return bRet;
        }
        /// <summary>
        /// 获取所有 Sku itemid 的保存信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> Get_SKU_ITEM()
        {
            // Builds a map from Identifier to ItemId. Rows with an empty identifier or item id are
            // left out, so a caller can treat any entry present as usable.
            Dictionary<string, string> dicSkuItem = new Dictionary<string, string>();
            try
            {
                DataTable RetTable = SQLiteClass.ExecuteSQL(string.Format(@"SELECT * FROM [AD_SKU_ITEM]"), m_connection);

                if (RetTable != null && RetTable.Rows.Count > 0)
                {
                    foreach (DataRow item in RetTable.Rows)
                    {
                        string strSku = Common.GetValue<string>(item["Identifier"], string.Empty);
                        string strItem = Common.GetValue<string>(item["ItemId"], string.Empty);
                        if (strSku.Length > 0 && strItem.Length > 0)
                        {
                            dicSkuItem[strSku] = strItem;
                        }
                    }
                }
            }
            catch
            { }
            return dicSkuItem;
        }

        /// <summary>
        /// Returns null when no row matches, otherwise a PackageInfo holding only the five SKU
        /// fields. Lookup is by exact identifier text.
        /// </summary>
        public PackageInfo Get_SKU_ITEM(string strIdentify)
        {
            PackageInfo packageinfo = null;
            try
            {
                DataTable RetTable = SQLiteClass.ExecuteSQL(string.Format(@"SELECT * FROM [AD_SKU_ITEM] WHERE [Identifier]='{0}'", SQLiteClass.ReplaceSqlStr(strIdentify ?? string.Empty)), m_connection);
                if (RetTable != null && RetTable.Rows.Count > 0)
                {
                    packageinfo = new PackageInfo();
                    foreach (DataRow row in RetTable.Rows)
                    {
                        packageinfo.Identifier = Common.GetValue<string>(row["Identifier"], string.Empty);
                        packageinfo.ItemId = Common.GetValue<string>(row["ItemId"], string.Empty);
                        packageinfo.GenreId = Common.GetValue<string>(row["GenreId"], string.Empty);
                        packageinfo.Genre = Common.GetValue<string>(row["Genre"], string.Empty);
                        packageinfo.SoftwareType = Common.GetValue<string>(row["SoftwareType"], string.Empty);

                        // Stops at the first row with all four main fields filled. Otherwise the
                        // fields keep the values of the last row read.
                        if (!string.IsNullOrEmpty(packageinfo.Identifier)
                            && !string.IsNullOrEmpty(packageinfo.ItemId)
                            && !string.IsNullOrEmpty(packageinfo.GenreId)
                            && !string.IsNullOrEmpty(packageinfo.Genre))
                        {
                            break;
                        }
                    }
                }

            }
            catch
            { }
            return packageinfo;
        }

        /// <summary>
        /// Wraps one mapping as a PackageInfo so that it goes through the batched REPLACE path.
        /// </summary>
        public bool Insert_SKU_ITEM(string sku, string itemID,string strGenreId,string strGenre,string strSoftwareType)
        {
            var newList = new List<PackageInfo>();
            var newPackageInfo = new PackageInfo();
            newPackageInfo.Identifier = sku;
            newPackageInfo.ItemId = itemID;
            newPackageInfo.GenreId = strGenreId;
            newPackageInfo.Genre = strGenre;
            newPackageInfo.SoftwareType = strSoftwareType;
            newList.Add(newPackageInfo);
            return Insert_SKU_ITEM(newList);
        }
        /// <summary>
        /// 批量插入/更新 sku item
        /// </summary>
        /// <param name="lstInfo">GarroVikUtility信息列表</param>
        /// <returns></returns>
        public bool Insert_SKU_ITEM(List<PackageInfo > lstInfo)
        {
            bool bResult = true;

            IDbTransaction dbTrans = null;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(DBPath);
            try
            {
                int nCount = 0;

                string errMsg = string.Empty;

                StringBuilder strBuilder = new StringBuilder(1024);

                // REPLACE keyed on Identifier rewrites all five columns. An empty ItemId, genre or
                // type in the item therefore overwrites the stored value; it does not keep it.
                string str = @"REPLACE INTO [AD_SKU_ITEM] 
                         ([Identifier], [ItemId], [GenreId], [Genre], [SoftwareType])
                                    VALUES(
                                    '{0}', 
                                    '{1}',
                                    '{2}', 
                                    '{3}',
                                    '{4}'
                                    )";
                foreach (PackageInfo item in lstInfo)
                {
                    // Null items and items without an identifier are skipped and do not count
                    // toward the batch of 100.
                    if (item == null 
                        || string.IsNullOrEmpty(item.Identifier)) continue;
                    nCount++;

                    strBuilder.Append(string.Format(str, SQLiteClass.ReplaceSqlStr(item.Identifier),                // [Identifier]     
                                                          SQLiteClass.ReplaceSqlStr(item.ItemId ?? string.Empty),                // [ItemId]
                                                          SQLiteClass.ReplaceSqlStr(item.GenreId ?? string.Empty), // [GenreId]
                                                          SQLiteClass.ReplaceSqlStr(item.Genre ?? string.Empty), // [Genre]
                                                          SQLiteClass.ReplaceSqlStr(item.SoftwareType ?? string.Empty) ));

                    if (nCount == 100)
                    {
                        dbTrans = conn.BeginTransaction();

                        SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                        dbTrans.Commit();
                        
                        nCount = 0;
                        strBuilder.Length = 0;
                    }
                }

                if (nCount > 0)
                {
                    dbTrans = conn.BeginTransaction();

                    SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                    dbTrans.Commit();
                }

                // Unlike the package writers, these batches are committed without checking errMsg.
                // The error text only decides the returned flag.
                bResult = errMsg.Length == 0;

            }
            catch
            { }

            if (dbTrans != null)
            {
                dbTrans.Dispose();
            }

            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }

            return bResult;
        }


        /// <summary>
        /// Wraps a single identifier so that it follows the batched delete path.
        /// </summary>
        public bool Delete_SKU_ITEM(string sku)
        {
            var newList = new List<string>();
            newList.Add(sku);
            return Delete_SKU_ITEM(newList);
        }
        /// <summary>
        /// 批量/单个删除 sku item
        /// </summary>
        /// <param name="list">识别号列表</param>
        /// <returns></returns>
        public bool Delete_SKU_ITEM(List<string> list)
        {
            bool bResult = true;

            IDbTransaction dbTrans = null;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(DBPath);
            try
            {
                int nCount = 0;

                string errMsg = string.Empty;

                StringBuilder strBuilder = new StringBuilder(1024);

                // One DELETE per identifier, matched on exact text and sent in batches of 100 per
                // transaction.
                string str = @"delete from [AD_SKU_ITEM] where [Identifier] = '{0}';";
                foreach (var item in list)
                {
                    nCount++;

                    strBuilder.Append(string.Format(str, SQLiteClass.ReplaceSqlStr(item)));                                                          

                    if (nCount == 100)
                    {
                        dbTrans = conn.BeginTransaction();

                        SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                        dbTrans.Commit();

                        nCount = 0;
                        strBuilder.Length = 0;
                    }
                }

                if (nCount > 0)
                {
                    dbTrans = conn.BeginTransaction();

                    SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                    dbTrans.Commit();
                }

                bResult = errMsg.Length == 0;

            }
            catch
            { }

            if (dbTrans != null)
            {
                dbTrans.Dispose();
            }

            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }

            return bResult;
        }

        /// <summary>
        /// 获取所有收藏的数据
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllFavouritePaths()
        {
            return GetAllFavouritePaths(false);
        }

        /// <summary>
        /// Builds the favourite file paths in two passes. First, rows without an identifier give
        /// their own paths, and rows with one have their identifier noted. Then, among identifier
        /// rows filtered by .apk suffix, the path of the highest-version row for each identifier is
        /// added.
        /// </summary>
        public List<string> GetAllFavouritePaths(bool bIsApk)
        {
            List<string> paths = new List<string>();
            try
            {
                List<string> identifies = new List<string>();
                
                Dictionary<string, PackageInfo> dicPackages = new Dictionary<string,PackageInfo >();

                // This first query has no .apk filter, so path-only favourites are returned
                // whatever the bIsApk argument.
                DataTable RetTable = SQLiteClass.ExecuteSQL(string.Format("Select [PackagePath],[identifier] From [AD_Favorite] "), m_connection);

                //2.剩余的路径
                if (RetTable != null && RetTable.Rows.Count > 0)
                {
                    foreach (DataRow item in RetTable.Rows)
                    {
                        try
                        {
                            string sku = Common.GetValue<string>(item["identifier"], string.Empty);
                            // An empty identifier marks a path-only favourite, saved by
                            // Add2Favourite for packages without an identifier. Its lowercased
                            // path is used directly.
                            if (sku.Length == 0)
                            {
                                string path = Common.GetValue<string>(item["PackagePath"], string.Empty).ToLower();
                                if (path.Length > 0 && !paths.Contains(path))
                                {
                                    paths.Add(path);
                                }
                            }
                            else if (!identifies.Contains(sku))
                            {
                                identifies.Add(sku);
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.ToString());
                        }
                    }
                    RetTable.Clear();
                    RetTable = null;
                }

                // 识别号
                RetTable = SQLiteClass.ExecuteSQL(string.Format(@"Select [identifier],[VersionNumber],[PackagePath] From [AD_Favorite] Where [identifier] <> '' and {0}",
                           bIsApk ? " [PackagePath] like '%.apk'" : " [PackagePath] not like '%.apk'"), m_connection);
                // Here rows come only from the second query, which keeps non-empty identifiers and
                // applies the suffix filter, case as SQLite's LIKE treats it.
                if (RetTable != null && RetTable.Rows.Count > 0)
                {
                    foreach (DataRow item in RetTable.Rows)
                    {
                        try
                        {
                            PackageInfo packageInfo = new PackageInfo();
                            packageInfo.Identifier = Common.GetValue<string>(item["identifier"], string.Empty);
                            packageInfo.VersionNumber = Common.GetValue<long>(item["VersionNumber"], 0);
                            packageInfo.PackagePath = Common.GetValue<string>(item["PackagePath"], string.Empty).ToLower();
                            // The first row seen for an identifier starts its entry. A later row
                            // replaces it only with a strictly higher VersionNumber. For example,
                            // versions 5 then 7 keep the row with 7, while 7 then 7 keep the first
                            // row.
                            if (!dicPackages.ContainsKey(packageInfo.Identifier ))
                            {
                                dicPackages[packageInfo.Identifier] = packageInfo;
                            }
                            else
                            {
                                var packageInfoExsit = dicPackages[packageInfo.Identifier];
                                if (packageInfo.VersionNumber > packageInfoExsit.VersionNumber)
                                {
                                    dicPackages[packageInfo.Identifier] = packageInfo;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.ToString());
                        }
                    }
                    RetTable.Clear();
                    RetTable = null;
                }

                // Paths are added only for identifiers noted in the first pass, and only if they
                // are non-empty and not already listed. Since both passes read the same table,
                // this skips nothing that the second query found.
                foreach (var info in dicPackages.Values)
                {
                    if (info == null) continue;
                    if (identifies .Contains (info.Identifier) 
                        && info.PackagePath.Length > 0 
                        && !paths.Contains(info.PackagePath))
                    {
                        paths.Add(info.PackagePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
            return paths;
        }

        /// <summary>
        /// Returns distinct non-empty identifiers, lowercased, from all favourites, with no
        /// package-type filter.
        /// </summary>
        public List<string> GetAllFavouriteIdentifier()
        {
            List<string> identifies = new List<string>();

            DataTable RetTable = SQLiteClass.ExecuteSQL(string.Format(@"Select [identifier] From [AD_Favorite] Where [identifier] <> '' "), m_connection);

            if (RetTable != null && RetTable.Rows.Count > 0)
            {
                foreach (DataRow item in RetTable.Rows)
                {
                    try
                    {
                        string identify = Common.GetValue<string>(item["identifier"], string.Empty).ToLower();
                        if (identify.Length > 0 && !identifies.Contains(identify))
                        {
                            identifies.Add(identify);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.ToString());
                    }
                }
            }

            return identifies;
        }

        /// <summary>
        /// 收藏
        /// </summary>
        /// <param name="pinfo"></param>
        /// <returns></returns>
        public bool Add2Favourite(PackageInfo pinfo)
        {
            List<PackageInfo> packages = new List<PackageInfo>();
            packages.Add(pinfo);
            return Add2Favourite(packages);
        }

        /// <summary>
        /// 收藏 更新、插入（）
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool Add2Favourite(List<PackageInfo> list)
        {
            // Identifier favourites are written first and path-only ones second, each in batches
            // of up to 100 statements per transaction on a private connection.
            bool bResult = true;

            IDbTransaction dbTrans = null;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(DBPath);
            List<KeyValuePair<string, string>> lstSqlPath_IdentifyI = new List<KeyValuePair<string, string>>();
            try
            {
                int nCount = 0;

                string errMsg = string.Empty;

                StringBuilder strBuilder = new StringBuilder(1024);

                // The table has no key, so REPLACE here only inserts a row. The DELETE that
                // follows removes any path-only row for the same path, so favouriting by
                // identifier takes the place of an earlier path-only favourite.
                string str = @"REPLACE INTO [AD_Favorite] 
                           ([identifier], [PackagePath])
                              VALUES
                           ('{0}','{1}');
                               DELETE From[AD_Favorite] Where([PackagePath] = '{1}' and [identifier] = '');";
                foreach (PackageInfo item in list)
                {
                    //普通路径则先放到其它列表中
                    if (item.Identifier.Length == 0)
                    {
                        // Items without an identifier are kept aside and stored later as rows
                        // whose identifier is empty, which GetAllFavouritePaths reads as path-only
                        // favourites.
                        lstSqlPath_IdentifyI.Add(new KeyValuePair<string, string>(item.Identifier, item.PackagePath));
                        continue;
                    }

                    nCount++;
                    strBuilder.Append(string.Format(str, SQLiteClass.ReplaceSqlStr(item.Identifier),SQLiteClass.ReplaceSqlStr(item.PackagePath)));
                    if (nCount == 100)
                    {
                        dbTrans = conn.BeginTransaction();

                        SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                        dbTrans.Commit();

                        nCount = 0;
                        strBuilder.Length = 0;
                    }
                }

                if (nCount > 0)
                {
                    dbTrans = conn.BeginTransaction();

                    SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                    dbTrans.Commit();
                }

                // The second pass sets the result again, so the returned flag reflects errMsg
                // after the last pass that ran.
                bResult = errMsg.Length == 0;


                if (lstSqlPath_IdentifyI.Count > 0)
                {
                    str = @"REPLACE INTO [AD_Favorite] 
                           ([identifier], [PackagePath])
                              VALUES
                           ('{0}','{1}');";
                    foreach (KeyValuePair<string, string> kv in lstSqlPath_IdentifyI)
                    {
                        nCount++;
                        strBuilder.Append(string.Format(str, SQLiteClass.ReplaceSqlStr( kv.Key), SQLiteClass.ReplaceSqlStr(kv.Value)));
                        if (nCount == 100)
                        {
                            dbTrans = conn.BeginTransaction();

                            SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                            dbTrans.Commit();

                            nCount = 0;
                            strBuilder.Length = 0;
                        }
                    }

                    if (nCount > 0)
                    {
                        dbTrans = conn.BeginTransaction();

                        SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                        dbTrans.Commit();
                    }

                    bResult = errMsg.Length == 0;

                }
            }
            catch
            { }

            if (dbTrans != null)
            {
                dbTrans.Dispose();
            }

            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            // Empties the list the caller passed in, so it cannot be reused after this call. The
            // single-item overload is not affected because it builds its own list.
            list.Clear();
            list = null;
            lstSqlPath_IdentifyI.Clear();
            lstSqlPath_IdentifyI = null;

            return bResult;
        }

        /// <summary>
        /// 取消收藏
        /// </summary>
        /// <param name="pinfo"></param>
        /// <returns></returns>
        public bool RemoveFromFavourite(PackageInfo pinfo)
        {
            List<PackageInfo> packages = new List<PackageInfo>();
            packages.Add(pinfo);
            return RemoveFromFavourite(packages);
        }

        /// <summary>
        /// 取消收藏
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool RemoveFromFavourite(List<PackageInfo> list)
        {
            // Removal mirrors Add2Favourite: first by identifier, then by path for items without
            // one, on a private connection in batches of 100 statements.
            bool bResult = true;

            IDbTransaction dbTrans = null;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(DBPath);
            List<string> lstPath = new List<string>();
            try
            {
                int nCount = 0;

                string errMsg = string.Empty;

                StringBuilder strBuilder = new StringBuilder(1024);

                // Deletes every row carrying the identifier, whatever its path or version, so all
                // favourited versions of that package are removed.
                string str = @"delete from [AD_Favorite] where [identifier] = '{0}';";
                foreach (PackageInfo item in list)
                {
                    if (item.Identifier.Length == 0)
                    {
                        // Items without an identifier are removed by exact PackagePath in the
                        // second pass. That pass deletes any row with the path, including rows
                        // that have an identifier.
                        lstPath.Add(item.PackagePath);
                        continue;
                    }

                    nCount++;
                    strBuilder.Append(string.Format(str, SQLiteClass.ReplaceSqlStr(item.Identifier)));
                    if (nCount == 100)
                    {
                        dbTrans = conn.BeginTransaction();

                        SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                        dbTrans.Commit();

                        nCount = 0;
                        strBuilder.Length = 0;
                    }
                }

                if (nCount > 0)
                {
                    dbTrans = conn.BeginTransaction();

                    SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                    dbTrans.Commit();
                }

                bResult = errMsg.Length == 0;

                if (lstPath.Count > 0)
                {
                    str = @"delete from [AD_Favorite] where [PackagePath] = '{0}';";
                    foreach (string item in lstPath)
                    {
                        nCount++;
                        strBuilder.Append(string.Format(str, SQLiteClass.ReplaceSqlStr(item)));
                        if (nCount == 100)
                        {
                            dbTrans = conn.BeginTransaction();

                            SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                            dbTrans.Commit();

                            nCount = 0;
                            strBuilder.Length = 0;
                        }
                    }

                    if (nCount > 0)
                    {
                        dbTrans = conn.BeginTransaction();

                        SQLiteClass.ExecuteNoneQuery(strBuilder.ToString(), conn, null, dbTrans, ref errMsg);

                        dbTrans.Commit();
                    }

                    bResult = errMsg.Length == 0;
                }

            }
            catch
            { }

            if (dbTrans != null)
            {
                dbTrans.Dispose();
            }

            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }

            // As in Add2Favourite, the caller's list is emptied before returning.
            list.Clear();
            list = null;
            lstPath.Clear();
            lstPath = null;

            return bResult;
        }

        /// <summary>
        /// Worker thread of the 2.0.2 cracked-state check. Update_CrakedInfo_2_0_2 reads it to
        /// avoid starting a second worker while the first is alive.
        /// </summary>
        private Thread thSoftWatch;


        public enum LanguageType
        {
            Zhcn,//简体中文
            Zhtw,//繁体中文  暂不支持 繁体中文
            Enus,//英文
            Japanese,//日文
        }
    }
}
