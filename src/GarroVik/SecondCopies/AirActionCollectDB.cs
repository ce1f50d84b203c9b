/*
 * Keeps a queue of JSON strings in a single process-wide DataTable and persists it to an XML cache
 * file. The constructor loads the table from that file, or builds an empty one with an
 * auto-incrementing integer Id and a string Content column. Adds and deletes both go through
 * OperatorDataRow under one shared lock, and the read methods take the same lock. Changes stay in
 * memory until SaveDataTable writes the whole DataSet back to the file.
 */
using System;
using System.Data;
using System.IO;

namespace GarroVik
{
	// 操作反馈数据库
	public class AirActionCollectDB
	{
		private readonly string path; //DataTable的Xml缓存文件的路径
		private DataSet _dataSet;  //操作反馈数据集
		private DataTable _dataTable;        //存储操作反馈的数据

		/// <summary>
		/// Created lazily by Shares, which uses double-checked locking on padlock so that only one
		/// instance is constructed.
		/// </summary>
		private static AirActionCollectDB instance = null; //单例
		private static readonly object padlock = new object(); //单例锁
		/// <summary>
		/// Taken by the read methods and by OperatorDataRow, so reads and writes to the table do
		/// not overlap.
		/// </summary>
		private static readonly object lockitem = new object(); //操作锁

		public static AirActionCollectDB Shares
		{
			get
			{
				if (instance == null)
				{
					lock (padlock)
					{
						if (instance == null)
						{
							instance = new AirActionCollectDB();
						}
					}
				}
				return instance;
			}
		}

		private AirActionCollectDB()
		{
			path = Folder.CacheFolder + "Air_AirActionCollect.xml";
			try
			{
				if (File.Exists(path))
				{
					_dataSet = Common.Deserialize<DataSet>(path);
				}

				if (_dataSet == null)
				{
					_dataSet = new DataSet();
				}

				// A table found in the cached file is reused as it is, so rows saved earlier stay
				// available after a restart.
				if (_dataSet.Tables["AirCSDK_ActionCollect_List"] != null)
				{
					_dataTable = _dataSet.Tables["AirCSDK_ActionCollect_List"];
				}
				else
				{
					_dataTable = new DataTable();
					_dataTable.TableName = "AirCSDK_ActionCollect_List";

					var column1 = new DataColumn("Id");
					column1.DataType = Type.GetType("System.Int32");
					//列为自动增长的列 
					column1.AutoIncrement = true;
					column1.AutoIncrementSeed = 1;
					column1.AutoIncrementStep = 1;

					_dataTable.Columns.Add(column1);
					_dataTable.Columns.Add("Content", Type.GetType("System.String"));

					_dataSet.Tables.Add(_dataTable);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Air操作反馈数据库初始化异常");
			}
		}

		// 获取数量
		public int GetCount()
		{
			return _dataTable.Rows.Count;
		}

		// 获取所有行
		public DataRow[] GetAllRow()
		{
			lock (lockitem)
			{
				int rowCount = _dataTable.Rows.Count;
				var rows = new DataRow[rowCount];
				for (int i = 0; i < rowCount; i++)
				{
					rows[i] = _dataTable.Rows[i];
				}

				return rows;
			}
		}

		// 根据数量获取行数
		public DataRow[] GetRows(int rowCount)
		{
			lock (lockitem)
			{
				// Clamps the request to the rows present: with 10 rows, a request for 3 returns
				// rows 0 to 2, and with 2 rows, a request for 5 returns both.
				int tempRowCount = _dataTable.Rows.Count > rowCount ? rowCount : _dataTable.Rows.Count;
				var rows = new DataRow[tempRowCount];
				for (int i = 0; i < tempRowCount; i++)
				{
					rows[i] = _dataTable.Rows[i];
				}

				return rows;
			}
		}

		// 添加
		public void AddRow(string strJson)
		{
			try
			{
				// NewRow gives a row with the table's columns that is not yet in the table, so Id
				// is left to the auto-increment column.
				DataRow row = _dataTable.NewRow();
				row["Content"] = strJson;
				DataRow[] rows = new DataRow[1];
				rows[0] = row;
				OperatorDataRow(rows, true);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Air添加数据异常");
			}
		}

		// 删除
		public void DeleteRow(DataRow row)
		{
			if (row == null) return;
			DataRow[] rows = new DataRow[1];
			rows[0] = row;
			OperatorDataRow(rows, false);
		}

		public void DeleteRow(DataRow[] rows)
		{
			if (rows == null || rows.Length == 0)
			{
				return;
			}
			OperatorDataRow(rows, false);
		}

		// 操作 添加、删除
		private void OperatorDataRow(DataRow[] rows, bool isAdd)
		{
			lock (lockitem)
			{
				try
				{
					int count = _dataTable.Rows.Count;
					if (isAdd)
					{
						foreach (DataRow item in rows)
						{
							_dataTable.Rows.Add(item);
						}
					}
					else
					{
						for (int i = 0; i < rows.Length; i++)
						{
							// Rows are matched by the string form of Id, not by object identity,
							// so a row from an earlier read can still be deleted. Only the first
							// match, scanning from the end, is removed for each requested row.
							for (int index = _dataTable.Rows.Count - 1; index >= 0; index--)
							{
								if (_dataTable.Rows[index]["Id"].ToString() == rows[i]["Id"].ToString())
								{
									_dataTable.Rows.RemoveAt(index);
									break;
								}
							}
						}
					}
					rows = null;
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "操作Air添加删除数据报错!");
				}
			}
		}

		// 保存文件
		public void SaveDataTable()
		{
			try
			{
				// Writes the whole DataSet, including its table, to the path that was fixed in the
				// constructor.
				Common.Serialize(path, _dataSet);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Air保存收集数据异常");
			}
		}
	}
}
