/*
 * Internal contract for objects exposing a settable hashed license identifier.
 */
namespace LicenseControlLib.ApiRequests.Interfaces
{
    internal interface IComIdDaLicenca
    {
        string HashLicenseId { get; set; }
    }
}
