/*
 * Checks the Brazilian tax-id validators and the local cache of verified CNPJs. EhUmCNPJ accepts
 * masked or bare 14-character ids, including letters in the first twelve positions. It rejects a
 * wrong check digit, all-equal digits, a short id or a letter in a check-digit position. EhUmCPF
 * is tested the same way for 11 digits. The cache tests turn a list into a string and back, then
 * query it by CNPJ, optionally with a municipality code, and in contingency within a day limit.
 */
using System;
using System.Collections.Generic;
using LicenseControlLib.ApiRequests.Models;
using Xunit;

namespace LicenseControlLib.Tests
{
    public class TaxIdTests
    {
        [Theory]
        [InlineData("11.222.333/0001-81", true)]
        [InlineData("11222333000181", true)]
        [InlineData("12.ABC.345/01DE-35", true)]
        [InlineData("11.222.333/0001-82", false)]
        [InlineData("11111111111111", false)]
        [InlineData("11.222.333/0001-8", false)]
        [InlineData("1122233300018A", false)]
        public void EhUmCNPJ(string cnpj, bool expected)
        {
            Assert.Equal(expected, ServicoVerificacaoDeCnpj.EhUmCNPJ(cnpj));
        }

        [Theory]
        [InlineData("529.982.247-25", true)]
        [InlineData("52998224725", true)]
        [InlineData("529.982.247-24", false)]
        [InlineData("529.982.247-15", false)]
        [InlineData("111.111.111-11", false)]
        [InlineData("5299822472", false)]
        public void EhUmCPF(string cpf, bool expected)
        {
            Assert.Equal(expected, ServicoVerificacaoDeCpf.EhUmCPF(cpf));
        }

        [Fact]
        public void TheCnpjCacheReadsBackAndAnswersWithinItsDays()
        {
            var list = new List<CNPJVerificado>();
            // Masked CNPJ and padded municipality code; later lookups with the bare CNPJ and
            // trimmed code must match, so both are normalised on store or compare.
            ServicoVerificacaoDeCnpj.AtualizarListaComCNPJ(list, "11.222.333/0001-81", " 3550308 ", true);
            // Entry two days old with an empty municipality code: contingency accepts it with a
            // 7-day limit and refuses it with 1.
            list.Add(new CNPJVerificado { CNPJ = "12ABC34501DE35", CodigoMunicipioIbge = "", UltimaVerificacao = DateTime.Now.AddDays(-2), Valido = true });

            var read = ServicoVerificacaoDeCnpj.ObterListaParaString(ServicoVerificacaoDeCnpj.ObterStringParaLista(list));

            Assert.Equal(list[0].ToString(), read[0].ToString());
            Assert.Equal(true, ServicoVerificacaoDeCnpj.CNPJValidoLocalmente(read, "11222333000181", "3550308"));
            // Null without a municipality code even though the stored entry is valid, so a local
            // answer needs the code to match.
            Assert.Null(ServicoVerificacaoDeCnpj.CNPJValidoLocalmente(read, "11222333000181"));
            Assert.Null(ServicoVerificacaoDeCnpj.CNPJValidoLocalmente(read, "12.ABC.345/01DE-35"));
            Assert.True(ServicoVerificacaoDeCnpj.CNPJValidoEmContingencia(read, "12.ABC.345/01DE-35", 7));
            Assert.False(ServicoVerificacaoDeCnpj.CNPJValidoEmContingencia(read, "12.ABC.345/01DE-35", 1));
        }

        [Fact]
        public void ACnpjSavedAsInvalidIsNotValidInContingency()
        {
            var list = new List<CNPJVerificado>();
            ServicoVerificacaoDeCnpj.AtualizarListaComCNPJ(list, "11222333000181", true);
            // The same CNPJ in another format replaces the earlier entry instead of adding one,
            // and the newer false result wins.
            ServicoVerificacaoDeCnpj.AtualizarListaComCNPJ(list, "11.222.333/0001-81", false);

            Assert.Single(list);
            Assert.Equal(false, ServicoVerificacaoDeCnpj.CNPJValidoLocalmente(list, "11222333000181"));
            Assert.False(ServicoVerificacaoDeCnpj.CNPJValidoEmContingencia(list, "11222333000181", 7));
        }
    }
}
