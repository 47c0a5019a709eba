/*
 * Carries the installation and product identifiers for a licence key request and builds the
 * snake_case JSON body for it. InSnakeCase returns a JObject rather than an anonymous object, so
 * RequisicaoDoRegistroOnline can cast the base result and add its own keys to it.
 */
using LicenseControlLib.ApiRequests.Interfaces;
using Newtonsoft.Json.Linq;

namespace LicenseControlLib.ApiRequests.Models
{
    /// <summary>
    /// Asks the licence server for the key of a product on this SAP installation.
    /// </summary>
    public class RequisicaoDaChaveDaLicenca : IRequisicaoDaLicenca
    {
        public string Codigo { get; set; }
        public string SystemId { get; set; }
        public string InstallId { get; set; }
        public string TipoSistema { get; set; }
        public string HardwareKey { get; set; }
        public string VersaoDoAddon { get; set; }
        public string Banco { get; set; }
        public string VersaoDoBanco { get; set; }
        public string VersaoDoSap { get; set; }

        /// <summary>
        /// Overrides call this first and then add keys to the JObject it returns, so the cast there
        /// relies on this staying a JObject.
        /// </summary>
        public virtual object InSnakeCase()
        {
            // A null property still appears as a key holding a JSON null, because
            // JObject.FromObject uses default serializer settings.
            return JObject.FromObject(new
            {
                codigo = Codigo,
                system_id = SystemId,
                install_id = InstallId,
                tipo_sistema = TipoSistema,
                hardware_key = HardwareKey,
                versao_do_addon = VersaoDoAddon,
                banco = Banco,
                versao_do_banco = VersaoDoBanco,
                versao_do_sap = VersaoDoSap
            });
        }
    }
}
