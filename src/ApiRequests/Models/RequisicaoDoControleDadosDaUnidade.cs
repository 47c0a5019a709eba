using LicenseControlLib.ApiRequests.Interfaces;

namespace LicenseControlLib.ApiRequests.Models
{
    /// <summary>
    /// Asks for the unit and the quantity contracted on the licence.
    /// </summary>
    public class RequisicaoDoControleDadosDaUnidade : IRequisicaoDaLicenca, IComIdDaLicenca
    {
        public string HashLicenseId { get; set; }

        public object InSnakeCase()
        {
            return new
            {
                hash_license_id = HashLicenseId
            };
        }
    }
}
