using System;

namespace LicenseControlLib.Exceptions
{
    /// <summary>
    /// Raised when the SAP identifiers must be asked of the SLD server but no SLD link is set.
    /// </summary>
    public class ErroSLDServerVazioException : Exception
    {
        public ErroSLDServerVazioException() : base("O endereço do servidor SLD não foi informado.") { }
    }
}
