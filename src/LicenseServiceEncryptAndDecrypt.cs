/*
 * Encrypts and decrypts text under a key text. CreateTripleDes derives the cipher key from the MD5
 * of that text and fixes the mode and padding; Encrypt and Decrypt each build a new instance per
 * call, so they share no state. Null or empty input returns empty in both directions, without
 * touching the cipher.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace LicenseControlLib
{
    /// <summary>
    /// TripleDES (ECB, PKCS7) keyed by the MD5 of the key text; UTF-8 text, Base64 cipher.
    /// </summary>
    public static class LicenseServiceEncryptAndDecrypt
    {
        public static string Encrypt(string text, string key)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            using (var tripleDes = CreateTripleDes(key))
            using (var encryptor = tripleDes.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                // ECB uses no IV, so the same text and key always give the same output. PKCS7 pads
                // to 8-byte blocks: 5 UTF-8 bytes become 8 cipher bytes, or 12 Base64 characters.
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// Text that is not a cipher of this key throws.
        /// </summary>
        public static string Decrypt(string text, string key)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            using (var tripleDes = CreateTripleDes(key))
            using (var decryptor = tripleDes.CreateDecryptor())
            {
                // Text that is not Base64 throws FormatException; a wrong key or corrupt data
                // usually fails the padding check with CryptographicException.
                var bytes = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        private static TripleDES CreateTripleDes(string key)
        {
            var tripleDes = TripleDES.Create();
            using (var md5 = MD5.Create())
            {
                // MD5 yields 16 bytes, which TripleDES accepts as a two-key key.
                tripleDes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            tripleDes.Mode = CipherMode.ECB;
            tripleDes.Padding = PaddingMode.PKCS7;
            return tripleDes;
        }
    }
}
