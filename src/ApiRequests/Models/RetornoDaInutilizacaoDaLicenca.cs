/*
 * Response type derived from RetornoDaLicenca with no members of its own, keeping only message and
 * error code.
 */
namespace LicenseControlLib.ApiRequests.Models
{
    public class RetornoDaInutilizacaoDaLicenca : RetornoDaLicenca
    {
    }
}
