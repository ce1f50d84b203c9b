/*
 * Static helpers that run SQL against SQLite through either of two connection types. Each overload
 * taking an object checks whether it is a System.Data.SQLite3.SQLiteConnection and, if so, hands
 * the work to SQLiteClass3; any other value is cast to the Mono SqliteConnection and handled by
 * the overloads here. Failures come back as null, false or -1, with the exception text placed in
 * the errMsg ref argument. CreateConnection supplies an opened connection, and the caller must
 * close it.
 */
using System;
using System.Data;
using System.Diagnostics;

using Mono.Data.Sqlite;

namespace quameVik.CoreFoundation
{
    //SQLiteClass may change the meaning of variable "conn", after switching to powerful new .NET from Mono. 
    public class SQLiteClass
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. For example,
        /// O'Brien becomes O''Brien. A null or empty input gives an empty string.
        /// </summary>
        public static string ReplaceSqlStr(string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return string.Empty;
            }
            return sql.Replace("'", "''");
        }


        /// <summary>
        /// Both the stored name and the argument are lowercased, so the lookup in sqlite_master
        /// ignores case. The result is true when one row comes back, and any error text is
        /// discarded.
        /// </summary>
        public static bool CheckTableExist(object conn, string tableName)
        {
            var tmp = string.Empty;
            var sql = string.Format("select * from sqlite_master where type='table' and lower(tbl_name) ='{0}' limit 1", ReplaceSqlStr(tableName.ToLower()));
            return CheckExistData(sql, conn, ref tmp);
        }

        /// <summary>
        /// The connection passes to CheckExistData as an object, so it still goes through the type
        /// test in ExecuteSQL.
        /// </summary>
        public static bool CheckTableExist(SqliteConnection conn, string tableName)
        {
            var tmp = string.Empty;
            var sql = string.Format("select * from sqlite_master where type='table' and lower(tbl_name) ='{0}' limit 1", ReplaceSqlStr(tableName.ToLower()));
            return CheckExistData(sql, conn, ref tmp);
        }

        /// <summary>
        /// Returns false both when the query fails (null table) and when it finds no rows. Only
        /// errMsg tells the two cases apart.
        /// </summary>
        public static bool CheckExistData(string sql, object conn, ref string errMsg)
        {
            var dt = ExecuteSQL(sql, conn, ref errMsg);
            if (dt == null || dt.Rows.Count <= 0)
            {
                return false;
            }

            return true;
        }

        public static DataTable ExecuteSQL(string sql, object conn)
        {
            var tmp = string.Empty;
            // The type test comes before any cast. A null conn fails the test and takes the Mono
            // path, because casting null to SqliteConnection succeeds.
            if (conn != null && conn is System.Data.SQLite3.SQLiteConnection)
            {
                // new .NET
                return SQLiteClass3.ExecuteSQL(sql, (System.Data.SQLite3.SQLiteConnection)conn, ref tmp);
            }
            // old .NET
            return ExecuteSQL(sql, (SqliteConnection)conn, ref tmp);
        }

        public static DataTable ExecuteSQL(string sql, object conn, ref string errMsg)
        {
            if (conn != null && conn is System.Data.SQLite3.SQLiteConnection)
            {
                // new .NET
                return SQLiteClass3.ExecuteSQL(sql, (System.Data.SQLite3.SQLiteConnection)conn, ref errMsg);
            }
            // old .NET
            return ExecuteSQL(sql, (SqliteConnection)conn, ref errMsg);
        }

        /// <summary>
        /// Calls the errMsg overload and throws the message away.
        /// </summary>
        public static DataTable ExecuteSQL(string sql, SqliteConnection conn)
        {
            var tmp = string.Empty;
            return ExecuteSQL(sql, conn, ref tmp);
        }

        /// <summary>
        /// On success this returns the filled table, which may have zero rows. On any exception it
        /// sets errMsg, returns null, and prints and logs the message joined to the SQL text with "
        /// | ". The adapter is disposed in finally on both paths, and the connection is neither
        /// opened nor closed here.
        /// </summary>
        public static DataTable ExecuteSQL(string sql, SqliteConnection conn, ref string errMsg)
        {
            SqliteDataAdapter adapter = null;
            var dt = new DataTable();

            try
            {
                adapter = new SqliteDataAdapter(sql, conn);
                adapter.Fill(dt);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                dt = null;

                var exmsg = ex.Message + " | " + sql;
                Debug.Print(exmsg);
                Common.LogException(exmsg);
            }
            finally
            {
                if (adapter != null)
                {
                    adapter.Dispose();
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns an opened connection, or null if construction or Open throws. On failure it
        /// closes the connection if it was left open and ignores any error from Close. The caller
        /// owns and closes a non-null result.
        /// </summary>
        public static SqliteConnection CreateConnection(string connectionString)
        {
            SqliteConnection conn = null;
            try
            {
                conn = new SqliteConnection(connectionString);
                conn.Open();
            }
            catch
            {
                try
                {
                    if (conn != null && conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
                catch { }
                conn = null;
            }

            return conn;
        }

        public static SqliteConnection CreateConnectionFromFile(string dbFile)
        {
            // For example, db/app.db becomes "Data Source=db/app.db;".
            return CreateConnection(string.Format("Data Source={0};", dbFile));
        }

        public static IDataReader ExecuteReader(string sql, object conn, ref string errMsg)
        {
            if (conn != null && conn is System.Data.SQLite3.SQLiteConnection)
            {
                // new .NET
                return SQLiteClass3.ExecuteReader(sql, (System.Data.SQLite3.SQLiteConnection)conn, ref errMsg);
            }
            // old .NET
            return ExecuteReader(sql, (SqliteConnection)conn, ref errMsg);
        }

        /// <summary>
        /// Returns the reader from ExecuteReader, or null with errMsg set if anything throws.
        /// Unlike ExecuteSQL, failures here are neither printed nor logged. The command is disposed
        /// in finally.
        /// </summary>
        public static IDataReader ExecuteReader(string sql, SqliteConnection conn, ref string errMsg)
        {
            SqliteCommand cmd = null;
            IDataReader reader = null;
            try
            {
                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                reader = null;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }
            return reader;
        }

        public static int ExecuteNoneQuery(string sql, object conn)
        {
            var tmp = string.Empty;
            return ExecuteNoneQuery(sql, conn, null, null, ref tmp);
        }

        /// <summary>
        /// Null paras and transaction pass through the casts unchanged, so the short overload can
        /// send nulls to either provider.
        /// </summary>
        public static int ExecuteNoneQuery(string sql, object conn, object[] paras, object transaction, ref string errMsg)
        {
            if (conn != null && conn is System.Data.SQLite3.SQLiteConnection)
            {
                // new .NET
                return SQLiteClass3.ExecuteNoneQuery(sql, (System.Data.SQLite3.SQLiteConnection)conn, (System.Data.SQLite3.SQLiteParameter[])(object)paras, (System.Data.SQLite3.SQLiteTransaction)transaction, ref errMsg);
            }
            // old .NET
            return ExecuteNoneQuery(sql, (SqliteConnection)conn, (SqliteParameter[])(object)paras, (SqliteTransaction)transaction, ref errMsg);
        }

        public static int ExecuteNoneQuery(string sql, SqliteConnection conn)
        {
            var tmp = string.Empty;
            return ExecuteNoneQuery(sql, conn, null, null, ref tmp);
        }

        /// <summary>
        /// Returns the count from ExecuteNonQuery. Parameters are added only when the array is
        /// non-empty. A transaction is attached only when one is given, and it must be a
        /// SqliteTransaction.
        /// </summary>
        public static int ExecuteNoneQuery(string sql, SqliteConnection conn, SqliteParameter[] paras, IDbTransaction transaction, ref string errMsg)
        {
            var rowcount = 0;
            SqliteCommand cmd = null;
            try
            {
                cmd = conn.CreateCommand();
                cmd.CommandText = sql;

                if (paras != null && paras.Length > 0)
                {
                    foreach (var para in paras)
                    {
                        cmd.Parameters.Add(para);
                    }
                }
                if (transaction != null)
                {
                    cmd.Transaction = (SqliteTransaction)transaction;
                }

                rowcount = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // -1 marks failure, so callers can tell it apart from a statement that succeeded
                // and changed zero rows.
                rowcount = -1;
                errMsg = ex.Message;

                var exmsg = ex.Message + " | " + sql;
                Debug.Print(exmsg);
                Common.LogException(exmsg);
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }

            return rowcount;
        }
    }
}
