using System;
using System.IO;
using System.Linq;
using LicenseControlLib.Exceptions;
using LicenseControlLib.Models;
using LicenseControlLib.Repositorio;
using Xunit;

namespace LicenseControlLib.Tests
{
    public class DatabaseJobTests
    {
        [Fact]
        public void InitReadsVersionsAndTakesTheSldLinkFromCommonThenFromSldData()
        {
            var connectionString = TestEnvironment.NewDatabase();
            var environment = TestEnvironment.Environment();
            TestEnvironment.Start(connectionString, environment);

            Assert.StartsWith("SQLite", environment.DataBaseVersion);
            Assert.Equal("1000190", environment.SapVersion);
            Assert.False(environment.IsHana);
            // The first start takes the link from SLIC.AccessUrl in SBO-COMMON. Once that is NULL,
            // the second start falls back to the SLDDATA LicenseServers row. With that row deleted
            // as well, Start throws ErroSLDServerNaoEncontradoException.
            Assert.Equal("https://localhost:40000", environment.SLDLink);

            SqlDialectSingleton.Instance.ExecuteSql("UPDATE [SBO-COMMON]..[SLIC] SET [AccessUrl] = NULL", connectionString);
            environment = TestEnvironment.Environment();
            TestEnvironment.Start(connectionString, environment);
            Assert.Equal("https://sldserver:40000", environment.SLDLink);

            SqlDialectSingleton.Instance.ExecuteSql("DELETE [SLDDATA]..[LicenseServers]", connectionString);
            Assert.Throws<ErroSLDServerNaoEncontradoException>(() => TestEnvironment.Start(connectionString));

            LicenseService.Instance.Dispose();
            var refused = LicenseService.Instance;
            // Assert.Throws requires exactly Exception, not a subclass, so Init refusing an empty
            // DadosDoAmbiente must throw the base type.
            Assert.Throws<Exception>(() => refused.Init(TestEnvironment.CompanyDataBase, null, new DadosDoAmbiente(), connectionString));
            refused.Dispose();
            Assert.True(refused.IsDisposed);
        }

        [Fact]
        public void CheckExpirationLocallyOnAnEmptyDatabaseRefusesAndLeavesTheLicenseTable()
        {
            var service = TestEnvironment.Start();

            // The local check must fail on an empty database, yet the License table must already
            // exist with all eleven columns listed below.
            var error = Assert.Throws<Exception>(() => service.CheckExpiration(
                new LicenseParameters { CheckExpirationLocally = true, AtConsoleOrService = true }));

            Assert.Equal("Os dados da licença não estão presentes.", error.Message);
            foreach (var column in new[] { "Id", "DateAdd", "UserName", "MachineName", "LicenseKey", "ProductName",
                         "HashLicenseId", "LastCheck", "CnpjDataCheck", "RefData1", "RefData2" })
                Assert.Equal(1, QueryService.ExistsColumn(service.ConnectionString, TestEnvironment.CompanyDataBase, column, "License"));
            Assert.Equal("nvarchar(max)", QueryService.GetColumnDataType(service.ConnectionString, TestEnvironment.CompanyDataBase, "License", "LicenseKey"));
        }

        [Fact]
        public void AddKeyOfAKeyForAnotherSystemIsRefusedAndStoresNothing()
        {
            var service = TestEnvironment.Start();
            // The key names a hardware key, system and installation that the test expects to
            // differ from the running environment, so AddKey must refuse it before storing
            // anything.
            var key = LicenseInfoService.GetKey(new LicenseInfo
            {
                ProductName = TestEnvironment.ProductName, HardwareKey = "OUTRA", SystemNumber = "1", InstallNumber = "2",
                DateExpiration = DateTime.Now.AddYears(1)
            });

            var error = Assert.Throws<Exception>(() => service.AddKey(key));

            Assert.StartsWith("Os dados do sistema não correspondem", error.Message);
            Assert.False(service.HasAnyLicense());
        }

        [Fact]
        public void AddFileOfAMissingFileIsRefusedNamingTheFile()
        {
            var service = TestEnvironment.Start();
            var file = Path.Combine(Path.GetTempPath(), "nao-existe.lic");

            var error = Assert.Throws<Exception>(() => service.AddFile(file));

            // The message must contain the full path, so that the user can see which file was not
            // found.
            Assert.Contains(file, error.Message);
        }

        [Fact]
        public void ADatabaseWithNoLicenseAnswersThatThereIsNone()
        {
            var service = TestEnvironment.Start();

            Assert.False(service.HasAnyLicense());
            Assert.Null(service.GetLicenseInfo().ProductName);
            // With no licence, IsExpiration(null) and CompareLicenses(null) are true,
            // CompareLicenses("hash") is false, and GetPluginIdHash throws. RemoveLastLicenses on
            // an empty table must not throw.
            Assert.True(service.IsExpiration(null));
            Assert.True(service.CompareLicenses(null));
            Assert.False(service.CompareLicenses("hash"));
            Assert.Equal("Não existe licença pra esse produto", Assert.Throws<Exception>(() => service.GetPluginIdHash()).Message);
            service.RemoveLastLicenses();
            Assert.False(service.HasAnyLicense());
        }

        [Fact]
        public void GetLogsLicensesUsersGivesBackTheLogNewestFirst()
        {
            var service = TestEnvironment.Start();
            foreach (var users in new[] { "manager", "manager,vendas" })
            {
                var log = new LicenseLogUser(TestEnvironment.CompanyDataBase)
                {
                    DateAdd = DateTime.Now, UserName = "manager", MachineName = "pc", LicenseUsers = users,
                    UnassignedUserLicense = "", LicenseId = 3
                };
                // The create call runs on every pass, so it must leave an existing table
                // untouched.
                log.CreateTableLicenseLogUserIfNoExist(service.ConnectionString, TestEnvironment.CompanyDataBase);
                log.Add(service.ConnectionString);
            }

            var logs = service.GetLogsLicensesUsers();

            // The order is newest first: the row added second, "manager,vendas", must come ahead
            // of "manager".
            Assert.Equal(new[] { "manager,vendas", "manager" }, logs.Select(log => log.LicenseUsers));
            Assert.All(logs, log => Assert.Equal(3, log.LicenseId));
        }

        [Fact]
        public void VerificarCnpjValidoOfTextThatIsNoTaxIdIsFalse()
        {
            // "12.345" holds five digits, far from the fourteen of a CNPJ, so it must be rejected.
            Assert.False(TestEnvironment.Start().VerificarCnpjValido("12.345"));
        }

        [Fact]
        public void LicenseRowIsAddedReadUpdatedAndRemoved()
        {
            var connectionString = TestEnvironment.NewDatabase();
            var license = new License(TestEnvironment.CompanyDataBase);
            license.SetPrefix("PRE");
            license.CreateTableIfNoExist(connectionString);
            // The apostrophe checks that a quote inside a value does not break the SQL that
            // License builds.
            license.ProductName = "O'Produto";
            license.UserName = "manager";
            license.DateAdd = new DateTime(2026, 1, 2, 3, 4, 5);
            license.LicenceKey = string.Empty;
            license.Add(connectionString);

            var stored = license.GetLatestLicense(connectionString, "O'Produto");
            Assert.True(stored.Id > 0);
            Assert.Equal(("manager", new DateTime(2026, 1, 2, 3, 4, 5)), (stored.UserName, stored.DateAdd));

            // Update is given the same database and table name as the object that created the
            // table.
            stored.DBName = license.DBName;
            stored.TableName = license.TableName;
            stored.HashLicenseId = "hash";
            stored.Update(connectionString);
            Assert.Equal("hash", license.GetLatestLicense(connectionString, "O'Produto").HashLicenseId);

            license.RemoveLicense(connectionString, "O'Produto");
            // Once removed, the latest licence is null, not an empty object.
            Assert.Null(license.GetLatestLicense(connectionString, "O'Produto"));
        }
    }
}
