using System;
using System.Data;
using System.IO;


namespace GarroVik
{
	/// <summary>
	/// Process-wide store of pending action records as JSON strings in one table, reloaded from the
	/// cache file on first use and written back only when SaveDataTable is called.
	/// </summary>
	public class ActionCollectDB
	{
	    private string mDBFile = Folder.CacheFolder + "/cache.log.dll";

        private static ActionCollectDB instance = null;
        /// <summary>
        /// Double-checked lazy creation: the outer null test skips the lock once built, and the
        /// inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static ActionCollectDB ShareInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                            instance = new ActionCollectDB();
                    }
                }
                return instance;
            }
        }
		private DataSet mDataSet=null;
        private DataTable mDataTable=null;

        private ActionCollectDB()
        {
            try
            {
                // A missing file, or a load that yields null, falls through to an empty DataSet; a
                // load that throws is swallowed and leaves the table null, so later calls then
                // throw.
                if (File.Exists(mDBFile))
                    mDataSet = Common.Deserialize<DataSet>(mDBFile);
                if (mDataSet == null)
                    mDataSet = new DataSet();

                // A loaded file brings its own table and columns, so the schema below applies only
                // to a fresh store.
                if (mDataSet.Tables["WebOperateInfo"] != null)
                {
                    mDataTable = mDataSet.Tables["WebOperateInfo"];
                }
                else
                {
                    mDataTable = new DataTable() { TableName = "WebOperateInfo" };
                    // RowID numbers rows 1, 2, 3... and is the only key used to match rows on
                    // delete.
                    DataColumn dataColumn = new DataColumn("RowID") { DataType = Type.GetType("System.Int32"), AutoIncrement = true, AutoIncrementSeed = 1, AutoIncrementStep = 1 };

                    mDataTable.Columns.Add(dataColumn);
                    mDataTable.Columns.Add("Json", Type.GetType("System.String"));
                    mDataSet.Tables.Add(mDataTable);
                    
                }
            }
            catch { }
        }

        public int GetCount()
        {
            return mDataTable.Rows.Count;
        }

        /// <summary>
        /// Returns a snapshot array of the same row objects; adds or deletes made later do not
        /// change its length.
        /// </summary>
        public DataRow[] GetAllRow()
        {
            int count = mDataTable.Rows.Count;
            DataRow[] rows = new DataRow[count];
            for (int i = 0; i < count; i++)
            {
                rows[i] = mDataTable.Rows[i];
            }

            return rows;
        }

        public void AddRow(string strJson)
        {
            try
            {
                var newRow = mDataTable.NewRow();
                newRow["Json"] = strJson;
                // NewRow only builds a detached row; it joins the table, and gets counted, inside
                // the locked add.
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
                            mDataTable.Rows.Add(row);
                    }
                    else
                    {
                        // Each requested row is matched by RowID text, and only the first match
                        // found scanning from the end is removed; rows with no match are skipped.
                        for (int i = 0; i < rows.Length; i++)
                        {
                            if (mDataTable.Rows.Count > 0)
                            {
                                for (int j = mDataTable.Rows.Count - 1; j >= 0; j--)
                                {
                                    if (mDataTable.Rows[j]["RowID"].ToString() == rows[i]["RowID"].ToString())
                                    {
                                        mDataTable.Rows.RemoveAt(j);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    rows = null;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AddOrDeleteRow");
                }

            }
        }

        public void SaveDataTable()
        {
            try
            {
                // Writes the whole DataSet, including rows not yet sent, and replaces any earlier
                // file; a failure is silently ignored.
                Common.Serialize<DataSet>(mDBFile, mDataSet);

            }
            catch { }
        }
	}
}
