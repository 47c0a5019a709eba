using LicenseControlLib.Enums;

namespace LicenseControlLib.Repositorio
{
    /// <summary>
    /// Connection data of the company database; ProviderName is the ADO.NET invariant name.
    /// </summary>
    public class DbConnectionString
    {
        private const string SqlServerProviderName = "System.Data.SqlClient";
        private const string HanaProviderName = "Sap.Data.Hana";
        private string _providerName;

        public DbServerType ServerType { get; set; }

        public string ConnectionString { get; set; }

        /// <summary>
        /// When not set, SQL Server's client, or HANA's for a HANA server.
        /// </summary>
        public string ProviderName
        {
            get => string.IsNullOrWhiteSpace(_providerName) ? (IsHana() ? HanaProviderName : SqlServerProviderName) : _providerName;
            set => _providerName = value;
        }

        public bool IsHana()
        {
            return ServerType == DbServerType.Hana;
        }

        /// <summary>
        /// Turns T-SQL names, [A]..[B] and [x], into HANA's "A"."B" and "x".
        /// </summary>
        public string ReplaceForHana(string query)
        {
            return query.Replace("]..[", "\".\"").Replace("[", "\"").Replace("]", "\"");
        }
    }
}
