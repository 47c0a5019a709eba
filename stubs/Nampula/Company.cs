// Stand-in for the Nampula framework's company model.
namespace Nampula.Framework.Models
{
    public class Company
    {
        public string ServerName { get; set; }
    }
}
