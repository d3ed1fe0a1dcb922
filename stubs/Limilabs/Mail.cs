// Stands in for Limilabs Mail.dll's message types (namespace Limilabs.Mail), which no registry
// serves here; only what 018_OBRIVIAMails (Reception.cs, Sending.cs) calls. A message is a
// MimeKit MimeMessage: MailBuilder builds one or parses one from .eml bytes, IMail reads it.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using MimeKit.Cryptography;
using MimeKit.Text;
using MimeKit.Utils;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;

namespace Limilabs.Mail
{
    public interface IMail
    {
        string Subject { get; set; }
        string MessageID { get; }
        DateTime? Date { get; }
        List<MailBox> From { get; }
        List<MailAddress> To { get; }
        List<MailAddress> Cc { get; }
        string Text { get; }
        string Html { get; }
        string Rtf { get; }
        string InReplyTo { get; }
        string PartialId { get; }
        string MimeVersion { get; }
        MessageImportance? Importance { get; }
        bool IsPartial { get; }
        bool IsEncrypted { get; }
        bool IsSigned { get; }
        bool IsReply { get; }
        bool IsForward { get; }
        List<MimeData> Visuals { get; }
        List<MimeData> NonVisuals { get; }
        List<MimeData> Attachments { get; }
        ReplyBuilder Reply();
        ForwardBuilder Forward();
    }

    public class MailBuilder
    {
        public string Subject { get; set; }
        public string Html { get; set; }
        public List<MailBox> From { get; } = new List<MailBox>();
        public List<MailAddress> To { get; } = new List<MailAddress>();
        public List<MailAddress> Cc { get; } = new List<MailAddress>();

        private readonly List<MimeData> _attachments = new List<MimeData>();
        internal string InReplyTo;
        internal List<string> References = new List<string>();

        /// <summary>Adds an attachment from its bytes; the caller names it through FileName.</summary>
        public MimeData AddAttachment(byte[] data)
        {
            MimePart part = new MimePart("application", "octet-stream")
            {
                Content = new MimeContent(new MemoryStream(data)),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64
            };
            MimeData mime = new MimeData(part);
            _attachments.Add(mime);
            return mime;
        }

        internal void AddAttachment(MimeData mime)
        {
            _attachments.Add(mime);
        }

        /// <summary>
        /// Builds the message. In Subject a bracket written as "\[" or "\]" stands for itself.
        /// </summary>
        public IMail Create()
        {
            MimeMessage message = new MimeMessage();
            message.MessageId = MimeUtils.GenerateMessageId();
            message.Date = DateTimeOffset.Now;
            message.From.AddRange(From.Select(m => m.ToMimeKit()));
            message.To.AddRange(To.OfType<MailBox>().Select(m => m.ToMimeKit()));
            message.Cc.AddRange(Cc.OfType<MailBox>().Select(m => m.ToMimeKit()));
            message.Subject = Subject == null ? "" : Subject.Replace(@"\[", "[").Replace(@"\]", "]");
            if (InReplyTo != null)
                message.InReplyTo = InReplyTo;
            foreach (string reference in References)
                message.References.Add(reference);

            BodyBuilder body = new BodyBuilder { HtmlBody = Html };
            foreach (MimeData mime in _attachments)
                body.Attachments.Add(mime.Part);
            message.Body = body.ToMessageBody();
            return new MimeMail(message);
        }

        /// <summary>Parses a message from its raw (.eml) bytes.</summary>
        public IMail CreateFromEml(byte[] eml)
        {
            using (MemoryStream stream = new MemoryStream(eml))
                return new MimeMail(MimeMessage.Load(stream));
        }
    }

    /// <summary>Makes a reply to a message; Reply/ReplyToAll give the builder of the answer.</summary>
    public class ReplyBuilder
    {
        private readonly MimeMail _original;

        public string Html { get; set; }
        public string SubjectReplyTemplate { get; set; }

        internal ReplyBuilder(MimeMail original)
        {
            _original = original;
            // Mail.dll fills bracketed names in this template from the original message. This stub
            // fills none and keeps the template as plain text, so brackets are escaped here and
            // Create turns them back.
            SubjectReplyTemplate = ("Re: " + original.Subject).Replace("[", @"\[").Replace("]", @"\]");
        }

        public MailBuilder Reply(MailBox from)
        {
            MailBuilder builder = _original.Answer(from, Html, SubjectReplyTemplate);
            builder.InReplyTo = _original.MessageID;
            builder.References.AddRange(_original.Message.References);
            if (_original.MessageID != null)
                builder.References.Add(_original.MessageID);
            builder.To.AddRange(MailAddress.From(_original.Message.ReplyTo.Count > 0 ? _original.Message.ReplyTo : _original.Message.From));
            return builder;
        }

        /// <summary>As Reply, with the original's other To and Cc recipients (less the sender) in Cc.</summary>
        public MailBuilder ReplyToAll(MailBox from)
        {
            MailBuilder builder = Reply(from);
            HashSet<string> taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { from.Address };
            foreach (MailBox to in builder.To.OfType<MailBox>())
                taken.Add(to.Address);
            foreach (MailBox other in _original.To.Concat(_original.Cc).OfType<MailBox>())
            {
                if (taken.Add(other.Address))
                    builder.Cc.Add(other);
            }
            return builder;
        }
    }

    /// <summary>Makes a forward of a message; Forward gives the builder of the new message.</summary>
    public class ForwardBuilder
    {
        private readonly MimeMail _original;

        public string Html { get; set; }
        public string SubjectReplyTemplate { get; set; }
        public bool IncludeAttachments { get; set; }

        internal ForwardBuilder(MimeMail original)
        {
            _original = original;
            SubjectReplyTemplate = ("Fwd: " + original.Subject).Replace("[", @"\[").Replace("]", @"\]");
        }

        public MailBuilder Forward(MailBox from)
        {
            MailBuilder builder = _original.Answer(from, Html, SubjectReplyTemplate);
            if (IncludeAttachments)
            {
                foreach (MimeData mime in _original.NonVisuals)
                    builder.AddAttachment(mime);
            }
            return builder;
        }
    }

    internal sealed class MimeMail : IMail
    {
        internal MimeMessage Message { get; }

        private List<MimeData> _visuals;
        private List<MimeData> _nonVisuals;

        internal MimeMail(MimeMessage message)
        {
            Message = message;
        }

        public string Subject
        {
            get { return Message.Subject; }
            set { Message.Subject = value; }
        }

        public string MessageID
        {
            get { return Message.MessageId; }
        }

        /// <summary>The Date header in local time, or null when the message has none.</summary>
        public DateTime? Date
        {
            get { return Message.Headers.Contains(HeaderId.Date) ? Message.Date.LocalDateTime : (DateTime?)null; }
        }

        public List<MailBox> From
        {
            get { return MailAddress.From(Message.From).OfType<MailBox>().ToList(); }
        }

        public List<MailAddress> To
        {
            get { return MailAddress.From(Message.To); }
        }

        public List<MailAddress> Cc
        {
            get { return MailAddress.From(Message.Cc); }
        }

        public string Html
        {
            get { return Message.HtmlBody; }
        }

        /// <summary>
        /// The plain-text body; for a message with HTML only, the text of the HTML; never null.
        /// </summary>
        public string Text
        {
            get
            {
                if (Message.TextBody != null)
                    return Message.TextBody;
                return Message.HtmlBody != null ? HtmlToText(Message.HtmlBody) : "";
            }
        }

        public string Rtf
        {
            get
            {
                TextPart rtf = Message.BodyParts.OfType<TextPart>().FirstOrDefault(p => p.IsRichText && !p.IsAttachment);
                return rtf == null ? null : rtf.Text;
            }
        }

        public string InReplyTo
        {
            get { return Message.InReplyTo; }
        }

        public bool IsPartial
        {
            get { return Message.Body is MessagePartial; }
        }

        public string PartialId
        {
            get { return Message.Body is MessagePartial partial ? partial.Id : null; }
        }

        public string MimeVersion
        {
            get { return Message.MimeVersion == null ? null : Message.MimeVersion.ToString(); }
        }

        /// <summary>The Importance header, or null when the message has none.</summary>
        public MessageImportance? Importance
        {
            get { return Message.Headers.Contains(HeaderId.Importance) ? Message.Importance : (MessageImportance?)null; }
        }

        public bool IsEncrypted
        {
            get { return Entities().Any(e => e is MultipartEncrypted || (e is ApplicationPkcs7Mime p && p.SecureMimeType == SecureMimeType.EnvelopedData)); }
        }

        public bool IsSigned
        {
            get { return Entities().Any(e => e is MultipartSigned || (e is ApplicationPkcs7Mime p && p.SecureMimeType == SecureMimeType.SignedData)); }
        }

        /// <summary>Told from the subject: "Re:" marks a reply, "Fw:"/"Fwd:" a forward.</summary>
        public bool IsReply
        {
            get { return SubjectStartsWith("re:"); }
        }

        public bool IsForward
        {
            get { return SubjectStartsWith("fw:") || SubjectStartsWith("fwd:"); }
        }

        /// <summary>Parts shown inside the body: inline parts that have a Content-ID.</summary>
        public List<MimeData> Visuals
        {
            get { SplitParts(); return _visuals; }
        }

        /// <summary>Every other part that is not the text/HTML body: the attachments proper.</summary>
        public List<MimeData> NonVisuals
        {
            get { SplitParts(); return _nonVisuals; }
        }

        public List<MimeData> Attachments
        {
            get { SplitParts(); return _visuals.Concat(_nonVisuals).ToList(); }
        }

        public ReplyBuilder Reply()
        {
            return new ReplyBuilder(this);
        }

        public ForwardBuilder Forward()
        {
            return new ForwardBuilder(this);
        }

        /// <summary>
        /// A builder for an answer from the given sender: the new HTML, then the original body
        /// quoted below it.
        /// </summary>
        internal MailBuilder Answer(MailBox from, string html, string subject)
        {
            string original = Html ?? WebUtility.HtmlEncode(Text).Replace("\n", "<br />");
            MailBuilder builder = new MailBuilder
            {
                Subject = subject,
                Html = html + "<br /><blockquote>" + original + "</blockquote>"
            };
            builder.From.Add(from);
            return builder;
        }

        // The text of an HTML document: its character data, less scripts, styles and the head,
        // with a line break for each break, paragraph, block, table row and list item.
        private static string HtmlToText(string html)
        {
            StringBuilder text = new StringBuilder();
            bool skip = false;
            using (StringReader reader = new StringReader(html))
            {
                HtmlTokenizer tokenizer = new HtmlTokenizer(reader);
                HtmlToken token;
                while (tokenizer.ReadNextToken(out token))
                {
                    if (token is HtmlTagToken tag)
                    {
                        if (tag.Id == HtmlTagId.Script || tag.Id == HtmlTagId.Style || tag.Id == HtmlTagId.Head)
                            skip = !tag.IsEndTag;
                        else if (tag.Id == HtmlTagId.Br || tag.Id == HtmlTagId.P || tag.Id == HtmlTagId.Div || tag.Id == HtmlTagId.TR || tag.Id == HtmlTagId.LI)
                            text.Append('\n');
                    }
                    else if (token is HtmlDataToken data && !skip)
                    {
                        text.Append(data.Data);
                    }
                }
            }
            return Regex.Replace(Regex.Replace(text.ToString(), @"[ \t\r\f]+", " "), @" ?\n[ \n]*", "\n").Trim();
        }

        private bool SubjectStartsWith(string prefix)
        {
            return Message.Subject != null && Message.Subject.TrimStart().StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        private IEnumerable<MimeEntity> Entities()
        {
            if (Message.Body == null)
                yield break;
            MimeIterator iterator = new MimeIterator(Message);
            while (iterator.MoveNext())
                yield return iterator.Current;
        }

        private void SplitParts()
        {
            if (_visuals != null)
                return;
            _visuals = new List<MimeData>();
            _nonVisuals = new List<MimeData>();
            foreach (MimePart part in Message.BodyParts.OfType<MimePart>())
            {
                if (part is TextPart && !part.IsAttachment)
                    continue;
                if (!part.IsAttachment && part.ContentId != null)
                    _visuals.Add(new MimeData(part));
                else
                    _nonVisuals.Add(new MimeData(part));
            }
        }
    }
}
