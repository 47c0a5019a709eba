/*
 * Finds the SLD address in two ways. ValueSldFromCommon reads AccessUrl from the first SLIC row of
 * the common database, and it runs that query only after ExistsColumnAccessUrl reports that the
 * column exists. GetSldLicenseServer reads name, port and URL from the first LicenseServers row of
 * the SLD database. Both methods choose HANA or T-SQL quoting from the connection's server type
 * and run the query through SqlDialectSingleton. When no row is read, each gives an empty
 * SLDLicenseServersData, never null.
 */
using System;
using System.Linq;
using LicenseControlLib.ApiRequests.Interfaces;

namespace LicenseControlLib.Repositorio
{
    /// <summary>
    /// Reads the SLD address from SAP's common database (SLIC) and its SLD database
    /// (LicenseServers).
    /// </summary>
    public class SLDLicenseServers : ISLDLicenseServers
    {
        private const string CommonDataBaseName = "SBO-COMMON";
        private const string CommonHanaSchemaName = "SBOCOMMON";

        public static ISLDLicenseServers Instance { get; } = new SLDLicenseServers();

        public int ExistsColumnAccessUrl(DbConnectionString connectionString)
        {
            // HANA keeps the common data in a schema whose name has no hyphen, while SQL Server
            // keeps it in a database whose name has one.
            var dbName = connectionString.IsHana() ? CommonHanaSchemaName : CommonDataBaseName;
            return QueryService.ExistsColumn(connectionString, dbName, "AccessUrl", "SLIC");
        }

        public SLDLicenseServersData ValueSldFromCommon(DbConnectionString connectionString)
        {
            // A zero or negative count means the column is absent, so no SELECT is sent and every
            // member of the result stays null.
            if (ExistsColumnAccessUrl(connectionString) <= 0)
                return new SLDLicenseServersData();

            var query = connectionString.IsHana()
                ? "SELECT TOP 1 \"AccessUrl\" FROM \"" + CommonHanaSchemaName + "\".\"SLIC\""
                : "SELECT TOP 1 [AccessUrl] FROM [" + CommonDataBaseName + "]..[SLIC]";
            // DBNull as string gives null, so a NULL AccessUrl comes back as a null member rather
            // than throwing.
            return SqlDialectSingleton.Instance.Get(query, connectionString,
                       reader => new SLDLicenseServersData { AccessUrl = reader[0] as string })
                   .FirstOrDefault() ?? new SLDLicenseServersData();
        }

        public SLDLicenseServersData GetSldLicenseServer(DbConnectionString connectionString)
        {
            var query = connectionString.IsHana()
                ? "SELECT TOP 1 \"Name\", \"Port\", \"AccessUrl\" FROM \"SLDDATA\".\"LicenseServers\""
                : "SELECT TOP 1 [Name], [Port], [AccessUrl] FROM [SLDDATA]..[LicenseServers]";
            return SqlDialectSingleton.Instance.Get(query, connectionString, reader => new SLDLicenseServersData
                   {
                       Name = reader[0] as string,
                       Port = Convert.ToString(reader[1]),
                       AccessUrl = reader[2] as string
                   })
                   .FirstOrDefault() ?? new SLDLicenseServersData();
        }
    }
}
