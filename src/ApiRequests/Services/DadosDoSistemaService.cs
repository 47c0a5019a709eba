/*
 * Reads SAP user data from the OUSR table of the company database through SqlDialectSingleton,
 * choosing the SQL Server or HANA form of each query. SalvarDadosDoSistemaNoServidor counts the
 * users, asks the optional dataExtractionService for fiscal ids and posts both, with the
 * environment, through SystemRepository. If dataExtractionService was not set before that call,
 * the tax ids go as null. The service owns its SystemRepository and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LicenseControlLib.ApiRequests.Models;
using LicenseControlLib.ApiRequests.Repositories;
using LicenseControlLib.DataExtraction;
using LicenseControlLib.Models;
using LicenseControlLib.Repositorio;

namespace LicenseControlLib.ApiRequests.Services
{
    /// <summary>
    /// Reads the SAP users of the company database and sends the installation's data to the
    /// licence server.
    /// </summary>
    public class DadosDoSistemaService : IDisposable
    {
        private const string ConsultaDosUsuarios = "SELECT [USER_CODE], [U_NAME], [SUPERUSER] FROM [OUSR]";
        private readonly DbConnectionString _connectionString;
        /// <summary>
        /// Each service creates its own repository, and with it its own HttpClient, which Dispose
        /// releases.
        /// </summary>
        private readonly SystemRepository _systemRepository = new SystemRepository();

        public DadosDoSistemaService(DbConnectionString connectionString)
        {
            _connectionString = connectionString;
        }

        public IDataExtractionService dataExtractionService { get; set; }

        public List<UsuarioDoSap> ObterUsuariosDoSap()
        {
            // Only this query is converted with ReplaceForHana; the count query below is written
            // out by hand in both dialects.
            var query = _connectionString.IsHana() ? _connectionString.ReplaceForHana(ConsultaDosUsuarios) : ConsultaDosUsuarios;
            // The `as string` casts turn database nulls into null strings instead of throwing.
            return SqlDialectSingleton.Instance.Get(query, _connectionString, reader => new UsuarioDoSap
            {
                CodigoDoUsuario = reader[0] as string,
                NomeDoUsuario = reader[1] as string,
                SuperUsuario = reader[2] as string
            });
        }

        /// <summary>
        /// Throws, naming the user, when SAP has no user of that code.
        /// </summary>
        public UsuarioDoSap ObterUsuarioDoSapPor(string userCode)
        {
            // Loads every user and filters in memory; the match is ordinal and case-sensitive, so
            // "manager" does not find "MANAGER".
            return ObterUsuariosDoSap().FirstOrDefault(usuario => usuario.CodigoDoUsuario == userCode)
                   ?? throw new Exception($"Usuário [{userCode}] não encontrado no SAP.");
        }

        public ContagemDeUsuariosDoSap ObterContagemDeUsuarios()
        {
            var query = _connectionString.IsHana() ? "SELECT COUNT(*) FROM \"OUSR\"" : "SELECT COUNT(*) FROM [OUSR]";
            return new ContagemDeUsuariosDoSap
            {
                ContagemDeUsuarios = SqlDialectSingleton.Instance.GetScalar<int>(_connectionString, query)
            };
        }

        public void SalvarDadosDoSistemaNoServidor(DadosDoAmbiente dadosDoAmbiente)
        {
            // The user count is read from the database again on every call, so it reflects the
            // users at the moment of sending.
            _systemRepository.DadosDoSistema(dadosDoAmbiente, ObterContagemDeUsuarios().ContagemDeUsuarios,
                dataExtractionService?.GetFiscalIds());
        }

        public void Dispose()
        {
            _systemRepository.Dispose();
        }
    }
}
