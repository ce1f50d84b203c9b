/*
 * Offers the same static helpers over Mono.Data.Sqlite: creating connections, filling a DataTable
 * or DataSet, opening readers and running non-query statements. Here queries are filled through
 * SqliteDataAdapter, and a failed query gives null with the exception text in errMsg. Callers open
 * one connection with CreateConnection or CreateConnectionFromFile and pass it to each call; the
 * query methods never close it.
 */
using Mono.Data.Sqlite;
using System;
using System.Data;

namespace GarroVik
{
	public class SqlClass
	{
		/// <summary>
		/// Does the same substitution as FormateSqlString below; null or empty input yields an
		/// empty string.
		/// </summary>
		public static string ReplaceSqlStr(string sql)
		{
			if (string.IsNullOrEmpty(sql))
			{
				return string.Empty;
			}
			return sql.Replace(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(47098), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(47104));
		}

		public static SqliteConnection CreateConnectionFromFile(string dbFile)
		{
			return SqlClass.CreateConnection(string.Format(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(275144), dbFile));
		}

		public static string FormateSqlString(string sql)
		{
			if (string.IsNullOrEmpty(sql))
			{
				return "";
			}
			return sql.Replace(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(47098), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(47104));
		}

		/// <summary>
		/// Returns true only for a non-null table with at least one row, so a failed query (null
		/// table) and an empty result both give false.
		/// </summary>
		public static bool CheckExistData(string sql, SqliteConnection conn, ref string errMsg)
		{
			DataTable dataTable = SqlClass.ExecuteSQL(sql, conn, ref errMsg);
			if (dataTable == null || dataTable.Rows.Count <= 0)
			{
				return false;
			}
			return true;
		}

		public static DataTable ExecuteSQL(string sql, SqliteConnection conn)
		{
			string ignoredError = string.Empty;
			return SqlClass.ExecuteSQL(sql, conn, ref ignoredError);
		}

		public static DataTable ExecuteSQL(string sql, SqliteConnection conn, ref string errMsg)
		{
			SqliteDataAdapter sqliteDataAdapter = null;
			// Fill adds the result's columns and rows to this table. If anything throws, the
			// partly filled table is dropped and null is returned, with errMsg set.
			DataTable result = new DataTable(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(360630));
			try
			{
				sqliteDataAdapter = new SqliteDataAdapter(sql, conn);
				sqliteDataAdapter.Fill(result);
			}
			catch (Exception ex)
			{
				errMsg = ex.ToString();
				result = null;
			}
			finally
			{
				if (sqliteDataAdapter != null)
				{
					sqliteDataAdapter.Dispose();
				}
			}
			return result;
		}

		public static DataSet ExecuteSqls(string sql, SqliteConnection conn)
		{
			string ignoredError = string.Empty;
			return SqlClass.ExecuteSqls(sql, conn, ref ignoredError);
		}

		/// <summary>
		/// Fill on a DataSet creates one table per result set, so a batch of several SELECT
		/// statements yields several tables; on failure it returns null with errMsg set.
		/// </summary>
		public static DataSet ExecuteSqls(string sql, SqliteConnection conn, ref string errMsg)
		{
			SqliteDataAdapter sqliteDataAdapter = null;
			DataSet dataSet = new DataSet();
			DataSet result;
			try
			{
				sqliteDataAdapter = new SqliteDataAdapter(sql, conn);
				sqliteDataAdapter.Fill(dataSet);
				result = dataSet;
			}
			catch (Exception ex)
			{
				errMsg = ex.ToString();
				result = null;
			}
			finally
			{
				if (sqliteDataAdapter != null)
				{
					sqliteDataAdapter.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Returns an opened connection or null; unlike the System.Data.SQLite version, the failure
		/// is swallowed with no logging and no error message.
		/// </summary>
		public static SqliteConnection CreateConnection(string connectionString)
		{
			SqliteConnection sqliteConnection = null;
			try
			{
				sqliteConnection = new SqliteConnection(connectionString);
				sqliteConnection.Open();
			}
			catch
			{
				try
				{
					if (sqliteConnection != null && sqliteConnection.State == ConnectionState.Open)
					{
						sqliteConnection.Close();
					}
				}
				catch
				{
				}
				sqliteConnection = null;
			}
			return sqliteConnection;
		}

		/// <summary>
		/// The returned reader stays open for the caller to read and close. On failure errMsg holds
		/// the exception text and null is returned.
		/// </summary>
		public static IDataReader ExecuteReader(string sql, SqliteConnection conn, ref string errMsg)
		{
			SqliteCommand sqliteCommand = null;
			IDataReader dataReader = null;
			IDataReader result;
			try
			{
				sqliteCommand = conn.CreateCommand();
				sqliteCommand.CommandText = sql;
				dataReader = sqliteCommand.ExecuteReader();
				result = dataReader;
			}
			catch (Exception ex)
			{
				errMsg = ex.ToString();
				dataReader = null;
				result = null;
			}
			finally
			{
				if (sqliteCommand != null)
				{
					sqliteCommand.Dispose();
				}
			}
			return result;
		}

		public static int ExecuteNoneQuery(string sql, SqliteConnection conn)
		{
			string ignoredError = string.Empty;
			return SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref ignoredError);
		}

		/// <summary>
		/// Returns the affected row count, or -1 with errMsg set when creating or running the
		/// command throws. Parameters are added in array order, and the caller's transaction, if
		/// any, is attached so the statement runs inside it.
		/// </summary>
		public static int ExecuteNoneQuery(string sql, SqliteConnection conn, SqliteParameter[] paras, SqliteTransaction transaction, ref string errMsg)
		{
			int result = 0;
			SqliteCommand sqliteCommand = null;
			try
			{
				sqliteCommand = conn.CreateCommand();
				sqliteCommand.CommandText = sql;
				if (paras != null && paras.Length != 0)
				{
					SqliteParameter[] array = paras;
					for (int i = 0; i < array.Length; i++)
					{
						SqliteParameter value = array[i];
						sqliteCommand.Parameters.Add(value);
					}
				}
				if (transaction != null)
				{
					sqliteCommand.Transaction = transaction;
				}
				result = sqliteCommand.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				result = -1;
				errMsg = ex.ToString();
			}
			finally
			{
				if (sqliteCommand != null)
				{
					sqliteCommand.Dispose();
				}
			}
			return result;
		}
	}
}
