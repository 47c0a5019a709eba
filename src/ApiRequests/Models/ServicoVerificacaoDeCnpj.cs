/*
 * Validates CNPJ strings, numeric or alphanumeric, by format and two check digits, and keeps a
 * list of CNPJVerificado results from earlier checks. Entries are keyed by the CNPJ stripped of
 * dots, slash and hyphen plus a trimmed IBGE municipality code, where null and empty codes match;
 * overloads without a code use the empty one. AtualizarListaComCNPJ mutates the list in place, and
 * two lookups read it, one requiring a check within one day, one a caller-given tolerance. The
 * list travels as '|'-joined text passed through LicenseServiceEncryptAndDecrypt with the class
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LicenseControlLib.ApiRequests.Models
{
    public static class ServicoVerificacaoDeCnpj
    {
        private const string KeyHash = "YOUR_KEY_HASH";

        /// <summary>
        /// Serializes each entry with its ToString, joins the results with '|' and encrypts them;
        /// an empty list joins to an empty string before encryption.
        /// </summary>
        public static string ObterStringParaLista(List<CNPJVerificado> lista)
        {
            var listaString = lista.Select(x => x.ToString());
            return LicenseServiceEncryptAndDecrypt.Encrypt(string.Join("|", listaString), KeyHash);
        }

        /// <summary>
        /// Reverses ObterStringParaLista: blank input, or input that decrypts to blank text, yields
        /// an empty list instead of an error.
        /// </summary>
        public static List<CNPJVerificado> ObterListaParaString(string valores)
        {
            if (string.IsNullOrWhiteSpace(valores))
                return new List<CNPJVerificado>();

            valores = LicenseServiceEncryptAndDecrypt.Decrypt(valores, KeyHash);

            if (string.IsNullOrWhiteSpace(valores))
                return new List<CNPJVerificado>();

            // Blank pieces, such as one left by a trailing '|', are dropped before each remaining
            // piece is parsed by the CNPJVerificado string constructor.
            return valores.Split('|')
                          .Where(x => !string.IsNullOrWhiteSpace(x))
                          .Select(x => new CNPJVerificado(x))
                          .ToList();
        }

        public static void AtualizarListaComCNPJ(List<CNPJVerificado> lista, string cnpj, bool valido)
        {
            AtualizarListaComCNPJ(lista, cnpj, string.Empty, valido);
        }

        /// <summary>
        /// Upserts a cached result. An entry with the same unformatted CNPJ and trimmed code gets
        /// its flag and local DateTime.Now timestamp refreshed; otherwise a new entry is appended,
        /// so repeated calls for the same pair add no second entry.
        /// </summary>
        public static void AtualizarListaComCNPJ(List<CNPJVerificado> lista, string cnpj, string codigoMunicipioIbge, bool valido)
        {
            var cnpjSemFormatacao = cnpj = RemoverFormatacao(cnpj);
            var codigoIbge = NormalizarCodigoMunicipioIbge(codigoMunicipioIbge);
            // The stored CNPJ is compared as it is while the stored code is trimmed; entries added
            // by this method already hold the unformatted CNPJ.
            var cnpjEncontrado = lista.FirstOrDefault(x => x.CNPJ == cnpjSemFormatacao
                                                        && NormalizarCodigoMunicipioIbge(x.CodigoMunicipioIbge) == codigoIbge);

            if (cnpjEncontrado != null)
            {
                cnpjEncontrado.Valido = valido;
                cnpjEncontrado.UltimaVerificacao = DateTime.Now;
                return;
            }

            lista.Add(new CNPJVerificado
            {
                CNPJ = cnpj,
                CodigoMunicipioIbge = codigoIbge,
                UltimaVerificacao = DateTime.Now,
                Valido = valido
            });
        }

        public static bool? CNPJValidoLocalmente(List<CNPJVerificado> lista, string cnpj)
        {
            return CNPJValidoLocalmente(lista, cnpj, string.Empty);
        }

        /// <summary>
        /// Returns the cached flag only when a matching entry passes
        /// FoiVerificadoNosUltimosDias(1). Otherwise it returns null, so a missing entry and a
        /// stale one give the same answer.
        /// </summary>
        public static bool? CNPJValidoLocalmente(List<CNPJVerificado> lista, string cnpj, string codigoMunicipioIbge)
        {
            var cnpjSemFormatacao = RemoverFormatacao(cnpj);
            var codigoIbge = NormalizarCodigoMunicipioIbge(codigoMunicipioIbge);
            var cnpjEncontrado = lista.FirstOrDefault(x => x.CNPJ == cnpjSemFormatacao
                                                        && NormalizarCodigoMunicipioIbge(x.CodigoMunicipioIbge) == codigoIbge);

            return cnpjEncontrado?.FoiVerificadoNosUltimosDias(1) == true
                    ? cnpjEncontrado.Valido
                    : (bool?)null;
        }

        public static bool CNPJValidoEmContingencia(List<CNPJVerificado> lista, string cnpj, int diasDeTolerancia)
        {
            return CNPJValidoEmContingencia(lista, cnpj, string.Empty, diasDeTolerancia);
        }

        /// <summary>
        /// Stricter fallback: true only when a matching entry exists, was marked valid and passes
        /// FoiVerificadoNosUltimosDias with the given tolerance. A missing, invalid or stale entry
        /// gives false, never null.
        /// </summary>
        public static bool CNPJValidoEmContingencia(List<CNPJVerificado> lista, string cnpj, string codigoMunicipioIbge, int diasDeTolerancia)
        {
            var cnpjSemFormatacao = RemoverFormatacao(cnpj);
            var codigoIbge = NormalizarCodigoMunicipioIbge(codigoMunicipioIbge);
            var cnpjEncontrado = lista.FirstOrDefault(x => x.CNPJ == cnpjSemFormatacao
                                                        && NormalizarCodigoMunicipioIbge(x.CodigoMunicipioIbge) == codigoIbge);

            return cnpjEncontrado != null
                   && cnpjEncontrado.Valido
                   && cnpjEncontrado.FoiVerificadoNosUltimosDias(diasDeTolerancia);
        }

        /// <summary>
        /// Checks the shape first, then strips formatting, rejects repeated-character strings and
        /// finally verifies the check digits; any failing step returns false without throwing.
        /// </summary>
        public static bool EhUmCNPJ(string cnpj)
        {
            if (string.IsNullOrWhiteSpace(cnpj))
                return false;

            if (!_estaNoPadraoCNPJ(cnpj))
                return false;

            cnpj = _removerCaracteresEspeciais(cnpj);

            // An all-same string such as 00000000000000 would pass the check digits, because a
            // zero sum gives digits 0 and 0, so it is rejected here.
            if (_ehUmaSequenciaDeNumerosOuLetras(cnpj))
                return false;

            return _validarCNPJ(cnpj);
        }

        private static bool _estaNoPadraoCNPJ(string cnpj)
        {
            // Accepts exactly 14 characters, twelve letters or digits followed by two digits,
            // either bare or in the full XX.XXX.XXX/XXXX-XX mask. Partial masks fail, and the
            // check digits must be numeric.
            var regex = @"^(?:[A-Za-z0-9]{12}[0-9]{2}|[A-Za-z0-9]{2}\.[A-Za-z0-9]{3}\.[A-Za-z0-9]{3}/[A-Za-z0-9]{4}-[0-9]{2})$";

            return Regex.IsMatch(cnpj, regex);
        }

        private static string _removerCaracteresEspeciais(string cnpj)
        {
            return RemoverFormatacao(cnpj);
        }

        private static string RemoverFormatacao(string cnpj)
        {
            return (cnpj ?? string.Empty)
                .Replace(".", string.Empty)
                .Replace("/", string.Empty)
                .Replace("-", string.Empty);
        }

        private static string NormalizarCodigoMunicipioIbge(string codigoMunicipioIbge)
        {
            return (codigoMunicipioIbge ?? string.Empty).Trim();
        }

        private static bool _ehUmaSequenciaDeNumerosOuLetras(string cnpj)
        {
            return cnpj.All(c => c == cnpj[0]);
        }

        private static bool _validarCNPJ(string cnpj)
        {
            List<int> listaNumerosCnpj;

            // Without letters every character is a digit, since the pattern allows only letters
            // and digits, so int.Parse cannot fail here.
            if (!_cnpjPossuiCaracteresAlfabeticos(cnpj))
            {
                listaNumerosCnpj = cnpj.Select(x => int.Parse(x.ToString())).ToList();
            }
            else
            {
                listaNumerosCnpj = _converterCaracteresParaNumericos(cnpj);
            }

            // The first check digit comes from the first twelve values; the pattern guarantees
            // fourteen characters remain after stripping, so GetRange has enough items.
            var primeiroDigitoValidador = _calcularPrimeiroDigitoValidador(listaNumerosCnpj.GetRange(0, 12));

            var segundoDigitoValidador = _calcularSegundoDigitoValidador(listaNumerosCnpj, primeiroDigitoValidador);

            var digitosValidadores = primeiroDigitoValidador.ToString() + segundoDigitoValidador.ToString();

            // Compares the computed pair as text with the input's last two characters; for
            // example, computed 8 and 1 must appear as a trailing "81".
            return cnpj.EndsWith(digitosValidadores);
        }

        private static bool _cnpjPossuiCaracteresAlfabeticos(string cnpj)
        {
            var regex = ".*[A-Za-z].*";

            return Regex.IsMatch(cnpj, regex);
        }

        private static List<int> _converterCaracteresParaNumericos(string cnpj)
        {
            var objetosNumericos = new List<int>();

            foreach (var caracter in cnpj)
            {
                objetosNumericos.Add(_converterCaracterParaNumero(caracter));
            }

            return objetosNumericos;
        }

        private static int _converterCaracterParaNumero(char caracter)
        {
            // Maps a character to its upper-cased code minus 48. Letters become 17 for A up to 42
            // for Z, and digits keep their own value because '0' is 17 positions below 'A', so '7'
            // gives 7; lower-case letters count as upper case.
            var diferencaParaConverter = char.ToUpper(caracter) - 'A';

            var numeroConvertido = 17 + diferencaParaConverter;

            return numeroConvertido;
        }

        private static int _calcularPrimeiroDigitoValidador(List<int> listaNumerosCnpj)
        {
            var arrayPeso = new int[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };

            return _calcularDigitoValidador(listaNumerosCnpj, arrayPeso);
        }

        private static int _calcularSegundoDigitoValidador(List<int> listaNumerosCnpj, int primeiroDigitoValidador)
        {
            // The second digit reuses the first twelve values and appends the computed first
            // digit, not the one in the input, with weights starting at 6.
            var arrayPeso = new int[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };

            var listaNumerosParaSegundoValidador = listaNumerosCnpj.GetRange(0, 12);

            listaNumerosParaSegundoValidador.Add(primeiroDigitoValidador);

            return _calcularDigitoValidador(listaNumerosParaSegundoValidador, arrayPeso);
        }

        private static int _calcularDigitoValidador(List<int> listaNumerosCnpj, int[] arrayPeso)
        {
            var soma = 0;

            for (var i = 0; i < arrayPeso.Length; i++)
            {
                soma += listaNumerosCnpj[i] * arrayPeso[i];
            }

            // Modulo 11 on the weighted sum: a remainder of 0 or 1 gives digit 0, otherwise the
            // digit is 11 minus the remainder. For example, a sum of 102 leaves 3 and yields 8,
            // and a sum of 120 leaves 10 and yields 1.
            var resto = soma % 11;

            if (resto >= 2)
                return 11 - resto;

            return 0;
        }
    }
}
