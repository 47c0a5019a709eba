using System.Linq;
using System.Text.RegularExpressions;

namespace LicenseControlLib.ApiRequests.Models
{
    /// <summary>
    /// Validates personal tax ids (CPF).
    /// </summary>
    public static class ServicoVerificacaoDeCpf
    {
        /// <summary>
        /// Accepts 11 digits raw or as XXX.XXX.XXX-XX, not all one digit, with both check digits
        /// right.
        /// </summary>
        public static bool EhUmCPF(string cpf)
        {
            if (string.IsNullOrWhiteSpace(cpf) || !Regex.IsMatch(cpf, @"^(?:\d{11}|\d{3}\.\d{3}\.\d{3}-\d{2})$"))
                return false;

            var digitos = cpf.Where(char.IsDigit).Select(c => c - '0').ToList();
            if (digitos.All(d => d == digitos[0]))
                return false;

            return digitos[9] == CalcularDigitoValidador(digitos, 9) && digitos[10] == CalcularDigitoValidador(digitos, 10);
        }

        /// <summary>
        /// Weighs the first quantidade digits from quantidade + 1 down to 2; a remainder below 2
        /// gives 0, otherwise 11 minus it.
        /// </summary>
        private static int CalcularDigitoValidador(System.Collections.Generic.List<int> digitos, int quantidade)
        {
            var soma = 0;
            for (var i = 0; i < quantidade; i++)
                soma += digitos[i] * (quantidade + 1 - i);

            var resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }
    }
}
