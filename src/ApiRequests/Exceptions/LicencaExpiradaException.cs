/*
 * Exception whose message names the product whose license has expired.
 */
using System;

namespace LicenseControlLib.ApiRequests.Exceptions
{
    public class LicencaExpiradaException : Exception
    {
        public LicencaExpiradaException(string produto) : base($"Licença expirada para produto {produto}") { }
    }
}
