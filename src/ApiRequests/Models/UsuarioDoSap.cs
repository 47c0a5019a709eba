namespace LicenseControlLib.ApiRequests.Models
{
    /// <summary>
    /// A SAP user (OUSR); SuperUsuario is "Y" or "N".
    /// </summary>
    public class UsuarioDoSap
    {
        public string CodigoDoUsuario { get; set; }
        public string NomeDoUsuario { get; set; }
        public string SuperUsuario { get; set; }
    }
}
