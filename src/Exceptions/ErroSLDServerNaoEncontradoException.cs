using System;

namespace LicenseControlLib.Exceptions
{
    /// <summary>
    /// Raised when neither the common database nor the SLD database gives an SLD link.
    /// </summary>
    public class ErroSLDServerNaoEncontradoException : Exception
    {
        public ErroSLDServerNaoEncontradoException() : base("Servidor SLD não encontrado na base de dados do SAP.") { }
    }
}
