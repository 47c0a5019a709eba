/*
 * Exception with a caller-supplied message for reaching the per-license user limit.
 */
using System;

namespace LicenseControlLib.ApiRequests.Exceptions
{
    public class LimiteMaximoUsuariosPorLicencaException : Exception
    {
        public LimiteMaximoUsuariosPorLicencaException(string message) : base(message) { }
    }
}
