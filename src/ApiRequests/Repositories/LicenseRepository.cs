/*
 * Maps each licence operation to its server resource and posts the request's snake_case body
 * through the inherited Post, which returns the typed reply or throws the exception for the
 * server's error code. The methods keep no state between calls apart from the inherited
 * HttpClient.
 */
using LicenseControlLib.ApiRequests.Models;

namespace LicenseControlLib.ApiRequests.Repositories
{
    /// <summary>
    /// The licence server's calls about a licence.
    /// </summary>
    public class LicenseRepository : RepositorioDaApi
    {
        public RetornoDaChaveDaLicenca ChaveDaLicenca(RequisicaoDaChaveDaLicenca requisicao)
        {
            // The resource is appended directly to the LicenseServerUrl setting, so that setting
            // decides the full address.
            return Post<RetornoDaChaveDaLicenca>("licenca/chave", requisicao.InSnakeCase());
        }

        public RetornoDaLicencaOk LicencaOk(RequisicaoDaLicencaOk requisicao)
        {
            return Post<RetornoDaLicencaOk>("licenca/ok", requisicao.InSnakeCase());
        }

        public RetornoDoCnpjValido CNPJValido(RequisicaoDoCnpjValido requisicao)
        {
            return Post<RetornoDoCnpjValido>("licenca/cnpj_valido", requisicao.InSnakeCase());
        }

        public RetornoDoControleDadosDaUnidade DadosControleDaUnidade(RequisicaoDoControleDadosDaUnidade requisicao)
        {
            return Post<RetornoDoControleDadosDaUnidade>("licenca/controle_dados_da_unidade", requisicao.InSnakeCase());
        }

        /// <summary>
        /// The request carries both the licence hash and a user name, and the reply comes from the
        /// same licenca/usuarios resource.
        /// </summary>
        public RetornoDosUsuariosDaLicenca GetLinkedUsersFromLicense(RequisicaoDosUsuariosDaLicenca requisicao)
        {
            return Post<RetornoDosUsuariosDaLicenca>("licenca/usuarios", requisicao.InSnakeCase());
        }
    }
}
