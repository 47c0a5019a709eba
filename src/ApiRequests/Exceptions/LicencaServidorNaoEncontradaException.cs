/*
 * Exception for a license missing on the server, with a default Portuguese message when none is
 * given.
 */
using System;

namespace LicenseControlLib.ApiRequests.Exceptions
{
    public class LicencaServidorNaoEncontradaException : Exception
    {
        public LicencaServidorNaoEncontradaException(string message = null) : base(message ?? "Licença não encontrada no servidor") { }
    }
}
