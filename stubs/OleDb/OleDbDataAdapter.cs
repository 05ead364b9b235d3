// Stands in for System.Data.OleDb.OleDbDataAdapter of the Jet 4.0 provider: fills tables and
// their schema (with primary keys for MissingSchemaAction.AddWithKey) from SQLite through
// Mono.Data.Sqlite; only the members the code calls.
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal sealed class OleDbDataAdapter : IDisposable
    {
        public OleDbDataAdapter() { }

        public OleDbDataAdapter(string selectCommandText, OleDbConnection connection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, connection);
        }

        public OleDbCommand SelectCommand { get; set; }
        public MissingSchemaAction MissingSchemaAction { get; set; } = MissingSchemaAction.Add;

        private T Run<T>(Func<SqliteDataAdapter, T> action)
        {
            using (SqliteCommand command = SelectCommand.ToSqlite())
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(command))
            {
                adapter.MissingSchemaAction = MissingSchemaAction;
                return action(adapter);
            }
        }

        public DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType, string srcTable)
        {
            return Run(a => a.FillSchema(dataSet, schemaType, srcTable));
        }

        public int Fill(DataTable dataTable) { return Run(a => a.Fill(dataTable)); }

        public int Fill(DataSet dataSet, string srcTable) { return Run(a => a.Fill(dataSet, srcTable)); }

        public void Dispose() { }
    }
}
