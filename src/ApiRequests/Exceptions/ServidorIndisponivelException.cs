/*
 * Specialization of ComDadosDaRespostaException for an unreachable server. It forwards resource,
 * response and inner exception unchanged and supplies the same default message, so handlers of the
 * base type also catch it and it shares the base ToString report.
 */
using System;

namespace LicenseControlLib.ApiRequests.Exceptions
{
    public class ServidorIndisponivelException : ComDadosDaRespostaException
    {
        public ServidorIndisponivelException(string message = null, string resource = null, string responseContent = null, Exception innerException = null)
                         : base(message ?? "Não foi possivel conectar ao servidor remoto", resource, responseContent, innerException)
        { }
    }
}
