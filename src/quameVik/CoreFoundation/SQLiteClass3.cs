/*
 * Static helpers for SQLite through System.Data.SQLite3: they open a connection from a connection
 * string or a database file, run queries into a DataTable or a data reader, and run non-query
 * statements. Failures are caught rather than thrown, so callers get null, false or -1 back and
 * the message through a ref errMsg; only ExecuteSQL also writes to the log. The caller opens the
 * connection with CreateConnection or CreateConnectionFromFile and passes it to the others, which
 * neither open nor close it.
 */
using System;
using System.Data;
using System.Data.SQLite3;

namespace quameVik.CoreFoundation
{
    public class SQLiteClass3
    {
        public static string ReplaceSqlStr(string sql)
        {
            string result;
            if (string.IsNullOrEmpty(sql))
            {
                result = string.Empty;
            }
            else
            {
                // Swaps the SQLiteUtil escape sequence for its output form; null or empty input
                // becomes an empty string.
                result = sql.Replace(SQLiteUtil.SqlStrEscapeCharactor_IN, SQLiteUtil.SqlStrEscapeCharactor_OUT);
            }
            return result;
        }

        public static bool CheckTableExist(SQLiteConnection conn, string tableName)
        {
            string empty = string.Empty;
            // The table name is lowercased and its single quotes are doubled before it goes into
            // the SQL text, so it's becomes it''s; the lookup matches tbl_name in sqlite_master.
            return SQLiteClass3.CheckExistData(string.Format("select 1 from sqlite_master where tbl_name='{0}';", tableName.ToLower().Replace("'", "''")), conn, ref empty);
        }

        public static bool CheckExistData(string sql, SQLiteConnection conn, ref string errMsg)
        {
            DataTable dataTable = SQLiteClass3.ExecuteSQL(sql, conn, ref errMsg);
            // A failed query (null table) and an empty result both give false, so errMsg is the
            // only way to tell them apart.
            return dataTable != null && dataTable.Rows.Count > 0;
        }

        public static DataTable ExecuteSQL(string sql, SQLiteConnection conn)
        {
            string empty = string.Empty;
            return SQLiteClass3.ExecuteSQL(sql, conn, ref empty);
        }

        public static DataTable ExecuteSQL(string sql, SQLiteConnection conn, ref string errMsg)
        {
            SQLiteDataAdapter sQLiteDataAdapter = null;
            DataTable dataTable = new DataTable();
            try
            {
                sQLiteDataAdapter = new SQLiteDataAdapter(sql, conn);
                // On failure the table is null rather than partly filled, and the adapter is
                // disposed either way.
                sQLiteDataAdapter.Fill(dataTable);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                dataTable = null;
                Common.LogException(sql + " = " + ex.ToString(), "ExecuteSQL");
            }
            finally
            {
                if (sQLiteDataAdapter != null)
                {
                    sQLiteDataAdapter.Dispose();
                }
            }
            return dataTable;
        }

        public static SQLiteConnection CreateConnection(string connectionString)
        {
            SQLiteConnection sQLiteConnection = null;
            try
            {
                sQLiteConnection = new SQLiteConnection(connectionString);
                // If creating or opening fails, a connection that did open is closed and null is
                // returned with no message, so callers must check for null.
                sQLiteConnection.Open();
            }
            catch
            {
                try
                {
                    if (sQLiteConnection != null && sQLiteConnection.State == ConnectionState.Open)
                    {
                        sQLiteConnection.Close();
                    }
                }
                catch
                {
                }
                sQLiteConnection = null;
            }
            return sQLiteConnection;
        }

        public static SQLiteConnection CreateConnectionFromFile(string dbFile)
        {
            return SQLiteClass3.CreateConnection(string.Format("Data Source={0};New=False;Version=3", dbFile));
        }

        public static IDataReader ExecuteReader(string sql, SQLiteConnection conn, ref string errMsg)
        {
            SQLiteCommand sQLiteCommand = null;
            IDataReader result;
            try
            {
                sQLiteCommand = conn.CreateCommand();
                sQLiteCommand.CommandText = sql;
                // Errors set errMsg and return null; unlike ExecuteSQL, nothing is logged.
                result = sQLiteCommand.ExecuteReader();
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = null;
            }
            finally
            {
                if (sQLiteCommand != null)
                {
                    sQLiteCommand.Dispose();
                }
            }
            return result;
        }

        public static int ExecuteNoneQuery(string sql, SQLiteConnection conn)
        {
            string empty = string.Empty;
            return SQLiteClass3.ExecuteNoneQuery(sql, conn, null, null, ref empty);
        }

        public static int ExecuteNoneQuery(string sql, SQLiteConnection conn, SQLiteParameter[] paras, SQLiteTransaction transaction, ref string errMsg)
        {
            int result;
            // Null or empty SQL returns 0 without touching the connection.
            if (string.IsNullOrEmpty(sql))
            {
                result = 0;
            }
            else
            {
                int affectedRows = 0;
                SQLiteCommand sQLiteCommand = null;
                try
                {
                    sQLiteCommand = conn.CreateCommand();
                    sQLiteCommand.CommandText = sql;
                    // Parameters are added in array order; a null or empty array adds none.
                    if (paras != null && paras.Length != 0)
                    {
                        for (int i = 0; i < paras.Length; i++)
                        {
                            SQLiteParameter parameter = paras[i];
                            sQLiteCommand.Parameters.Add(parameter);
                        }
                    }
                    if (transaction != null)
                    {
                        sQLiteCommand.Transaction = transaction;
                    }
                    affectedRows = sQLiteCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // -1 marks failure, distinct from 0 rows affected.
                    affectedRows = -1;
                    errMsg = ex.Message;
                }
                finally
                {
                    if (sQLiteCommand != null)
                    {
                        sQLiteCommand.Dispose();
                    }
                }
                result = affectedRows;
            }
            return result;
        }
    }
}
