namespace SAPBusinessOneLicense
{
    /// <summary>
    /// The SLD service's hardware key of the SAP installation.
    /// </summary>
    public class GetHardwareKeyResult
    {
        public string pHK { get; set; }
    }
}
