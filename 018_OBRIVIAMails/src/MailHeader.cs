/*
 * Carries the summary fields of one message (ids, date, sender, recipients, text body and status
 * flags) as plain settable properties with no logic. MailItem extends it with an HTML body and
 * attachment lists.
 */
using System;

using MimeKit;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Net.Imap;
using System.Security.Cryptography;
using MimeKit.Text;


namespace OBRIVIA.Mails
{
    public class MailHeader
    {
        public string MessageId { get; set; }
        public long Uid { get; set; }
        public DateTime MailDate { get; set; }
        public string Subject { get; set; }
        public string FromName { get; set; }
        public string FromAddress { get; set; }
        /// <summary>
        /// Recipients are held as single strings, and nothing here fixes how several addresses
        /// would be joined.
        /// </summary>
        public string MailTo { get; set; }
        public string MailToName { get; set; }

        public string MailCC { get; set; }
        public string MailCCName { get; set; }

        public string BodyText { get; set; }   

        public bool HasAttachments { get; set; }

        public bool IsForward   { get; set; }
        public bool IsReply { get; set; }
        public bool Seen { get; set; }
        public bool IsLink { get; set; }
    }

}
