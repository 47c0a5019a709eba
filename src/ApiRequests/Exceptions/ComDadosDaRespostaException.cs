/*
 * Exception for failed remote calls that keeps the API resource and the raw response text beside
 * the message. When no message is given it uses a fixed Portuguese connection-failure text;
 * ServidorIndisponivelException derives from it.
 */
using System;
using System.Collections.Generic;

namespace LicenseControlLib.ApiRequests.Exceptions
{
    public class ComDadosDaRespostaException : Exception
    {
        public ComDadosDaRespostaException(string message = null, string resource = null, string responseContent = null, Exception innerException = null)
                                : base(message ?? "Não foi possivel conectar ao servidor remoto", innerException)
        {
            this.Resource = resource;
            this.ResponseContent = responseContent;
        }

        /// <summary>
        /// Recurso da API HTTP
        /// </summary>
        public string Resource { get; }

        /// <summary>
        /// Conteúdo da resposta recebida
        /// </summary>
        public string ResponseContent { get; }

        /// <summary>
        /// Builds a multi-line report joined with CRLF. It holds the type name and message, then
        /// the resource line even when the resource is null, the response only when non-empty, the
        /// stack trace and the inner exception's own ToString.
        /// </summary>
        public override string ToString()
        {
            var dataList = new List<string>() { $"{GetType().Name}: {Message}" };
            dataList.Add($"Resource: {Resource}");
            if (!string.IsNullOrEmpty(ResponseContent))
                dataList.Add($"Response Content: {ResponseContent}");

            dataList.Add($"StackTrace: {StackTrace}");

            if (InnerException != null)
                dataList.Add($@"InnerException: {InnerException}");

            return string.Join("\r\n", dataList);
        }
    }
}
