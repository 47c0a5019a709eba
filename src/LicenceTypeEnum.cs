/*
 * License environment kind, with None as the default zero value.
 */
namespace LicenseControlLib
{
    public enum LicenceTypeEnum
    {
        None,
        Production,
        Homologation
    }
}
