// Stand-in for SAP's DI API company (SAPbobsCOM, a COM host that cannot be had here).
namespace SAPbobsCOM
{
    public class Company
    {
        public string LicenseServer { get; set; }

        public string SLDServer { get; set; }
    }
}
