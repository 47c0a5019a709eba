using LicenseControlLib.ApiRequests.Interfaces;

namespace LicenseControlLib.ApiRequests.Models
{
    /// <summary>
    /// Asks whether a tax id, in a municipality, is valid for the licence's product.
    /// </summary>
    public class RequisicaoDoCnpjValido : IRequisicaoDaLicenca, IComIdDaLicenca
    {
        public string HashLicenseId { get; set; }
        public string CNPJ { get; set; }
        public string CodigoProdutoValidacaoCnpj { get; set; }
        public string CodigoMunicipioIbge { get; set; }

        public object InSnakeCase()
        {
            return new
            {
                hash_license_id = HashLicenseId,
                cnpj = CNPJ,
                codigo_produto_validacao_cnpj = CodigoProdutoValidacaoCnpj,
                codigo_municipio_ibge = CodigoMunicipioIbge
            };
        }
    }
}
