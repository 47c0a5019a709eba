/*
 * Init must run before any call: it stores the base URL and optional proxy that every request
 * reads, and the shared Instance keeps them from one call to the next. Each public method hands
 * Post a method name and a body. Post appends the name to the URL with no separator, so the URL
 * must end where the method name belongs. Post blocks on the asynchronous HTTP calls, throws on
 * any non-success status and deserializes the reply into the result type.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using SAPBusinessOneLicense.Interfaces;

namespace SAPBusinessOneLicense
{
    /// <summary>
    /// Client of SAP's SLD licence service: each call POSTs JSON to the URL given to Init plus the
    /// method's name and reads its result.
    /// </summary>
    public class LicenseHelper : ILicenseHelper
    {
        private string _url;
        private WebProxy _webProxy;

        public static ILicenseHelper Instance { get; } = new LicenseHelper();

        public void Init(string url, WebProxy _webProxy = null)
        {
            _url = url;
            this._webProxy = _webProxy;
        }

        public GetHardwareKeyResult GetHardwareKey()
        {
            return Post<GetHardwareKeyResult>("GetHardwareKey", new { });
        }

        public GetInstallationNumberListResult GetInstallationNumberList()
        {
            return Post<GetInstallationNumberListResult>("GetInstallationNumberList", new { });
        }

        public GetSystemNumberResult GetSystemNumber(GetSystemNumberParam param)
        {
            return Post<GetSystemNumberResult>("GetSystemNumber", param);
        }

        private T Post<T>(string method, object param)
        {
            // A new handler and client are made for each call. With no proxy, UseProxy is false,
            // so no proxy is used at all, not even the system default.
            var handler = new HttpClientHandler { Proxy = _webProxy, UseProxy = _webProxy != null };
            using (var httpClient = new HttpClient(handler))
            {
                var json = new StringContent(JsonConvert.SerializeObject(param), Encoding.UTF8, "application/json");
                var resposta = httpClient.PostAsync(_url + method, json).GetAwaiter().GetResult();
                resposta.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
        }
    }
}
