/*
 * Stores one tax id check result and converts it to and from a single ';'-joined line holding the
 * CNPJ, the IBGE municipality code, the last check time and the validity flag. The string
 * constructor reads back exactly what ToString writes, as long as no field contains ';'.
 */
using System;
using System.Globalization;

namespace LicenseControlLib.ApiRequests.Models
{
    /// <summary>
    /// One cached answer of the tax id check; as text its fields are joined by ';', never '|'.
    /// </summary>
    public class CNPJVerificado
    {
        private const char Separador = ';';

        public CNPJVerificado()
        {
        }

        public CNPJVerificado(string valor)
        {
            // A line with fewer than four fields throws IndexOutOfRangeException, and a bad date
            // or flag throws FormatException.
            var campos = valor.Split(Separador);
            CNPJ = campos[0];
            CodigoMunicipioIbge = campos[1];
            // RoundtripKind keeps the DateTimeKind that the "o" format wrote, so a local time
            // comes back as local.
            UltimaVerificacao = DateTime.Parse(campos[2], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            Valido = bool.Parse(campos[3]);
        }

        public string CNPJ { get; set; }
        public string CodigoMunicipioIbge { get; set; }
        public DateTime UltimaVerificacao { get; set; }
        public bool Valido { get; set; }

        public bool FoiVerificadoNosUltimosDias(int dias)
        {
            // With dias = 30, any check from exactly 30 days before now onward counts as recent;
            // dias = 0 accepts only checks stamped at or after this moment.
            return UltimaVerificacao >= DateTime.Now.AddDays(-dias);
        }

        public override string ToString()
        {
            // The bool is written as "True" or "False", which bool.Parse accepts when the
            // constructor reads it back.
            return string.Join(Separador.ToString(), CNPJ, CodigoMunicipioIbge,
                UltimaVerificacao.ToString("o", CultureInfo.InvariantCulture), Valido);
        }
    }
}
