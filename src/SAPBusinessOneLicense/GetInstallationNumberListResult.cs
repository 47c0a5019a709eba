namespace SAPBusinessOneLicense
{
    /// <summary>
    /// The SLD service's installation numbers, separated by ';'.
    /// </summary>
    public class GetInstallationNumberListResult
    {
        public string pInstNum { get; set; }
    }
}
