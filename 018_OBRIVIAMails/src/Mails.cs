/*
 * Flat record of one stored message: identifiers, date, HTML, text and RTF bodies, reply and
 * partial-message fields, owning account and folder ids, and status flags. It does not extend
 * MailHeader, though it repeats several of its fields.
 */
using System;
using System.Net.Http;

namespace OBRIVIA.Mails
{
    public class Mails
    {
        public string MessageId { get; set; }
        public string HeaderMessageId { get; set; }
        public long Uid { get; set; }
        public DateTime MailDate { get; set; }

        public string Subject { get; set; }
        public string BodyHtml { get; set; }
        public string BodyText { get; set; }
        public string BodyRtf { get; set; }
        public string InReplyTo { get; set; }
        public string PartialId { get; set; }
        public string Importance { get; set; }
        public string MimeVersion { get; set; }

        public string RcptTo { get; set; }
        public string ReturnPath { get; set; }

        /// <summary>
        /// The account and folder are referenced by string id, not by object.
        /// </summary>
        public string MailAccountId { get; set; }
        public string FolderId { get; set; }


        public bool IsForward { get; set; }
        public bool IsReply { get; set; }
        public bool IsPartial { get; set; }
        public bool IsEncrypted { get; set; }
        public bool IsSigned { get; set; }
        public bool IsLinked { get; set; }
        public bool HasAttachments { get; set; }


        public string FromAddress { get; set; }
        public string FromName { get; set; }

        /// <summary>
        /// Unlike MailHeader, this keeps only addresses for To and CC, with no display-name fields.
        /// </summary>
        public string MailTo { get; set; }
        public string MailCC { get; set; }
        public bool Seen { get; set; }
    }
}
