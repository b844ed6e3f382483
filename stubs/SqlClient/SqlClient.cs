// Stand-in for System.Data.SqlClient: no SQL Server runs here, so the program's SQL goes to a
// SQLite file through Microsoft.Data.Sqlite (connection string e.g. "Data Source=TaldeRa_UserActivity.db").
// Only the members the program calls are here. Of T-SQL it translates only what the program's
// queries use and SQLite lacks: three-part names (db.dbo.Table) and SELECT TOP n.
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection
    {
        internal readonly SqliteConnection sqlite;

        public SqlConnection(string connectionString)
        {
            sqlite = new SqliteConnection(connectionString);
        }

        public ConnectionState State
        {
            get { return sqlite.State; }
        }

        public void Open()
        {
            sqlite.Open();
            // Three threads hold connections to the same file: WAL lets readers and a writer work
            // at once, and the busy timeout makes a second writer wait instead of failing.
            using (SqliteCommand pragma = new SqliteCommand("PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000;", sqlite))
                pragma.ExecuteNonQuery();
        }

        public void Close()
        {
            sqlite.Close();
        }
    }

    public class SqlParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal SqlParameterCollection(SqliteParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        public DbParameter AddWithValue(string parameterName, object value)
        {
            return parameters.AddWithValue(parameterName, value);
        }

        public DbParameter Add(string parameterName, SqlDbType sqlDbType)
        {
            return parameters.Add(new SqliteParameter { ParameterName = parameterName });
        }
    }

    public class SqlCommand : IDisposable
    {
        private static readonly Regex threePartName = new Regex(@"(\[\w+\]|\w+)\.(\[dbo\]|dbo)\.", RegexOptions.IgnoreCase);
        private static readonly Regex selectTop = new Regex(@"\bSELECT\s+TOP\s+(\d+)\s*", RegexOptions.IgnoreCase);
        private readonly SqliteCommand command;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            command = new SqliteCommand();
            command.Connection = connection.sqlite;
            CommandText = cmdText;
            Parameters = new SqlParameterCollection(command.Parameters);
        }

        public SqlParameterCollection Parameters { get; private set; }

        public string CommandText
        {
            get { return command.CommandText; }
            set
            {
                string text = threePartName.Replace(value, "");
                Match top = selectTop.Match(text);
                if (top.Success)
                    text = selectTop.Replace(text, "SELECT ", 1) + " LIMIT " + top.Groups[1].Value;
                command.CommandText = text;
            }
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(command.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    public class SqlDataReader
    {
        private readonly SqliteDataReader reader;

        internal SqlDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool HasRows
        {
            get { return reader.HasRows; }
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public void Close()
        {
            reader.Close();
        }
    }
}
