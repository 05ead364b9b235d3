// Stands in for System.Data.OleDb.OleDbCommand of the Jet 4.0 provider. Hands the SQL to SQLite,
// mending only what Jet SQL needs here: "SELECT TOP n ..." and @parameters bound by position.
// SQLite itself takes the True/False literals, gives null from ExecuteScalar when no row is found,
// and lets a command run while a reader on the same connection is open; the shipped databases
// declare the code columns COLLATE NOCASE, since Jet compares text without regard to case.
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal sealed class OleDbCommand : IDisposable
    {
        public OleDbCommand() { }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public CommandType CommandType { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        internal SqliteCommand ToSqlite()
        {
            SqliteCommand command = new SqliteCommand(Connection.Sqlite);
            string sql = Regex.Replace(CommandText, @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", "SELECT $2 LIMIT $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Jet binds the n-th placeholder to the n-th parameter whatever their names.
            int n = 0;
            command.CommandText = Regex.Replace(sql, @"@\w+", m =>
            {
                command.Parameters.Add(new SqliteParameter("@p" + n, Parameters[n].Value ?? DBNull.Value));
                return "@p" + n++;
            });
            return command;
        }

        public OleDbDataReader ExecuteReader() { return new OleDbDataReader(ToSqlite()); }

        public object ExecuteScalar()
        {
            using (SqliteCommand command = ToSqlite()) return command.ExecuteScalar();
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite()) return command.ExecuteNonQuery();
        }

        public void Dispose() { }
    }
}
