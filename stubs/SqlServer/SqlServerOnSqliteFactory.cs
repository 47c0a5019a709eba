// Stand-in for SQL Server (no engine runs T-SQL here): an ADO.NET provider that runs the library's
// T-SQL on SQLite through Mono.Data.Sqlite. Register it in App.config under its own invariant name.
// Connection string: "Data Source" is a folder, "Initial Catalog" the main database; each database
// is the file <folder>/<name>.db, created from a seed <name>.sql in that folder on first use.
using System.Data.Common;

namespace SqlServerStandIn
{
    public sealed class SqlServerOnSqliteFactory : DbProviderFactory
    {
        public static readonly SqlServerOnSqliteFactory Instance = new SqlServerOnSqliteFactory();

        public override DbConnection CreateConnection()
        {
            return new SqlServerOnSqliteConnection();
        }
    }
}
