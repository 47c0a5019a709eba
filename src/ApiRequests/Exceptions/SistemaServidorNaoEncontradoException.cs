/*
 * Exception with a caller-supplied message for a system not found on the server.
 */
using System;

namespace LicenseControlLib.ApiRequests.Exceptions
{
    public class SistemaServidorNaoEncontradoException : Exception
    {
        public SistemaServidorNaoEncontradoException(string message) : base(message) { }
    }
}
