/*
 * Response type for CNPJ validity checks with no members beyond RetornoDaLicenca.
 */
namespace LicenseControlLib.ApiRequests.Models
{
    public class RetornoDoCnpjValido : RetornoDaLicenca
    {
    }
}
