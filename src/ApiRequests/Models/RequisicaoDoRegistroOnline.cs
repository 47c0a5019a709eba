using Newtonsoft.Json.Linq;

namespace LicenseControlLib.ApiRequests.Models
{
    /// <summary>
    /// Registers the installation online: the key request plus the customer's tax id and country.
    /// </summary>
    public class RequisicaoDoRegistroOnline : RequisicaoDaChaveDaLicenca
    {
        public string Cnpj { get; set; }
        public string Cpf { get; set; }
        public string Pais { get; set; }

        public override object InSnakeCase()
        {
            var json = (JObject)base.InSnakeCase();
            json["cnpj"] = Cnpj;
            json["cpf"] = Cpf;
            json["pais"] = Pais;
            return json;
        }
    }
}
