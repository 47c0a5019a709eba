/*
 * Online registration response inheriting everything from RetornoDaChaveDaLicenca and adding no
 * members.
 */
namespace LicenseControlLib.ApiRequests.Models
{
    public class RetornoDoRegistroOnline : RetornoDaChaveDaLicenca
    {
    }
}
