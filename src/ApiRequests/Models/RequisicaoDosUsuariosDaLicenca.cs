using LicenseControlLib.ApiRequests.Interfaces;

namespace LicenseControlLib.ApiRequests.Models
{
    /// <summary>
    /// Registers a user on the licence and asks for all its users.
    /// </summary>
    public class RequisicaoDosUsuariosDaLicenca : IRequisicaoDaLicenca, IComIdDaLicenca
    {
        public string HashLicenseId { get; set; }
        public string NomeUsuario { get; set; }

        public object InSnakeCase()
        {
            return new
            {
                hash_license_id = HashLicenseId,
                nome_usuario = NomeUsuario
            };
        }
    }
}
