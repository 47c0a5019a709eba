/*
 * Runs licence calls against RefusingListener, which answers every request on the test server
 * address with one JSON error body, and checks how each refusal surfaces. Service-level tests go
 * through TestEnvironment.Start and check both the thrown message and the main form's status bar
 * text. Repository-level tests call LicenseRepository.LicencaOk directly: the body's error_code
 * picks the exception type and its message becomes the exception's Message. A blank message falls
 * back to the code's own description, and an unknown code gives ComDadosDaRespostaException
 * carrying the resource path and raw body. With no listener at all the call gives
 * ServidorIndisponivelException.
 */
using System;
using LicenseControlLib.ApiRequests.Exceptions;
using LicenseControlLib.ApiRequests.Models;
using LicenseControlLib.ApiRequests.Repositories;
using LicenseControlLib.Models;
using Xunit;

namespace LicenseControlLib.Tests
{
    /// <summary>
    /// The licence calls against a licence server that refuses.
    /// </summary>
    public class LicenseServerTests
    {
        [Fact]
        public void TheServerCheckRefusalStopsAUserWhoIsNotASuperUser()
        {
            // The listener's defaults are code L001, status 404 and the text the status bar is
            // then expected to show.
            using (new RefusingListener())
            {
                // Logged in as the non-super user; the check throws a plain Exception whose
                // message starts with the super-user refusal.
                var service = TestEnvironment.Start(environment: TestEnvironment.Environment(TestEnvironment.OtherUser));

                var error = Assert.Throws<Exception>(() => service.CheckExpiration(new LicenseParameters { AtConsoleOrService = true }));

                Assert.StartsWith("Usuario não é super usuário", error.Message);
                Assert.Equal("Licença não encontrada", TestEnvironment.StatusBarText());
            }
        }

        [Fact]
        public void OnlineRegisterIsRefusedAndStoresNothing()
        {
            using (new RefusingListener())
            {
                var service = TestEnvironment.Start();

                Assert.Throws<LicencaServidorNaoEncontradaException>(() => service.OnlineRegister("P", cnpj: "11222333000181", pais: "BR"));
                // After the refused registration HasAnyLicense is still false, so a failed online
                // register leaves no licence stored.
                Assert.False(service.HasAnyLicense());
            }
        }

        [Fact]
        public void InitAsksTheSldServerForMissingIdentifiersAndAlertsWhenItFails()
        {
            using (new RefusingListener())
            {
                // HardwareKey, SystemNumber and InstallNumber are left unset and only the SLD link
                // is given, so Init turns to that address, which the refusing listener answers
                // with an error.
                var environment = new DadosDoAmbiente
                {
                    ProductName = TestEnvironment.ProductName, LoggedUser = TestEnvironment.SuperUser,
                    SLDLink = TestEnvironment.LicenseServerUrl
                };

                var error = Assert.Throws<Exception>(() => TestEnvironment.Start(environment: environment));

                Assert.Equal("HardwareKey deve ser informado", error.Message);
                Assert.Contains(TestEnvironment.LicenseServerUrl, TestEnvironment.StatusBarText());
            }
        }

        [Theory]
        [InlineData("L019", typeof(LimiteMaximoUsuariosPorLicencaException))]
        [InlineData("L021", typeof(CNPJNaoValidoParaProdutoPedidoException))]
        [InlineData("L002", typeof(SistemaServidorNaoEncontradoException))]
        public void AnErrorCodeBecomesItsException(string code, Type expected)
        {
            // Status 400 with the given code; the code alone must decide which exception type is
            // thrown.
            using (new RefusingListener(code, "recusado", 400))
            using (var repository = new LicenseRepository())
            {
                var error = Assert.Throws(expected, () => repository.LicencaOk(new RequisicaoDaLicencaOk()));
                Assert.Equal("recusado", error.Message);
            }
        }

        [Fact]
        public void AnUnknownCodeCarriesResourceAndBodyAndABlankMessageTakesTheCodesDescription()
        {
            using (var repository = new LicenseRepository())
            {
                using (new RefusingListener("X99", "desconhecido", 500))
                {
                    var error = Assert.Throws<ComDadosDaRespostaException>(() => repository.LicencaOk(new RequisicaoDaLicencaOk()));
                    Assert.Equal("desconhecido", error.Message);
                    Assert.Equal("licenca/ok", error.Resource);
                    Assert.Contains("X99", error.ResponseContent);
                }

                // A 200 status still throws here, so the error_code in the body is acted on even
                // when the status reports success.
                using (new RefusingListener("L019", "", 200))
                {
                    var error = Assert.Throws<LimiteMaximoUsuariosPorLicencaException>(() => repository.LicencaOk(new RequisicaoDaLicencaOk()));
                    Assert.Equal("Atingido limite máximo de usuários por licença", error.Message);
                }
            }
        }

        [Fact]
        public void NoServerListeningIsServidorIndisponivel()
        {
            // No RefusingListener is open, so nothing answers on the server address and the
            // request cannot connect.
            using (var repository = new LicenseRepository())
            {
                var error = Assert.Throws<ServidorIndisponivelException>(() => repository.LicencaOk(new RequisicaoDaLicencaOk()));
                Assert.Equal("licenca/ok", error.Resource);
            }
        }
    }
}
