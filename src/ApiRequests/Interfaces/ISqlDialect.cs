/*
 * Database access contract in which every operation receives a DbConnectionString: opening a
 * connection, running scalar queries and statements, mapping reader rows through a caller delegate
 * in Get, checking whether a named database exists, and a HANA-specific insert. The optional
 * Action<IDbCommand> callbacks let callers add parameters to the command before it runs.
 */
using LicenseControlLib.Repositorio;
using System;
using System.Collections.Generic;
using System.Data;

namespace LicenseControlLib.ApiRequests.Interfaces
{
    public interface ISqlDialect
    {
        IDbConnection GetDbConnection(DbConnectionString connectionParameter = null);

        T ExecuteScalar<T>(string sql, DbConnectionString connectionParameter, Action<IDbCommand> parametersSetter = null);

        List<T> Get<T>(string sql, DbConnectionString connectionParameter, Func<IDataReader, T> execucaoDataReader);

        T GetScalar<T>(DbConnectionString connectionParameter, string sql);

        bool DbExists(DbConnectionString dbConnectionString, string dbName);

        T InsertHana<T>(string sql, string tableName, DbConnectionString connectionParameter, Action<IDbCommand> parametersSetter = null);

        void ExecuteSql(string sql, DbConnectionString connectionParameter, Action<IDbCommand> parametersSetter = null);
    }
}
