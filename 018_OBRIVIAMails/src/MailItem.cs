/*
 * Extends the message summary with an HTML body and attachment lists, and defines MailAttach,
 * which holds raw attachment bytes and exposes them as Base64. Both MailItem constructors leave
 * BodyHTML, Images and Attachments null.
 */
using System;
using System.Collections.Generic;

using MimeKit;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Net.Imap;
using System.Security.Cryptography;
using MimeKit.Text;


namespace OBRIVIA.Mails
{
    public class MailAttach
    {        
        /// <summary>
        /// Internal, so only this assembly can fill it, and B64 encodes it on each read.
        /// </summary>
        internal byte[] Data;

        public string B64
        {
            get
            {
                // A null Data yields an empty string instead of throwing. For example, 3 bytes
                // encode to 4 Base64 characters.
                if (this.Data != null)
                {
                    return System.Convert.ToBase64String(this.Data, 0, this.Data.Length);
                }
                return "";
            }
        }
        /// <summary>
        /// Size is set on its own and is not derived from Data.
        /// </summary>
        public long Size { get; set; }
        public string AttachmentId { get; set; }
        public string ContentType { get; set; }
        public string SafeFileName { get; set; }
    }
    public class MailItem : MailHeader
    {

        public string BodyHTML { get; set; }



        public List<MailAttach> Images { get; set; }
        public List<MailAttach> Attachments { get; set; }

        public MailItem() { }

        /// <summary>
        /// Copies all sixteen MailHeader properties field by field. A null itm throws
        /// NullReferenceException at the first read.
        /// </summary>
        public MailItem(MailHeader itm)
        {
            this.MessageId = itm.MessageId;
            this.Uid = itm.Uid;


            this.MailDate = itm.MailDate;
            this.Subject = itm.Subject;

            this.FromName = itm.FromName;
            this.FromAddress = itm.FromAddress;
            this.MailTo = itm.MailTo;
            this.MailToName = itm.MailToName;
            this.MailCC = itm.MailCC;
            this.MailCCName = itm.MailCCName;

            this.BodyText = itm.BodyText;
            this.HasAttachments = itm.HasAttachments;


            this.IsForward = itm.IsForward;
            this.IsReply = itm.IsReply;
            this.Seen = itm.Seen;
            this.IsLink = itm.IsLink;
        }
    }

}
