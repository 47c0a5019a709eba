/*
 * Runs the add-on's license checks through a single shared instance built on a base service. It
 * installs license files, adds a license administration menu entry, checks expiration against a
 * licensing server (falling back to the locally stored license) and checks expiration locally. It
 * also tracks how many users SAP reports against the quantity contracted for the license unit,
 * keeping that state on the current License record as an encrypted string with a SHA-256
 * signature, plus an encrypted initialization marker. In the UI, failures become status-bar
 * messages and a license form for a super user, and unresolved ones close the add-on; in console
 * or service mode they become thrown exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LicenseControlLib.ApiRequests.Exceptions;
using LicenseControlLib.ApiRequests.Models;
using LicenseControlLib.Exceptions;
using LicenseControlLib.Forms;
using LicenseControlLib.Models;
using Nampula.Framework;
using Nampula.Framework.Globals.Constants;
using Nampula.Framework.Models;
using Nampula.UI;
using Nampula.UI.Helpers;
using MenuItem = Nampula.UI.MenuItem;
using Thread = System.Threading.Thread;

namespace LicenseControlLib
{
    /// <summary>
    /// Exposed only through Instance; the private constructor prevents construction elsewhere.
    /// </summary>
    public class LicenseService : LicenseServiceBase
    {
        /// <summary>
        /// Days after a successful SAP user-count read before DeveConsultarLicencasNoSap asks for a
        /// new one; a read on day 1 means the next one happens on day 8 or later.
        /// </summary>
        private const int PeriodicidadeDeLeituraSapEmDias = 7;
        /// <summary>
        /// Grace period, counted from DataInicioPrazo30Dias, during which having more SAP users
        /// than the contracted quantity only raises a warning before access is refused.
        /// </summary>
        private const int PrazoRegularizacaoEmDias = 30;
        /// <summary>
        /// A marker needs a timestamp and an indicator separated by SeparadorDadosInicializacao to
        /// be read as composite; a value with fewer parts is taken whole as the indicator.
        /// </summary>
        private const int QuantidadeMinimaPartesComDataEIndicador = 2;
        /// <summary>
        /// First field of the serialized control state; TryDeserializarEstadoControleLicencaUsuario
        /// rejects any payload whose first field differs.
        /// </summary>
        private const string VersaoControleLicencaUsuario = "1";
        /// <summary>
        /// Fifth field of the serialized state; on reading, any value other than the success
        /// indicator counts as a failed read.
        /// </summary>
        private const string IndicadorLeituraComSucesso = "1";
        private const string IndicadorLeituraComFalha = "0";
        private const int ZeroDias = 0;
        private const string FormatoDataAnoMesDia = "yyyy-MM-dd";
        /// <summary>
        /// UTC timestamp format prefixed to the initialization marker, so the marker records when
        /// it was written.
        /// </summary>
        private const string FormatoDataAnoMesDiaHoraMinutoSegundoMilissegundo = "yyyyMMddHHmmssfff";
        private const string IndicadorAtivo = "Y";
        private const char SeparadorDadosInicializacao = '|';
        /// <summary>
        /// Shown when the persisted control state fails to decrypt, parse or verify, or is missing
        /// while the initialization marker is active.
        /// </summary>
        private const string MensagemBloqueioControleLicenca = "Os dados de controle da licença foram alterados ou removidos. O acesso ao produto foi bloqueado.";

        /// <summary>
        /// Cached singleton, replaced when null or when the base reports it disposed.
        /// </summary>
        private static LicenseService instance;

        private LicenseService()
        {
        }

        /// <summary>
        /// Returns the cached instance, creating a new one on first use or after the previous one
        /// was disposed.
        /// </summary>
        public static LicenseService Instance
        {
            get
            {
                if (instance == null || instance.IsDisposed) instance = new LicenseService();

                return instance;
            }
        }


        /// <summary>
        /// Reads the whole file as text, parses it through LicenseInfoService and stores it with
        /// the base AddLicense. It returns the info read back through GetLicenseInfo, not the
        /// parsed object. A missing path throws before anything is stored.
        /// </summary>
        public LicenseInfo AddFile(string fileName)
        {
            if (!File.Exists(fileName))
                throw new Exception($"Arquivo de licença não existe: [{fileName}]");

            var licenseInfo = LicenseInfoService.GetLicense(File.ReadAllText(fileName));
            AddLicense(licenseInfo);
            ShowSuccess("Licença instalada com sucesso");

            return GetLicenseInfo();
        }

        /// <summary>
        /// Adds a string entry under the given menu. Clicking it requires a super user and opens
        /// the license form; any exception is shown in a message form and does not propagate out of
        /// the click handler.
        /// </summary>
        public void CreateMenu(MenuItem taxOneMenu)
        {
            if (taxOneMenu == null)
                throw new Exception("O menu base da licença não pode ser nula.");


            var submenuLicense = new MenuItem(taxOneMenu, BoMenuType.mt_STRING,
                "Administração de Licença");

            submenuLicense.OnAfterClick += (sender, args) =>
            {
                try
                {
                    ThrowErrorIfUserNotASuperUser();
                    TryUpdateLicense();
                }
                catch (Exception exception)
                {
                    MessageExceptionForm.Show(exception);
                }
            };
        }

        /// <summary>
        /// With no UI in console or service mode, the message becomes an exception; otherwise it is
        /// only a status-bar warning. Both callers in this class pass only the message, so they
        /// always take the warning path.
        /// </summary>
        private void AlertOnError(string message, bool atConsoleOrService = false)
        {
            if (atConsoleOrService) throw new Exception(message);
            ShowAlert(message);
        }

        /// <summary>
        /// In console or service mode only the message is rethrown, so the original exception type
        /// is lost; otherwise the error is logged and shown, and the add-on closes.
        /// </summary>
        private void CloseOnError(Exception exception, bool atConsoleOrService = false)
        {
            if (atConsoleOrService) throw new Exception(exception.Message);
            ShowError(exception);
            CloseAddon();
        }


        /// <summary>
        /// When the base allows a check, fetches the license info and warns if the server gives no
        /// day count or expiry is near. It then reloads the license info and runs user control.
        /// Connectivity failures fall back to the local license or the license form. If the server
        /// does not find the system or license, a warning is shown and the form opens. Exceeding
        /// the user limit opens the form and rethrows unless the logged user is on the resulting
        /// license. Anything that escapes goes to CloseOnError.
        /// </summary>
        public override void CheckExpirationServer(LicenseParameters licenseParameters)
        {
            try
            {
                LicenseInfo currentLicenseInfo;
                try
                {
                    LicenseInfo updatedLicenseInfo = null;
                    // The base decides whether the expiration check is due; when it is not, the
                    // server lookup and warnings are skipped, but user control still runs.
                    bool deveAlertarSobreExpiracao = ForaDoPeriodoDeChecagem();
                    if (deveAlertarSobreExpiracao)
                    {
                        currentLicenseInfo = GetLicenseInfoFromServerOrDB();
                        var days = DiasParaExpirarPeloServidor(currentLicenseInfo, licenseParameters);
                        if (days == null) ShowAlert(
                            "O servidor não retornou a quantidade de dias para a licença expirar, favor entrar em contato com o administrador.");

                        if (IsNearExpiration(days.To<int>()))
                            ShowAlert(
                                $"A licença do [{currentLicenseInfo.ProductName}] está próxima de expirar. Data de Expiração [{currentLicenseInfo.DateExpiration.Date:D}].");
                    }

                    // Reloaded after the expiration block so that user control works on the stored
                    // license info.
                    updatedLicenseInfo = GetLicenseInfo();
                    ControlLicenseUsers(updatedLicenseInfo);
                }
                catch (Exception ex) when (ex is ServidorIndisponivelException ||
                                           ex is AuthenticationException ||
                                           ex is WebException ||
                                           ex.GetBaseException() is AuthenticationException ||
                                           ex.GetBaseException() is WebException)
                {
                    // Connectivity and TLS failures, direct or as the innermost exception, are
                    // logged, and the check continues against the local license instead of closing
                    // the add-on.
                    WriteErrorLog(ex);
                    // Prefers the license stored in the database and opens the license form only
                    // when none exists; the form path requires a super user and throws if there is
                    // still no license afterwards.
                    currentLicenseInfo = GetLicenseInfoFromDbOrNull() ?? TryUpdateLicense(ex);
                    LancarExcecaoSeLicencaExpiradaLocalmente(moduleName: null, currentLicenseInfo);

                    // Only transport failures get this extra warning; a
                    // ServidorIndisponivelException on its own is just logged and checked locally.
                    if (ex is AuthenticationException ||
                        ex is WebException ||
                        ex.GetBaseException() is AuthenticationException ||
                        ex.GetBaseException() is WebException)
                    {
                        ShowAlert(
                            $"Não foi possível validar a licença online devido a uma falha de SSL/TLS na comunicação com o servidor de licenciamento. O Addon continuará funcionando com a licença local válida. Entre em contato com o suporte.");
                    }
                }
                catch (Exception ex) when (ex is SistemaServidorNaoEncontradoException ||
                                           ex is LicencaServidorNaoEncontradaException)
                {
                    // When the server does not know the system or the license, the user is warned
                    // and offered the license form, and the resulting license must still be
                    // unexpired locally.
                    AlertOnError(ex.Message);
                    currentLicenseInfo = TryUpdateLicense(ex);
                    LancarExcecaoSeLicencaExpiradaLocalmente(moduleName: null, currentLicenseInfo);
                }
                catch (LimiteMaximoUsuariosPorLicencaException ex)
                {
                    // Over the per-license user limit, the form is offered. The exception is then
                    // rethrown, reaching CloseOnError, unless the logged user belongs to the
                    // license now stored.
                    AlertOnError(ex.Message);
                    currentLicenseInfo = TryUpdateLicense(ex);
                    if (!ExistsLoggedUserOnLicense(currentLicenseInfo)) throw ex;
                }
            }
            catch (Exception exception)
            {
                // Every failure not handled above ends here, including exceptions thrown inside
                // the handlers; in console or service mode it reaches the caller as a plain
                // exception, otherwise the add-on closes.
                CloseOnError(exception, licenseParameters.AtConsoleOrService);
            }
        }


        /// <summary>
        /// Checks license presence, system identity and expiration for a module or the whole
        /// product without contacting the server. In console or service mode each failure throws;
        /// in the UI the license form is offered, and the add-on closes if the problem remains.
        /// Production licenses skip the expiration part.
        /// </summary>
        public override void CheckExpirationLocal(string module = null,
            bool atConsoleOrService = false)
        {
            if (!HasAnyLicense())
            {
                if (atConsoleOrService) throw new Exception("Os dados da licença não estão presentes.");

                TrayUpdateLicenseOrCloseAplication(null,
                    "Os dados da licença não estão presentes.",
                    out var closedAddon);

                // If the form did not resolve the problem, the add-on is closing and no further
                // checks run; if it did, checking continues with the new license.
                if (closedAddon) return;
            }

            if (!IsSystemInfoSame())
            {
                if (atConsoleOrService)
                    throw new Exception(
                        "Os dados do sistema não correspondem com os encontrados no Ambiente onde esta sendo instalado o addon.");

                TrayUpdateLicenseOrCloseAplication(null,
                    "Os dados do sistema não correspondem com os encontrados no Ambiente onde esta sendo instalado o addon.",
                    out var closedAddon);

                if (closedAddon) return;
            }

            if (IsProductionLicense(module)) return;

            // If the base reports near expiry, only a warning is shown (not in console or service
            // mode) and the check stops. Otherwise a positive count passes and a negative count
            // means expired; for example, -3 throws in console or service mode or opens the
            // license form in the UI.
            var days = DaysOfExpiration(module);
            if (IsNearExpiration(days))
            {
                if (!atConsoleOrService)
                {
                    var currentLicenseInfo = GetLicenseInfo();
                    ShowAlert(
                        $"A licença do [{currentLicenseInfo.ProductName}] está próxima de ser expirada. Data de Expiração [{currentLicenseInfo.DateExpiration.Date:D}].");
                }

                return;
            }


            if (days > 0) return;

            if (days < 0)
            {
                if (atConsoleOrService) throw new Exception("Licença está expirada.");

                TrayUpdateLicenseOrCloseAplication(module,
                    "Licença está expirada.",
                    out var closedAddon);
            }
        }

        /// <summary>
        /// Completes the SAP environment data. A missing SLD link is read from the company
        /// database, and missing SAP identifiers are filled through the override below, which turns
        /// failures into warnings. Afterwards hardware key, system number and install number must
        /// all be present, or it throws.
        /// </summary>
        protected override void DefinirDadosDoAmbienteDoSAP(DadosDoAmbiente dadosDoAmbiente)
        {
            if (string.IsNullOrWhiteSpace(dadosDoAmbiente.SLDLink))
                dadosDoAmbiente.SLDLink = ObterSLDLinkPeloBanco(ConnectionString);

            // Stops with a dedicated exception when neither the input nor the database provides an
            // SLD link.
            if (string.IsNullOrWhiteSpace(dadosDoAmbiente.SLDLink)) throw new ErroSLDServerNaoEncontradoException();

            if (!dadosDoAmbiente.IdentificadoresDoSAPForamInformados()) PreencherIdentificadoresDoSAPSeVazios(dadosDoAmbiente);

            if (string.IsNullOrWhiteSpace(dadosDoAmbiente.HardwareKey))
                throw new Exception("HardwareKey deve ser informado");
            if (string.IsNullOrWhiteSpace(dadosDoAmbiente.SystemNumber))
                throw new Exception("SystemNumber deve ser informado");
            if (string.IsNullOrWhiteSpace(dadosDoAmbiente.InstallNumber))
                throw new Exception("InstallNumber deve ser informado");
        }

        /// <summary>
        /// Runs the SAP user-count control and returns false only when no stored license with a
        /// HashLicenseId exists. SAP is read at most every PeriodicidadeDeLeituraSapEmDias days
        /// after a successful read, or on every call after a failed one. A failed read is recorded,
        /// logged and warned about, and the method returns true without comparing counts.
        /// </summary>
        protected override bool ExecutarRecuperacaoTotalDeLicencasDoSAP()
        {
            var currentLicenseInfo = GetLicenseInfoFromDbOrNull();
            if (string.IsNullOrWhiteSpace(currentLicenseInfo?.HashLicenseId)) return false;

            var currentLicense = GetCurrentLicense();
            var estadoControleLicencaUsuario = ObterEstadoControleLicencaUsuario(currentLicense);
            // Uses the database server's date, so the read schedule and the grace period do not
            // depend on the workstation clock.
            var dataServidor = QueryService.GetServerDate(ConnectionString).Date;

            if (DeveConsultarLicencasNoSap(estadoControleLicencaUsuario, dataServidor))
                try
                {
                    estadoControleLicencaUsuario.TotalUsuariosSap = ObterTotalGeralLicencasDoSap();
                    estadoControleLicencaUsuario.UltimaLeituraSap = dataServidor;
                    estadoControleLicencaUsuario.UltimaLeituraSapComSucesso = true;
                    SalvarEstadoControleLicencaUsuario(currentLicense, estadoControleLicencaUsuario);
                }
                catch (Exception exception)
                {
                    // Recording the failed read makes DeveConsultarLicencasNoSap retry on the next
                    // access; the previously stored total stays in the state.
                    estadoControleLicencaUsuario.UltimaLeituraSap = dataServidor;
                    estadoControleLicencaUsuario.UltimaLeituraSapComSucesso = false;
                    SalvarEstadoControleLicencaUsuario(currentLicense, estadoControleLicencaUsuario);
                    WriteErrorLog(exception);
                    ShowAlert(
                        "Não foi possível executar a leitura de licenças no SAP. A checagem será tentada novamente no próximo acesso.");
                    return true;
                }

            // Runs after a fresh read or when no read was due; in the latter case it uses the
            // stored total.
            CompararQuantidadeLicencasDoSapComQuantidadeContratadaNoRedmine(
                estadoControleLicencaUsuario,
                currentLicenseInfo,
                currentLicense,
                dataServidor);
            return true;
        }

        /// <summary>
        /// Compares the SAP user total with the unit quantity returned by the license repository.
        /// Within quota, any running grace period is cleared. Over quota, the grace period starts
        /// at first detection, and the user is warned with the remaining days; once
        /// PrazoRegularizacaoEmDias days have passed, it throws. It does nothing without a stored
        /// total, a HashLicenseId or a server response.
        /// </summary>
        private void CompararQuantidadeLicencasDoSapComQuantidadeContratadaNoRedmine(
            ControleLicencaUsuarioState estado,
            LicenseInfo currentLicenseInfo,
            License currentLicense,
            DateTime dataServidor)
        {
            if (!estado.TotalUsuariosSap.HasValue) return;
            var hashLicenseId = currentLicenseInfo?.HashLicenseId;
            if (string.IsNullOrWhiteSpace(hashLicenseId)) return;

            var retornoDoServidor = _licenseRepository.DadosControleDaUnidade(new RequisicaoDoControleDadosDaUnidade
            {
                HashLicenseId = hashLicenseId
            });
            if (retornoDoServidor == null) return;

            var totalLicencasDaUnidade = retornoDoServidor.QuantidadeDaUnidade;
            var totalUsuariosNoSap = estado.TotalUsuariosSap.Value;
            if (totalLicencasDaUnidade >= totalUsuariosNoSap)
            {
                if (estado.DataInicioPrazo30Dias.HasValue)
                {
                    estado.DataInicioPrazo30Dias = null;
                    // Saves only when a grace period was actually cleared, so a compliant unit
                    // does not rewrite the record on every check.
                    SalvarEstadoControleLicencaUsuario(currentLicense, estado);
                }

                return;
            }

            // Product name for the messages: license info first, then ambient data, then a fixed
            // placeholder.
            var nomeProduto = !string.IsNullOrWhiteSpace(currentLicenseInfo?.ProductName)
                ? currentLicenseInfo.ProductName
                : AmbientDataCurrent?.ProductName;
            if (string.IsNullOrWhiteSpace(nomeProduto)) nomeProduto = "X";

            if (!estado.DataInicioPrazo30Dias.HasValue)
            {
                // Persists the first detection date at once so the grace period keeps counting
                // across sessions.
                estado.DataInicioPrazo30Dias = dataServidor;
                SalvarEstadoControleLicencaUsuario(currentLicense, estado);
            }

            // Example: a grace period started on day 1 with server date day 21 gives 20 days
            // elapsed and 10 remaining; on day 31 remaining is 0 and the method throws.
            var diasDecorridos = (dataServidor.Date - estado.DataInicioPrazo30Dias.Value.Date).Days;
            var diasRestantes = PrazoRegularizacaoEmDias - diasDecorridos;
            if (diasRestantes > 0)
            {
                ShowAlert(
                    $"A quantidade de usuários cadastrados no SAP está superior à quantidade contratada para o produto \"{nomeProduto}\". " +
                    $"Será necessário entrar em contato com o departamento comercial para regularizar as licenças em até {PrazoRegularizacaoEmDias} dias. " +
                    $"Prazo restante: {diasRestantes} dia(s).");
                return;
            }

            throw new Exception(
                $"Prazo de {PrazoRegularizacaoEmDias} dias encerrado. A quantidade de usuários cadastrados no SAP está superior à quantidade contratada para o produto \"{nomeProduto}\". " +
                "Será necessário entrar em contato com o departamento comercial para regularizar as licenças.");
        }

        /// <summary>
        /// Total users counted by the system data service; exceptions go to the caller's catch,
        /// which records a failed read.
        /// </summary>
        private int ObterTotalGeralLicencasDoSap()
        {
            return _dadosDoSistemaService.ObterContagemDeUsuarios().ContagemDeUsuarios;
        }

        /// <summary>
        /// Reads when there is no stored total, no read date, or a failed last read; otherwise only
        /// once PeriodicidadeDeLeituraSapEmDias days have passed. A read on day 3 means the next
        /// read is due from day 10.
        /// </summary>
        private bool DeveConsultarLicencasNoSap(ControleLicencaUsuarioState estado, DateTime dataServidor)
        {
            if (!estado.TotalUsuariosSap.HasValue) return true;
            if (!estado.UltimaLeituraSap.HasValue) return true;
            if (!estado.UltimaLeituraSapComSucesso) return true;

            return dataServidor.Date >= estado.UltimaLeituraSap.Value.Date.AddDays(PeriodicidadeDeLeituraSapEmDias);
        }

        /// <summary>
        /// Loads the persisted control state, or creates and saves an empty one for a license never
        /// initialized. It throws with the blocking message when the stored value fails decryption,
        /// shape, version, signature or parsing checks, or when no value exists while the
        /// initialization marker is active.
        /// </summary>
        private ControleLicencaUsuarioState ObterEstadoControleLicencaUsuario(License currentLicense)
        {
            if (!string.IsNullOrWhiteSpace(currentLicense.UserLicenseControl))
            {
                if (!TryDeserializarEstadoControleLicencaUsuario(currentLicense, out var estadoPersistido))
                    throw new Exception(MensagemBloqueioControleLicenca);
                return estadoPersistido;
            }

            if (IndicadorInicializacaoAtivo(currentLicense.UserLicenseControlInitialized))
                throw new Exception(MensagemBloqueioControleLicenca);

            // New state starts as a failed read, so the first control run always reads SAP.
            var estado = new ControleLicencaUsuarioState {UltimaLeituraSapComSucesso = false};
            SalvarEstadoControleLicencaUsuario(currentLicense, estado);
            return estado;
        }

        /// <summary>
        /// Serializes and signs the state, writes it with a fresh encrypted initialization marker,
        /// and updates the License row through the connection string. The update is skipped when
        /// the stored value ordinally equals the new serialized one and the marker is already
        /// active.
        /// </summary>
        private void SalvarEstadoControleLicencaUsuario(License currentLicense, ControleLicencaUsuarioState estado)
        {
            var valorSerializado = SerializarEstadoControleLicencaUsuario(currentLicense, estado);
            var inicializacaoAtiva = IndicadorInicializacaoAtivo(currentLicense.UserLicenseControlInitialized);
            if (string.Equals(currentLicense.UserLicenseControl, valorSerializado, StringComparison.Ordinal) &&
                inicializacaoAtiva) return;

            currentLicense.UserLicenseControl = valorSerializado;
            // The marker is the UTC timestamp, the separator and the active indicator, then
            // encrypted.
            string valorInicializacao = ObterValorInicializacaoComData(IndicadorAtivo);
            currentLicense.UserLicenseControlInitialized = BasicEncrypt.EncryptString(valorInicializacao);

            currentLicense.Update(ConnectionString);
        }

        /// <summary>
        /// Accepts the marker either as plain text or encrypted: the raw value is tested first,
        /// then its decryption. Empty or whitespace counts as inactive.
        /// </summary>
        private bool IndicadorInicializacaoAtivo(string valorPersistido)
        {
            if (string.IsNullOrWhiteSpace(valorPersistido)) return false;

            if (IndicadorInicializacaoAtivoNoValor(valorPersistido)) return true;

            var valorDescriptografado = BasicEncrypt.DecryptString(valorPersistido);
            return IndicadorInicializacaoAtivoNoValor(valorDescriptografado);
        }

        /// <summary>
        /// Produces text shaped like yyyyMMddHHmmssfff|Y, with the timestamp in UTC and invariant
        /// culture.
        /// </summary>
        private string ObterValorInicializacaoComData(string indicador)
        {
            var dataHoraUtc =
                DateTime.UtcNow.ToString(FormatoDataAnoMesDiaHoraMinutoSegundoMilissegundo, CultureInfo.InvariantCulture);
            return string.Concat(dataHoraUtc, SeparadorDadosInicializacao, indicador);
        }

        /// <summary>
        /// The text after the last separator is the indicator when there are at least two parts;
        /// otherwise the whole value is. It is compared trimmed and case-insensitively, so
        /// 'stamp|y' and 'Y' are active but 'stamp|N' is not.
        /// </summary>
        private bool IndicadorInicializacaoAtivoNoValor(string valor)
        {
            if (string.IsNullOrWhiteSpace(valor)) return false;

            var partes = valor.Split(SeparadorDadosInicializacao);
            var indicador = partes.Length >= QuantidadeMinimaPartesComDataEIndicador ? partes.Last() : valor;
            return string.Equals(indicador?.Trim(), IndicadorAtivo, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds version|grace start|last read|total|success flag, using empty fields for nulls.
        /// It appends the signature of that payload and encrypts the result. Example: version 1, no
        /// grace, a read on date D, 42 users and success give '1||D|42|1|signature' before
        /// encryption.
        /// </summary>
        private string SerializarEstadoControleLicencaUsuario(License currentLicense,
            ControleLicencaUsuarioState estado)
        {
            var dataInicioPrazo = estado.DataInicioPrazo30Dias?.ToString(FormatoDataAnoMesDia) ?? string.Empty;
            var ultimaLeituraSap = estado.UltimaLeituraSap?.ToString(FormatoDataAnoMesDia) ?? string.Empty;
            var totalUsuariosSap = estado.TotalUsuariosSap?.ToString() ?? string.Empty;
            var leituraComSucesso = estado.UltimaLeituraSapComSucesso ? IndicadorLeituraComSucesso : IndicadorLeituraComFalha;

            var payloadSemAssinatura =
                $"{VersaoControleLicencaUsuario}|{dataInicioPrazo}|{ultimaLeituraSap}|{totalUsuariosSap}|{leituraComSucesso}";
            var assinatura = GerarAssinaturaDoEstadoDeControle(currentLicense, payloadSemAssinatura);
            return BasicEncrypt.EncryptString($"{payloadSemAssinatura}|{assinatura}");
        }

        /// <summary>
        /// Reverses SerializarEstadoControleLicencaUsuario and returns false, not an exception, on
        /// any mismatch; the caller turns false into the blocking message. The signature is
        /// recomputed over the first five fields, so changing any of them fails verification.
        /// </summary>
        private bool TryDeserializarEstadoControleLicencaUsuario(License currentLicense,
            out ControleLicencaUsuarioState estado)
        {
            estado = null;
            var conteudoDescriptografado =
                BasicEncrypt.DecryptString(currentLicense.UserLicenseControl ?? string.Empty);
            if (string.IsNullOrWhiteSpace(conteudoDescriptografado)) return false;

            var partes = conteudoDescriptografado.Split('|');
            // Exactly six fields: version, grace start, last read, total, success flag and
            // signature.
            if (partes.Length != 6) return false;
            if (!string.Equals(partes[0], VersaoControleLicencaUsuario, StringComparison.Ordinal)) return false;

            var payloadSemAssinatura = string.Join("|", partes.Take(partes.Length - 1));
            var assinaturaInformada = partes[partes.Length - 1];
            var assinaturaEsperada = GerarAssinaturaDoEstadoDeControle(currentLicense, payloadSemAssinatura);
            if (!string.Equals(assinaturaInformada, assinaturaEsperada, StringComparison.Ordinal)) return false;

            if (!TryParseData(partes[1], out var dataInicioPrazo30Dias)) return false;
            if (!TryParseData(partes[2], out var ultimaLeituraSap)) return false;
            if (!TryParseInt(partes[3], out var totalUsuariosSap)) return false;

            var leituraComSucesso = partes[4] == IndicadorLeituraComSucesso;
            estado = new ControleLicencaUsuarioState
            {
                DataInicioPrazo30Dias = dataInicioPrazo30Dias,
                UltimaLeituraSap = ultimaLeituraSap,
                TotalUsuariosSap = totalUsuariosSap,
                UltimaLeituraSapComSucesso = leituraComSucesso
            };
            return true;
        }

        /// <summary>
        /// Base64 of SHA-256 over the payload joined with the current product name, the license
        /// hash and a fixed suffix. A state copied to another license or product therefore fails
        /// verification. A null product or hash contributes an empty segment.
        /// </summary>
        private string GerarAssinaturaDoEstadoDeControle(License currentLicense, string payloadSemAssinatura)
        {
            var produto = AmbientDataCurrent?.ProductName;
            var hashLicense = currentLicense?.HashLicenseId;
            var complemento = $"{produto}|{hashLicense}|controle_licenca_usuario_v1";
            var payload = $"{payloadSemAssinatura}|{complemento}";
            using (var sha = SHA256.Create())
            {
                var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(payload));
                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Empty input is a valid absent date (true with null); otherwise only exact yyyy-MM-dd
        /// parses, and just the date part is kept.
        /// </summary>
        private bool TryParseData(string value, out DateTime? data)
        {
            data = null;
            if (string.IsNullOrWhiteSpace(value)) return true;
            if (DateTime.TryParseExact(value, FormatoDataAnoMesDia, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var dataConvertida))
            {
                data = dataConvertida.Date;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule for integers: empty input means null and succeeds; non-numeric text fails.
        /// </summary>
        private bool TryParseInt(string value, out int? number)
        {
            number = null;
            if (string.IsNullOrWhiteSpace(value)) return true;
            if (int.TryParse(value, out var numberGet))
            {
                number = numberGet;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires a super user, passing along the triggering exception, then shows the license
        /// form modally and returns the stored license; throws if the form closes with no license
        /// stored.
        /// </summary>
        private LicenseInfo TryUpdateLicense(Exception ex = null)
        {
            ThrowErrorIfUserNotASuperUser(ex);

            LicenseForm licenseForm = new LicenseForm();
            licenseForm.StartPosition = FormStartPosition.CenterScreen;
            licenseForm.BringToFront();
            licenseForm.ShowDialog();

            return GetLicenseInfoFromDbOrNull() ??
                   throw new Exception(
                       "Não existe licença cadastrada, não será possivel continuar o uso do Add-on");
        }

        /// <summary>
        /// Warns and opens the license form, then rechecks. If the module is still expired or the
        /// system info still differs, it sets closedAddon; it then throws for a named module, or
        /// shows the error and closes the add-on.
        /// </summary>
        private void TrayUpdateLicenseOrCloseAplication(string moduleName,
            string message,
            out bool closedAddon)
        {
            closedAddon = false;
            ShowAlert(message);
            TryUpdateLicense(new Exception(message));
            if (DaysOfExpiration(moduleName) < 0 || !IsSystemInfoSame())
            {
                closedAddon = true;
                if (!string.IsNullOrWhiteSpace(moduleName))
                    throw new Exception("Não é possível continuar o uso do módulo.");
                ShowError(new Exception("Não é possível continuar o uso do módulo."));
                CloseAddon();
            }
        }

        /// <summary>
        /// Closes the main form and exits the WinForms message loop. When the form has a window
        /// handle, the work is queued with BeginInvoke, so it runs on the UI thread after the
        /// current handler.
        /// </summary>
        private static void CloseAddon()
        {
            var mainForm = Nampula.UI.Application.GetInstance().MainForm();
            Action closeAction = () =>
            {
                mainForm.Close();
                System.Windows.Forms.Application.Exit();
                System.Windows.Forms.Application.DoEvents();
            };
            if (mainForm.IsHandleCreated)
                mainForm.BeginInvoke(closeAction);
            else
                closeAction();
        }

        public void ShowInfo(string message)
        {
            Nampula.UI.Application.GetInstance().MessageBox(message);
        }

        /// <summary>
        /// Short status-bar message of success type; ShowAlert below uses the warning type.
        /// </summary>
        public void ShowSuccess(string message)
        {
            Nampula.UI.Application.GetInstance().SetTextOnStatusBar(message, BoMessageTime.bmt_Short,
                BoStatusBarMessageType.smt_Success);
        }

        public void ShowAlert(string message)
        {
            Nampula.UI.Application.GetInstance().SetTextOnStatusBar(message, BoMessageTime.bmt_Short,
                BoStatusBarMessageType.smt_Warning);
        }

        /// <summary>
        /// Logs the exception before showing only its message on the status bar.
        /// </summary>
        public void ShowError(Exception exception)
        {
            WriteErrorLog(exception);
            Nampula.UI.Application.GetInstance().SetTextOnStatusBar(exception.Message, BoMessageTime.bmt_Short,
                BoStatusBarMessageType.smt_Error);
        }

        /// <summary>
        /// Hides the base method of the same name for calls from this class. Identifier lookup
        /// failures are logged and shown as one warning joining the exception and inner exception
        /// messages, so DefinirDadosDoAmbienteDoSAP goes on to its own required-field checks.
        /// </summary>
        protected void PreencherIdentificadoresDoSAPSeVazios(DadosDoAmbiente dadosDoAmbiente)
        {
            try
            {
                base.PreencherIdentificadoresDoSAPSeVazios(dadosDoAmbiente);
            }
            catch (Exception exception)
            {
                WriteErrorLog(exception);
                var messageList = new List<string>() {exception.Message, exception.InnerException?.Message}.Where(x =>
                    !string.IsNullOrWhiteSpace(x));
                ShowAlert(string.Join(" ", messageList));
            }
        }

        public string GetSldServerPath(Nampula.UI.ApplicationSAP app)
        {
            var companyServerName = app.CompanySbo.LicenseServer;
            companyServerName =
                string.IsNullOrWhiteSpace(companyServerName) ? app.CompanySbo.SLDServer : companyServerName;

            if (string.IsNullOrWhiteSpace(companyServerName))
            {
                companyServerName = (app.Company.ServerName ?? string.Empty).Split(':').FirstOrDefault() ??
                                    string.Empty;

                if (!string.IsNullOrWhiteSpace(companyServerName)) companyServerName += ":40000";
            }

            if (!companyServerName.Contains("https://")) companyServerName = "https://" + companyServerName;

            return companyServerName;
        }

        /// <summary>
        /// In-memory form of the persisted control state; each null field is stored as an empty
        /// field.
        /// </summary>
        private class ControleLicencaUsuarioState
        {
            /// <summary>
            /// Server date when SAP was first seen over quota; cleared once the count is back
            /// within quota.
            /// </summary>
            public DateTime? DataInicioPrazo30Dias { get; set; }

            public DateTime? UltimaLeituraSap { get; set; }

            public int? TotalUsuariosSap { get; set; }

            public bool UltimaLeituraSapComSucesso { get; set; }
        }
    }
}
