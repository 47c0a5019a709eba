/*
 * Contract for a helper, initialized with a URL and optional proxy, that returns hardware key,
 * installation and system number results.
 */
using System.Net;

namespace SAPBusinessOneLicense.Interfaces
{
    public interface ILicenseHelper
    {
        GetHardwareKeyResult GetHardwareKey();

        void Init(string url, WebProxy _webProxy = null);

        GetInstallationNumberListResult GetInstallationNumberList();

        GetSystemNumberResult GetSystemNumber(GetSystemNumberParam param);
    }
}
