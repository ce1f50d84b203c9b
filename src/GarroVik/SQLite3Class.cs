/*
 * Wraps System.Data.SQLite in static helpers that open a connection, read query results into a
 * DataTable or reader, and run non-query statements. Failures come back as a ref error string, a
 * null result, -1 or console output rather than as exceptions. CheckExistData calls ExecuteSQL,
 * which calls ExecuteReader. The caller opens the connection first and passes it to every call,
 * and the query methods never close it.
 */
using System;
using System.Data;
using System.Data.SQLite3;

namespace GarroVik
{
	public sealed class SQLite3Class
	{
		public static string FormateSqlString(string sql)
		{
			if (string.IsNullOrEmpty(sql))
			{
				return "";
			}
			// Replaces every occurrence of one looked-up string with another; null or empty input
			// gives "" instead of a null-reference failure.
			return sql.Replace(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(47098), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(47104));
		}

		/// <summary>
		/// A failed query here still yields an empty table, so it returns false; errMsg is set only
		/// if the command itself could not run.
		/// </summary>
		public static bool CheckExistData(string sql, SQLiteConnection conn, ref string errMsg)
		{
			DataTable dataTable = SQLite3Class.ExecuteSQL(sql, conn, ref errMsg);
			if (dataTable == null || dataTable.Rows.Count <= 0)
			{
				return false;
			}
			return true;
		}

		public static DataTable ExecuteSQL(string sql, SQLiteConnection conn)
		{
			string ignoredError = string.Empty;
			return SQLite3Class.ExecuteSQL(sql, conn, ref ignoredError);
		}

		public static DataTable ExecuteSQL(string sql, SQLiteConnection conn, ref string errMsg)
		{
			// The table is created before the try, so callers always get a non-null table. If the
			// reader is null it is empty, and if reading throws it keeps the rows loaded so far.
			DataTable dataTable = new DataTable(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(360630));
			try
			{
				SQLiteDataReader sQLiteDataReader = SQLite3Class.ExecuteReader(sql, conn, ref errMsg);
				if (sQLiteDataReader != null)
				{
					int fieldCount = sQLiteDataReader.FieldCount;
					for (int i = 0; i < fieldCount; i++)
					{
						dataTable.Columns.Add(sQLiteDataReader.GetName(i), sQLiteDataReader.GetFieldType(i));
					}
					// BeginLoadData suspends notifications, index maintenance and constraint
					// checks until EndLoadData.
					dataTable.BeginLoadData();
					object[] rowValues = new object[fieldCount];
					while (sQLiteDataReader.Read())
					{
						for (int j = 0; j < fieldCount; j++)
						{
							rowValues[j] = sQLiteDataReader[j];
						}
						dataTable.Rows.Add(rowValues);
					}
					dataTable.EndLoadData();
					sQLiteDataReader.Close();
					sQLiteDataReader.Dispose();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return dataTable;
		}

		/// <summary>
		/// Returns an opened connection, or null after printing the exception if construction or
		/// Open fails; any error while closing during that cleanup is swallowed.
		/// </summary>
		public static SQLiteConnection CreateConnection(string connectionString)
		{
			SQLiteConnection sQLiteConnection = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(connectionString);
				sQLiteConnection.Open();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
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
			return SQLite3Class.CreateConnection(string.Format(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(275144), dbFile));
		}

		public static string ReplaceSqlStr(string sql)
		{
			if (string.IsNullOrEmpty(sql))
			{
				return string.Empty;
			}
			return sql.Replace(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(47098), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(47104));
		}

		/// <summary>
		/// On success the reader is still open and the caller must read and close it. On failure
		/// errMsg gets the exception text and null is returned. The command is disposed in finally
		/// either way.
		/// </summary>
		public static SQLiteDataReader ExecuteReader(string sql, SQLiteConnection conn, ref string errMsg)
		{
			SQLiteCommand sQLiteCommand = null;
			SQLiteDataReader sQLiteDataReader = null;
			SQLiteDataReader result;
			try
			{
				sQLiteCommand = conn.CreateCommand();
				sQLiteCommand.CommandText = sql;
				sQLiteDataReader = sQLiteCommand.ExecuteReader();
				result = sQLiteDataReader;
			}
			catch (Exception ex)
			{
				errMsg = ex.ToString();
				sQLiteDataReader = null;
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
			string ignoredError = string.Empty;
			return SQLite3Class.ExecuteNoneQuery(sql, conn, null, null, ref ignoredError);
		}

		/// <summary>
		/// Returns the affected row count, or -1 with errMsg set if anything throws. Parameters are
		/// added in array order, a null or empty paras adds none, and commit or rollback of a
		/// supplied transaction stays with the caller.
		/// </summary>
		public static int ExecuteNoneQuery(string sql, SQLiteConnection conn, SQLiteParameter[] paras, IDbTransaction transaction, ref string errMsg)
		{
			int affectedRows = 0;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteCommand = conn.CreateCommand();
				sQLiteCommand.CommandText = sql;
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
				affectedRows = -1;
				errMsg = ex.ToString();
			}
			finally
			{
				if (sQLiteCommand != null)
				{
					sQLiteCommand.Dispose();
				}
			}
			return affectedRows;
		}
	}
}
