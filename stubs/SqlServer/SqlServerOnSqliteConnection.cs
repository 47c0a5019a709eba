// Stand-in for a SQL Server connection: every database of the folder attached to one SQLite
// connection under its own name, the Initial Catalog first so that unqualified names resolve to it.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class SqlServerOnSqliteConnection : DbConnection
    {
        private readonly SqliteConnection _sqlite = new SqliteConnection("Data Source=:memory:");
        private string _folder;
        private string _catalog;

        public override string ConnectionString { get; set; }

        public override string Database => _catalog;

        public override string DataSource => _folder;

        public override string ServerVersion => _sqlite.ServerVersion;

        public override ConnectionState State => _sqlite.State;

        /// <summary>
        /// Data Source is read as a folder of database files here, whereas SqlConnection reads it
        /// as a server name.
        /// </summary>
        public override void Open()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            _folder = (string)builder["Data Source"];
            _catalog = (string)builder["Initial Catalog"];
            _sqlite.Open();

            var others = Directory.GetFiles(_folder, "*.db").Concat(Directory.GetFiles(_folder, "*.sql"))
                .Select(Path.GetFileNameWithoutExtension)
                .Where(name => !string.Equals(name, _catalog, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase);
            foreach (var name in new[] { _catalog }.Concat(others))
                Attach(name);
        }

        private void Attach(string name)
        {
            var file = Path.Combine(_folder, name + ".db");
            var seed = Path.Combine(_folder, name + ".sql");
            if (!File.Exists(file) && File.Exists(seed))
            {
                using (var created = new SqliteConnection("Data Source=" + file))
                using (var command = created.CreateCommand())
                {
                    created.Open();
                    command.CommandText = File.ReadAllText(seed);
                    command.ExecuteNonQuery();
                }
            }

            using (var command = _sqlite.CreateCommand())
            {
                command.CommandText = "ATTACH DATABASE @file AS [" + name + "]";
                command.Parameters.Add(new SqliteParameter("@file", file));
                command.ExecuteNonQuery();
            }
        }

        public override void Close()
        {
            _sqlite.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            // This always throws, whereas SqlConnection switches to the named database.
            throw new NotSupportedException("Use the database's name in the query.");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return _sqlite.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerOnSqliteCommand(this, _sqlite.CreateCommand());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _sqlite.Dispose();
            base.Dispose(disposing);
        }
    }
}
