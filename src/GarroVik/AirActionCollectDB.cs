using System;
using System.Data;
using System.IO;


namespace GarroVik
{
    /// <summary>
    /// Second, separate queue with the same layout as ActionCollectDB but its own file, locks and
    /// instance; it adds GetRows for sending in batches.
    /// </summary>
    public class AirActionCollectDB
    {
        private string _dbFile = $"{Folder.CacheFolder}/AirAct.log.dll";

        private static AirActionCollectDB instance = null;

        public static AirActionCollectDB Shares => ShareInstance;
        /// <summary>
        /// Double-checked lazy creation: threads that see null take the lock, and only the first to
        /// enter builds the instance.
        /// </summary>
        public static AirActionCollectDB ShareInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                            instance = new AirActionCollectDB();
                    }
                }
                return instance;
            }
        }

        private DataSet _dataSet = null;
        private DataTable _dataTable = null;

        private AirActionCollectDB()
        {
            try
            {
                // If the file is absent or loads as null, an empty DataSet is used; if loading
                // throws, the error is logged and the table stays null.
                if (File.Exists(_dbFile))
                    _dataSet = Common.Deserialize<DataSet>(_dbFile);
                if (_dataSet == null)
                    _dataSet = new DataSet();

                if (_dataSet.Tables["WebOperateInfo"] != null)
                {
                    _dataTable = _dataSet.Tables["WebOperateInfo"];
                }
                else
                {
                    _dataTable = new DataTable() { TableName = "WebOperateInfo" };
                    // Auto-increment RowID starts at 1 and steps by 1; deletes match rows on this
                    // value.
                    DataColumn dataColumn = new DataColumn("RowID") { DataType = Type.GetType("System.Int32"), AutoIncrement = true, AutoIncrementSeed = 1, AutoIncrementStep = 1 };

                    _dataTable.Columns.Add(dataColumn);
                    _dataTable.Columns.Add("Json", Type.GetType("System.String"));
                    _dataSet.Tables.Add(_dataTable);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirActionCollectDB");
            }
        }

        public int GetCount()
        {
            return _dataTable.Rows.Count;
        }

        public DataRow[] GetAllRow()
        {
            lock (lockerDataTable)
            {
                int count = _dataTable.Rows.Count;
                DataRow[] rows = new DataRow[count];
                for (int i = 0; i < count; i++)
                {
                    rows[i] = _dataTable.Rows[i];
                }

                return rows;
            }
        }

        /// <summary>
        /// Takes up to rowCount rows from the front, oldest first; with 10 stored and rowCount 3 it
        /// returns rows 0 to 2, and with 2 stored it returns both. A negative rowCount makes the
        /// array allocation throw.
        /// </summary>
        public DataRow[] GetRows(int rowCount)
        {
            lock (lockerDataTable)
            {
                int count = _dataTable.Rows.Count > rowCount ? rowCount : _dataTable.Rows.Count;
                DataRow[] rows = new DataRow[count];
                for (int i = 0; i < count; i++)
                {
                    rows[i] = _dataTable.Rows[i];
                }
                return rows;
            }
        }

        public void AddRow(string strJson)
        {
            try
            {
                var newRow = _dataTable.NewRow();
                newRow["Json"] = strJson;
                // The row is detached until the locked add puts it in the table.
                AddOrDeleteRow(new DataRow[] { newRow }, true);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AddRow");
            }
        }

        public void DeleteRow(DataRow row)
        {
            if (row == null)
                return;

            AddOrDeleteRow(new DataRow[] { row }, false);
        }

        public void DeleteRow(DataRow[] rows)
        {
            if (rows == null || rows.Length == 0)
                return;

            AddOrDeleteRow(rows, false);
        }

        private static readonly object locker = new object();
        private static readonly object lockerDataTable = new object();

        private void AddOrDeleteRow(DataRow[] rows, bool IsAdd)
        {
            lock (lockerDataTable)
            {
                try
                {
                    if (IsAdd)
                    {
                        foreach (DataRow row in rows)
                            _dataTable.Rows.Add(row);
                    }
                    else
                    {
                        for (int i = 0; i < rows.Length; i++)
                        {
                            // Once the table is empty, the remaining requested rows are skipped.
                            if (_dataTable.Rows.Count <= 0) continue;
                            for (int j = _dataTable.Rows.Count - 1; j >= 0; j--)
                            {
                                // Rows are compared by RowID as text, and only one table row is
                                // removed per requested row.
                                if (_dataTable.Rows[j]["RowID"].ToString() != rows[i]["RowID"].ToString()) continue;
                                _dataTable.Rows.RemoveAt(j);
                                break;
                            }
                        }
                    }

                    rows = null;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirActionCollectDB.AddOrDeleteRow");
                }

            }
        }

        public void SaveDataTable()
        {
            try
            {
                // Saves the full DataSet to this queue's own file, overwriting it; failures are
                // logged and not rethrown.
                Common.Serialize<DataSet>(_dbFile, _dataSet);

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SaveDataTable");
            }
        }
    }
}
