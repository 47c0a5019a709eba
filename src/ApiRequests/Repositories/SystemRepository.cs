/*
 * Posts installation-level data: the online registration, and a snapshot of the environment with
 * the SAP user count and the tax ids. Both calls go through RepositorioDaApi.Post and return its
 * typed reply.
 */
using System.Collections.Generic;
using LicenseControlLib.ApiRequests.Models;
using LicenseControlLib.Models;

namespace LicenseControlLib.ApiRequests.Repositories
{
    /// <summary>
    /// The licence server's calls about the SAP installation.
    /// </summary>
    public class SystemRepository : RepositorioDaApi
    {
        public RetornoDoRegistroOnline RegistroOnline(RequisicaoDoRegistroOnline requisicao)
        {
            return Post<RetornoDoRegistroOnline>("sistema/registro_online", requisicao.InSnakeCase());
        }

        public RetornoDaLicenca DadosDoSistema(DadosDoAmbiente dadosDoAmbiente, int contagemDeUsuarios, List<string> cnpjs)
        {
            // JsonConvert with default settings writes dados_do_ambiente using DadosDoAmbiente's
            // own PascalCase property names, unlike the snake_case keys beside it. A null cnpjs
            // list is sent as JSON null.
            return Post<RetornoDaLicenca>("sistema/dados", new
            {
                dados_do_ambiente = dadosDoAmbiente,
                quantidade_de_usuarios = contagemDeUsuarios,
                cnpjs
            });
        }
    }
}
