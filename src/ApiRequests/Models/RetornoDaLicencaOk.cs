/*
 * License response that adds an optional count of days until expiry, null when no value was set.
 */
namespace LicenseControlLib.ApiRequests.Models
{
    public class RetornoDaLicencaOk : RetornoDaLicenca
    {
        public int? dias_para_expirar;

        public int? DiasParaExpirar
        {
            get { return dias_para_expirar; }
            set { dias_para_expirar = value; }
        }
    }
}
