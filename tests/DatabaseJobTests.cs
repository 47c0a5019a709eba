using System;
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
            Assert.Equal("https://localhost:40000", environment.SLDLink);

            SqlDialectSingleton.Instance.ExecuteSql("UPDATE [SBO-COMMON]..[SLIC] SET [AccessUrl] = NULL", connectionString);
            environment = TestEnvironment.Environment();
            TestEnvironment.Start(connectionString, environment);
            Assert.Equal("https://sldserver:40000", environment.SLDLink);

            SqlDialectSingleton.Instance.ExecuteSql("DELETE [SLDDATA]..[LicenseServers]", connectionString);
            Assert.Throws<ErroSLDServerNaoEncontradoException>(() => TestEnvironment.Start(connectionString));
        }

        [Fact]
        public void CheckExpirationLocallyOnAnEmptyDatabaseRefusesAndLeavesTheLicenseTable()
        {
            var service = TestEnvironment.Start();

            var error = Assert.Throws<Exception>(() => service.CheckExpiration(
                new LicenseParameters { CheckExpirationLocally = true, AtConsoleOrService = true }));

            Assert.Equal("Os dados da licença não estão presentes.", error.Message);
            foreach (var column in new[] { "Id", "DateAdd", "UserName", "MachineName", "LicenseKey", "ProductName",
                         "HashLicenseId", "LastCheck", "CnpjDataCheck", "RefData1", "RefData2" })
                Assert.Equal(1, QueryService.ExistsColumn(service.ConnectionString, TestEnvironment.CompanyDataBase, column, "License"));
            Assert.Equal("nvarchar(max)", QueryService.GetColumnDataType(service.ConnectionString, TestEnvironment.CompanyDataBase, "License", "LicenseKey"));
        }
    }
}
