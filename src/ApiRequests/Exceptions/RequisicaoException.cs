/*
 * Exception for a failed request that names the requested path in its message and keeps the
 * original error as inner exception.
 */
using System;

namespace LicenseControlLib.ApiRequests.Exceptions
{
    public class RequisicaoException : Exception
    {
        public RequisicaoException(string path, Exception innerException) : base($"Ocorreu um erro ao requisitar para {path}.", innerException) { }
    }
}
