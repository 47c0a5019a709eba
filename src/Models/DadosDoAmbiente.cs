namespace LicenseControlLib.Models
{
    /// <summary>
    /// The add-on's environment: product, logged user, SAP identifiers and versions.
    /// </summary>
    public class DadosDoAmbiente
    {
        public string ProductName { get; set; }
        public string SubProductName { get; set; }
        public string LoggedUser { get; set; }
        public string SystemNumber { get; set; }
        public string InstallNumber { get; set; }
        public string HardwareKey { get; set; }
        public string AddOnVersion { get; set; }
        public string DataBase { get; set; }
        public string DataBaseVersion { get; set; }
        public string SapVersion { get; set; }
        public string SLDLink { get; set; }
        public bool IsHana { get; set; }

        /// <summary>
        /// The hardware key, system and install numbers are all given.
        /// </summary>
        public bool IdentificadoresDoSAPForamInformados()
        {
            return !string.IsNullOrWhiteSpace(HardwareKey) &&
                   !string.IsNullOrWhiteSpace(SystemNumber) &&
                   !string.IsNullOrWhiteSpace(InstallNumber);
        }
    }
}
