namespace SAPBusinessOneLicense
{
    /// <summary>
    /// The SLD service's system number of an installation.
    /// </summary>
    public class GetSystemNumberResult
    {
        public string pSysNum { get; set; }
    }
}
