/*
 * Serializable data holders for contact requests: a contact with free-form attributes, lists to
 * join or leave and blacklist flags, plus two wrappers carrying a batch of numeric ids or of email
 * addresses.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace OBRIVIA.SendinBlueResourcesTypes
{
    [Serializable]
    public class SBContact
    {
        /// <summary>
        /// A JObject, so attribute keys need no fixed class.
        /// </summary>
        public JObject attributes { get; set; }
        public List<Int32> listIds { get; set; }
        public List<Int32> unlinkListIds { get; set; }
        public Boolean updateEnabled { get; set; }
        public List<String> smtpBlacklistSender { get; set; }
        public string email { get; set; }
        public Boolean emailBlacklisted { get; set; }
        public Boolean smsBlacklisted { get; set; }
        

    }

    [Serializable]
    public class SBContactIds
    {
        public List<Int32> ids { get; set; }
    }

    [Serializable]
    public class SBContactEmails
    {
        public List<String> emails { get; set; }
    }
}
