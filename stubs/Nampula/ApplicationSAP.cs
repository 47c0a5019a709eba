// Stand-in for the Nampula framework's SAP application: the company objects of the logged session.
namespace Nampula.UI
{
    public class ApplicationSAP : Application
    {
        public SAPbobsCOM.Company CompanySbo { get; set; } = new SAPbobsCOM.Company();

        public Nampula.Framework.Models.Company Company { get; set; } = new Nampula.Framework.Models.Company();
    }
}
