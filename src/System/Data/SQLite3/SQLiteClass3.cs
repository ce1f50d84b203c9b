/*
 * Wraps Mono.Data.Sqlite access in static helpers that report failure through return values
 * instead of exceptions. CreateConnection or CreateConnectionFromFile hands back an opened
 * connection or null. That connection is then passed to ExecuteSQL, CheckExistData, ExecuteReader
 * or ExecuteNoneQuery. Each query helper catches exceptions, writes the full exception text into
 * its ref errMsg argument, and signals failure with null or -1. ReplaceSqlStr doubles single
 * quotes so text can sit inside a quoted SQL literal.
 */
#region Using Directives

using System;
using System.Linq;
using Mono.Data.Sqlite;
using System.Data;
using System.Data.SQLite3;

#endregion

namespace System.Data.SQLite3
{
	public class SQLiteClass3
	{
		#region Constructor

		#endregion

		/// <summary>
		/// 将单引号替换为两个单引号
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public static string ReplaceSqlStr(string sql)
		{
			// Null and empty input both come back as an empty string, never null.
			if (string.IsNullOrEmpty(sql))
			{
				return string.Empty;
			}
			// For example, O'Brien becomes O''Brien, which SQLite reads back as one quote inside
			// '...'.
			return sql.Replace("'", "''");
		}

		public static bool CheckExistData(string sql, SQLiteConnection conn, ref string errMsg)
		{
			DataTable dt = ExecuteSQL(sql, conn, ref errMsg);
			// A failed query and a query with zero rows both give false; only errMsg tells them
			// apart.
			if (dt == null || dt.Rows.Count <= 0)
			{
				return false;
			}
			return true;
        }

	    /// <summary>
	    /// 执行获取表格数据的SQL
	    /// </summary>
	    /// <param name="sql"></param>
	    /// <param name="conn"></param>
	    /// <returns></returns>
	    public static System.Data.DataTable ExecuteSQL(string sql, SQLiteConnection conn)
	    {
	        // The error text is dropped, so callers of this overload see only a null result on
	        // failure.
	        var error = string.Empty;
	        return ExecuteSQL(sql, conn, ref error);
	    }

		/// <summary>
		/// 执行获取表格数据的SQL
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="conn"></param>
		/// <returns></returns>
		public static System.Data.DataTable ExecuteSQL(string sql, SQLiteConnection conn, ref string errMsg)
		{
			SQLiteDataAdapter adapter = null;
			System.Data.DataTable table = new DataTable("Table");
			try
			{
                adapter = new SQLiteDataAdapter(sql, conn);
				adapter.Fill(table);
			}
			catch (Exception ex)
			{
				// The full exception text, including the stack trace, goes to errMsg, and the null
				// table marks the failure.
				errMsg = ex.ToString();
				table = null;
			}
			finally
			{
				if (adapter != null)
				{
					adapter.Dispose();
				}
			}
			return table;
		}

		/// <summary>
		/// 创建一个SQLiteConnection，失败则返回null
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		public static SQLiteConnection CreateConnection(string connectionString)
		{
			SQLiteConnection conn = null;
			try
			{
				conn = new SQLiteConnection(connectionString);
				// The connection is opened here, so a non-null result is already open.
				conn.Open();
			}
			catch
			{
				// Errors while closing are swallowed, so the caller always gets null rather than
				// an exception.
				try
				{
					if (conn != null && conn.State == ConnectionState.Open)
					{
						conn.Close();
					}
				}
				catch
				{
				}
				conn = null;
			}

			return conn;
		}

		/// <summary>
		/// 根据数据库文件地址，创建一个SQLiteConnection，失败则返回null
		/// </summary>
		/// <param name="dbFile"></param>
		/// <returns></returns>
		public static SQLiteConnection CreateConnectionFromFile(string dbFile)
		{
			// The path is inserted into the connection string unchanged.
			return CreateConnection(string.Format("Data Source={0};", dbFile));
		}


		/// <summary>
		/// 执行SQL语句，并返回 SQLiteDataReader 对象
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="conn"></param>
		/// <param name="errMsg"></param>
		/// <returns></returns>
		public static IDataReader ExecuteReader(string sql, SQLiteConnection conn, ref string errMsg)
		{
			SQLiteCommand cmd = null;           
			IDataReader ret = null;

			try
			{
				cmd = conn.CreateCommand();
				cmd.CommandText = sql;
				ret = cmd.ExecuteReader();
			}
			catch (Exception ex)
			{
				// On failure the result is null and errMsg holds the exception text.
				errMsg = ex.ToString();
				ret = null;
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}

			return ret;
		}

		/// <summary>
		/// SQLite3执行不返回记录集的操作，如insert/update/create table等,
		/// 异常则返回－1，否则返回影响的行数
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="conn"></param>
		/// <returns></returns>
		public static int ExecuteNoneQuery(string sql, SQLiteConnection conn)
		{
			string e = string.Empty;
			// No parameters or transaction are used, and the error text is discarded.
			return ExecuteNoneQuery(sql, conn, null, null, ref e);
		}

		/// <summary>
		/// SQLite3执行不返回记录集的操作，如insert/update/create table等,
		/// 异常则返回－1，否则返回影响的行数
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="conn"></param>
		/// <param name="paras"></param>
		/// <returns></returns>
		public static int ExecuteNoneQuery(string sql, SQLiteConnection conn, SQLiteParameter[] paras, SQLiteTransaction transaction, ref string errMsg)
		{
			if (string.IsNullOrEmpty(sql))
			{
				// Empty SQL returns 0 without touching the connection.
				return 0;
			}

			int rowsAffected = 0;
			SQLiteCommand cmd = null;
			try
			{
			    cmd = conn.CreateCommand();
				cmd.CommandText = sql;
				if (paras != null && paras.Length > 0)
				{
					foreach (var sqliteParameter in paras)
					{
						cmd.Parameters.Add(sqliteParameter);
					}
				}

				if (transaction != null)
				{
					// The transaction is attached only when one is given.
					cmd.Transaction = transaction;
				}

				rowsAffected = cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				// -1 separates a failure from a successful statement that changed 0 rows.
				rowsAffected = -1;
				errMsg = ex.ToString();
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
			return rowsAffected;
		}
	}
}
