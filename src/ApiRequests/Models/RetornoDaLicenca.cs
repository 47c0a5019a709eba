/*
 * Base for license responses; adds nothing to the server error message and code.
 */
namespace LicenseControlLib.ApiRequests.Models
{
    public class RetornoDaLicenca : RetornoDeErroDoServidor
    {
    }
}
