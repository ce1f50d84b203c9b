using System;
using System.Data;
using System.IO;

namespace GarroVik
{
    // 操作反馈数据库
    public class ActionCollectDB
    {
        /// <summary>
        /// The path is built by plain concatenation, so Folder.CacheFolder must already end with a
        /// directory separator.
        /// </summary>
        private readonly string path; //DataTable的Xml缓存文件的路径
        private DataSet _dataSet;  //操作反馈数据集
        private DataTable _dataTable;        //存储操作反馈的数据

        private static ActionCollectDB instance = null; //单例
        private static readonly object padlock = new object(); //单例锁
        private static readonly object lockitem = new object(); //操作锁

        public static ActionCollectDB ShareInstance => Shares;
        public static ActionCollectDB Shares
        {
            get
            {
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = new ActionCollectDB();
                        }
                    }
                }
                return instance;
            }
        }

        private ActionCollectDB()
        {
            path = Folder.CacheFolder + "AirCSDK_ActionCollect.xml";
            try
            {
                if (File.Exists(path))
                {
                    // The load can yield null, which the next step replaces with an empty set so a
                    // missing or unreadable file starts an empty queue.
                    _dataSet = Common.Deserialize<DataSet>(path);
                }

                if (_dataSet == null)
                {
                    _dataSet = new DataSet();
                }

                // A table found in the loaded file is reused as is, so records saved earlier stay
                // in the queue.
                if (_dataSet.Tables["AirCSDK_ActionCollect_List"] != null)
                {
                    _dataTable = _dataSet.Tables["AirCSDK_ActionCollect_List"];
                }
                else
                {
                    _dataTable = new DataTable();
                    _dataTable.TableName = "AirCSDK_ActionCollect_List";

                    // Id is filled in automatically, starting at 1 and rising by 1, e.g. three
                    // adds to a new table give 1, 2, 3.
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
            catch
            {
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
            // The array holds the live row objects, not copies. Removing rows later does not
            // shrink an array already returned.
            int rowCount = _dataTable.Rows.Count;
            var rows = new DataRow[rowCount];
            for (int i = 0; i < rowCount; i++)
            {
                rows[i] = _dataTable.Rows[i];
            }

            return rows;
        }

        // 添加
        public void AddRow(string strJson)
        {
            try
            {
                // NewRow already gives the row its automatic Id. Only Content is set here, and the
                // row joins the table only when OperatorDataRow adds it.
                DataRow row = _dataTable.NewRow();
                row["Content"] = strJson;
                DataRow[] rows = new DataRow[1];
                rows[0] = row;
                OperatorDataRow(rows, true);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirAction 添加数据异常");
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
            // Adds and removals share one static lock, so changes from several threads are applied
            // one at a time.
            lock (lockitem)
            {

                try
                {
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
                            // Rows are matched by Id text rather than by object, so a row from any
                            // earlier listing still finds its live counterpart. Only the first
                            // match per given row is removed, and Ids with no match are skipped.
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
                    // A row that is detached or already removed makes reading its Id throw. The
                    // rest of that batch is then left undone and only logged.
                    Log.Warning(ex, "操作数据报错!");
                }
            }
        }

        // 保存文件
        public void SaveDataTable()
        {
            try
            {
                // Changes stay in memory until this is called. A failed write is ignored and the
                // file keeps its previous contents.
                Common.Serialize(path, _dataSet);
            }
            catch
            {
            }
        }
    }
}
