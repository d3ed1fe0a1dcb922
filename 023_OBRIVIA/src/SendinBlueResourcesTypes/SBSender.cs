using System;

namespace OBRIVIA.SendinBlueResourcesTypes
{
    /// <summary>
    /// Sender identity for campaigns and transactional mail; id is an int, so an unset id
    /// serializes as 0.
    /// </summary>
    [Serializable]
    public class SBSender
    {
        /// <summary>
        /// Sender name.
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// Sender email address.
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// Sender id.
        /// </summary>
        public int id { get; set; }
    }
}
