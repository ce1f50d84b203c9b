/*
 * Keeps a local SQLite file of software package records, a SKU-to-item-ID table and a key/value
 * info table that holds a schema version. One lazily created instance opens a long-lived
 * connection in Reload. If the file is missing it is created with all three tables first; then the
 * info table is ensured and the stored version is raised. Reads go through that shared connection
 * and turn rows into UpdatePackageInfo dictionaries keyed by lower-case path. The batch writers
 * (insert, update, delete, status change, SKU pairs) each open their own connection to the same
 * file, fill SqlClass templates with string.Format and run them in transactions of at most 100
 * statements. Soft-info insert and update then refresh the SKU table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using Mono.Data.Sqlite;
using quameVik.Device;
using System.IO;

namespace quameVik.CoreFoundation
{
    public class LocalSoftManageDB
    {
        /// <summary>
        /// Sentinel text. It becomes the {0} argument of the software-table creation SQL and the
        /// default read back for ExecutableName, UrlSchemes and StoreId when a column yields no
        /// value. The field is public and not readonly, so assigning it changes both the text of
        /// tables created afterwards and those defaults.
        /// </summary>
        public static string NOVALUE = "W0FQ2R4M3P7N1B3N";

        /// <summary>
        /// Set once in the constructor by joining Folder.DocumentFolder and "_SoftInfo.db"
        /// directly, so any path separator has to come from DocumentFolder itself. Every connection
        /// in this class, shared or per-call, opens this same file.
        /// </summary>
        private readonly string _localSoftFilePath;
        /// <summary>
        /// Shared connection used by the readers and the DBInfo helpers. It is null until Reload
        /// first reaches CreateConnectionFromFile, and each later Reload replaces it after closing
        /// the old one.
        /// </summary>
        private SqliteConnection _myConnection;
        /// <summary>
        /// Target schema version, 2.0. New files are stamped with it, and CheckOrUpdateDB raises an
        /// older stored version to it.
        /// </summary>
        private Version _version;
        private static readonly object _objLock = new object();
        /// <summary>
        /// The single instance handed out by GetInstance; nothing in this class resets it, Dispose
        /// included.
        /// </summary>
        private static LocalSoftManageDB _local_soft_manager_db = null;
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both passed the outer test from constructing
        /// twice. The first caller pays for construction, which includes creating or upgrading the
        /// database file.
        /// </summary>
        public static LocalSoftManageDB GetInstance()
        {
            if (_local_soft_manager_db == null)
            {
                lock (_objLock)
                {
                    if (_local_soft_manager_db == null)
                    {
                        _local_soft_manager_db = new LocalSoftManageDB();
                    }

                }
            }
            return _local_soft_manager_db;
        }
        /// <summary>
        /// Order matters: the path and target version must be set before Reload reads them, and the
        /// folder must exist before Reload can create the file inside it.
        /// </summary>
        private LocalSoftManageDB()
        {
            _localSoftFilePath = Folder.DocumentFolder + "_SoftInfo.db";
            _version = new Version("2.0");
            Folder.CheckFolder(Folder.DocumentFolder);
            // Reload's bool is discarded here, so a failed open still yields an instance, and its
            // later queries run against whatever _myConnection holds.
            Reload();
        }

        /// <summary>
        /// Closes only the shared connection and only if it is open, swallowing any exception. The
        /// per-call connections of the batch writers are already closed by those methods. The
        /// instance stays registered, so a later Reload can open a fresh connection.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_myConnection != null && _myConnection.State == System.Data.ConnectionState.Open)
                {
                    _myConnection.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true only when every step runs without throwing. CreateNewDB's own bool result
        /// is not consulted, so a creation step that merely reports an error string still lets
        /// Reload continue and report success.
        /// </summary>
        public bool Reload()
        {
            bool isSuceesd = false;

            try
            {
                // An existing file, possibly from an older schema, is not recreated;
                // CheckOrUpdateDB below brings it up to date instead.
                if (!File.Exists(_localSoftFilePath))
                {
                    CreateNewDB(_localSoftFilePath);
                }
                // Closing the previous connection first keeps repeated Reload calls from leaving
                // the old one open.
                if (_myConnection != null && _myConnection.State == System.Data.ConnectionState.Open)
                {
                    _myConnection.Close();
                }

                _myConnection = SQLiteClass.CreateConnectionFromFile(_localSoftFilePath);
                // Must run after _myConnection is assigned, because CheckVersionExist,
                // GetDBVersion and SetDBVersion all use the shared field rather than a passed
                // connection.
                CheckOrUpdateDB();

                isSuceesd = true;
            }
            catch
            {

            }
            return isSuceesd;
        }
        /// <summary>
        /// Two steps in order. If the CheckDBInfo query finds nothing, the CreateTblDBInfo
        /// statement is run on the shared connection. Then the stored version is compared with
        /// _version: a stored "1.5" parses to 1.5, which is below 2.0, so it is updated to "2.0". A
        /// stored "2.0" or higher is left alone, so this never lowers the version.
        /// </summary>
        private void CheckOrUpdateDB()
        {
            if (!CheckVersionExist())
            {
                AddNewInfoColumn(_myConnection);
            }

            // Version comparison is by component, not by text: 1.10 is greater than 1.9 here,
            // although "1.10" sorts before "1.9" as a string.
            if (GetDBVersion() < _version)
            {
                SetDBVersion(_version);
            }
        }
        /// <summary>
        /// Builds a fresh file on its own connection, because _myConnection does not exist yet when
        /// Reload calls this.
        /// </summary>
        private bool CreateNewDB(string filePath)
        {
            bool isSuceesd = true;

            SqliteConnection myConnection = SQLiteClass.CreateConnectionFromFile(filePath);
            // The three table creations are chained with &&, so after the first step that reports
            // failure the remaining ones are skipped. The version row is then written through the
            // connection-taking SetDBVersion, and its result does not affect the return value.
            try
            {
                //DBInfo表
                isSuceesd = isSuceesd && AddNewInfoColumn(myConnection);
                //建立软件信息表
                isSuceesd = isSuceesd && CreateSotfInfoTable(myConnection);
                //建立SKU和ItemID的表
                isSuceesd = isSuceesd && CreateSKUAndItemIDTable(myConnection);

                //软件信息表数据版本
                SetDBVersion(_version, myConnection);
            }
            catch
            {
                // Any exception, including one from the version insert, turns the result into
                // false.
                isSuceesd = false;
            }
            finally
            {
                // Closed in finally so the creation connection is released even when a step
                // throws.
                myConnection.Close();
            }
            return isSuceesd;
        }

        /// <summary>
        /// Runs the SqlClass.CreateTblDBInfo statement. Success means the out error string came
        /// back null or empty; an exception also gives false.
        /// </summary>
        private bool AddNewInfoColumn(SqliteConnection myConnection)
        {
            string strSQL = SqlClass.CreateTblDBInfo;
            try
            {
                string strErr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(strSQL, myConnection, null, null, out strErr);

                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Same pattern as AddNewInfoColumn for the software table.
        /// </summary>
        private bool CreateSotfInfoTable(SqliteConnection myConnection)
        {
            string strSQL = SqlClass.CreateTblSoftWare;
            try
            {
                // NOVALUE is substituted for {0} in the creation SQL. Any literal braces elsewhere
                // in that template would have to be doubled for string.Format to accept it.
                strSQL = string.Format(strSQL, NOVALUE);
                string strErr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(strSQL, myConnection, null, null, out strErr);

                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Same pattern for the SKU/item-ID table; its template is run as is, with no format
        /// arguments.
        /// </summary>
        private bool CreateSKUAndItemIDTable(SqliteConnection myConnection)
        {
            string strSQL = SqlClass.CreateTblSkuAndItemID;
            try
            {
                string strErr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(strSQL, myConnection, null, null, out strErr);

                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when the CheckDBInfo query returns data on the shared connection; the error text is
        /// discarded.
        /// </summary>
        private bool CheckVersionExist()
        {
            string strErr = string.Empty;

            return SQLiteClass.CheckExistData(SqlClass.CheckDBInfo, _myConnection, out strErr);
        }
        /// <summary>
        /// Missing or empty version text gives 0.0, which is below any real target, so
        /// CheckOrUpdateDB then writes the current version. Malformed text makes the Version
        /// constructor throw. CheckOrUpdateDB does not catch that, so the exception reaches Reload,
        /// which then returns false.
        /// </summary>
        private Version GetDBVersion()
        {
            Version version = new Version("0.0");
            string strVersion = Get_DBInfo(DBInfoKey.key_Version);
            if (strVersion.Length > 0)
            {
                version = new Version(strVersion);
            }
            return version;
        }
        /// <summary>
        /// The enum key is sent as its integer value. Only the first column of the first row is
        /// returned. No rows, a null table or any exception all give an empty string, which callers
        /// such as GetDBVersion treat as "not set".
        /// </summary>
        public string Get_DBInfo(DBInfoKey key)
        {
            string strValue = "";
            try
            {
                DataTable dt = SQLiteClass.ExecuteSQL(string.Format(SqlClass.GetValueFromDBInfo, Convert.ToInt32(key)), _myConnection);
                if (dt != null && dt.Rows.Count > 0)
                {
                    strValue = dt.Rows[0][0].ToString();
                }
            }
            catch { }
            return strValue;
        }

        /// <summary>
        /// Public form that always writes through the shared connection.
        /// </summary>
        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            return Insert_DBInfo(key, value, null);
        }
        /// <summary>
        /// 插入版本信息
        /// </summary>
        /// <param name="version"></param>
        /// <param name="connection">连接， 为null时不指定</param>
        /// <returns></returns>
        private bool SetDBVersion(Version version, SqliteConnection connection)
        {
            return Insert_DBInfo(DBInfoKey.key_Version, version.ToString(2), connection);
        }
        /// <summary>
        /// A null connection falls back to _myConnection; CreateNewDB is the caller that passes its
        /// own. The value goes through ToSqlValue, so null becomes an empty string. The key is
        /// placed first and the value second in AddToTblDBInfo.
        /// </summary>
        private bool Insert_DBInfo(DBInfoKey key, string value, SqliteConnection connection)
        {
            bool isOK = false;
            //数据库连接为空时， 使用默认连接
            if (connection == null)
            {
                connection = _myConnection;
            }

            try
            {
                string strErr = string.Empty;

                SQLiteClass.ExecuteNoneQuery(string.Format(SqlClass.AddToTblDBInfo, Convert.ToInt32(key), ToSqlValue(value))
                    , connection, null, null, out strErr);
                isOK = strErr.Length == 0;
            }
            catch
            {

            }
            return isOK;
        }

        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private bool SetDBVersion(Version version)
        {
            return Update_DBInfo(DBInfoKey.key_Version, version.ToString(2));
        }

        /// <summary>
        /// UPdateValueFromDBInfo takes the value as {0} and the key as {1}, the reverse of the
        /// insert template's order. Keep that in mind when editing either template.
        /// </summary>
        private bool Update_DBInfo(DBInfoKey key, string value)
        {
            bool isOK = false;
            try
            {
                string strErr = string.Empty;
                SQLiteClass.ExecuteNoneQuery(string.Format(SqlClass.UPdateValueFromDBInfo, ToSqlValue(value), Convert.ToInt32(key))
                    , _myConnection, null, null, out strErr);

                isOK = strErr.Length == 0;
            }
            catch
            {

            }

            return isOK;
        }

        /// <summary>
        /// 转化结果集到具体类型
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private Dictionary<string, UpdatePackageInfo> ConvertToPackageInfo(DataTable dt)
        {
            Dictionary<string, UpdatePackageInfo> dicSuppliedFilePath = new Dictionary<string, UpdatePackageInfo>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        UpdatePackageInfo info = new UpdatePackageInfo();
                        info.PackagePath = Common.GetValue<string>(dr[SqlClass.cf_Path], string.Empty);
                        info.FileSize = Common.GetValue<Int64>(dr[SqlClass.cf_Size], 0);
                        info.LastModifyDate = Common.GetValue<DateTime>(dr[SqlClass.cf_LastModifyDate], DateTime.MinValue);
                        info.PackageType = (PackageType)Common.GetValue<int>(dr[SqlClass.cf_PackageType], 0);
                        info.PinyinSort = Common.GetValue<string>(dr[SqlClass.cf_PinyinSort], string.Empty);
                        info.Name = Common.GetValue<string>(dr[SqlClass.cf_Name], string.Empty);
                        info.Version = Common.GetValue<string>(dr[SqlClass.cf_Version], string.Empty);
                        info.Identifier = Common.GetValue<string>(dr[SqlClass.cf_Identifier], string.Empty);
                        info.Description = Common.GetValue<string>(dr[SqlClass.cf_Description], string.Empty);
                        info.AppIconUrl = Common.GetValue<string>(dr[SqlClass.cf_AppIconUrl], string.Empty);
                        info.AppleId = Common.GetValue<string>(dr[SqlClass.cf_AppleId], string.Empty);
                        info.ArtistName = Common.GetValue<string>(dr[SqlClass.cf_ArtistName], string.Empty);
                        info.ArtistId = Common.GetValue<string>(dr[SqlClass.cf_ArtistId], string.Empty);
                        info.Genre = Common.GetValue<string>(dr[SqlClass.cf_Genre], string.Empty);
                        info.GenreId = Common.GetValue<string>(dr[SqlClass.cf_GenreId], string.Empty);
                        info.ItemId = Common.GetValue<string>(dr[SqlClass.cf_ItemId], string.Empty);
                        info.Price = Common.GetValue<string>(dr[SqlClass.cf_Price], string.Empty);
                        info.MinimumOSVersion = Common.GetValue<string>(dr[SqlClass.cf_MinOSVer], string.Empty);
                        // A missing device-family value defaults to -1, which
                        // Convert_UIDeviceFamily maps to UIDeviceFamily.Unknow, as it does any
                        // number other than 1, 2 or 3.
                        info.UIDeviceFamily = Convert_UIDeviceFamily(Common.GetValue<int>(dr[SqlClass.cf_UIDeviceFamily], -1));
                        info.PurchaseDate = Common.GetValue<DateTime>(dr[SqlClass.cf_PurchaseDate], DateTime.MinValue);
                        // The int is cast straight to the enum, and C# casts do not validate, so
                        // the default -1 becomes a CrakedInfo value even if no member is named for
                        // it.
                        info.CrackedInfo = (CrakedInfo)Common.GetValue<int>(dr[SqlClass.cf_Cracked], -1);
                        info.ExecutableName = Common.GetValue<string>(dr[SqlClass.cf_ExecutableName], NOVALUE);
                        // UrlSchemes is read from the column named by cf_CrackedTime, and
                        // VersionNumber two lines below from cf_AssetArtworkURL. Changing either
                        // SqlClass constant changes what these properties receive.
                        info.UrlSchemes = Common.GetValue<string>(dr[SqlClass.cf_CrackedTime], NOVALUE);
                        // A missing watch state defaults to the enum value 1, not 0.
                        info.SoftWatchState = (SoftWatchState)Common.GetValue<int>(dr[SqlClass.cf_SoftWatchState], 1);
                        info.VersionNumber = Common.GetValue<Int64>(dr[SqlClass.cf_AssetArtworkURL], 0);
                        info.StoreId = Common.GetValue<string>(dr[SqlClass.cf_StoreId], NOVALUE);
                        info.VersionId = Common.GetValue<int>(dr[SqlClass.cf_VersionId], -1);
                        info.TuiType = (tbTuiType)Common.GetValue<int>(dr[SqlClass.cf_TuiType], 0);
                        info.UIFileSharingEnabled = Common.GetValue<bool>(dr[SqlClass.cf_UIFileSharingEnabled], false);
                        info.CosignedName = Common.GetValue<string>(dr[SqlClass.cf_CosignedName], string.Empty);
                        info.wIconUrl = Common.GetValue<string>(dr[SqlClass.cf_wIconURL], string.Empty);
                        // Lower-casing the key makes lookups case-insensitive for callers that
                        // lower-case their own path too, as Get_UserRemoveSoft_FilePaths does.
                        if (!dicSuppliedFilePath.ContainsKey(info.PackagePath.ToLower()))
                            dicSuppliedFilePath.Add(info.PackagePath.ToLower(), info);

                        // The object is already in the dictionary, but the check edits that same
                        // reference, so the cleared AppleId is what callers see. Any value without
                        // an "@" becomes empty.
                        if (!info.AppleId.Contains("@"))
                            info.AppleId = string.Empty;
                    }
                    catch (Exception exc)
                    {
                        System.Diagnostics.Debug.WriteLine(exc.ToString());
                    }
                }
            }
            return dicSuppliedFilePath;
        }

        /// <summary>
        /// 全部的根据文件夹路径查询
        /// </summary>
        /// <param name="strSettingFolder"></param>
        public Dictionary<string, UpdatePackageInfo> Get_AllSoft_info(string strSettingFolder)
        {
            Dictionary<string, UpdatePackageInfo> dicResult = new Dictionary<string, UpdatePackageInfo>();

            string strSqlOriginal = SqlClass.AllSoftWareList;
            //拼接查询条件
            string strFolderSP = string.Empty;
            // A null folder throws a NullReferenceException on Length, which this method does not
            // catch. An empty folder is passed on as an empty value.
            if (strSettingFolder.Length <= 0)
            {
                strSettingFolder = string.Empty;
            }

            strFolderSP = string.Format(SqlClass.WhereCommonSoftWatchState, ToSqlValue(strSettingFolder));
            DataTable dt = SQLiteClass.ExecuteSQL(string.Format(strSqlOriginal, strFolderSP), _myConnection);

            return ConvertToPackageInfo(dt);
        }

        /// <summary>
        /// 根据状态取得记录
        /// </summary>
        /// <param name="state"></param>
        /// <param name="isNew"></param>
        /// <returns></returns>
        public Dictionary<string, UpdatePackageInfo> Get_AllSoft_info(SoftWatchState state, bool isNew)
        {
            //结果集
            Dictionary<string, UpdatePackageInfo> dicResult = new Dictionary<string, UpdatePackageInfo>();

            //查询语句
            string strSqlOriginal = SqlClass.AllSoftWareList;
            if (isNew)
            {
                strSqlOriginal = string.Format(strSqlOriginal, Common.GetTuiAppSKU(true));
            }
            else
            {
                strSqlOriginal = string.Format(strSqlOriginal, Common.GetTuiAppSKU(false));
            }

            //条件
            strSqlOriginal += "where ";
            // Each flag is tested on its own, so a combined state selects several values. For
            // example, FolderWatch | UserAdd yields "where <state> = <FolderWatch> or <state> =
            // <UserAdd> or ", before the trailing connector is trimmed.
            if ((state & SoftWatchState.FileNotExist) == SoftWatchState.FileNotExist)
            {
                strSqlOriginal += string.Format("{0} = {1} or ", SqlClass.cf_SoftWatchState, Convert.ToInt32(SoftWatchState.FileNotExist));
            }
            if ((state & SoftWatchState.FolderWatch) == SoftWatchState.FolderWatch)
            {
                strSqlOriginal += string.Format("{0} = {1} or ", SqlClass.cf_SoftWatchState, Convert.ToInt32(SoftWatchState.FolderWatch));
            }
            if ((state & SoftWatchState.UserAdd) == SoftWatchState.UserAdd)
            {
                strSqlOriginal += string.Format("{0} = {1} or ", SqlClass.cf_SoftWatchState, Convert.ToInt32(SoftWatchState.UserAdd));
            }
            if ((state & SoftWatchState.UserRemove) == SoftWatchState.UserRemove)
            {
                strSqlOriginal += string.Format("{0} = {1} or ", SqlClass.cf_SoftWatchState, Convert.ToInt32(SoftWatchState.UserRemove));
            }
            // TrimEnd removes any trailing run of the characters ' ', 'o' and 'r', not the literal
            // " or ". This stops correctly because every clause ends in a digit: "... = 4 or "
            // becomes "... = 4", and a single space is then re-added.
            strSqlOriginal = strSqlOriginal.TrimEnd(" or ".ToCharArray()) + " ";

            DataTable dt = SQLiteClass.ExecuteSQL(strSqlOriginal, _myConnection);

            return ConvertToPackageInfo(dt);
        }

        /// <summary>
        /// 返回用户删除的应用文件路径
        /// </summary>
        /// <param name="isNew"></param>
        /// <returns></returns>
        public List<string> Get_UserRemoveSoft_FilePaths(bool isNew)
        {
            List<string> lstPaths = new List<string>();

            // The state goes into ASoftPath_withType as an integer, and the Where_SoftType_OP
            // fragment is then appended as plain text after it.
            string strSQL = string.Format(SqlClass.ASoftPath_withType, Convert.ToInt32(SoftWatchState.UserRemove));
            if (isNew)
                strSQL += string.Format(SqlClass.Where_SoftType_OP, Common.GetTuiAppSKU(true));
            else
                strSQL += string.Format(SqlClass.Where_SoftType_OP, Common.GetTuiAppSKU(false));

            DataTable dt = SQLiteClass.ExecuteSQL(strSQL, _myConnection);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        string lowerFilePath = Common.GetValue<string>(dr[SqlClass.cf_Path], string.Empty).ToLower();
                        // List.Contains makes de-duplication a linear scan per row. Because paths
                        // are lower-cased first, paths differing only in case count as one.
                        if (lowerFilePath.Length > 0 && !lstPaths.Contains(lowerFilePath))
                            lstPaths.Add(lowerFilePath);
                    }
                    catch (Exception exc)
                    {
                        System.Diagnostics.Debug.WriteLine(exc.ToString());
                    }
                }
            }
            return lstPaths;

        }

        /// <summary>
        /// 查询全部 SKUandItemID 的信息
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> Get_AllSKUAndItemID_info()
        {
            Dictionary<string, string> dicResult = new Dictionary<string, string>();
            DataTable dt = SQLiteClass.ExecuteSQL(SqlClass.AllSkuAndItemIDList, _myConnection);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        string strSKU = Common.GetValue<string>(dr[SqlClass.cf_Identifier], string.Empty);
                        string strItemID = Common.GetValue<string>(dr[SqlClass.cf_ItemId], string.Empty);
                        if (strSKU.Length > 0 && strItemID.Length > 0)
                            dicResult[strSKU] = strItemID;
                    }
                    catch (Exception exc)
                    {
                        System.Diagnostics.Debug.WriteLine(exc.ToString());
                    }
                }
            }
            return dicResult;
        }

        /// <summary>
        /// UIDeviceFamily 枚举转数字
        /// </summary>
        /// <param name="uiDeviceFamily"></param>
        /// <returns></returns>
        private Int32 ConvertToInt32_UIDeviceFamily(UIDeviceFamily uiDeviceFamily)
        {
            Int32 result = 0;
            switch (uiDeviceFamily)
            {
                case UIDeviceFamily.iPhone:
                    result = 1;
                    break;
                case UIDeviceFamily.iPad:
                    result = 2;
                    break;
                case UIDeviceFamily.iPhoneAndiPad:
                    result = 3;
                    break;
            }
            return result;
        }
        /// <summary>
        /// 数字转 UIDeviceFamily 枚举
        /// </summary>
        /// <param name="itmp"></param>
        /// <returns></returns>
        private UIDeviceFamily Convert_UIDeviceFamily(int itmp)
        {
            UIDeviceFamily result = UIDeviceFamily.Unknow;
            switch (itmp)
            {
                case 1:
                    result = UIDeviceFamily.iPhone;
                    break;
                case 2:
                    result = UIDeviceFamily.iPad;
                    break;
                case 3:
                    result = UIDeviceFamily.iPhoneAndiPad;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Wraps a single record in a list so that it follows the same batched path, including the
        /// SKU refresh.
        /// </summary>
        public bool Insert_soft_info(UpdatePackageInfo info)
        {
            List<UpdatePackageInfo> list = new List<UpdatePackageInfo>();
            list.Add(info);
            return Insert_soft_info(list);
        }
        /// <summary>
        /// 插入多个应用
        /// </summary>
        /// <param name="listPackageInfo"></param>
        /// <returns></returns>
        public bool Insert_soft_info(List<UpdatePackageInfo> listPackageInfo)
        {
            bool isSuceesd = true;


            IDbTransaction transaction = null;
            SqliteConnection cnn = SQLiteClass.CreateConnectionFromFile(_localSoftFilePath);

            try
            {
                int i = 0;

                string strErr = string.Empty;
                StringBuilder sbSql = new StringBuilder(1024);

                string strSource = SqlClass.AddToTblSoftWare;


                foreach (UpdatePackageInfo info in listPackageInfo)
                {
                    // Mutates the caller's object: a zero VersionNumber is filled from the Version
                    // text via VersionFormation.FormatVersion before it is written.
                    if (info.VersionNumber == 0)
                        info.VersionNumber = VersionFormation.FormatVersion(info.Version);
                    i++;
                    // Dates are written with the "G" format of the current culture, so the stored
                    // text depends on that culture. The bool UIFileSharingEnabled is written as 1
                    // or 0 through Convert.ToInt32.
                    sbSql.Append(string.Format(strSource,
                        SQLiteClass.ReplaceSqlStr(info.PackagePath),
                        info.FileSize,
                        SQLiteClass.ReplaceSqlStr(info.LastModifyDate.ToString("G")),
                        SQLiteClass.ReplaceSqlStr(info.Name),
                        SQLiteClass.ReplaceSqlStr(info.Version),
                        SQLiteClass.ReplaceSqlStr(info.Identifier),
                        SQLiteClass.ReplaceSqlStr(info.Description),
                        SQLiteClass.ReplaceSqlStr(info.AppIconUrl),
                        SQLiteClass.ReplaceSqlStr(info.AppleId),
                        SQLiteClass.ReplaceSqlStr(info.ArtistName),
                        SQLiteClass.ReplaceSqlStr(info.ArtistId),
                        SQLiteClass.ReplaceSqlStr(info.Genre),
                        SQLiteClass.ReplaceSqlStr(info.GenreId),
                        SQLiteClass.ReplaceSqlStr(info.ItemId),
                        SQLiteClass.ReplaceSqlStr(info.Price),
                        SQLiteClass.ReplaceSqlStr(info.MinimumOSVersion),
                        ConvertToInt32_UIDeviceFamily(info.UIDeviceFamily),
                        Convert.ToInt32(info.PackageType),
                        SQLiteClass.ReplaceSqlStr(info.PurchaseDate.ToString("G")),
                        SQLiteClass.ReplaceSqlStr(info.PinyinSort),
                        Convert.ToInt32(info.CrackedInfo),
                        SQLiteClass.ReplaceSqlStr(info.ExecutableName),
                        SQLiteClass.ReplaceSqlStr(info.UrlSchemes),
                        Convert.ToInt32(info.SoftWatchState),
                        info.VersionNumber,
                        SQLiteClass.ReplaceSqlStr(info.StoreId),
                        SQLiteClass.ReplaceSqlStr(info.VersionId.ToString()),
                        Convert.ToInt32(info.TuiType),
                        Convert.ToInt32(info.UIFileSharingEnabled),
                        SQLiteClass.ReplaceSqlStr(info.CosignedName),
                        SQLiteClass.ReplaceSqlStr(info.wIconUrl)
                        ));
                    // Flushes exactly at 100. The counter and builder are then reset, so the next
                    // batch starts empty.
                    if (i == 100)
                    {

                        transaction = cnn.BeginTransaction();
                        SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), cnn, null, transaction, out strErr);
                        if (strErr.Length == 0) transaction.Commit();

                        if (strErr.Length > 0)
                        {
                            // The error text is cleared after logging so the next batch's check
                            // starts fresh.
                            transaction.Rollback();
                            Common.LogException(string.Format("SQL : {0}", strErr) + "\n" + sbSql.ToString());
                            strErr = string.Empty;
                        }
                        i = 0;
                        sbSql.Length = 0;
                    }
                }

                // Runs the remainder left after the last full batch; when the count is an exact
                // multiple of 100, nothing is left and this is skipped.
                if (i > 0)
                {
                    transaction = cnn.BeginTransaction();
                    SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), cnn, null, transaction, out strErr);
                    if (strErr.Length == 0) transaction.Commit();

                    if (strErr.Length > 0)
                    {
                        transaction.Rollback();
                        Common.LogException(string.Format("SQL : {0}", strErr) + "\n" + sbSql.ToString());
                        strErr = string.Empty;
                    }
                }
                isSuceesd = strErr.Length == 0;
            }
            catch { }

            // Only the transaction of the last executed batch is still referenced here for
            // disposal.
            if (transaction != null)
                transaction.Dispose();
            if (cnn != null && cnn.State == System.Data.ConnectionState.Open)
            {
                cnn.Close();
                cnn.Dispose();
                cnn = null;
            }

            // Runs after the soft-info connection is closed, opening its own connection, and its
            // result does not change this method's return value. Records with an empty Identifier
            // are skipped there.
            Insert_SKU_ITEM(listPackageInfo, true);

            return isSuceesd;
        }

        /// <summary>
        /// Single-record form of the batched update.
        /// </summary>
        public bool Update_soft_info(UpdatePackageInfo info)
        {
            List<UpdatePackageInfo> list = new List<UpdatePackageInfo>();
            list.Add(info);
            return Update_soft_info(list);
        }
        /// <summary>
        /// 更新多个应用
        /// </summary>
        /// <param name="listPackageInfo"></param>
        /// <returns></returns>
        public bool Update_soft_info(List<UpdatePackageInfo> listPackageInfo)
        {
            bool isSuceesd = true;


            IDbTransaction transaction = null;
            SqliteConnection cnn = SQLiteClass.CreateConnectionFromFile(_localSoftFilePath);

            try
            {
                int i = 0;

                string strErr = string.Empty;
                StringBuilder sbSql = new StringBuilder(1024);

                string strSource = SqlClass.UpdateTblSoftWare;


                foreach (UpdatePackageInfo info in listPackageInfo)
                {
                    // As in insert, a zero VersionNumber is filled from Version on the caller's
                    // object before formatting.
                    if (info.VersionNumber == 0)
                        info.VersionNumber = VersionFormation.FormatVersion(info.Version);

                    i++;
                    sbSql.Append(string.Format(strSource,
                        SQLiteClass.ReplaceSqlStr(info.PackagePath),
                        info.FileSize,
                        SQLiteClass.ReplaceSqlStr(info.LastModifyDate.ToString("G")),
                        SQLiteClass.ReplaceSqlStr(info.Name),
                        SQLiteClass.ReplaceSqlStr(info.Version),
                        SQLiteClass.ReplaceSqlStr(info.Identifier),
                        SQLiteClass.ReplaceSqlStr(info.Description),
                        SQLiteClass.ReplaceSqlStr(info.AppIconUrl),
                        SQLiteClass.ReplaceSqlStr(info.AppleId),
                        SQLiteClass.ReplaceSqlStr(info.ArtistName),
                        SQLiteClass.ReplaceSqlStr(info.ArtistId),
                        SQLiteClass.ReplaceSqlStr(info.Genre),
                        SQLiteClass.ReplaceSqlStr(info.GenreId),
                        SQLiteClass.ReplaceSqlStr(info.ItemId),
                        SQLiteClass.ReplaceSqlStr(info.Price),
                        SQLiteClass.ReplaceSqlStr(info.MinimumOSVersion),
                        ConvertToInt32_UIDeviceFamily(info.UIDeviceFamily),
                        Convert.ToInt32(info.PackageType),
                        SQLiteClass.ReplaceSqlStr(info.PurchaseDate.ToString("G")),
                        SQLiteClass.ReplaceSqlStr(info.PinyinSort),
                        Convert.ToInt32(info.CrackedInfo),
                        SQLiteClass.ReplaceSqlStr(info.ExecutableName),
                        SQLiteClass.ReplaceSqlStr(info.UrlSchemes),
                        Convert.ToInt32(info.SoftWatchState),
                        info.VersionNumber,
                        SQLiteClass.ReplaceSqlStr(info.StoreId),
                        SQLiteClass.ReplaceSqlStr(info.VersionId.ToString()),
                        Convert.ToInt32(info.TuiType),
                        Convert.ToInt32(info.UIFileSharingEnabled),
                        SQLiteClass.ReplaceSqlStr(info.CosignedName),
                        SQLiteClass.ReplaceSqlStr(info.wIconUrl)
                        ));

                    if (i == 100)
                    {
                        transaction = cnn.BeginTransaction();
                        SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), cnn, null, transaction, out strErr);

                        if (strErr.Length == 0) transaction.Commit();

                        if (strErr.Length > 0)
                        {
                            transaction.Rollback();
                            Common.LogException(string.Format("SQL : {0}", strErr) + "\n" + sbSql.ToString());
                        }
                        i = 0;
                        sbSql.Length = 0;
                    }
                }

                if (i > 0)
                {
                    transaction = cnn.BeginTransaction();
                    SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), cnn, null, transaction, out strErr);
                    if (strErr.Length == 0) transaction.Commit();

                    if (strErr.Length > 0)
                    {
                        transaction.Rollback();
                        Common.LogException(string.Format("SQL : {0}", strErr) + "\n" + sbSql.ToString());
                    }
                }
                isSuceesd = strErr.Length == 0;
            }
            catch { }

            if (transaction != null)
                transaction.Dispose();

            if (cnn != null && cnn.State == System.Data.ConnectionState.Open)
            {
                cnn.Close();
                cnn.Dispose();
                cnn = null;
            }

            // As with insert, the SKU table is refreshed from the same records after the
            // connection is closed, whatever the update returned.
            Insert_SKU_ITEM(listPackageInfo, true);

            return isSuceesd;
        }

        /// <summary>
        /// Deletes only records whose file currently exists on disk. Duplicate paths are dropped
        /// with an exact, case-sensitive comparison, unlike the lower-cased keys used by the
        /// readers. An empty or all-missing list runs no SQL and returns true.
        /// </summary>
        public bool Delete_soft_info(List<UpdatePackageInfo> listPackageInfo)
        {
            List<string> lstPackagePath = new List<string>();
            foreach (UpdatePackageInfo info in listPackageInfo)
            {
                if (lstPackagePath.Contains(info.PackagePath) == false)
                {
                    // A path whose file is gone is never added, so its row stays in the table.
                    if (File.Exists(info.PackagePath))
                        lstPackagePath.Add(info.PackagePath);
                }
            }

            bool isSuceesd = false;
            IDbTransaction transaction = null;
            SqliteConnection cnn = SQLiteClass.CreateConnectionFromFile(_localSoftFilePath);
            try
            {
                string strErr = string.Empty;
                string strSQLTemplate = SqlClass.DeleteFomTblSoftWareWithPath_OP;
                StringBuilder sbSql = new StringBuilder();
                int i = 0;

                foreach (string filePath in lstPackagePath)
                {
                    i++;
                    // Each path is passed through SqlClass.ReplaceSqlStr, not the SQLiteClass
                    // method used by the insert and update writers.
                    sbSql.Append(string.Format(strSQLTemplate, SqlClass.ReplaceSqlStr(filePath)));

                    if (i == 100)
                    {
                        transaction = cnn.BeginTransaction();
                        SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), cnn, null, transaction, out strErr);
                        if (strErr.Length == 0) transaction.Commit();
                        if (strErr.Length > 0)
                        {
                            transaction.Rollback();
                            Common.LogException(string.Format("SQL : {0}\n{1}", strErr, sbSql.ToString()));
                        }
                        i = 0;
                        sbSql.Length = 0;
                    }
                }

                if (i > 0)
                {
                    transaction = cnn.BeginTransaction();
                    SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), cnn, null, transaction, out strErr);
                    if (strErr.Length == 0) transaction.Commit();
                    if (strErr.Length > 0)
                    {
                        transaction.Rollback();
                        Common.LogException(string.Format("SQL : {0}\n{1}", strErr, sbSql.ToString()));
                    }
                }
                // As in Update_soft_info, only the error text of the last executed batch decides
                // the result.
                isSuceesd = strErr.Length == 0;
            }
            catch (Exception exc)
            {
                // Logs the exception and every path under the label "Update_SoftInfo_Status deep",
                // the same label used by the status update, so log entries from the two methods
                // read alike.
                Common.LogException(exc.ToString() + "\n" + string.Join("\n", lstPackagePath.ToArray()), "Update_SoftInfo_Status deep");
            }
            if (transaction != null)
                transaction.Dispose();

            if (cnn != null && cnn.State == System.Data.ConnectionState.Open)
            {
                cnn.Close();
                cnn.Dispose();
                cnn = null;
            }

            return isSuceesd;
        }

        /// <summary>
        /// 插入 SKU 与 ItemID
        /// </summary>
        /// <param name="lstPackageInfo"></param>
        /// <param name="isTransaction"></param>
        /// <returns></returns>
        private bool Insert_SKU_ITEM(List<UpdatePackageInfo> lstPackageInfo, bool isTransaction)
        {
            return Insert_SKU_ITEM(lstPackageInfo);
        }

        /// <summary>
        /// Single-identifier form of the batched delete.
        /// </summary>
        public bool Delete_SKU_ITEM(string sku)
        {
            List<string> list = new List<string>();
            list.Add(sku);
            return Delete_SKU_ITEM(list);
        }

        /// <summary>
        /// 通过 app identifier 删除  SKU与ItemID  键值对
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool Delete_SKU_ITEM(List<string> list)
        {
            bool isSuceesd = true;
            IDbTransaction transaction = null;
            SqliteConnection cnn = SQLiteClass.CreateConnectionFromFile(_localSoftFilePath);

            try
            {
                int i = 0;

                string strErr = string.Empty;
                StringBuilder sbSql = new StringBuilder(1024);

                string strSource = SqlClass.DeleteFromTblSKU_ITEMID;

                foreach (string sku in list)
                {
                    i++;
                    sbSql.Append(string.Format(strSource, SQLiteClass.ReplaceSqlStr(sku)));

                    if (i == 100)
                    {

                        transaction = cnn.BeginTransaction();
                        SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), cnn, null, transaction, out strErr);
                        transaction.Commit();

                        i = 0;
                        sbSql.Length = 0;
                    }
                }

                if (i > 0)
                {
                    transaction = cnn.BeginTransaction();
                    SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), cnn, null, transaction, out strErr);
                    transaction.Commit();
                }
                // An exception skips this line, leaving the initial true as the result.
                isSuceesd = strErr.Length == 0;

            }
            catch { }


            if (transaction != null)
                transaction.Dispose();

            if (cnn != null && cnn.State == System.Data.ConnectionState.Open)
            {
                cnn.Close();
                cnn.Dispose();
                cnn = null;
            }
            return isSuceesd;
        }

        /// <summary>
        /// Single-path form of the batched status change.
        /// </summary>
        public bool Update_SoftInfo_Status(SoftWatchState state, string filePath)
        {
            List<string> lstPaths = new List<string>();
            lstPaths.Add(filePath);
            return Update_SoftInfo_Status(state, lstPaths);
        }
        /// <summary>
        /// 批量更新文件状态
        /// </summary>
        /// <param name="state"></param>
        /// <param name="lstPaths"></param>
        /// <returns></returns>
        public bool Update_SoftInfo_Status(SoftWatchState state, List<string> lstPaths)
        {
            bool isSuceesd = false;

            IDbTransaction transaction = null;
            SqliteConnection cnn = SQLiteClass.CreateConnectionFromFile(_localSoftFilePath);

            try
            {
                int i = 0;
                string strErr = string.Empty;
                string strSQLTemplate = SqlClass.Update_SoftWatchState_FromTblSoftWare;
                StringBuilder sbSql = new StringBuilder();

                foreach (string filePath in lstPaths)
                {
                    i++;
                    // The template receives the state as an integer first and the path second.
                    sbSql.Append(string.Format(strSQLTemplate, Convert.ToInt32(state), SqlClass.ReplaceSqlStr(filePath)));

                    if (i == 100)
                    {
                        transaction = cnn.BeginTransaction();
                        SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), cnn, null, transaction, out strErr);
                        if (strErr.Length == 0) transaction.Commit();
                        if (strErr.Length > 0)
                        {
                            transaction.Rollback();
                            Common.LogException(string.Format("SQL : {0}\n{1}", strErr, sbSql.ToString()));
                        }
                        i = 0;
                        sbSql.Length = 0;
                    }
                }

                if (i > 0)
                {
                    transaction = cnn.BeginTransaction();
                    SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), cnn, null, transaction, out strErr);
                    if (strErr.Length == 0) transaction.Commit();
                    if (strErr.Length > 0)
                    {
                        transaction.Rollback();
                        Common.LogException(string.Format("SQL : {0}\n{1}", strErr, sbSql.ToString()));
                    }
                }

                isSuceesd = strErr.Length == 0;
            }
            catch (Exception exc)
            {
                Common.LogException(exc.ToString() + "\n" + string.Join("\n", lstPaths.ToArray()), "Update_SoftInfo_Status deep");
            }
            if (transaction != null)
                transaction.Dispose();

            if (cnn != null && cnn.State == System.Data.ConnectionState.Open)
            {
                cnn.Close();
                cnn.Dispose();
                cnn = null;
            }

            return isSuceesd;
        }

        /// <summary>
        /// 判断Tui存在（隔离）
        /// </summary>
        /// <returns></returns>
        public bool CheckTuiExist()
        {
            bool isExists = false;

            try
            {
                Dictionary<string, UpdatePackageInfo> dicSuppliedFilePath = new Dictionary<string, UpdatePackageInfo>();
                DataTable dt = SQLiteClass.ExecuteSQL(string.Format(SqlClass.CheckTuiExist, Common.GetTuiAppSKU(true), Common.GetTuiAppSKU(false)), _myConnection);
                if (dt != null && dt.Rows.Count == 2)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Returns at the first missing file, before isExists is set.
                        if (!File.Exists(Common.GetValue<string>(dr[SqlClass.cf_Path], string.Empty)))
                            return isExists;
                    }
                    isExists = true;
                }
            }
            catch { }

            return isExists;
        }
        /// <summary>
        /// Public counterpart of Get_AllSKUAndItemID_info. Here a single try surrounds the whole
        /// loop, so a bad row ends reading but keeps the pairs gathered so far.
        /// </summary>
        public Dictionary<string, string> Get_SKU_ITEM()
        {
            Dictionary<string, string> dicResult = new Dictionary<string, string>();

            try
            {
                DataTable dt = SQLiteClass.ExecuteSQL(SqlClass.AllSkuAndItemIDList, _myConnection);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string strSKU = Common.GetValue<string>(dr[SqlClass.cf_Identifier], string.Empty);
                        string strItemID = Common.GetValue<string>(dr[SqlClass.cf_ItemId], string.Empty);
                        if (strSKU.Length > 0 && strItemID.Length > 0)
                            dicResult[strSKU] = strItemID;
                    }
                }
            }
            catch { }

            return dicResult;
        }


        /// <summary>
        /// Null when no row matches. Otherwise one object is overwritten row by row, and the loop
        /// stops at the first row whose identifier, item ID, genre ID and genre are all non-empty.
        /// If no row is complete, the last row's values remain.
        /// </summary>
        public UpdatePackageInfo Get_SKU_ITEM(string strIdentify)
        {
            UpdatePackageInfo info = null;

            try
            {
                // ToSqlValue turns a null identifier into an empty string before it is formatted
                // into the search.
                DataTable dt = SQLiteClass.ExecuteSQL(string.Format(SqlClass.SearchFromTblSKU_ITEMID, ToSqlValue(strIdentify)), _myConnection);
                if (dt != null && dt.Rows.Count > 0)
                {
                    info = new UpdatePackageInfo();
                    foreach (DataRow dr in dt.Rows)
                    {
                        info.Identifier = Common.GetValue<string>(dr[SqlClass.cf_Identifier], string.Empty);
                        info.ItemId = Common.GetValue<string>(dr[SqlClass.cf_ItemId], string.Empty);
                        info.GenreId = Common.GetValue<string>(dr[SqlClass.cf_GenreId], string.Empty);
                        info.Genre = Common.GetValue<string>(dr[SqlClass.cf_Genre], string.Empty);
                        if (!string.IsNullOrEmpty(info.Identifier) && !string.IsNullOrEmpty(info.ItemId) && !string.IsNullOrEmpty(info.GenreId) && !string.IsNullOrEmpty(info.Genre))
                            break;
                    }
                }
            }
            catch { }

            return info;
        }

        /// <summary>
        /// 插入SKU、ItemID键值对
        /// </summary>
        /// <param name="sku"></param>
        /// <param name="itemID"></param>
        public bool Insert_SKU_ITEM(string sku, string itemID, string strGenreId, string strGenre)
        {
            List<UpdatePackageInfo> list = new List<UpdatePackageInfo>();
            UpdatePackageInfo info = new UpdatePackageInfo();
            info.Identifier = sku;
            info.ItemId = itemID;
            info.GenreId = strGenreId;
            info.Genre = strGenre;
            list.Add(info);
            return Insert_SKU_ITEM(list);
        }

        /// <summary>
        /// Writes identifier, item ID, genre ID and genre through the AddOrUpdateFromTblSKU_ITEMID
        /// template, in 100-statement transactions on a connection of its own. Insert_soft_info and
        /// Update_soft_info call this after they finish.
        /// </summary>
        public bool Insert_SKU_ITEM(List<UpdatePackageInfo> lstInfo)
        {
            bool isSuceesd = true;

            IDbTransaction transaction = null;
            SqliteConnection cnn = SQLiteClass.CreateConnectionFromFile(_localSoftFilePath);

            try
            {
                int i = 0;

                string strErr = string.Empty;
                StringBuilder sbSql = new StringBuilder(1024);
                string strSQLTemplate = SqlClass.AddOrUpdateFromTblSKU_ITEMID;
                foreach (UpdatePackageInfo info in lstInfo)
                {
                    // Null records and records without an Identifier are skipped without counting
                    // toward the 100. A list with none left runs no SQL and returns true.
                    if (info == null || string.IsNullOrEmpty(info.Identifier))
                        continue;
                    i++;
                    sbSql.Append(string.Format(strSQLTemplate, ToSqlValue(info.Identifier), ToSqlValue(info.ItemId), ToSqlValue(info.GenreId), ToSqlValue(info.Genre)));
                    if (i == 100)
                    {
                        transaction = cnn.BeginTransaction();
                        SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), cnn, null, transaction, out strErr);

                        // Committed whatever error text came back; only the last batch's text
                        // reaches the result.
                        transaction.Commit();

                        i = 0;
                        sbSql.Length = 0;
                    }
                }
                if (i > 0)
                {
                    transaction = cnn.BeginTransaction();
                    SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), cnn, null, transaction, out strErr);
                    transaction.Commit();
                }

                isSuceesd = strErr.Length == 0;
            }
            catch { }

            if (transaction != null)
                transaction.Dispose();

            if (cnn != null && cnn.State == System.Data.ConnectionState.Open)
            {
                cnn.Close();
                cnn.Dispose();
                cnn = null;
            }

            return isSuceesd;
        }

        /// <summary>
        /// Maps null to an empty string and otherwise defers to SQLiteClass.ReplaceSqlStr. The
        /// soft-info writers call ReplaceSqlStr directly, so they do not get this null handling.
        /// </summary>
        private static string ToSqlValue(string value)
        {
            if (value == null)
                return string.Empty;
            return SQLiteClass.ReplaceSqlStr(value);
        }
    }
}
