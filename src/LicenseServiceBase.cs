/*
 * Stores, checks and refreshes a product's license for one company database and its SAP
 * environment. The subclass supplies three hooks: the SAP environment setup, the local expiry
 * check and the server expiry check. Init must run first, because almost every other member reads
 * AmbientDataCurrent, the database name, the prefix or ConnectionString that it stores.
 * GetCurrentLicense reads the newest stored license row for the product, creating the table if
 * needed, and the LicenseInfo objects decoded from its key are compared with server answers to
 * decide when AddLicense rewrites the row. CheckExpiration gates each check by time of day and
 * then optionally uploads environment data. CNPJ checks keep a per-document result list inside the
 * license row, and several failure paths write the exception to an hourly file in the temp folder
 * instead of throwing.
 */
using LicenseControlLib.ApiRequests.Exceptions;
using LicenseControlLib.ApiRequests.Models;
using LicenseControlLib.ApiRequests.Repositories;
using LicenseControlLib.ApiRequests.Services;
using LicenseControlLib.DataExtraction;
using LicenseControlLib.Exceptions;
using LicenseControlLib.Models;
using LicenseControlLib.Repositorio;
using Newtonsoft.Json.Linq;
using SAPbobsCOM;
using SAPBusinessOneLicense;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Net.Http;

namespace LicenseControlLib
{
    public abstract class LicenseServiceBase : IDisposable
    {
        /// <summary>
        /// Product name for which ControlLicenseUsers never takes its early return, so its logged
        /// user is always checked against the license.
        /// </summary>
        private const string ContractOneProductName = "ContractOne";
        /// <summary>
        /// Days passed to CNPJValidoEmContingencia when the license server is unavailable during a
        /// CNPJ check.
        /// </summary>
        private const int DiasDeContingenciaParaCnpjValido = 7;
        private bool _isDisposed = false;
        protected string _dataBaseName;
        protected string _prefix;
        protected LicenseRepository _licenseRepository;
        protected SystemRepository _systemRepository;
        /// <summary>
        /// Created by Init; it is null on an instance whose Init has not run.
        /// </summary>
        protected DadosDoSistemaService _dadosDoSistemaService { get; set; }
        protected IDataExtractionService _dataExtractionService;
        protected abstract void DefinirDadosDoAmbienteDoSAP(DadosDoAmbiente dadosDoAmbiente);
        /// <summary>
        /// Called by CheckExpiration when LicenseParameters.CheckExpirationLocally is true;
        /// CheckExpirationServer is called otherwise.
        /// </summary>
        public abstract void CheckExpirationLocal(string module = null, bool atConsoleOrService = false);
        public abstract void CheckExpirationServer(LicenseParameters licenseParameters);
        public LicenseParameters LicenseParameters { get; set; }
        public DadosDoAmbiente AmbientDataCurrent { get; protected set; }
        public Dictionary<object, object> NofitierDictionary = new Dictionary<object, object>();
        public DbConnectionString ConnectionString { get; protected set; }
        public bool IsDisposed { get { return _isDisposed; } }
        /// <summary>
        /// Holds only the time of day of the last check that passed the schedule gate, not its
        /// date, and DeveEfetuarChecagem compares it with the two scheduled times below.
        /// </summary>
        public TimeSpan? UltimaVerificacaoEfetuada;
        /// <summary>
        /// Public fields, so a caller can move the two daily check times; the defaults are 10:00
        /// and 16:00.
        /// </summary>
        public TimeSpan PrimeiraVerificacaoProgramada = new TimeSpan(10, 0, 0);
        public TimeSpan SegundaVerificacaoProgramada = new TimeSpan(16, 0, 0);


        /// <summary>
        /// Only the repositories are created here; database name, connection string, environment
        /// data and the system data service come from Init.
        /// </summary>
        protected LicenseServiceBase()
        {
            _isDisposed = false; 
            _licenseRepository = new LicenseRepository();
            _systemRepository = new SystemRepository();
        }
        /// <summary>
        /// True when the stored license has never been checked (LastCheckDate is DateTime.MinValue)
        /// or its last check is at least three days old. Example: last check Monday 09:00 gives
        /// false until Thursday 09:00 and true from then on.
        /// </summary>
        protected bool ForaDoPeriodoDeChecagem()
        {
            var licenseOfDb = GetCurrentLicense();
            var isFirstOccurrence = (licenseOfDb.LastCheckDate == DateTime.MinValue);
            var isLastCheckNeedsUpdate = (DateTime.Now >= licenseOfDb.LastCheckDate.AddDays(3));
            return isFirstOccurrence || (!isFirstOccurrence && isLastCheckNeedsUpdate);
        }

        /// <summary>
        /// Decides whether a scheduled check may run now. The first call on an instance always
        /// returns true, and after that at most one check runs in the 10:00–16:00 window and one
        /// from 16:00 onward.
        /// </summary>
        protected bool DeveEfetuarChecagem()
        {
            if (!UltimaVerificacaoEfetuada.HasValue)
                return true;

            // Once a check has run at or after SegundaVerificacaoProgramada (16:00 by default),
            // no further check runs while this instance lives.
            if (UltimaVerificacaoEfetuada >= SegundaVerificacaoProgramada)
                return false;

            // From here on, the last check ran before 16:00. Example: last check at 09:30 and now
            // 11:00 or 17:00 gives true; now 09:45 gives false; last check at 10:30 and now 17:00
            // gives true, now 11:00 false.
            var horaAtual = DateTime.Now.TimeOfDay;
            if (horaAtual >= SegundaVerificacaoProgramada)
                return true;

            // The last check already used the daytime slot and now is still before 16:00, so that
            // slot is spent.
            if (UltimaVerificacaoEfetuada >= PrimeiraVerificacaoProgramada && UltimaVerificacaoEfetuada < SegundaVerificacaoProgramada)
                return false;

            // The last check ran before 10:00 and now is inside the daytime window, so the daytime
            // slot is still open.
            if (horaAtual >= PrimeiraVerificacaoProgramada && horaAtual < SegundaVerificacaoProgramada)
                return true;

            // Both the last check and now are before 10:00.
            return false;

        }

        /// <summary>
        /// Obtem a SLD pela base de dados se possível.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns> Se houver SLD configurada no common, retorna essa, senao retorna a do servidor de licenças SLD do banco, ou vazio.</returns>
        public string ObterSLDLinkPeloBanco(DbConnectionString connectionString)
        {
            // An SLD address set in the common configuration takes precedence over the license
            // server row of the database.
            var sld = GetSldFromCommon(connectionString);
            if (!string.IsNullOrWhiteSpace(sld))
                return sld;

            // Without the SLD data table in this database there is nothing to read, so an empty
            // string is returned.
            if (!QueryService.TemOBancoSldData(connectionString))
                return string.Empty;

            return GetPathFromDados(SLDLicenseServers.Instance.GetSldLicenseServer(connectionString));
        }

        private string GetSldFromCommon(DbConnectionString connectionString)
        {
            var value = SLDLicenseServers.Instance.ValueSldFromCommon(connectionString);
            if (string.IsNullOrEmpty(value.AccessUrl))
            {
                return string.Empty;
            }
            var url = $"https://{value.AccessUrl}";
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                url = string.Empty;
            return url;
        }

        private static string GetPathFromDados(SLDLicenseServersData dados)
        {
            var url = string.Empty;
            if (Uri.IsWellFormedUriString(dados.AccessUrl, UriKind.Absolute))
            {
                var uriSld = new Uri(dados.AccessUrl);
                url = $"{uriSld.Scheme}://{uriSld.Host}:{uriSld.Port}";
                if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                    url = string.Empty;
            }

            if (string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(dados.Name))
            {
                url = $"https://{dados.Name}:{dados.Port}";
                if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                    url = string.Empty;
            }            

            return url ?? string.Empty;
        }


        /// <summary>
        /// Throws before storing anything when ProductName or LoggedUser is blank, so a failed Init
        /// leaves earlier state in place. LicenseParameters is reset to defaults on every call.
        /// </summary>
        public void Init(string dataBase, string prefix, DadosDoAmbiente dadosDoAmbiente, DbConnectionString connectionString, IDataExtractionService dataExtractionService = null)
        {
            if (string.IsNullOrWhiteSpace(dadosDoAmbiente.ProductName))
                throw new Exception("Nome do produto deve ser informado");

            if (string.IsNullOrWhiteSpace(dadosDoAmbiente.LoggedUser))
                throw new Exception("Nome do usuário logado deve ser informado");

            _dataBaseName = dataBase;
            _prefix = prefix;
            ConnectionString = connectionString;
            AmbientDataCurrent = dadosDoAmbiente;
            LicenseParameters= new LicenseParameters();

            _dadosDoSistemaService = new DadosDoSistemaService(connectionString);
            // The extraction service may be null, as the parameter defaults to null;
            // DiasParaExpirarPeloServidor then sends no searched fiscal IDs.
            _dadosDoSistemaService.dataExtractionService = dataExtractionService;
            _dataExtractionService = dataExtractionService;

            // Version data is filled first so the subclass hook already sees DataBaseVersion,
            // SapVersion and IsHana on dadosDoAmbiente.
            DefinirDadosDaVersao(dadosDoAmbiente);
            DefinirDadosDoAmbienteDoSAP(dadosDoAmbiente);
        }

        /// <summary>
        /// Writes the database version, the SAP version and the HANA flag onto dadosDoAmbiente by
        /// querying through ConnectionString, so it must run after ConnectionString is assigned.
        /// </summary>
        private void DefinirDadosDaVersao(DadosDoAmbiente dadosDoAmbiente)
        {
            dadosDoAmbiente.DataBaseVersion = QueryService.GetDataBaseVersion(ConnectionString);
            dadosDoAmbiente.SapVersion = QueryService.GetSapVersion(ConnectionString);
            dadosDoAmbiente.IsHana = ConnectionString.IsHana();
        }

        /// <summary>
        /// A null argument becomes a default LicenseParameters. It is stored in LicenseParameters
        /// before the schedule gate so the subclass checks read the same values, and ValidateHour
        /// false skips the gate entirely.
        /// </summary>
        public void CheckExpiration(LicenseParameters licenseParameters)
        {
            licenseParameters = licenseParameters ?? new LicenseParameters();
            this.LicenseParameters= licenseParameters;
            if(licenseParameters.ValidateHour && !DeveEfetuarChecagem())
            {
                return;
            }

            // The time is recorded before the check itself runs, so a check that throws still uses
            // up its scheduled slot.
            UltimaVerificacaoEfetuada = DateTime.Now.TimeOfDay;

            if (licenseParameters.CheckExpirationLocally)
            {
                this.CheckExpirationLocal(atConsoleOrService: licenseParameters.AtConsoleOrService);
            }
            else
            {
                this.CheckExpirationServer(licenseParameters);
            }           
            
            /// O ultimo procedimento tem o objetivo de extração os dados do ambiente.
            if (licenseParameters.ExtractData)
            {
                ExtrairDadosPadraoDoAmbiente();
            }
          
        }

        /// <summary>
        /// Decodes the key and saves it through AddLicense, which replaces the product's stored
        /// rows. The result is then read back from the database, so it carries the stored hash.
        /// </summary>
        public LicenseInfo AddKey(string key, string hashId = null)
        {
            var licenseInfo = LicenseInfoService.GetLicense(key);
            this.AddLicense(licenseInfo, hashId);
            return GetLicenseInfo();
        }

        public bool IsNearExpiration(int daysOfExpiration, int daysToConsiderNear = 7)
        {
            // True only for 1 to daysToConsiderNear days inclusive. With the default 7, the value
            // 7 gives true, 8 gives false, and 0 or any negative value gives false.
            return daysOfExpiration > 0 && !(daysOfExpiration > daysToConsiderNear);
        }

        /// <summary>
        /// Zero days left still counts as not expired; only a negative count from DaysOfExpiration
        /// does.
        /// </summary>
        public bool IsExpiration(string moduleName)
        {
            return DaysOfExpiration(moduleName) < 0;
        }

        /// <summary>
        /// True when product, system number and install number match (blank and null count as
        /// equal) and only the server copy carries a hardware key. A null argument is read as
        /// all-blank fields.
        /// </summary>
        protected bool HardwareKeyWasUpdatedInServer(LicenseInfo licInfoInDb, LicenseInfo licInfoInServer)
        {
            return IsEqual(licInfoInDb?.ProductName, licInfoInServer?.ProductName) &&
                IsEqual(licInfoInDb?.SystemNumber, licInfoInServer?.SystemNumber) &&
                IsEqual(licInfoInDb?.InstallNumber, licInfoInServer?.InstallNumber) &&
                string.IsNullOrEmpty(licInfoInDb?.HardwareKey) && !string.IsNullOrEmpty(licInfoInServer?.HardwareKey);
        }

        /// <summary>
        /// Both arguments and their LinkedUsers lists must be non-null. The comparison is set-like,
        /// so duplicates do not matter. Example: [A,B] against [B,A] gives false, [A,A] against [A]
        /// gives false, and [A] against [A,B] gives true.
        /// </summary>
        protected bool CheckingIfHashNeedsToBeUpdated(LicenseInfo licInfoInDb, LicenseInfo licInforInServer)
        {
            // Returns true when the two lists differ, in any order, so a changed user list leads to
            // a save in HaveToUpdateLicenseInDb.
            return !(licInfoInDb.LinkedUsers.All(x => licInforInServer.LinkedUsers.Contains(x)) &&
                licInforInServer.LinkedUsers.All(x => licInfoInDb.LinkedUsers.Contains(x)));
        }

        protected bool HaveToUpdateLicenseInDb(LicenseInfo licInfoInDb, LicenseInfo licInfoInServer)
        {
            // Null licenses or null hashes compare as empty strings, and a missing expiration as
            // DateTime.MinValue, so two absent values count as unchanged.
            var hashInDb = licInfoInDb?.HashLicenseId ?? string.Empty;
            var hashInServer = licInfoInServer?.HashLicenseId ?? string.Empty;
            var isHashLicenceValueChanged = !hashInDb.Equals(hashInServer);

            var expirationInDb = licInfoInDb?.DateExpiration ?? DateTime.MinValue;
            var expirationInServer = licInfoInServer?.DateExpiration ?? DateTime.MinValue;
            var isExpirationDateChanged = !expirationInDb.Equals(expirationInServer);

            // Also true when the server returned a hash and the stored last check is three or more
            // days old. Saving through AddLicense then writes a fresh LastCheckDate, because the
            // hash is non-blank.
            var isInformationWasntInDb = (licInfoInDb == null && licInfoInServer != null) ||
                (!string.IsNullOrWhiteSpace(hashInServer) && this.ForaDoPeriodoDeChecagem());

            var isHashNeedsToBeChanged = CheckingIfHashNeedsToBeUpdated(licInfoInDb, licInfoInServer);

            var hasToSaveInDbToCheckLater = isHashLicenceValueChanged ||
                                            isExpirationDateChanged ||
                                            HardwareKeyWasUpdatedInServer(licInfoInDb, licInfoInServer) ||
                                            isInformationWasntInDb ||
                                            isHashNeedsToBeChanged;
            return hasToSaveInDbToCheckLater;
        }

        /// <summary>
        /// Returns an empty LicenseInfo rather than null when no key is stored. Otherwise it
        /// decodes the stored key, so the database is read twice, once here and once in
        /// GetLicenseInfoFromDbOrNull.
        /// </summary>
        public LicenseInfo GetLicenseInfo()
        {
            bool licenseNotFound = !HasAnyLicense();
            if (licenseNotFound)
            {
                return new LicenseInfo();
            }

            return GetLicenseInfoFromDbOrNull();
        }

        /// <summary>
        /// The decoded key does not hold the hash, so the hash is copied from the stored row. The
        /// result is null only when the row has no key.
        /// </summary>
        protected LicenseInfo GetLicenseInfoFromDbOrNull()
        {
            var currentLicense = GetCurrentLicense();

            LicenseInfo currentLicenseInfo = null;
            if (!string.IsNullOrEmpty(currentLicense.LicenceKey))
            {
                currentLicenseInfo = LicenseInfoService.GetLicense(currentLicense.LicenceKey);
                currentLicenseInfo.HashLicenseId = currentLicense.HashLicenseId;
            }

            return currentLicenseInfo;
        }

        /// <summary>
        /// The stored license is read first so its production or test type can be sent to the
        /// server. The server copy is saved when it exists only on the server (if
        /// saveIfOnlyInServer) or when HaveToUpdateLicenseInDb finds a change.
        /// </summary>
        protected LicenseInfo GetLicenseInfoFromServerOrDB(bool saveIfOnlyInServer = true)
        {
            var currentLicenseInfo = GetLicenseInfoFromDbOrNull();
            var fromServer = GetLicenseInfoFromServer(currentLicenseInfo);

            var hasLicenceInDb = currentLicenseInfo != null;
            var hasLicenceInServer = fromServer != null;

            if (saveIfOnlyInServer && !hasLicenceInDb && hasLicenceInServer || HaveToUpdateLicenseInDb(currentLicenseInfo, fromServer))
            {
                // AddLicense rejects server data whose system identity does not match this
                // environment, so a mismatch throws here before anything is stored.
                this.AddLicense(fromServer, fromServer.HashLicenseId);
            }

            if (hasLicenceInServer)
            {
                // The server answer is returned only after its product, system, install and
                // hardware key are checked against this environment.
                ThrowExceptionOnLicInfoDifferentFromDb(fromServer);
                return fromServer;
            }

            return currentLicenseInfo;
        }

        /// <summary>
        /// Maps Production to "P" and every other license type to "H"; no license gives null, so
        /// the request carries no type.
        /// </summary>
        protected string LicenseTypeForServer(LicenseInfo licInfo = null)
        {
            string tipoLicenca = null;

            if (licInfo != null)
            {
                tipoLicenca = licInfo.LicenceType == LicenceTypeEnum.Production ? "P" : "H";
            }

            return tipoLicenca;
        }

        /// <summary>
        /// Asks the server for the days left on the hash's license, sending the current SAP user
        /// count and any CNPJs. LicenseParameters.FiscalIds must be non-null because Any is called
        /// on it.
        /// </summary>
        protected int? DiasParaExpirarPeloServidor(LicenseInfo licInfo, LicenseParameters licenseParameters)
        {
            var fabricaRequisicaoLicenca = new RequisicaoDaLicencaOk
            {
                HashLicenseId = licInfo.HashLicenseId,
                BuscarDiasParaExpirar = true,
                QuantidadeDeUsuarios = _dadosDoSistemaService.ObterContagemDeUsuarios().ContagemDeUsuarios
            };

            // Searched fiscal IDs are used only when requested and no explicit list was given; a
            // non-empty FiscalIds list always replaces them in the next step.
            if (licenseParameters.SendSearchedFiscalIds && !licenseParameters.FiscalIds.Any())
            {
                fabricaRequisicaoLicenca.Cnpjs = _dataExtractionService?.GetFiscalIds();
            }

            if (licenseParameters.FiscalIds.Any())
            {
                fabricaRequisicaoLicenca.Cnpjs = licenseParameters.FiscalIds;
            }

            var retornoLicencaOk = _licenseRepository.LicencaOk(fabricaRequisicaoLicenca);

            // A null day count is returned as it is, so the caller can alert about it.
            return fabricaRequisicaoLicenca.BuscarDiasParaExpirar ? retornoLicencaOk.DiasParaExpirar : (int?)null;
        }


        /// <summary>
        /// Upload failures are written to the error log and swallowed, so extraction never makes
        /// CheckExpiration fail.
        /// </summary>
        protected void ExtrairDadosPadraoDoAmbiente()
        {
            try
            {
                this._dadosDoSistemaService.SalvarDadosDoSistemaNoServidor(AmbientDataCurrent);
            }
            catch (Exception ex)
            {
                WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Used after a server read to refuse license data issued for a different product, system,
        /// install or hardware key.
        /// </summary>
        protected void ThrowExceptionOnLicInfoDifferentFromDb(LicenseInfo licInfo)
        {
            if (!IsSystemInfoSame(licInfo))
                throw new Exception("Os dados do sistema não correspondem com os encontrados no ambiente onde esta sendo instalado o addon.");
        }

        /// <summary>
        /// A null moduleName checks the whole license's expiration. Zero days left does not throw;
        /// only a negative count does.
        /// </summary>
        public void LancarExcecaoSeLicencaExpiradaLocalmente(string moduleName = null, LicenseInfo licInfo = null) 
        {
                        
            if (DaysOfExpiration(moduleName, licInfo) < 0)
            {
                throw new LicencaExpiradaException(AmbientDataCurrent.ProductName);
            }
        }

        /// <summary>
        /// Enforces that the logged SAP user is allowed to use this license. With user validation
        /// on, the user must already be listed; with it off, a missing user is registered on the
        /// server and the stored key is rewritten with the returned list. A null license does
        /// nothing.
        /// </summary>
        protected void ControlLicenseUsers(LicenseInfo currentLicenseHashInfo)
        {
            if (currentLicenseHashInfo == null)
            {
                return;
            }

            bool productNameIsContractOne = Equals(currentLicenseHashInfo.ProductName, ContractOneProductName);
            var recuperarTodosUsuariosDoSAP = ExecutarRecuperacaoTotalDeLicencasDoSAP();
            // The base hook returns false, so this early exit only happens in a subclass that
            // overrides ExecutarRecuperacaoTotalDeLicencasDoSAP, and never for ContractOne.
            if (currentLicenseHashInfo.ValidaUsuario && !productNameIsContractOne && recuperarTodosUsuariosDoSAP)
            {
                return;
            }

            bool thereNoLoggedUserOnLicense = !ExistsLoggedUserOnLicense(currentLicenseHashInfo);
            if (currentLicenseHashInfo.ValidaUsuario)
            {
                var userOnSap = _dadosDoSistemaService.ObterUsuarioDoSapPor(AmbientDataCurrent.LoggedUser);
                var isSuperUser = userOnSap.SuperUsuario == "Y";
                // The SAP user named "Support" is exempt. Superusers get
                // LimiteMaximoUsuariosPorLicencaException, and others a plain Exception, with the
                // same message.
                if (thereNoLoggedUserOnLicense && userOnSap.NomeDoUsuario != "Support")
                {
                    var erroException = "Usuario não atribuido a licença, não será possivel continuar o uso do Add-on";
                    if (isSuperUser)
                        throw new LimiteMaximoUsuariosPorLicencaException(erroException);

                    throw new Exception(erroException);
                }

                return;
            }

            bool hasNoLicenseLogged = thereNoLoggedUserOnLicense;

            // With validation off, an already listed user needs no server call.
            if (!hasNoLicenseLogged)
            {
                return;
            }
            try
            {

                License currentLicense = GetCurrentLicense();

                RetornoDosUsuariosDaLicenca retornoUsuariosLicenca = RegisterUserAndGetAllLinkedInServer(currentLicense, currentLicenseHashInfo);
                // When the stored row has no hash, the register call returns an empty result
                // object instead of null, so this throw is only reached if the repository returns
                // null.
                if (retornoUsuariosLicenca == null)
                    throw new Exception("retornoUsuariosLicenca");

                currentLicenseHashInfo.LinkedUsers = retornoUsuariosLicenca.NomeDeUsuarios;

                currentLicenseHashInfo.ValidaUsuario = retornoUsuariosLicenca.ValidaUsuarios;

                // The returned user list and validation flag are encoded back into the key, so the
                // next decode of the stored row reflects the server.
                currentLicense.LicenceKey = LicenseInfoService.GetKey(currentLicenseHashInfo);
                currentLicense.Update(ConnectionString);
            }
            catch (ServidorIndisponivelException ex)
            {
                WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Hook for subclasses that load the full SAP user list themselves; while it returns true,
        /// a license with user validation skips the per-user check.
        /// </summary>
        protected virtual bool ExecutarRecuperacaoTotalDeLicencasDoSAP()
        {
            return false;
        }

        protected bool ExistsLoggedUserOnLicense(LicenseInfo currentLicenseInfo)
        {
            // Case-insensitive match through ToUpper; a null license gives false.
            // AmbientDataCurrent.LoggedUser is non-blank once Init has passed.
            return currentLicenseInfo != null && currentLicenseInfo.LinkedUsers.Any(user => user.ToUpper() == AmbientDataCurrent.LoggedUser.ToUpper());
        }

        protected RetornoDosUsuariosDaLicenca RegisterUserAndGetAllLinkedInServer(License license, LicenseInfo licenseInfo)
        {
            // Without a stored hash the server cannot identify the license, so an empty result is
            // returned and no request is sent.
            if (string.IsNullOrEmpty(license.HashLicenseId))
            {
                return new RetornoDosUsuariosDaLicenca();
            }

            var requisicaoDosUsuariosDaLicenca = new RequisicaoDosUsuariosDaLicenca()
            {
                HashLicenseId = license.HashLicenseId,
                NomeUsuario = AmbientDataCurrent.LoggedUser
            };
            return _licenseRepository.GetLinkedUsersFromLicense(requisicaoDosUsuariosDaLicenca);
        }

        public bool HasAnyLicense()
        {
            // Whitespace-only keys count as no license.
            var currentLicense = GetCurrentLicense();
            return !string.IsNullOrWhiteSpace(currentLicense.LicenceKey);
        }

        /// <summary>
        /// Metodo utilizado para verificar se o CNPJ enviado possui licença.
        /// </summary>
        public bool VerificarCnpjValido(string cnpj)
        {
            // Same check with an empty IBGE municipality code.
            return VerificarCnpjValido(cnpj, string.Empty);
        }

        /// <summary>
        /// Reads the cached per-document results from the license row's CnpjDataCheck text, then
        /// decides locally or through the server and writes the outcome back to the row.
        /// </summary>
        public bool VerificarCnpjValido(string cnpj, string codigoMunicipioIbge)
        {
            var currentLicense = this.GetCurrentLicense();
            var listaParaVerificar = ServicoVerificacaoDeCnpj.ObterListaParaString(currentLicense.CnpjDataCheck);
            bool isValid;
            try
            {
                isValid = this.CnpjValidoLocalmenteOuPeloServer(cnpj, codigoMunicipioIbge, listaParaVerificar);
                this.AtualizarCnpjDataCheck(cnpj, codigoMunicipioIbge, currentLicense, listaParaVerificar, isValid);
                return isValid;
            }
            catch (ServidorIndisponivelException ex)
            {
                WriteErrorLog(ex);
                // When the server is down, the cached list decides, with
                // DiasDeContingenciaParaCnpjValido days of contingency, and the cache is not
                // updated.
                return ServicoVerificacaoDeCnpj.CNPJValidoEmContingencia(listaParaVerificar, cnpj, codigoMunicipioIbge, DiasDeContingenciaParaCnpjValido);
            }
            catch (CNPJNaoValidoParaProdutoPedidoException ex)
            {
                // A document rejected as invalid is cached as false so the result is stored like
                // any other check; other exceptions propagate to the caller.
                bool naoSegueRegra = false;
                this.AtualizarCnpjDataCheck(cnpj, codigoMunicipioIbge, currentLicense, listaParaVerificar, naoSegueRegra);
                WriteErrorLog(ex);
                return naoSegueRegra;
            }
        }

        /// <summary>
        /// Rejects input that is neither a CNPJ nor a CPF, then uses a cached result when
        /// CNPJValidoLocalmente has one (a non-null value).
        /// </summary>
        private bool CnpjValidoLocalmenteOuPeloServer(string cnpj, string codigoMunicipioIbge, List<CNPJVerificado> listaSalva)
        {
            var isCnpj = ServicoVerificacaoDeCnpj.EhUmCNPJ(cnpj);
            var isCpf = ServicoVerificacaoDeCpf.EhUmCPF(cnpj);

            if (!isCnpj && !isCpf)
                throw new CNPJNaoValidoParaProdutoPedidoException("Valor informado não é um CNPJ ou CPF válido.");

            var isValid = ServicoVerificacaoDeCnpj.CNPJValidoLocalmente(listaSalva, cnpj, codigoMunicipioIbge);
            if (isValid.HasValue)
                return isValid.Value;

            var licInfo = this.GetLicenseInfoFromDbOrNull();
            var requisicaoDoCnpjValido = new RequisicaoDoCnpjValido
            {
                HashLicenseId = licInfo.HashLicenseId,
                CNPJ = cnpj,
                CodigoProdutoValidacaoCnpj = AmbientDataCurrent.SubProductName,
                CodigoMunicipioIbge = codigoMunicipioIbge
            };

            // The return value of CNPJValido is not read, so reaching the next line means the
            // server accepted the document; a rejection can only arrive as an exception.
            _licenseRepository.CNPJValido(requisicaoDoCnpjValido);
            return true;
        }

        /// <summary>
        /// Updates the in-memory list, serializes it back onto the license row and saves the row
        /// through ConnectionString.
        /// </summary>
        private void AtualizarCnpjDataCheck(string cnpj, string codigoMunicipioIbge, License license, List<CNPJVerificado> listaSalva, bool valido)
        {
            ServicoVerificacaoDeCnpj.AtualizarListaComCNPJ(listaSalva, cnpj, codigoMunicipioIbge, valido);
            license.CnpjDataCheck = ServicoVerificacaoDeCnpj.ObterStringParaLista(listaSalva);
            license.Update(ConnectionString);
        }


        /// <summary>
        /// Requests the license key for this environment's identity and versions. licenseInfo only
        /// supplies the production or test type, and the hash from the response is attached to the
        /// decoded result.
        /// </summary>
        protected LicenseInfo GetLicenseInfoFromServer(LicenseInfo licenseInfo = null)
        {
            var fabricaRequisicaoDaChaveDaLicenca = new RequisicaoDaChaveDaLicenca
            {
                Codigo = AmbientDataCurrent.ProductName,
                SystemId = AmbientDataCurrent.SystemNumber,
                InstallId = AmbientDataCurrent.InstallNumber,
                TipoSistema = LicenseTypeForServer(licenseInfo),
                HardwareKey = AmbientDataCurrent.HardwareKey,
                VersaoDoAddon = AmbientDataCurrent.AddOnVersion,
                Banco = AmbientDataCurrent.DataBase,
                VersaoDoBanco = AmbientDataCurrent.DataBaseVersion,
                VersaoDoSap = AmbientDataCurrent.SapVersion
            };

            RetornoDaChaveDaLicenca retornoDaChaveDaLicenca = _licenseRepository.ChaveDaLicenca(fabricaRequisicaoDaChaveDaLicenca);

            var licInfo = LicenseInfoService.GetLicense(retornoDaChaveDaLicenca.Licenca);
            licInfo.HashLicenseId = retornoDaChaveDaLicenca.HashLicenseId;

            return licInfo;
        }

        public bool CompareLicenses(string licenseHashId)
        {
            var currentLicense = GetCurrentLicense();
            // Null, empty and whitespace hashes all compare as equal through IsEqual.
            return IsEqual(currentLicense.HashLicenseId, licenseHashId);
        }

        /// <summary>
        /// A named module must exist and be Production; an unknown module gives false. Without a
        /// name, the license's own type decides.
        /// </summary>
        protected bool IsProductionLicense(string moduleName, LicenseInfo licenseInfo = null)
        {
            if (licenseInfo == null)
            {
                licenseInfo = GetLicenseInfo();
            }

            if (!string.IsNullOrWhiteSpace(moduleName))
            {
                var module = licenseInfo.Modules.FirstOrDefault(c => c.ProductName == moduleName);
                return module != null && module.LicenceType == LicenceTypeEnum.Production;
            }
            else
            {
                return licenseInfo.LicenceType == LicenceTypeEnum.Production;
            }
        }

        protected void ThrowErrorIfUserNotASuperUser(Exception ex = null)
        {
            var nomeUserLogado = AmbientDataCurrent.LoggedUser;
            var userOnSap = _dadosDoSistemaService.ObterUsuarioDoSapPor(nomeUserLogado);
            // Only the value "N" blocks; any other SuperUsuario value is treated as a superuser.
            bool isNotASuperUser = userOnSap.SuperUsuario == "N";
            if (isNotASuperUser)
                throw new Exception("Usuario não é super usuário, não será possivel abrir administração de licença", ex);
        }

        /// <summary>
        /// A blank hardware key on the license matches any environment key, but product, system
        /// number and install number must match, with blanks counting as equal. Example: license
        /// key "" with environment key "ABC" and equal numbers gives true, while license key "ABC"
        /// with environment key "" gives false.
        /// </summary>
        protected bool IsSystemInfoSame(LicenseInfo licenseInfo = null)
        {
            if (licenseInfo == null)
            {
                licenseInfo = GetLicenseInfo();
            }

            bool equalHardwareKey = IsEqual(licenseInfo.HardwareKey, AmbientDataCurrent.HardwareKey) ||
                    string.IsNullOrWhiteSpace(licenseInfo.HardwareKey);

            bool equalInfos = IsEqual(licenseInfo.ProductName, AmbientDataCurrent.ProductName) &&
                              IsEqual(licenseInfo.SystemNumber, AmbientDataCurrent.SystemNumber) &&
                              IsEqual(licenseInfo.InstallNumber, AmbientDataCurrent.InstallNumber);

            if (equalHardwareKey && !string.IsNullOrWhiteSpace(licenseInfo.HardwareKey) && !string.IsNullOrWhiteSpace(AmbientDataCurrent.HardwareKey))
            {
                if (!equalInfos)
                {
                    return false;
                }
            }

            return equalHardwareKey && equalInfos;
        }

        /// <summary>
        /// Null, empty and whitespace-only strings all become "" before an exact, case-sensitive
        /// comparison.
        /// </summary>
        protected bool IsEqual(string from, string to)
        {
            if (string.IsNullOrWhiteSpace(from))
            {
                from = string.Empty;
            }

            if (string.IsNullOrWhiteSpace(to))
            {
                to = string.Empty;
            }

            return from == to;
        }

        /// <summary>
        /// Counts days against the database server's clock, not the local one. TimeSpan.Days
        /// truncates toward zero, so an expiration 23 hours in the past still gives 0 and only a
        /// full day past gives -1. A named module must exist in Modules.
        /// </summary>
        protected int DaysOfExpiration(string moduleName = null, LicenseInfo license = null)
        {
            license = license ?? GetLicenseInfo();

            var now = QueryService.GetServerDate(ConnectionString);

            if (!string.IsNullOrWhiteSpace(moduleName))
            {
                var module = license.Modules.FirstOrDefault(c => c.ProductName == moduleName);
                return module.DateExpiration.Subtract(now).Days;
            }

            return license.DateExpiration.Subtract(now).Days;
        }

        /// <summary>
        /// Never returns null: when no row exists, a blank License carrying the table and database
        /// names is returned. Requires Init for ProductName and the database name.
        /// </summary>
        protected License GetCurrentLicense()
        {
            if (string.IsNullOrWhiteSpace(AmbientDataCurrent.ProductName))
                throw new Exception("Produto não foi informado");

            if (string.IsNullOrWhiteSpace(_dataBaseName))
                throw new Exception("Banco de dados não foi informado.");

            var license = CreateLicense();
            return GetLastOrCreateFirst(license);
        }

        /// <summary>
        /// Every License object is built with the stored database name and prefix, so all reads and
        /// writes use the same table.
        /// </summary>
        protected License CreateLicense()
        {
            var license = new License(_dataBaseName);
            license.SetPrefix(_prefix);
            return license;
        }

        public void RemoveLastLicenses()
        {
            // Creates the table first so removal on a fresh database does not fail, then removes
            // the stored license for the current product.
            var license = CreateLicense();
            license.CreateTableIfNoExist(ConnectionString);
            license.RemoveLicense(ConnectionString, AmbientDataCurrent.ProductName);
        }

        public string GetPluginIdHash()
        {
            var license = GetCurrentLicense();
            // GetCurrentLicense returns a blank row instead of null, so an Id of 0 is what signals
            // that nothing is stored.
            if (license == null || license.Id == 0)
                throw new Exception("Não existe licença pra esse produto");

            return license.HashLicenseId;
        }

        /// <summary>
        /// Ensures the table exists and returns the newest row for the product or a blank one. The
        /// table and database names are stamped on it so a later Update targets the same table.
        /// </summary>
        protected License GetLastOrCreateFirst(License license)
        {
            license.CreateTableIfNoExist(ConnectionString);
            var latestLicense = license.GetLatestLicense(ConnectionString, AmbientDataCurrent.ProductName) ?? new License();
            latestLicense.TableName = license.TableName;
            latestLicense.DBName = _dataBaseName;
            return latestLicense;
        }

        /// <summary>
        /// Rejects license data for another environment, then builds a new row from it with the
        /// server date and this machine's name.
        /// </summary>
        public void AddLicense(LicenseInfo licenseInfo, string hashId = null, bool showAlert = true)
        {
            if (!IsSystemInfoSame(licenseInfo))
                throw new Exception("Os dados do sistema não correspondem com os encontrados no Ambiente onde esta sendo instalado o addon.");


            var license = CreateLicense();
            license.ProductName = licenseInfo.ProductName;
            license.UserName = AmbientDataCurrent.LoggedUser;
            license.DateAdd = QueryService.GetServerDate(ConnectionString);
            license.MachineName = Environment.MachineName;
            license.HashLicenseId = hashId;
            license.LicenceKey = LicenseInfoService.GetKey(licenseInfo);

            // LastCheckDate is set only when a hash is given and the license is not expired, so
            // HaveToUpdateLicenseInDb and ForaDoPeriodoDeChecagem compare against this save.
            int daysControlled = DaysOfExpiration(null, licenseInfo);
            if (!string.IsNullOrWhiteSpace(hashId) && daysControlled >= 0)
                license.LastCheckDate = DateTime.Now;

            // The product's earlier row is removed before the new row is added.
            RemoveLastLicenses();
            license.Add(ConnectionString);
        }

        /// <summary>
        /// Registers this environment on the server with the given system type and document data,
        /// then stores the returned key and hash through AddKey and returns the stored result.
        /// </summary>
        public LicenseInfo OnlineRegister(string tipo_sistema, string cpf = null, string cnpj = null, string pais = null)
        {
            var fabricaRequisicaoDoRegistroOnline = new RequisicaoDoRegistroOnline
            {
                InstallId = AmbientDataCurrent.InstallNumber,
                HardwareKey = AmbientDataCurrent.HardwareKey,
                Codigo = AmbientDataCurrent.ProductName,
                SystemId = AmbientDataCurrent.SystemNumber,
                Banco = AmbientDataCurrent.DataBase,
                VersaoDoBanco = AmbientDataCurrent.DataBaseVersion,
                VersaoDoAddon = AmbientDataCurrent.AddOnVersion,
                VersaoDoSap = AmbientDataCurrent.SapVersion,
                TipoSistema = tipo_sistema,
                Cnpj = cnpj,
                Cpf = cpf,
                Pais = pais
            };

            var retornoDoRegistroOnline = _systemRepository.RegistroOnline(fabricaRequisicaoDoRegistroOnline);

            return AddKey(retornoDoRegistroOnline.Licenca, retornoDoRegistroOnline.HashLicenseId);
        }

        /// <summary>
        /// Fills the hardware key, install number and system number from the SLD service, but only
        /// where dadosDoAmbiente leaves them blank. The install number comes before the system
        /// number because that request sends it.
        /// </summary>
        protected void PreencherIdentificadoresDoSAPSeVazios(DadosDoAmbiente dadosDoAmbiente)
        {
            if (string.IsNullOrWhiteSpace(dadosDoAmbiente.SLDLink))
            {
                throw new ErroSLDServerVazioException();
            }

            // The SLD helper is pointed at the link's /license/ path before any of the calls
            // below.
            LicenseHelper.Instance.Init($"{dadosDoAmbiente.SLDLink}/license/", null);

            if (string.IsNullOrWhiteSpace(dadosDoAmbiente.HardwareKey))
            {
                try
                {
                    var retornoHK = LicenseHelper.Instance.GetHardwareKey();
                    dadosDoAmbiente.HardwareKey = retornoHK.pHK;
                }
                catch (Exception e)
                {
                    // Each SLD failure is wrapped with the SLD link so the caller can report which
                    // server failed.
                    throw new ErroSLDServerException(dadosDoAmbiente.SLDLink, e);
                }
            }

            if (string.IsNullOrWhiteSpace(dadosDoAmbiente.InstallNumber))
            {
                try
                {
                    var retornoInstallNo = LicenseHelper.Instance.GetInstallationNumberList();
                    // Only the first entry of a semicolon-separated list is kept. Example: "A;B"
                    // gives "A", and a null list gives an empty string.
                    var installNo = (retornoInstallNo.pInstNum ?? string.Empty).Split(';').FirstOrDefault() ?? String.Empty;
                    dadosDoAmbiente.InstallNumber = installNo;

                }
                catch (Exception e)
                {
                    throw new ErroSLDServerException(dadosDoAmbiente.SLDLink, e);
                }
            }

            if (string.IsNullOrWhiteSpace(dadosDoAmbiente.SystemNumber))
            {
                try
                {
                    var retornoSystemNumber = LicenseHelper.Instance.GetSystemNumber(new GetSystemNumberParam() { sInstallNo = dadosDoAmbiente.InstallNumber });
                    dadosDoAmbiente.SystemNumber = retornoSystemNumber.pSysNum;
                }
                catch (Exception e)
                {
                    throw new ErroSLDServerException(dadosDoAmbiente.SLDLink, e);
                }
            }

        }

        /// <summary>
        /// Builds the error log file name in the user's temp folder.
        /// </summary>
        protected static string LogFileName()
        {
            var basePath = System.IO.Path.GetTempPath();
            // "HH" is the 24-hour clock, so each hour of the day has its own file name.
            var fileName = $"lic_error_log_{DateTime.Now.ToString("dd_MM_yyyy_HH")}.exp";
            return System.IO.Path.Combine(basePath, fileName);
        }

        protected static void RemoveLogFile(string archiveName = null)
        {
            archiveName = archiveName ?? LogFileName();
            if (!string.IsNullOrEmpty(archiveName) && System.IO.File.Exists(archiveName))
            {
                System.IO.File.Delete(archiveName);
            }
        }

        /// <summary>
        /// The file is deleted and rewritten, so only the last error logged within the same hour is
        /// kept.
        /// </summary>
        protected static void WriteErrorLog(Exception exception)
        {
            var logFileName = LogFileName();
            if (!string.IsNullOrEmpty(logFileName))
            {
                RemoveLogFile(logFileName);
                System.IO.File.WriteAllText(logFileName, exception.ToString());
            }
        }

        public void Dispose()
        {
            // Both repositories are created in the constructor, so they always exist to dispose.
            _isDisposed = true;
            _licenseRepository.Dispose();
            _systemRepository.Dispose();
            // Init creates the service, so a service whose Init never ran has none to dispose.
            _dadosDoSistemaService?.Dispose();
        }

        /// <summary>
        /// Built with the same database name and prefix as the license rows.
        /// </summary>
        protected LicenseLogUser CreateLicenseLog()
        {
            var license = new LicenseLogUser(_dataBaseName);
            license.SetPrefix(_prefix);
            return license;
        }
        /// <summary>
        /// Reads the license user log rows from the prefixed table in the stored database.
        /// </summary>
        public List<LicenseLogUser> GetLogsLicensesUsers()
        {
            var license = CreateLicenseLog();
            return license.FetchLicenseLogData(ConnectionString, _dataBaseName);
        }
    }
}
