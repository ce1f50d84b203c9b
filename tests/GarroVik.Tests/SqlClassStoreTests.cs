using System;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The local stores (AirNotifyDB, AirMsgDB, AirFileTransferDB) keep their records through
    /// SqlClass over Mono.Data.Sqlite: a record written in a transaction with parameters must be
    /// read back from the file after reconnecting, and a failed statement must be reported.
    /// </summary>
    public class SqlClassStoreTests
    {
        [Fact]
        public void StoredMessageIsReadBackFromTheFileAndFailuresAreReported()
        {
            string file = Path.Combine(Path.GetTempPath(), "garrovik-store-" + Guid.NewGuid().ToString("N") + ".db");
            string connectionString = "Data Source=" + file;
            try
            {
                string error = string.Empty;
                SqliteConnection conn = SqlClass.CreateConnection(connectionString);
                Assert.NotNull(conn);
                Assert.Equal(ConnectionState.Open, conn.State);
                Assert.Equal(0, SqlClass.ExecuteNoneQuery("CREATE TABLE [Msg](PID INTEGER PRIMARY KEY, MsgFrom TEXT, Content TEXT, MsgDate INTEGER)", conn));

                using (SqliteTransaction transaction = conn.BeginTransaction())
                {
                    var paras = new[]
                    {
                        new SqliteParameter("@from", "device-7"),
                        new SqliteParameter("@content", "it's \"quoted\" 设备"),
                        new SqliteParameter("@date", 1700000000L),
                    };
                    Assert.Equal(1, SqlClass.ExecuteNoneQuery("INSERT INTO [Msg](MsgFrom, Content, MsgDate) VALUES(@from, @content, @date)", conn, paras, transaction, ref error));
                    transaction.Commit();
                }
                Assert.Equal(-1, SqlClass.ExecuteNoneQuery("INSERT INTO [Missing](x) VALUES(1)", conn, null, null, ref error));
                Assert.Contains("Missing", error);
                conn.Close();

                conn = SqlClass.CreateConnection(connectionString);
                DataTable table = SqlClass.ExecuteSQL("SELECT MsgFrom, Content, MsgDate FROM [Msg] WHERE MsgFrom = 'device-7'", conn);
                Assert.NotNull(table);
                Assert.Equal(1, table.Rows.Count);
                Assert.Equal("it's \"quoted\" 设备", table.Rows[0]["Content"]);
                Assert.Equal(1700000000L, Convert.ToInt64(table.Rows[0]["MsgDate"]));
                Assert.True(SqlClass.CheckExistData("SELECT 1 FROM [Msg] WHERE MsgFrom = 'device-7'", conn, ref error));
                Assert.False(SqlClass.CheckExistData("SELECT 1 FROM [Msg] WHERE MsgFrom = 'other'", conn, ref error));
                Assert.Null(SqlClass.ExecuteSQL("SELECT nothing FROM [Msg]", conn));
                conn.Close();
            }
            finally
            {
                SqliteConnection.ClearAllPools();
                File.Delete(file);
            }
        }
    }
}
