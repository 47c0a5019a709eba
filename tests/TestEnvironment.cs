/*
 * Builds the shared test setup. NewDatabase copies the SQL seed files into a new temporary folder
 * and returns a connection string pointing at it. Environment fills the add-on identity values,
 * and Start runs Init on the singleton LicenseService with both. Every test goes through that
 * singleton and the main form, so the assembly attribute turns off parallel test runs.
 * RefusingListener serves the licence server address with one fixed JSON error for every request
 * until it is disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using LicenseControlLib;
using LicenseControlLib.Enums;
using LicenseControlLib.Models;
using LicenseControlLib.Repositorio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LicenseControlLib.Tests
{
    /// <summary>
    /// A fresh SQL Server stand-in folder with the seeds, and LicenseService.Instance started on it
    /// as an add-on starts it.
    /// </summary>
    public static class TestEnvironment
    {
        public const string CompanyDataBase = "SBODEMOBR";
        public const string ProductName = "ProdutoTeste";
        public const string SuperUser = "manager";
        public const string OtherUser = "vendas";
        /// <summary>
        /// Loopback address on which RefusingListener registers its prefix.
        /// </summary>
        public const string LicenseServerUrl = "http://127.0.0.1:18765";

        public static DbConnectionString NewDatabase()
        {
            // A GUID folder name gives each call its own copy, so one test's writes never reach
            // another test's database.
            var folder = Path.Combine(Path.GetTempPath(), "lic-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Seeds come from SqlServer/Seeds under the test binaries' folder; only files ending
            // in .sql are copied.
            foreach (var seed in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer", "Seeds"), "*.sql"))
                File.Copy(seed, Path.Combine(folder, Path.GetFileName(seed)));

            return new DbConnectionString
            {
                ServerType = DbServerType.SqlServer2008,
                ProviderName = "SqlServerStandIn",
                ConnectionString = $"Data Source={folder};Initial Catalog={CompanyDataBase}"
            };
        }

        public static DadosDoAmbiente Environment(string loggedUser = SuperUser)
        {
            return new DadosDoAmbiente
            {
                ProductName = ProductName,
                LoggedUser = loggedUser,
                HardwareKey = "H1234567890",
                SystemNumber = "000000000312513800",
                InstallNumber = "0020239381",
                DataBase = CompanyDataBase
            };
        }

        public static LicenseService Start(DbConnectionString connectionString = null, DadosDoAmbiente environment = null)
        {
            var service = LicenseService.Instance;
            // The second argument is always null. Missing arguments become a new seeded database
            // and the super-user environment, so each Start without a connection string begins
            // from the seeds.
            service.Init(CompanyDataBase, null, environment ?? Environment(), connectionString ?? NewDatabase());
            return service;
        }

        public static string StatusBarText()
        {
            var statusStrip = Nampula.UI.Application.GetInstance().MainForm().Controls.OfType<StatusStrip>().Single();
            // Reads the first item of the main form's only StatusStrip; Single throws if the form
            // has none or several.
            return statusStrip.Items[0].Text;
        }
    }

    /// <summary>
    /// Answers every request on the tests' licence server address with one status and body.
    /// </summary>
    public sealed class RefusingListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public RefusingListener(string errorCode = "L001", string message = "Licença não encontrada", int status = 404)
        {
            // The message and code are placed into the JSON text as given, so they must not
            // contain quotes or backslashes.
            var body = Encoding.UTF8.GetBytes($"{{\"message\": \"{message}\", \"error_code\": \"{errorCode}\"}}");
            _listener.Prefixes.Add(TestEnvironment.LicenseServerUrl + "/");
            _listener.Start();
            // Requests are served on a background task, each getting the same status, content type
            // and body before its response is closed. The loop ends once Close stops the listener.
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    var context = _listener.GetContext();
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            // Closing releases the prefix so the next test can open a new listener on the same
            // address.
            _listener.Close();
        }
    }
}
