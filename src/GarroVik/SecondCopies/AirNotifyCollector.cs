using System;
using System.Data;
using System.IO;
using System.Collections.Generic;

using GarroVik;

namespace GarroVik
{
    /// <summary>
    /// Keeps pending app-notification statistics in one DataSet, one table per "account|device"
    /// pair, persisted to a local file and uploaded in batches of up to 50 rows per table.
    /// </summary>
    public class AirNotifyCollector
    {
        private readonly String _fileName = "";
        private DataSet _ds;

        private static readonly Object obj = new Object();
        private static readonly Object rowsLock = new Object();

        private static AirNotifyCollector _shares = null;
        public static AirNotifyCollector Shares
        {
            get
            {
                // Double-checked locking: the unlocked test avoids the lock on every call, the
                // second test inside the lock stops two threads from each creating an instance.
                if (_shares == null)
                {
                    lock (obj)
                    {
                        if (_shares == null) _shares = new AirNotifyCollector();
                    }
                }
                return _shares;
            }


        }
        private AirNotifyCollector()
        {
            this._fileName = Folder.AppFolder + "AirNotifyCollector.dat";
            // Any load failure is swallowed; if it throws after the file check, _ds can stay null
            // and later Send or AddNotify calls would fail.
            try
            {
                if (File.Exists(_fileName))
                {
                    _ds = Common.Deserialize<DataSet>(_fileName);
                }
                if (_ds == null)
                {
                    _ds = new DataSet();
                }
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Matches a single-object callback shape; the argument is ignored and the result is always
        /// true regardless of upload outcome.
        /// </summary>
        public bool Send(object obj)
        {
            this.Send();
            return true;
        }

        public void Send()
        {
            foreach( DataTable dt in _ds.Tables)
            {
                    // Table names are built as "accountId|deviceId" in AddNotify; any table not
                    // splitting into exactly two parts is skipped and never uploaded or cleared.
                    String[] strAry = dt.TableName.Split('|');
                    if (strAry.Length != 2)
                    {
                        continue;
                    }
                    string uuid = strAry[0];
                    string ipAddress = strAry[1];

                    JsonObject jsonNotify = new JsonObject {
                    { "host", uuid },
                    { "transfer_ip", ipAddress },
                    { "local_ip", Common.GetIPAddress() },
                    { "pkg", "" },
                    { "osver", Common.GetOSVersion() },
                    { "status", 0 },
                    { "coname", string.Empty },
                    { "dev_type", AirHelper.Biz_Device_Type},
                    { "device_id", AirSocket.Shares.UniqueID},
                };
                    JsonArray jsonNtyArr = new JsonArray();

                    // Only the first 50 rows go out per call, so a table with 120 rows needs three
                    // successful sends (50, 50, 20) to drain.
                    DataRow[] rows = GetSendRows(dt);

                    foreach (var drRow in rows)
                    {
                        if (drRow != null)
                        {
                            JsonObject tmp = JsonParser.ParseString(drRow["strData"].ToString());
                            if (tmp != null)
                            {
                                jsonNtyArr.Add(tmp);
                            }
                        }

                    }
                    // A table with no rows, or whose rows all fail to parse, is left untouched and
                    // no request is made.
                    if (jsonNtyArr.Count == 0)
                    {
                        continue;
                    }
                    jsonNotify.Add("notifies", jsonNtyArr);
                    string req_string = JsonParser.SaveString(jsonNotify);
                    // Rows are removed only after the server confirms success; on failure they
                    // stay and are resent next time, in the same order.
                    if (SendAppMsgStat(req_string))
                    {
                        // Removal matches by ID, so rows added by AddNotify while this request was
                        // in flight are not affected.
                        this.LockAdd(dt, rows, false);
                    }
                }
            
        }

        public bool SendAppMsgStat(string strReq)
        {
            // Only a reply that confirms success counts; a post that reports an error keeps the
            // batch.
            bool blnSucceed = false;
            try
            {
                string sendString = AirHelper.GetEncryptString(strReq);
                var webReturn = WebHelper.Shares.PostDataForTextHtml( AirSetting.UrlAppMsgStat, sendString);
                if (webReturn.NoError)
                {
                    blnSucceed = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(webReturn.ToString()));
                }
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex, "AddNotify json convert数据失败");
                blnSucceed = false;
            }
            return blnSucceed;
        }


        public void AddNotify(AirNotify notify,int enType)
        {

            var http_type = enType;
            var obj = new JsonObject();

            obj.Add("package", notify.ApkID);
            obj.Add("time", DateTimeHelper.ToUnixSeconds(notify.Date));
            obj.Add("api", notify.Device.SDKApiLevel);
            obj.Add("version", notify.Device.AppVersion);
            obj.Add("model", notify.Device.Model);
            obj.Add("device_id", notify.Device.DeviceID);
            obj.Add("http_type", http_type);

            // An absent account gives an empty first part, e.g. "|dev42", which still splits into
            // two parts and is uploaded with an empty host.
            string tableName = string.Format("{0}|{1}", AirSocket.Shares.BizUser?.AccountId ?? "", AirSocket.Shares.Biz_DeviceID);

            DataTable dt = null;

            // The table is created on first use with an auto-increment ID; Send relies on that ID
            // to delete exactly the rows it uploaded.
            if (_ds.Tables[tableName] == null)
            {
                DataTable tableNew = new DataTable();
                tableNew.TableName = tableName;
                DataColumn dtColumn = new DataColumn("ID");
                dtColumn.DataType = Type.GetType("System.Int64");
                dtColumn.AutoIncrement = true;
                dtColumn.AutoIncrementSeed = 1;
                dtColumn.AutoIncrementStep = 1;
                tableNew.Columns.Add(dtColumn);
                tableNew.Columns.Add("strData", Type.GetType("System.String"));
                _ds.Tables.Add(tableNew);
            }
            string strRow = JsonParser.SaveString(obj);
            dt = _ds.Tables[tableName];

            DataRow dr = dt.NewRow();
            dr["strData"] = strRow;

            // The row is created outside the lock and then added under rowsLock, so adds and
            // deletions on the shared tables do not interleave.
            this.LockAdd(dt, new DataRow[] { dr }, true);
        }

        public DataRow[] GetSendRows(DataTable dt)
        {
            int maxRow = 50;

            int rowCount = dt.Rows.Count;

            List<DataRow> objectList = new List<DataRow>();
            // Takes rows in table order, oldest first, capped at maxRow or the row count,
            // whichever is smaller.
            for (int i = 0; i < maxRow&& i< rowCount; i++)
            {
                objectList.Add(dt.Rows[i]);
            }

            return objectList.ToArray();
        }

        public void DeleteRow(DataRow[] rows)
        {
            if (rows == null || rows.Length == 0)
            {
                return;
            }
        }

        private void LockAdd(DataTable dt, DataRow[] rows, bool blnIsAdd)
        {
            lock (rowsLock)
            {
                try
                {
                    if (blnIsAdd)
                    {
                        foreach (var row in rows)
                        {
                            dt.Rows.Add(row);
                        }
                    }
                    else
                    {
                        // For each sent row, scans the table from the end and removes the first
                        // row with the same ID; an ID already gone is simply skipped.
                        for (var i = 0; i < rows.Length; i++)
                        {
                            for (var y = dt.Rows.Count - 1; y >= 0; y--)
                            {
                                if (dt.Rows[y]["ID"].ToString() == rows[i]["ID"].ToString())
                                {
                                    dt.Rows.RemoveAt(y);
                                    break;
                                }
                            }
                        }
                    }
                    rows = null;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "LockAdd报错");
                }
            }
        }

        /// <summary>
        /// Persists all tables, including unsent rows, so they survive a restart; write errors are
        /// swallowed.
        /// </summary>
        public void Save()
        {
            try
            {
                Common.Serialize(this._fileName, _ds);
            }
            catch
            {
            }
        }
    }
}
