/*
 * Sends each repository call as a synchronous JSON POST and sorts its failures into three stages:
 * transport errors, unreadable bodies and server error codes. Post blocks on the HttpClient tasks,
 * reads the body even when the status is not a success, deserializes it into the reply type, and
 * returns it only when the status is a success and the reply has no error code. Otherwise
 * ExcecaoDoErro maps the code to its own exception and fills an empty message from the code's
 * Description attribute.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Net.Http;
using System.Text;
using LicenseControlLib.ApiRequests.Exceptions;
using LicenseControlLib.ApiRequests.Models;
using Newtonsoft.Json;

namespace LicenseControlLib.ApiRequests.Repositories
{
    /// <summary>
    /// POSTs a request as JSON to the licence server named by the appSettings key
    /// LicenseServerUrl, and turns an error answer into the exception of its error code.
    /// </summary>
    public abstract class RepositorioDaApi : IDisposable
    {
        private const string ChaveDaUrlDoServidor = "LicenseServerUrl";
        /// <summary>
        /// One client per repository, reused by every call and released only through Dispose.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// The constraint lets Post read Codigo and Mensagem from any reply type.
        /// </summary>
        protected T Post<T>(string resource, object corpo) where T : RetornoDeErroDoServidor
        {
            string conteudo;
            HttpResponseMessage resposta;
            try
            {
                // The setting is read at each call, so a missing one fails here and not when the
                // repository is created.
                var url = ConfigurationManager.AppSettings[ChaveDaUrlDoServidor]
                          ?? throw new ConfigurationErrorsException($"A configuração {ChaveDaUrlDoServidor} não foi informada.");
                var json = new StringContent(JsonConvert.SerializeObject(corpo), Encoding.UTF8, "application/json");
                // The URL and the resource are joined with no separator, so LicenseServerUrl must
                // end with '/'. GetAwaiter().GetResult() rethrows the task's own exception rather
                // than an AggregateException, which is what lets the HttpRequestException catch
                // below match.
                resposta = _httpClient.PostAsync(url + resource, json).GetAwaiter().GetResult();
                conteudo = resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            catch (HttpRequestException ex)
            {
                // This catch comes before the general one, so an unreachable server is reported as
                // unavailable and not as a generic request error. A missing LicenseServerUrl
                // setting falls to the general catch instead.
                throw new ServidorIndisponivelException(resource: resource, innerException: ex);
            }
            catch (Exception ex)
            {
                throw new RequisicaoException(resource, ex);
            }

            T retorno;
            try
            {
                // An empty body deserializes to null, which is why the checks below use
                // null-conditional access.
                retorno = JsonConvert.DeserializeObject<T>(conteudo);
            }
            catch (JsonException ex)
            {
                throw new ComDadosDaRespostaException(ex.Message, resource, conteudo, ex);
            }

            // A 200 reply whose Codigo is "L019" still throws. A 500 reply with no code reaches
            // the default case with whatever message the body had.
            if (resposta.IsSuccessStatusCode && string.IsNullOrWhiteSpace(retorno?.Codigo))
                return retorno;

            throw ExcecaoDoErro(retorno?.Codigo, retorno?.Mensagem, resource, conteudo);
        }

        private static Exception ExcecaoDoErro(string codigo, string mensagem, string resource, string conteudo)
        {
            // A message sent by the server takes priority; the Description text is used only when
            // the server sent no message.
            if (string.IsNullOrWhiteSpace(mensagem) && Enum.TryParse(codigo, out ErrosDoServidor erro))
            {
                var descricao = (DescriptionAttribute)Attribute.GetCustomAttribute(
                    typeof(ErrosDoServidor).GetField(erro.ToString()), typeof(DescriptionAttribute));
                mensagem = descricao?.Description;
            }

            // Codes not listed here, including those that have a Description, become
            // ComDadosDaRespostaException with the resource and the raw body attached.
            switch (codigo)
            {
                case nameof(ErrosDoServidor.L001):
                    return new LicencaServidorNaoEncontradaException(mensagem);
                case nameof(ErrosDoServidor.L002):
                    return new SistemaServidorNaoEncontradoException(mensagem);
                case nameof(ErrosDoServidor.L019):
                    return new LimiteMaximoUsuariosPorLicencaException(mensagem);
                case nameof(ErrosDoServidor.L021):
                    return new CNPJNaoValidoParaProdutoPedidoException(mensagem);
                default:
                    return new ComDadosDaRespostaException(mensagem, resource, conteudo);
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
