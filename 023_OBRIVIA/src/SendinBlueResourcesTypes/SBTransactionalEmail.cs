/*
 * Serializable data holders describing one outgoing email: sender, recipient lists, attachments,
 * headers, template parameters and content. SBEmailInfo is reused for every address field, both at
 * the top level and inside each SBMessageVersion, which carries its own recipients, parameters and
 * subject for one variant of the message.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace OBRIVIA.SendinBlueResourcesTypes
{
    [Serializable]
    public class SBTransactionalEmail
    {
        public SBSender sender { get; set; }
        public List<SBEmailInfo> to { get; set; }
        public List<SBEmailInfo> bcc { get; set; }
        public List<SBEmailInfo> cc { get; set; }
        public SBEmailInfo replyTo { get; set; }
        public List<SBAttachmentInfo> attachment { get; set; }
        public SBHeaders headers { get; set; }
        public JObject @params { get; set; }
        public List<SBMessageVersion> messageVersions { get; set; }
        public List<String> tags { get; set; }
        public string htmlContent { get; set; }
        public string textContent { get; set; }
        public string subject { get; set; }
        /// <summary>
        /// Nullable, so an unset template can be told apart from template zero.
        /// </summary>
        public Int32? templateId { get; set; }
    }

    [Serializable]
    public class SBEmailInfo
    {
        public string email { get; set; }
        public string name { get; set; }
    }

    [Serializable]
    public class SBAttachmentInfo
    {
        public string url { get; set; }
        public string content { get; set; }
        public string name { get; set; }
    }

    [Serializable]
    public class SBHeaders
    {
        public string sender_ip { get; set; }
        /// <summary>
        /// The underscores are part of the member names and reach a serializer unchanged.
        /// </summary>
        public string X_Mailin_custom { get; set; }
        public string idempotencyKey { get; set; }
    }

    [Serializable]
    public class SBMessageVersion
    {
        public List<SBEmailInfo> to { get; set; }
        public JObject @params { get; set; }
        public List<SBEmailInfo> bcc { get; set; }
        public List<SBEmailInfo> cc { get; set; }
        public SBEmailInfo replyTo { get; set; }
        public string subject { get; set; }
    }
}
