// Stands in for System.Data.SQLite (SQLiteConnection, SQLiteCommand, SQLiteDataReader), whose native
// SQLite.Interop part does not load under Mono on Linux. Only the members MISADEX.CR.CPL calls; each
// hands on to Mono.Data.Sqlite, which runs over Debian's libsqlite3.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public SQLiteConnection(string connectionString)
        {
            Inner = new SqliteConnection(connectionString);
        }

        public void Open() => Inner.Open();

        public void Close() => Inner.Close();

        public void Dispose() => Inner.Dispose();

        public SQLiteCommand CreateCommand() => new SQLiteCommand(null, this);
    }

    public class SQLiteCommand : IDisposable
    {
        private readonly SqliteCommand inner;

        public SQLiteCommand(string commandText, SQLiteConnection connection)
        {
            inner = connection.Inner.CreateCommand();
            inner.CommandText = commandText;
            Parameters = new SQLiteParameterCollection(inner.Parameters);
        }

        public string CommandText { get => inner.CommandText; set => inner.CommandText = value; }

        public SQLiteParameterCollection Parameters { get; }

        public int ExecuteNonQuery() => inner.ExecuteNonQuery();

        public SQLiteDataReader ExecuteReader() => new SQLiteDataReader(inner.ExecuteReader());

        public void Dispose() => inner.Dispose();
    }

    public class SQLiteParameterCollection
    {
        private readonly SqliteParameterCollection inner;

        internal SQLiteParameterCollection(SqliteParameterCollection inner)
        {
            this.inner = inner;
        }

        /// <summary>
        /// Returns the DbParameter made by Mono.Data.Sqlite, where the library's
        /// SQLiteParameterCollection.Add returns an SQLiteParameter, so callers can use only
        /// DbParameter members.
        /// </summary>
        public DbParameter Add(string parameterName, DbType parameterType) => inner.Add(parameterName, parameterType);
    }

    public class SQLiteDataReader : IDisposable
    {
        private readonly SqliteDataReader inner;

        internal SQLiteDataReader(SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public bool Read() => inner.Read();

        public object GetValue(int i) => inner.GetValue(i);

        public int GetInt32(int i) => inner.GetInt32(i);

        public string GetString(int i) => inner.GetString(i);

        public void Close() => inner.Close();

        public void Dispose() => inner.Dispose();
    }
}
