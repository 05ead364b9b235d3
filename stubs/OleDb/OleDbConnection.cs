// Stands in for System.Data.OleDb.OleDbConnection and OleDbSchemaGuid with the Jet 4.0 provider
// (Access .mdb files). Opens the "Data Source" of the Jet connection string as a SQLite database
// through Mono.Data.Sqlite; only the members the code calls.
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal sealed class OleDbConnection : IDisposable
    {
        internal SqliteConnection Sqlite;

        public OleDbConnection() { }

        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        public string ConnectionString { get; set; }

        public void Open()
        {
            // Paths are built with '\'; a missing file is an error as with Jet, not a new database.
            string file = Regex.Match(ConnectionString, @"Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value;
            if (Path.DirectorySeparatorChar == '/') file = file.Replace('\\', '/');
            Sqlite = new SqliteConnection("Data Source=" + file + ";FailIfMissing=True");
            Sqlite.Open();
        }

        public void Close()
        {
            if (Sqlite != null) Sqlite.Close();
            Sqlite = null;
        }

        public void Dispose() { Close(); }

        public DataTable GetSchema(string collectionName) { return Sqlite.GetSchema(collectionName); }

        /// <summary>Only the Columns rowset is used: restrictions are catalog, schema, table, column.</summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            return Sqlite.GetSchema("Columns", Array.ConvertAll(restrictions, r => r as string));
        }
    }

    internal static class OleDbSchemaGuid
    {
        public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
    }
}
