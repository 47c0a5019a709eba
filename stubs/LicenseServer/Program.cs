// Stand-in for the licence server (the maker's licence API and SAP's SLD licence service): it
// always refuses. Every request on the loopback address and port it is given gets HTTP 404 with
// the licence-not-found error L001.
using System;
using System.Net;
using System.Text;

namespace LicenseServer
{
    public static class Program
    {
        private const string Refusal = "{\"message\": \"Licença não encontrada\", \"error_code\": \"L001\"}";

        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "127.0.0.1";
            var port = args.Length > 1 ? args[1] : "18765";
            var body = Encoding.UTF8.GetBytes(Refusal);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://{address}:{port}/");
            listener.Start();
            Console.WriteLine($"Licence server stand-in refusing on http://{address}:{port}/");

            while (true)
            {
                var context = listener.GetContext();
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath}: 404 L001");
                context.Response.StatusCode = 404;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
