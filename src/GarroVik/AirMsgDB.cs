/*
 * Keeps one SQLite message database, reached through the lazily created ShareInstance. The
 * constructor picks the database file, moving an older file from the documents folder into the DB
 * folder when one is there. It then calls Reload, which opens the shared connection and makes sure
 * DBInfo exists with a version value. InsertMsg writes through its own short-lived connection,
 * while reads, deletes and clears use mConn. Content and Tag are DES-encrypted on insert and
 * decrypted in InitMsgFromDataRow, and dates are stored as whole seconds since DateTime.MinValue.
 * Most methods swallow exceptions and report failure as false or an empty value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace GarroVik
{
	public class AirMsgDB : IDisposable
	{
		private static AirMsgDB instance = null;
		private static readonly object locker = new object();
		/// <summary>
		/// The outer null test skips the lock once the instance exists. The inner test stops a
		/// second thread that also passed the outer test from building another instance.
		/// </summary>
		public static AirMsgDB ShareInstance {
			get {
				if (instance == null) {
					lock (locker) {
						if (instance == null) {
							instance = new AirMsgDB ();
						}
					}
				}
				return instance;
			}
		}

		string mDbFile = Path.Combine (Folder.DocumentFolder, "AirMsg999.db");
		Mono.Data.Sqlite.SqliteConnection mConn;
		Version mDbVersion;
		/// <summary>
		/// Key
		/// </summary>
		readonly string mDesKey = Common.DB_DES_KEY;

		/// <summary>
		/// If the old file exists and the move fails, the old path is kept only when nothing exists
		/// at the new path. File.Move throws when the destination already exists, so in that case
		/// the new file is used and the old one stays in place.
		/// </summary>
		AirMsgDB ()
		{
			string oldPath = Path.Combine (Folder.DocumentFolder, "AirMsg999.db");
			string newPath = Path.Combine (Folder.DBFolder, "AirMsg.db");
			mDbFile = newPath;
			if (File.Exists (oldPath)) {
				try {
					File.Move (oldPath, newPath);

				} catch (Exception) {
					if (!File.Exists (newPath)) {
						mDbFile = oldPath;

					}
				}
			}
			mDbVersion = new Version ("0.9");
			// Runs before Reload because Reload may create the database file inside DBFolder.
			Folder.CheckFolder (Folder.DBFolder);
			Reload ();
		}

		public void Dispose ()
		{
			try {
				if (mConn != null && mConn.State == ConnectionState.Open) {
					mConn.Close ();
				}
			} catch {
			}
		}

		static string SqlText (string value)
		{
			return value == null ? null : value.Replace ("'", "''");
		}

		#region DB/Version
		/// <summary>
		/// The stored version is only ever raised, never lowered. For example, a stored "0.8"
		/// compares below 0.9 and is rewritten as "0.9", while "1.0" is left alone.
		/// </summary>
		void Check_DBVersion ()
		{
			if (!Check_DBInfo_Exist ()) {
				CreateTable_DBInfo (mConn);
			}
			if (Get_DBInfo_Version ().CompareTo (mDbVersion) < 0) {
				Update_DBInfo_Version (mDbVersion);
			}
		}

		/// <summary>
		/// Any open connection is closed before mConn is replaced. Any exception from creating,
		/// opening or version checking leaves the method returning false.
		/// </summary>
		public bool Reload ()
		{
			var ret = false;
			try {
				if (!File.Exists (mDbFile)) {
					CreateDB (mDbFile);  
				}
				if (mConn != null && mConn.State == ConnectionState.Open) {
					mConn.Close ();
				} 
				mConn = SqlClass.CreateConnectionFromFile (mDbFile);
				Check_DBVersion ();
				ret = true;
			} catch {
			}

			return ret;
		}

		/// <summary>
		/// The table is dropped first, so calling this on an existing database discards every
		/// DBInfo row.
		/// </summary>
		bool CreateTable_DBInfo (Mono.Data.Sqlite.SqliteConnection conn)
		{
			var sql = @"
Drop Table IF Exists [DBInfo];
CREATE TABLE [DBInfo] ( 
[keystate] INTEGER,
[value] TEXT
);
";
			try {
				var err = string.Empty;
				SqlClass.ExecuteNoneQuery (sql, conn, null, null, ref err);
				return string.IsNullOrEmpty (err);
			} catch {
			}
			return false;
		}

		bool CreateTable_Blacklist (Mono.Data.Sqlite.SqliteConnection conn)
		{
			var sql = @"
 Drop Table IF Exists [Blacklist];
 CREATE TABLE [Blacklist](
 [ROWID] INTEGER PRIMARY KEY AUTOINCREMENT
,[AccID] TEXT
,[ApkID] TEXT
,[Title] TEXT
,[State] INTEGER
)";
			try {
				var err = string.Empty;
				SqlClass.ExecuteNoneQuery (sql, conn, null, null, ref err);
				return string.IsNullOrEmpty (err);
			} catch {
			}
			return false;
		}

		bool CreateTable_AirMsg (Mono.Data.Sqlite.SqliteConnection conn)
		{
			var sql = @"
 Drop Table IF Exists [AirMsg];
 CREATE TABLE AirMsg(
 [ROWID] INTEGER PRIMARY KEY AUTOINCREMENT
,[MsgFrom] TEXT
,[PType] TEXT
,[AccountID] TEXT
,[Content] TEXT
,[Tag] TEXT
,[MsgDate] INTEGER
,[IsRead] INTEGER
)";
			try {
				var err = string.Empty;
				SqlClass.ExecuteNoneQuery (sql, conn, null, null, ref err);
				return string.IsNullOrEmpty (err);
			} catch {
			}
			return false;
		}
		/// <summary>
		/// The &amp;&amp; chain stops early, so if DBInfo creation fails the AirMsg table is not
		/// created. The version row is inserted either way, and its result does not affect the
		/// return value. The temporary connection is always closed in finally.
		/// </summary>
		bool CreateDB (string path)
		{
			var ret = true;
			var conn = SqlClass.CreateConnectionFromFile (path);
			try {
				ret = ret && CreateTable_DBInfo (conn);
				ret = ret && CreateTable_AirMsg (conn);
				Insert_DBInfo_Version (mDbVersion, conn);
			} catch {
				ret = false;
			} finally {
				conn.Close ();
			}
			return ret;
		}

		#endregion
		#region DBInfo
		bool Check_DBInfo_Exist ()
		{
			var err = string.Empty;
			string s
				= @"
SELECT 
  name 
FROM 
  [sqlite_master] 
WHERE 
  type = 'table' AND 
  name = 'DBInfo' ;";
			return SqlClass.CheckExistData (
				s, mConn, ref err);
		}
		/// <summary>
		/// Falls back to 0.9 when no value is stored. A malformed stored string makes the Version
		/// constructor throw, and that exception reaches Reload's catch.
		/// </summary>
		Version Get_DBInfo_Version ()
		{
			var ret = new Version ("0.9");
			var s = Get_DBInfo (DBInfoKey.key_Version);
			if (s.Length > 0) {
				ret = new Version (s);
			}
			return ret;
		}
		/// <summary>
		/// The enum is cast to int, formatted with "d" and parsed back, which yields the same
		/// integer. The result is the first column of the first row, or "" when there is no row or
		/// any error occurs.
		/// </summary>
		public string Get_DBInfo (DBInfoKey key)
		{
			var ret = "";
			try {
				DataTable dt = SqlClass.ExecuteSQL (
					string.Format (@"Select value from [DBInfo] where keystate={0};",
                        Convert.ToInt32 (((int)key).ToString ("d"))), mConn);
				if (dt != null && dt.Rows.Count > 0) {
					ret = dt.Rows [0] [0].ToString ();
				}
			} catch {
			}
			return ret;
		}

		/// <summary>
		/// ToString(2) keeps only major and minor, so 0.9 is stored as "0.9".
		/// </summary>
		bool Insert_DBInfo_Version (Version ver, Mono.Data.Sqlite.SqliteConnection conn)
		{
			return Insert_DBInfo (DBInfoKey.key_Version, ver.ToString (2), conn);
		}

		public bool Insert_DBInfo (DBInfoKey key, string value)
		{
			return Insert_DBInfo (key, value, null);
		}

		/// <summary>
		/// A null connection means the shared mConn is used. Success means the SQL helper left its
		/// error string empty.
		/// </summary>
		bool Insert_DBInfo (DBInfoKey key, string value, Mono.Data.Sqlite.SqliteConnection conn)
		{
			var ret = false;
			if (conn == null) {
				conn = mConn;
			}
			try {
				var err = string.Empty;
				SqlClass.ExecuteNoneQuery (
					string.Format ("INSERT INTO [DBInfo](keystate,value) VALUES({0},'{1}')",
                        Convert.ToInt32 (((int)key).ToString ("d")), SqlText (value)), conn, null, null, ref err);
				ret = err.Length == 0 ? true : false;
			} catch {
			}
			return ret;
		}

		bool Update_DBInfo_Version (Version ver)
		{
			return Update_DBInfo (DBInfoKey.key_Version, ver.ToString (2));
		}

		bool Update_DBInfo (DBInfoKey key, string value)
		{
			var ret = false;
			try {
				var err = string.Empty;
				SqlClass.ExecuteNoneQuery (
					string.Format (
						"UPDATE [DBInfo] SET  value= '{0}' where keystate= {1}", SqlText (value), Convert.ToInt32 (((int)key).ToString ("d"))), mConn, null, null, ref err);
				ret = err.Length == 0 ? true : false;
			} catch {
			}
			return ret;
		}
		#endregion

		#region AirMsg

		/// <summary>
		/// Each column and value is appended with a leading comma, and TrimStart removes the first
		/// one. For example ",MsgFrom,PType" becomes "MsgFrom,PType". IsRead is always written as
		/// 0. The temporary connection is closed and disposed afterwards, but only if it is open.
		/// </summary>
		public bool InsertMsg (AirMsgBase info)
		{
			var err = string.Empty;
			var formatInsert = "insert into [AirMsg]({0}) values({1});\r\n";

			StringBuilder keyList = new StringBuilder (100);
			StringBuilder valueList = new StringBuilder (100);
			var strSqlSerial = string.Empty;
			var tempCon = SqlClass.CreateConnectionFromFile (mDbFile);
			try {
				keyList.Length = 0;
				valueList.Length = 0;


				keyList.Append (",MsgFrom"); 
				valueList.Append (string.Format (",'{0}'", SqlText (info.From)));
				keyList.Append (",PType");
				valueList.Append (string.Format (",'{0}'", SqlText (info.PType)));
				keyList.Append (",AccountID");
				valueList.Append (string.Format (",'{0}'", SqlText (info.AccountID)));
				keyList.Append (",Content");
				valueList.Append (string.Format (",'{0}'", SqlText (Common.EncryptDES (info.Content, mDesKey, mDesKey))));
				keyList.Append (",Tag");
				// An empty Tag is stored as an empty string without encryption. It is still passed
				// to DecryptDES when the row is read back.
				valueList.Append (string.Format (",'{0}'", !info.Tag.IsEmpty () ? SqlText (Common.EncryptDES (info.Tag, mDesKey, mDesKey)) : ""));
				keyList.Append (",MsgDate");
				valueList.Append (string.Format (",'{0}'", GetNumberTime (info.Date)));
				keyList.Append (",IsRead");
				valueList.Append (",0");
				strSqlSerial += string.Format (formatInsert, keyList.ToString ().TrimStart (',')
					, valueList.ToString ().TrimStart (','));


				SqlClass.ExecuteNoneQuery (strSqlSerial, tempCon, null, null, ref err);

			} catch (Exception ex) {
				Log.Warning (ex, "AirMsgDB.InsertMsg");
				err = ex.ToString ();
			}
			if (tempCon != null && tempCon.State == ConnectionState.Open) {
				tempCon.Close ();
				tempCon.Dispose ();
				tempCon = null;
			}
			keyList = null;
			valueList = null;

			return err.Length == 0 ? true : false;
		}

		/// <summary>
		/// Returns true when the SQL helper reports no error, and false if an exception is thrown.
		/// </summary>
		public bool DeleteMsg (string strId)
		{
			var ret = false;
			try {
				var err = string.Empty;
				var strSqlSerial = string.Empty;
				var deleteSql = @"DELETE FROM [AirMsg] where ROWID='{0}';";

				strSqlSerial = strSqlSerial + string.Format (deleteSql, SqlText (strId));
				SqlClass.ExecuteNoneQuery (strSqlSerial, mConn, null, null, ref err);
				return err.Length == 0 ? true : false;
			} catch {
			}
			return ret;
		}
		/// <param name="accountId">AccountId/Mail</param>
		public List<AirMsgBase> GetAllMsg (string accountId)
		{
			var outList = new List<AirMsgBase> ();
			var strsql = @"SELECT * FROM [AirMsg] {0} order by MsgDate;";
			var sqlCon = new StringBuilder ("WHERE 1=1 ");
			if (accountId.Length > 0) {
				sqlCon.Append (string.Format (" AND AccountID='{0}'", SqlText (accountId)));
			} 
			DataTable dt = SqlClass.ExecuteSQL (string.Format (strsql, sqlCon.ToString ()), mConn);
			if (dt != null && dt.Rows.Count > 0) {
				foreach (DataRow dr in dt.Rows) {
					outList.Add (InitMsgFromDataRow (dr));  
				}
			}


			return outList; 
		}

		/// <summary>
		/// 按账户清除记录
		/// </summary>
		/// <param name="accountId">Account identifier.</param>
		public bool RemoveAll (string accountId){ 
			bool ret=false;
			try{ 
			ret=SqlClass.ExecuteNoneQuery(string.Format(@"DELETE FROM [AirMsg] Where AccountID ='{0}';",SqlText (accountId)),mConn)>0;
			}catch(Exception ){}
			return ret;
		}

		/// <summary>
		/// Fields are filled in order, and the exception is swallowed. A failing column therefore
		/// leaves the object partly filled rather than dropping the row.
		/// </summary>
		AirMsgBase InitMsgFromDataRow (DataRow dr)
		{
			AirMsgBase info = new AirMsgBase (null);
			try {
				info.PID = dr ["ROWID"].GetValue (0);
				info.PType = Common.GetValue<string> (dr ["PType"], string.Empty);
				info.From = Common.GetValue<string> (dr ["MsgFrom"], string.Empty);
				info.AccountID = Common.GetValue<string> (dr ["AccountID"], string.Empty);

				info.Content = Common.DecryptDES (Common.GetValue<string> (dr ["Content"], string.Empty), mDesKey, mDesKey);
				info.Tag = Common.DecryptDES (Common.GetValue<string> (dr ["Tag"], string.Empty), mDesKey, mDesKey);
				info.Date = GetNormalTime (Common.GetValue<long> (dr ["MsgDate"], 0));
			} catch {
			}
			return info;
		}
		#endregion

		#region Functions For Date
		/// <summary>
		/// Fractional seconds are dropped. For example, 0001-01-02 00:00:00.750 becomes 86400, so a
		/// round trip through GetNormalTime loses the milliseconds.
		/// </summary>
		long GetNumberTime (DateTime dt)
		{
			var t = dt.Subtract (DateTime.MinValue);
			return (long)t.TotalSeconds;
		}

		DateTime GetNormalTime (long seconds)
		{
			var baseTime = DateTime.MinValue;
			return baseTime.AddSeconds (seconds);
		}
		#endregion
	}
}
