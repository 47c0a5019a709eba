/*
 * Options passed to CheckExpiration. Every flag defaults to false, so new LicenseParameters() asks
 * for the default behaviour, and callers can add tax ids to FiscalIds straight away.
 */
using System.Collections.Generic;

namespace LicenseControlLib.Models
{
    /// <summary>
    /// Options of CheckExpiration; FiscalIds is never null.
    /// </summary>
    public class LicenseParameters
    {
        public bool ValidateHour { get; set; }
        public bool CheckExpirationLocally { get; set; }
        public bool AtConsoleOrService { get; set; }
        public bool ExtractData { get; set; }
        public bool SendSearchedFiscalIds { get; set; }
        public List<string> FiscalIds { get; set; } = new List<string>();
    }
}
