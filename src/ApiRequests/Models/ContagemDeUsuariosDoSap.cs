namespace LicenseControlLib.ApiRequests.Models
{
    /// <summary>
    /// How many users SAP has (OUSR).
    /// </summary>
    public class ContagemDeUsuariosDoSap
    {
        public int ContagemDeUsuarios { get; set; }
    }
}
