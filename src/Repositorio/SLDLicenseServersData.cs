namespace LicenseControlLib.Repositorio
{
    /// <summary>
    /// Address of an SLD licence server; every member is empty when nothing was found.
    /// </summary>
    public class SLDLicenseServersData
    {
        public string AccessUrl { get; set; }

        public string Name { get; set; }

        public string Port { get; set; }
    }
}
