// Stand-in for System.Data.SQLite3 (a renamed copy of System.Data.SQLite, not in the repo): the
// classes and members the program calls, each handing the work on to Mono.Data.Sqlite.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite3
{
    public class SQLiteConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public SQLiteConnection(string connectionString) { Inner = new SqliteConnection(connectionString); }

        public ConnectionState State => Inner.State;
        public void Open() => Inner.Open();
        public void Close() => Inner.Close();
        public SQLiteCommand CreateCommand() => new SQLiteCommand(Inner.CreateCommand());
        public void Dispose() => Inner.Dispose();
    }

    public class SQLiteCommand : IDisposable
    {
        readonly SqliteCommand inner;

        internal SQLiteCommand(SqliteCommand command) { inner = command; Parameters = new SQLiteParameterCollection(command.Parameters); }

        public string CommandText { get => inner.CommandText; set => inner.CommandText = value; }
        public SQLiteParameterCollection Parameters { get; }

        /// <summary>Takes this library's transaction or one of Mono.Data.Sqlite's.</summary>
        public IDbTransaction Transaction
        {
            get => inner.Transaction;
            set => inner.Transaction = value is SQLiteTransaction t ? t.Inner : (SqliteTransaction)value;
        }

        public SQLiteDataReader ExecuteReader() => new SQLiteDataReader(inner.ExecuteReader());
        public int ExecuteNonQuery() => inner.ExecuteNonQuery();
        public void Dispose() => inner.Dispose();
    }

    public class SQLiteParameter
    {
        internal readonly SqliteParameter Inner = new SqliteParameter();
    }

    public class SQLiteParameterCollection
    {
        readonly SqliteParameterCollection inner;
        internal SQLiteParameterCollection(SqliteParameterCollection parameters) { inner = parameters; }
        public int Add(SQLiteParameter parameter) => inner.Add(parameter.Inner);
    }

    public class SQLiteTransaction : IDbTransaction
    {
        internal readonly SqliteTransaction Inner;
        internal SQLiteTransaction(SqliteTransaction transaction) { Inner = transaction; }

        public IDbConnection Connection => Inner.Connection;
        public IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public void Commit() => Inner.Commit();
        public void Rollback() => Inner.Rollback();
        public void Dispose() => Inner.Dispose();
    }

    public class SQLiteDataAdapter : IDisposable
    {
        readonly SqliteDataAdapter inner;
        public SQLiteDataAdapter(string commandText, SQLiteConnection connection) { inner = new SqliteDataAdapter(commandText, connection.Inner); }
        public int Fill(DataTable dataTable) => inner.Fill(dataTable);
        public void Dispose() => inner.Dispose();
    }

    /// <summary>A reader over Mono.Data.Sqlite's; a DbDataReader so that callers can keep it as an IDataReader.</summary>
    public class SQLiteDataReader : DbDataReader
    {
        readonly SqliteDataReader inner;
        internal SQLiteDataReader(SqliteDataReader reader) { inner = reader; }

        public override int FieldCount => inner.FieldCount;
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal);
        public override bool Read() => inner.Read();
        public override object this[int ordinal] => inner[ordinal];
        public override object this[string name] => inner[name];
        public override void Close() => inner.Close();
        protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }

        public override int Depth => inner.Depth;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override bool NextResult() => inner.NextResult();
        public override DataTable GetSchemaTable() => inner.GetSchemaTable();
        public override Collections.IEnumerator GetEnumerator() => inner.GetEnumerator();
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override object GetValue(int ordinal) => inner.GetValue(ordinal);
        public override int GetValues(object[] values) => inner.GetValues(values);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
        public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
        public override string GetString(int ordinal) => inner.GetString(ordinal);
    }
}
