/*
 * Unit-control response exposing a unit name and its quantity, which is kept as text and converted
 * on access.
 */
using System;

namespace LicenseControlLib.ApiRequests.Models
{
    public class RetornoDoControleDadosDaUnidade : RetornoDaLicenca
    {
        public string unidade;

        public string Unidade
        {
            get => unidade;
            set => unidade = value;
        }

        public string quantidade_da_unidade { get; set; }

        public int QuantidadeDaUnidade
        {
            // Convert.ToInt32 turns null text into 0 and "15" into 15, and throws FormatException
            // for non-numeric text.
            get => Convert.ToInt32(quantidade_da_unidade);
            set => quantidade_da_unidade = Convert.ToString(value);
        }
    }
}
