/*
 * Holds a decoded license and converts it to and from an encrypted key string. GetKey writes the
 * main fields joined by | on the first line, adds one line per module with expiry, product name
 * and type, and encrypts the text with a fixed key. GetLicense decrypts the text, parses the first
 * line as the main license and each later non-blank line as a module. The parser picks a field
 * layout from the field count alone.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SAPbobsCOM;

#endregion

namespace LicenseControlLib
{
    // classe utilizada para abstração onde será guardada as informações da licença
    public class LicenseInfo
    {
        /// <summary>
        /// Both lists start empty, so GetKey can join them and GetLicense can add modules without
        /// null checks.
        /// </summary>
        public LicenseInfo() : base()
        {
            Modules = new List<LicenseInfo>();
            LinkedUsers = new List<string>();
        }

        public string HashLicenseId { get; set; }
        public string ProductName { get; set; }
        public string HardwareKey { get; set; }
        public string InstallNumber { get; set; }
        public string SystemNumber { get; set; }
        public List<string> LinkedUsers { get; set; }
        public bool ValidaUsuario { get; set; }
        public DateTime DateExpiration { get; set; }
        public LicenceTypeEnum LicenceType { get; set; }
        public List<LicenseInfo> Modules { get; set; }
    }
    // Classe utilizada pelos fornecedores do o sistema para gerar as licenças para o sistema
    public static class LicenseInfoService
    {
        /// <summary>
        /// The same constant is used to encrypt in GetKey and decrypt in GetLicense, so a key
        /// parses only with a matching value.
        /// </summary>
        private const string KeyHash = "KEY_HASH_PLACEHOLDER";
        public static string GetKey(LicenseInfo licenseInfo)
        {
            var licenseComplete = new StringBuilder();
            // Eight fields: the expiry is written as DateTime.ToBinary (a long that keeps the
            // DateTimeKind), the type as its int value, ValidaUsuario as "True" or "False", and
            // users joined by commas; a null user list is written as empty.
            licenseComplete.AppendFormat("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}",
                licenseInfo.HardwareKey,
                licenseInfo.SystemNumber,
                licenseInfo.InstallNumber,
                licenseInfo.DateExpiration.ToBinary(),
                licenseInfo.ProductName,
                Convert.ToInt32(licenseInfo.LicenceType),
                licenseInfo.ValidaUsuario,
                string.Join(",", licenseInfo.LinkedUsers ?? new List<string>())
            );

            foreach (var module in licenseInfo.Modules)
            {
                // Each module line has three fields, so any other module data is not stored in the
                // key.
                licenseComplete.AppendFormat("\n{0}|{1}|{2}", module.DateExpiration.ToBinary(), module.ProductName, Convert.ToInt32(module.LicenceType));
            }

            return LicenseServiceEncryptAndDecrypt.Encrypt(licenseComplete.ToString(), KeyHash);
        }

        public static LicenseInfo GetLicense(string key)
        {
            var licenseDecrypt = LicenseServiceEncryptAndDecrypt.Decrypt(key, KeyHash);
            // With no newline, the whole text is the main line and there are no modules.
            var indexNewLigne = licenseDecrypt.IndexOf('\n');
            if (indexNewLigne == -1)
            {
                indexNewLigne = licenseDecrypt.Length;
            }

            var licenseInfo = GetInfo(licenseDecrypt.Substring(0, indexNewLigne));

            if (indexNewLigne != licenseDecrypt.Length)
            {
                // The substring keeps the leading newline, so "...|u1\n1|P|2" splits into "" and
                // "1|P|2"; the blank first entry is skipped below.
                var modulesList = licenseDecrypt.Substring(indexNewLigne).Split('\n');
                foreach (var module in modulesList)
                {
                    if (!string.IsNullOrWhiteSpace(module))
                    {
                        licenseInfo.Modules.Add(GetInfo(module));
                    }
                }
            }

            return licenseInfo;
        }

        private static LicenseInfo GetInfo(string keyPartial)
        {
            var splitKey = keyPartial.Split('|');
            // An empty first field becomes null, e.g. a missing HardwareKey. For a module line,
            // Convert.ToInt64(null) gives 0, and the expiry becomes DateTime.FromBinary(0).
            if (splitKey[0] == string.Empty)
            {
                splitKey[0] = null;
            }

            // 3 fields is a module line, 6 is the main line without user data, and 8 is the main
            // line with user validation. Any other count yields an empty LicenseInfo instead of an
            // error.
            switch (splitKey.Length)
            {
                case 3:
                    return GetLicencaInfoModulo(splitKey);
                case 6:
                    return GetLicenseInfoPadrao(splitKey);
                case 8:
                    return GetLicenseInfoWithUsers(splitKey);
                default:
                    return new LicenseInfo();
            }
        }

        private static LicenseInfo GetLicencaInfoModulo(string[] licenseContent)
        {
            return new LicenseInfo
            {
                DateExpiration = DateTime.FromBinary(Convert.ToInt64(licenseContent[0])),
                ProductName = licenseContent[1],
                LicenceType = LicenceTypeName.toLicenseTypeEnum(Convert.ToInt32(licenseContent[2]))
            };
        }

        private static LicenseInfo GetLicenseInfoPadrao(string[] licenseContent)
        {
            return new LicenseInfo
            {
                HardwareKey = licenseContent[0],
                SystemNumber = licenseContent[1],
                InstallNumber = licenseContent[2],
                DateExpiration = DateTime.FromBinary(Convert.ToInt64(licenseContent[3])),
                ProductName = licenseContent[4],
                LicenceType = LicenceTypeName.toLicenseTypeEnum(Convert.ToInt32(licenseContent[5]))
            };
        }

        private static LicenseInfo GetLicenseInfoWithUsers(string[] licenseContent)
        {
            // An empty flag counts as false; other text must be "True" or "False" in any letter
            // case, or Convert.ToBoolean throws.
            var validaUsuariosStatus = Convert.ToBoolean(string.IsNullOrEmpty(licenseContent[6]) ? bool.FalseString : licenseContent[6]);
            var linkedUsers = GetLinkedUsersInfo(licenseContent[7]);
            return new LicenseInfo
            {
                HardwareKey = licenseContent[0],
                SystemNumber = licenseContent[1],
                InstallNumber = licenseContent[2],
                DateExpiration = DateTime.FromBinary(Convert.ToInt64(licenseContent[3])),
                ProductName = licenseContent[4],
                LicenceType = LicenceTypeName.toLicenseTypeEnum(Convert.ToInt32(licenseContent[5])),
                ValidaUsuario = validaUsuariosStatus,
                LinkedUsers = linkedUsers
            };

        }

        /// <summary>
        /// Splits the comma list written by GetKey; null or empty gives an empty list, so
        /// LinkedUsers is never null.
        /// </summary>
        private static List<string> GetLinkedUsersInfo(string users)
        {
            if (!string.IsNullOrEmpty(users))
            {
                return users.Split(',').ToList();
            }
            return new List<string>();
        }
    }
}
