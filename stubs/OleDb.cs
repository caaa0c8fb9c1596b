// Stand-in for System.Data.OleDb with the Jet (Access) provider, which Mono does not implement.
// The members the control calls hand on to SQLite through Mono.Data.Sqlite: the file named by
// "Data Source" in the connection string is an SQLite database. Access's IsNull(x) is registered
// as a function, and it and a column named Delete after a table name (both keywords to SQLite)
// are quoted, so the control's Access SQL runs as written. Compiled into the library, where these
// types take precedence.
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(AccessIsNull));
        }

        public OleDbConnection() : this("") { }

        public OleDbConnection(string connectionString)
        {
            Match m = Regex.Match(connectionString ?? "", @"Data Source=([^;]*)", RegexOptions.IgnoreCase);
            Inner = new SqliteConnection(m.Success ? "Data Source=" + m.Groups[1].Value : "");
        }

        public ConnectionState State { get { return Inner.State; } }
        public void Open() { Inner.Open(); }
        public void Close() { Inner.Close(); }
        public void Dispose() { Inner.Dispose(); }
    }

    public class OleDbCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private OleDbConnection connection;

        public OleDbCommand() { }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public OleDbConnection Connection
        {
            get { return connection; }
            set { connection = value; inner.Connection = value == null ? null : value.Inner; }
        }
        public OleDbParameterCollection Parameters { get { return new OleDbParameterCollection(inner); } }

        internal SqliteCommand Prepared()
        {
            // Jet takes these two names where SQLite reads keywords: quoted, they are names again.
            inner.CommandText = Regex.Replace(CommandText, @"(?<=\.)Delete\b|\bIsNull(?=\s*\()", "[$0]", RegexOptions.IgnoreCase);
            return inner;
        }

        public int ExecuteNonQuery() { return Prepared().ExecuteNonQuery(); }
        public object ExecuteScalar() { return Prepared().ExecuteScalar(); }
        public OleDbDataReader ExecuteReader() { return new OleDbDataReader(Prepared().ExecuteReader()); }
        public OleDbDataReader ExecuteReader(CommandBehavior behavior) { return new OleDbDataReader(Prepared().ExecuteReader(behavior)); }
    }

    public class OleDbParameterCollection
    {
        private readonly SqliteCommand command;
        internal OleDbParameterCollection(SqliteCommand command) { this.command = command; }

        // Jet takes positional "?" parameters; they bind in the order they are added.
        public void AddWithValue(string name, object value)
        {
            command.Parameters.Add(new SqliteParameter { Value = value });
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly SqliteDataReader inner;
        internal OleDbDataReader(SqliteDataReader inner) { this.inner = inner; }

        public bool HasRows { get { return inner.HasRows; } }
        public object this[string name] { get { return inner[name]; } }
        public bool Read() { return inner.Read(); }
        public int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public string GetString(int i) { return inner.GetString(i); }
        public object GetValue(int i) { return inner.GetValue(i); }
        public void Close() { inner.Close(); }
        public void Dispose() { inner.Dispose(); }
    }

    public class OleDbDataAdapter
    {
        public OleDbDataAdapter() { }
        public OleDbDataAdapter(string selectCommandText, OleDbConnection connection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, connection);
        }

        public OleDbCommand SelectCommand { get; set; }
        public int Fill(DataSet dataSet) { return new SqliteDataAdapter(SelectCommand.Prepared()).Fill(dataSet); }
        public int Fill(DataTable dataTable) { return new SqliteDataAdapter(SelectCommand.Prepared()).Fill(dataTable); }
    }

    [SqliteFunction(Name = "IsNull", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class AccessIsNull : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return args[0] == null || args[0] is DBNull ? 1 : 0;
        }
    }
}
