namespace LicenseControlLib
{
    /// <summary>
    /// The licence cipher with a fixed key; the same text always gives the same cipher.
    /// </summary>
    public static class BasicEncrypt
    {
        private const string KeyHash = "BASIC_KEY_HASH_PLACEHOLDER";

        public static string EncryptString(string text)
        {
            return LicenseServiceEncryptAndDecrypt.Encrypt(text, KeyHash);
        }

        /// <summary>
        /// Empty gives empty; text that cannot be decrypted gives null.
        /// </summary>
        public static string DecryptString(string text)
        {
            try
            {
                return LicenseServiceEncryptAndDecrypt.Decrypt(text, KeyHash);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
