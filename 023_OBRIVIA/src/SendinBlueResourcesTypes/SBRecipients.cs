using System;
using System.Collections.Generic;

namespace OBRIVIA.SendinBlueResourcesTypes
{
    /// <summary>
    /// Target lists for a campaign. Contacts in exclusionListIds are left out even when they belong
    /// to listIds.
    /// </summary>
    [Serializable]
    public class SBRecipients
    {
        /// <summary>
        /// Ids of lists to exclude.
        /// </summary>
        public List<int> exclusionListIds { get; set; }
        /// <summary>
        /// Ids of lists containing the recipients.
        /// </summary>
        public List<int> listIds { get; set; }
    }
}
