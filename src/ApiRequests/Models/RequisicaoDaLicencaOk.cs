using System.Collections.Generic;
using LicenseControlLib.ApiRequests.Interfaces;

namespace LicenseControlLib.ApiRequests.Models
{
    /// <summary>
    /// Checks a licence on the server, with the SAP user count and the customer's tax ids.
    /// </summary>
    public class RequisicaoDaLicencaOk : IRequisicaoDaLicenca, IComIdDaLicenca
    {
        public string HashLicenseId { get; set; }
        public bool BuscarDiasParaExpirar { get; set; }
        public int QuantidadeDeUsuarios { get; set; }
        public List<string> Cnpjs { get; set; }

        public object InSnakeCase()
        {
            return new
            {
                hash_license_id = HashLicenseId,
                buscar_dias_para_expirar = BuscarDiasParaExpirar,
                quantidade_de_usuarios = QuantidadeDeUsuarios,
                cnpjs = Cnpjs
            };
        }
    }
}
