/*
 * Database server types whose explicit values 0, 4, 6 and 7 fix their stored numbers.
 */
namespace LicenseControlLib.Enums
{
    public enum DbServerType
    {
        None = 0,
        SqlServer2005 = 4,
        SqlServer2008 = 6,
        Hana = 7
    }
}
