using System;

namespace LicenseControlLib.Exceptions
{
    /// <summary>
    /// The message names the SLD link that failed; the inner exception says why.
    /// </summary>
    public class ErroSLDServerException : Exception
    {
        public ErroSLDServerException(string sldLink, Exception innerException)
            : base($"Não foi possível obter os dados do SAP pelo servidor SLD [{sldLink}].", innerException) { }
    }
}
