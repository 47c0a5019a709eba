namespace LicenseControlLib.ApiRequests.Models
{
    /// <summary>
    /// Reply with a licence key and its hashed identifier; the lowercase fields match the JSON.
    /// </summary>
    public class RetornoDaChaveDaLicenca : RetornoDaLicenca
    {
        public string licenca;
        public string hash_license_id;

        public string Licenca
        {
            get => licenca;
            set => licenca = value;
        }

        public string HashLicenseId
        {
            get => hash_license_id;
            set => hash_license_id = value;
        }
    }
}
