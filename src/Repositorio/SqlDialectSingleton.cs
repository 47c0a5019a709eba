/*
 * Each public method opens its own connection through GetDbConnection, builds its command in
 * CreateCommand and disposes both before it returns. No connection is kept between calls.
 * Parameters reach a command only through a setter delegate, such as the one Parametros builds;
 * Get always runs its command without parameters. Scalar results go through ConvertTo, which maps
 * NULL to the type's default. InsertHana is the one method that runs two commands on one
 * connection, so that the identity it reads comes from the same session as the insert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LicenseControlLib.ApiRequests.Interfaces;

namespace LicenseControlLib.Repositorio
{
    /// <summary>
    /// Runs the library's SQL through the ADO.NET provider named by the connection data, one
    /// connection per call.
    /// </summary>
    public class SqlDialectSingleton : ISqlDialect
    {
        public static ISqlDialect Instance { get; } = new SqlDialectSingleton();

        private SqlDialectSingleton()
        {
        }

        /// <summary>
        /// Binds the values in order as @p0, @p1...; HANA's ? markers take them by position.
        /// </summary>
        internal static Action<IDbCommand> Parametros(params object[] valores)
        {
            // The delegate keeps the array and adds the whole set each time it is invoked, so
            // applying it twice to one command would add every name twice.
            return command =>
            {
                for (var i = 0; i < valores.Length; i++)
                {
                    var parametro = command.CreateParameter();
                    parametro.ParameterName = "@p" + i;
                    // A C# null becomes DBNull.Value, which is how ADO.NET represents SQL NULL in
                    // a parameter.
                    parametro.Value = valores[i] ?? DBNull.Value;
                    command.Parameters.Add(parametro);
                }
            };
        }

        public IDbConnection GetDbConnection(DbConnectionString connectionParameter = null)
        {
            // The factory is found by the provider's invariant name, which must be registered, for
            // example in App.config. The caller gets an open connection and owns its disposal.
            var connection = DbProviderFactories.GetFactory(connectionParameter.ProviderName).CreateConnection();
            connection.ConnectionString = connectionParameter.ConnectionString;
            connection.Open();
            return connection;
        }

        public T ExecuteScalar<T>(string sql, DbConnectionString connectionParameter, Action<IDbCommand> parametersSetter = null)
        {
            using (var connection = GetDbConnection(connectionParameter))
            using (var command = CreateCommand(connection, sql, parametersSetter))
            {
                // ExecuteScalar reads the first column of the first row. When there is no row it
                // returns null, which ConvertTo turns into default(T).
                return ConvertTo<T>(command.ExecuteScalar());
            }
        }

        public List<T> Get<T>(string sql, DbConnectionString connectionParameter, Func<IDataReader, T> execucaoDataReader)
        {
            var list = new List<T>();
            using (var connection = GetDbConnection(connectionParameter))
            using (var command = CreateCommand(connection, sql, null))
            using (var reader = command.ExecuteReader())
            {
                // The mapper is called once per row while the reader is on that row. The list is
                // filled completely before the reader and connection close, so the mapper must
                // copy values out and not keep the reader.
                while (reader.Read())
                    list.Add(execucaoDataReader(reader));
            }
            return list;
        }

        public T GetScalar<T>(DbConnectionString connectionParameter, string sql)
        {
            return ExecuteScalar<T>(sql, connectionParameter);
        }

        public bool DbExists(DbConnectionString dbConnectionString, string dbName)
        {
            var sql = dbConnectionString.IsHana()
                ? "SELECT COUNT(*) FROM SYS.SCHEMAS WHERE SCHEMA_NAME = ?"
                : "SELECT COUNT(*) FROM sys.databases WHERE name = @p0";
            // HANA's ? marker takes the first parameter by position and ignores the @p0 name,
            // while SQL Server binds @p0 by name. A count of 1 gives true and 0 gives false.
            return ExecuteScalar<int>(sql, dbConnectionString, Parametros(dbName)) > 0;
        }

        /// <summary>
        /// Runs the insert and returns the identity it made, on the same connection.
        /// </summary>
        public T InsertHana<T>(string sql, string tableName, DbConnectionString connectionParameter, Action<IDbCommand> parametersSetter = null)
        {
            // CURRENT_IDENTITY_VALUE belongs to the session, so it must be read on the connection
            // that ran the insert; a new connection would not see the identity.
            using (var connection = GetDbConnection(connectionParameter))
            {
                using (var command = CreateCommand(connection, sql, parametersSetter))
                    command.ExecuteNonQuery();

                using (var command = CreateCommand(connection, "SELECT CURRENT_IDENTITY_VALUE() FROM DUMMY", null))
                    return ConvertTo<T>(command.ExecuteScalar());
            }
        }

        public void ExecuteSql(string sql, DbConnectionString connectionParameter, Action<IDbCommand> parametersSetter = null)
        {
            using (var connection = GetDbConnection(connectionParameter))
            using (var command = CreateCommand(connection, sql, parametersSetter))
            {
                command.ExecuteNonQuery();
            }
        }

        private static IDbCommand CreateCommand(IDbConnection connection, string sql, Action<IDbCommand> parametersSetter)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            parametersSetter?.Invoke(command);
            return command;
        }

        private static T ConvertTo<T>(object value)
        {
            // For example, a COUNT(*) of 3 returned as a long becomes the int 3 through
            // Convert.ChangeType. A value that cannot be converted throws.
            if (value == null || value is DBNull)
                return default(T);
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
