/*
 * Holds what is known about an active license as a plain settable data object, whose defaults mark
 * a license not yet evaluated as unknown.
 */
using System;
using System.Collections.Generic;



namespace OBRIVIA.Models.License
{

    /// <summary>
    /// Evaluates information from an active license
    /// </summary>
    public class LicenseInfo
    {

        public string Id { get; set; } = "Unknown";
        public LicenseType Type { get; set; } = LicenseType.eLicTypeUnknown;
        public string ProductName { get; set; } 
        public string RequestCode { get; set; }
        public bool ServerIsReachable { get; set; }
        /// <summary>
        /// Rate and Extensions start as empty instances rather than null.
        /// </summary>
        public LicenseRateInfo Rate { get; set; } = new LicenseRateInfo();
        /// <summary>
        /// Expiration stays null until a value is assigned.
        /// </summary>
        public DateTime? Expiration { get; set; }  
        public List<string> Extensions { get; set; } = new List<string>();
        public LicenseState State { get; set; } = LicenseState.Unknown;
    }
}
