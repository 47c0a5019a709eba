/*
 * Contract for reading SLD license server data and checking the access-URL column, each call given
 * a DbConnectionString.
 */
using LicenseControlLib.Repositorio;

namespace LicenseControlLib.ApiRequests.Interfaces
{
    public interface ISLDLicenseServers
    {
        SLDLicenseServersData ValueSldFromCommon(DbConnectionString connectionString);

        int ExistsColumnAccessUrl(DbConnectionString connectionString);

        SLDLicenseServersData GetSldLicenseServer(DbConnectionString connectionString);
    }
}
