using System.Collections.Generic;

namespace LicenseControlLib.DataExtraction
{
    /// <summary>
    /// Source of the customer's tax IDs for license checks.
    /// </summary>
    public interface IDataExtractionService
    {
        #region Métodos abstratos

        /// <summary>
        ///     Obtém os CNPJs do cliente.
        /// </summary>
        /// <returns>Lista de CNPJs do cliente.</returns>
        List<string> GetFiscalIds();

        #endregion
    }
}
