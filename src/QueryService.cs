/*
 * Offers one call per schema or server query and picks the SQL Server or HANA text from IsHana. On
 * HANA the schema, table and column names are bound in order through '?' parameters. On SQL Server
 * the database name goes into a three-part name, and the text refers to @p1 and @p2 from the same
 * Parametros list. The count methods return raw counts, so 0 means absent.
 */
using System;
using System.Linq;
using LicenseControlLib.Repositorio;

namespace LicenseControlLib
{
    /// <summary>
    /// Catalogue and server queries, each in its SQL Server and its HANA form; values go as
    /// parameters, names of databases and schemas in the text.
    /// </summary>
    public static class QueryService
    {
        /// <summary>
        /// TemOBancoSldData looks for the SLD database by this name.
        /// </summary>
        private const string SldDataBaseName = "SLDDATA";

        /// <summary>
        /// On SQL Server, INFORMATION_SCHEMA.TABLES covers every schema, so a table name used in
        /// two schemas counts 2; callers should test for a count above 0, not for 1.
        /// </summary>
        public static int ExistsTableSql(DbConnectionString connectionString, string dbName, string tableName)
        {
            var query = connectionString.IsHana()
                ? "SELECT COUNT(*) FROM SYS.TABLES WHERE SCHEMA_NAME = ? AND TABLE_NAME = ?"
                : "SELECT COUNT(*) FROM [" + dbName + "].INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p1";
            return SqlDialectSingleton.Instance.ExecuteScalar<int>(query, connectionString,
                SqlDialectSingleton.Parametros(dbName, tableName));
        }

        /// <summary>
        /// Same counting rule as ExistsTableSql, with the column also matched.
        /// </summary>
        public static int ExistsColumn(DbConnectionString connectionString, string dbName, string columnName, string tableName)
        {
            var query = connectionString.IsHana()
                ? "SELECT COUNT(*) FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = ? AND TABLE_NAME = ? AND COLUMN_NAME = ?"
                : "SELECT COUNT(*) FROM [" + dbName + "].INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @p1 AND COLUMN_NAME = @p2";
            return SqlDialectSingleton.Instance.ExecuteScalar<int>(query, connectionString,
                SqlDialectSingleton.Parametros(dbName, tableName, columnName));
        }

        /// <summary>
        /// The type with its length, e.g. nvarchar(4000); a length of -1 is nvarchar(max). Empty
        /// when the column does not exist.
        /// </summary>
        public static string GetColumnDataType(DbConnectionString connectionString, string dbName, string tableName, string columnName)
        {
            var isHana = connectionString.IsHana();
            var parametros = SqlDialectSingleton.Parametros(dbName, tableName, columnName);
            var query = isHana
                ? "SELECT DATA_TYPE_NAME FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = ? AND TABLE_NAME = ? AND COLUMN_NAME = ?"
                : "SELECT DATA_TYPE FROM [" + dbName + "].INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @p1 AND COLUMN_NAME = @p2";
            var dataType = SqlDialectSingleton.Instance.ExecuteScalar<string>(query, connectionString, parametros);
            // HANA returns only the type name, and a missing column returns empty. Only a SQL
            // Server column that exists goes on to the length lookup.
            if (isHana || string.IsNullOrEmpty(dataType))
                return dataType ?? string.Empty;

            query = "SELECT CHARACTER_MAXIMUM_LENGTH FROM [" + dbName + "].INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @p1 AND COLUMN_NAME = @p2";
            // The lookup reuses the parameter list, so table and column bind the same way. For
            // example, varchar with length 100 gives "varchar(100)", and a length of 0 returns the
            // bare type name.
            var length = SqlDialectSingleton.Instance.ExecuteScalar<int>(query, connectionString, parametros);
            if (length == 0)
                return dataType;
            return dataType + "(" + (length == -1 ? "max" : length.ToString()) + ")";
        }

        /// <summary>
        /// A table without a primary key gets PK_[table] on Id.
        /// </summary>
        public static void AlterPrimaryKeyIfWrong(DbConnectionString connectionString, string dbName, string tableName)
        {
            var isHana = connectionString.IsHana();
            var query = isHana
                ? "SELECT COUNT(*) FROM SYS.CONSTRAINTS WHERE SCHEMA_NAME = ? AND TABLE_NAME = ? AND IS_PRIMARY_KEY = 'TRUE'"
                : "SELECT COUNT(*) FROM [" + dbName + "].INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE TABLE_NAME = @p1 AND CONSTRAINT_TYPE = 'PRIMARY KEY'";
            // Any primary key counts, whatever its columns, so an existing key is left as it is.
            if (SqlDialectSingleton.Instance.ExecuteScalar<int>(query, connectionString, SqlDialectSingleton.Parametros(dbName, tableName)) > 0)
                return;

            // Both forms need a column named Id and fail if it is missing. The SQL Server form
            // uses [db]..[table], which resolves the table in the default schema.
            query = isHana
                ? "ALTER TABLE \"" + dbName + "\".\"" + tableName + "\" ADD CONSTRAINT \"PK_" + tableName + "\" PRIMARY KEY (\"Id\")"
                : "ALTER TABLE [" + dbName + "]..[" + tableName + "] ADD CONSTRAINT [PK_" + tableName + "] PRIMARY KEY CLUSTERED ([Id] ASC)";
            SqlDialectSingleton.Instance.ExecuteSql(query, connectionString);
        }

        public static DateTime GetServerDate(DbConnectionString connectionString)
        {
            // The time comes from the database server's clock, not the client machine's.
            var query = connectionString.IsHana() ? "SELECT CURRENT_TIMESTAMP FROM DUMMY" : "SELECT GETDATE()";
            return SqlDialectSingleton.Instance.GetScalar<DateTime>(connectionString, query);
        }

        public static string GetDataBaseVersion(DbConnectionString connectionString)
        {
            var query = connectionString.IsHana() ? "SELECT VERSION FROM SYS.M_DATABASE" : "SELECT @@VERSION";
            return SqlDialectSingleton.Instance.GetScalar<string>(connectionString, query);
        }

        /// <summary>
        /// Version of the company database's CINF, the connection's own database.
        /// </summary>
        public static string GetSapVersion(DbConnectionString connectionString)
        {
            // Reads the connection's own database, because the table name has no database or
            // schema prefix.
            var query = connectionString.IsHana() ? "SELECT TOP 1 \"Version\" FROM \"CINF\"" : "SELECT TOP 1 [Version] FROM [CINF]";
            return SqlDialectSingleton.Instance.GetScalar<string>(connectionString, query);
        }

        public static bool TemOBancoSldData(DbConnectionString connectionString)
        {
            // Only the existence of a database with this name is checked, not its contents.
            return SqlDialectSingleton.Instance.DbExists(connectionString, SldDataBaseName);
        }
    }
}
