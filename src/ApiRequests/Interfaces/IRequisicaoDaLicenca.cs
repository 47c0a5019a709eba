/*
 * Contract for request objects that return a snake_case representation as an object.
 */
namespace LicenseControlLib.ApiRequests.Interfaces
{
    public interface IRequisicaoDaLicenca
    {
        object InSnakeCase();
    }
}
