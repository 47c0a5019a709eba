/*
 * Exception carrying a caller-supplied message about a CNPJ not accepted for an order product.
 */
using System;

namespace LicenseControlLib.ApiRequests.Exceptions
{
    public class CNPJNaoValidoParaProdutoPedidoException : Exception
    {
        public CNPJNaoValidoParaProdutoPedidoException(string message) : base(message) { }
    }
}
