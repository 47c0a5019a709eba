/*
 * Tests LicenseServiceBase scheduling and comparison rules, partly through OpenLicenseService.
 * That subclass exposes two protected members and throws NotSupportedException from each abstract
 * member it must override. The schedule test sets the two scheduled check times and the last check
 * time on the shared LicenseService.Instance. It restores them in finally, so later tests start
 * from the same values whether or not its assertions pass.
 */
using System;
using System.Collections.Generic;
using LicenseControlLib.Models;
using Xunit;

namespace LicenseControlLib.Tests
{
    public class ScheduleRulesTests
    {
        /// <summary>
        /// Opens the base's protected rules to the tests.
        /// </summary>
        private class OpenLicenseService : LicenseServiceBase
        {
            /// <summary>
            /// The two LicenseInfo values differ only in LinkedUsers, so the result depends on the
            /// user lists alone.
            /// </summary>
            public bool HashNeedsToBeUpdated(List<string> inDb, List<string> inServer) =>
                CheckingIfHashNeedsToBeUpdated(new LicenseInfo { LinkedUsers = inDb }, new LicenseInfo { LinkedUsers = inServer });

            public static string LogFile() => LogFileName();

            protected override void DefinirDadosDoAmbienteDoSAP(DadosDoAmbiente dadosDoAmbiente) => throw new NotSupportedException();
            public override void CheckExpirationLocal(string module = null, bool atConsoleOrService = false) => throw new NotSupportedException();
            public override void CheckExpirationServer(LicenseParameters licenseParameters) => throw new NotSupportedException();
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(1, true)]
        [InlineData(7, true)]
        [InlineData(8, false)]
        public void IsNearExpirationCountsOneToSevenDays(int days, bool expected)
        {
            // Zero days and eight or more are not near expiration; one through seven are.
            Assert.Equal(expected, LicenseService.Instance.IsNearExpiration(days));
        }

        [Fact]
        public void TheHashIsUpdatedOnlyWhenTheUserListsDiffer()
        {
            var service = new OpenLicenseService();

            // The same users in another order count as unchanged, so the comparison ignores order.
            Assert.False(service.HashNeedsToBeUpdated(new List<string> { "a", "b" }, new List<string> { "b", "a" }));
            Assert.True(service.HashNeedsToBeUpdated(new List<string> { "a" }, new List<string> { "a", "b" }));
        }

        [Fact]
        public void TheErrorLogFileNamesTheHourOnTheTwentyFourHourClock()
        {
            // The name ends in day, month, year and the hour from 00 to 23, then the .exp
            // extension.
            Assert.EndsWith($"lic_error_log_{DateTime.Now:dd_MM_yyyy_HH}.exp", OpenLicenseService.LogFile());
        }

        [Fact]
        public void AfterACheckInsideTheWindowTheSecondScheduledCheckRunsOnce()
        {
            var service = TestEnvironment.Start();
            var now = DateTime.Now.TimeOfDay;
            var parameters = new LicenseParameters { ValidateHour = true, CheckExpirationLocally = true, AtConsoleOrService = true };
            try
            {
                // Example: at 15:00 the first check is at 13:00, the second at 14:00 and the last
                // check at 13:30. The last check lies between them, so the second scheduled check
                // is due. It runs and throws, because the new database holds no licence data.
                service.PrimeiraVerificacaoProgramada = now - TimeSpan.FromHours(2);
                service.SegundaVerificacaoProgramada = now - TimeSpan.FromHours(1);
                service.UltimaVerificacaoEfetuada = now - TimeSpan.FromMinutes(90);

                var error = Assert.Throws<Exception>(() => service.CheckExpiration(parameters));
                Assert.Equal("Os dados da licença não estão presentes.", error.Message);

                // This call returns without throwing, so the failed run above still counts as the
                // second check and is not repeated.
                service.CheckExpiration(parameters);
            }
            finally
            {
                // Put back to 10:00, 16:00 and no previous check, so later tests using the shared
                // instance see these values.
                service.PrimeiraVerificacaoProgramada = new TimeSpan(10, 0, 0);
                service.SegundaVerificacaoProgramada = new TimeSpan(16, 0, 0);
                service.UltimaVerificacaoEfetuada = null;
            }
        }
    }
}
