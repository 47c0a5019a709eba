// Stand-in for a SQL Server command: the T-SQL text is rewritten for SQLite when it runs.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class SqlServerOnSqliteCommand : DbCommand
    {
        private readonly SqliteCommand _sqlite;
        private DbConnection _connection;

        public SqlServerOnSqliteCommand(DbConnection connection, SqliteCommand sqlite)
        {
            _connection = connection;
            _sqlite = sqlite;
        }

        /// <summary>
        /// The text is held here and reaches SQLite, rewritten, only when the command runs, unlike
        /// SqlCommand, which sends its text unchanged.
        /// </summary>
        public override string CommandText { get; set; }

        public override int CommandTimeout { get => _sqlite.CommandTimeout; set => _sqlite.CommandTimeout = value; }

        public override CommandType CommandType { get => _sqlite.CommandType; set => _sqlite.CommandType = value; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get => _sqlite.UpdatedRowSource; set => _sqlite.UpdatedRowSource = value; }

        protected override DbConnection DbConnection { get => _connection; set => _connection = value; }

        protected override DbParameterCollection DbParameterCollection => _sqlite.Parameters;

        protected override DbTransaction DbTransaction { get => _sqlite.Transaction; set => _sqlite.Transaction = (SqliteTransaction)value; }

        public override void Cancel()
        {
            _sqlite.Cancel();
        }

        public override void Prepare()
        {
            Rewritten().Prepare();
        }

        protected override DbParameter CreateDbParameter()
        {
            return _sqlite.CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Rewritten().ExecuteReader(behavior);
        }

        public override int ExecuteNonQuery()
        {
            return Rewritten().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return Rewritten().ExecuteScalar();
        }

        private SqliteCommand Rewritten()
        {
            _sqlite.CommandText = TSqlToSqlite.Rewrite(CommandText);
            return _sqlite;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _sqlite.Dispose();
            base.Dispose(disposing);
        }
    }
}
