namespace SAPBusinessOneLicense
{
    /// <summary>
    /// The installation whose system number is asked of the SLD service.
    /// </summary>
    public class GetSystemNumberParam
    {
        public string sInstallNo { get; set; }
    }
}
