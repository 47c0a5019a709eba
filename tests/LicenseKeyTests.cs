/*
 * Round-trips licence data through LicenseInfoService.GetKey and GetLicense and checks which
 * fields survive, including nested modules and the linked-user list. The third test builds a key
 * by hand with LicenseServiceEncryptAndDecrypt.Encrypt from six pipe-separated fields. It shows
 * that GetLicense accepts a key without the later fields and maps a type value it does not know to
 * LicenceTypeEnum.None. The last test shows that arbitrary text throws, and that
 * BasicEncrypt.EncryptString gives the same output for the same input twice.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace LicenseControlLib.Tests
{
    /// <summary>
    /// The licence key format: these keys are read back here and go nowhere else.
    /// </summary>
    public class LicenseKeyTests
    {
        /// <summary>
        /// The hand-built key writes this value with DateTime.ToBinary, so GetLicense must read
        /// that form back for the round-trip assertions to hold.
        /// </summary>
        private static readonly DateTime Expiration = new DateTime(2030, 5, 17, 0, 0, 0, DateTimeKind.Local);

        [Fact]
        public void GetLicenseGivesBackWhatGetKeyWrote()
        {
            // The module expires one day before its parent, so a module read back with the
            // parent's date would fail the final tuple comparison.
            var module = new LicenseInfo { DateExpiration = Expiration.AddDays(-1), ProductName = "Modulo", LicenceType = LicenceTypeEnum.Production };
            var key = LicenseInfoService.GetKey(new LicenseInfo
            {
                HardwareKey = "H1", SystemNumber = "S1", InstallNumber = "I1", DateExpiration = Expiration,
                ProductName = "Produto", LicenceType = LicenceTypeEnum.Homologation, ValidaUsuario = true,
                LinkedUsers = new List<string> { "manager", "vendas" }, Modules = new List<LicenseInfo> { module }
            });

            var license = LicenseInfoService.GetLicense(key);

            Assert.Equal(new[] { "H1", "S1", "I1", "Produto" }, new[] { license.HardwareKey, license.SystemNumber, license.InstallNumber, license.ProductName });
            Assert.Equal(Expiration, license.DateExpiration);
            Assert.Equal(LicenceTypeEnum.Homologation, license.LicenceType);
            Assert.True(license.ValidaUsuario);
            Assert.Equal(new[] { "manager", "vendas" }, license.LinkedUsers);
            var readModule = Assert.Single(license.Modules);
            Assert.Equal(("Modulo", LicenceTypeEnum.Production, module.DateExpiration), (readModule.ProductName, readModule.LicenceType, readModule.DateExpiration));
        }

        [Fact]
        public void AKeyWithNoLinkedUsersReadsBackNoUsers()
        {
            // Only product name and expiration are set; LinkedUsers comes back empty rather than
            // null, since Assert.Empty would throw on null.
            var key = LicenseInfoService.GetKey(new LicenseInfo { ProductName = "Produto", DateExpiration = Expiration });

            Assert.Empty(LicenseInfoService.GetLicense(key).LinkedUsers);
        }

        [Fact]
        public void ASixFieldKeyHasNoUsersAndAnUnknownTypeIsNone()
        {
            // Fields in order are hardware key, system number, install number, binary expiration,
            // product name and a type value of 9. The test expects 9 to come back as None, and it
            // expects no user-validation flag and no user list.
            var key = LicenseServiceEncryptAndDecrypt.Encrypt($"H1|S1|I1|{Expiration.ToBinary()}|Produto|9", "KEY_HASH_PLACEHOLDER");

            var license = LicenseInfoService.GetLicense(key);

            Assert.Equal(("H1", "Produto", LicenceTypeEnum.None), (license.HardwareKey, license.ProductName, license.LicenceType));
            Assert.False(license.ValidaUsuario);
            Assert.Empty(license.LinkedUsers);
        }

        [Fact]
        public void TextThatIsNotAKeyIsRefused()
        {
            Assert.ThrowsAny<Exception>(() => LicenseInfoService.GetLicense("não é uma chave"));
            Assert.Null(BasicEncrypt.DecryptString("bm90IGEgY2lwaGVy"));
            // Two calls on equal input must give equal output, so EncryptString carries no
            // per-call randomness.
            Assert.Equal(BasicEncrypt.EncryptString("2026-12-14"), BasicEncrypt.EncryptString("2026-12-14"));
        }
    }
}
