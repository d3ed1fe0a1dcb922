/*
 * Sends, replies to, replies to all, forwards and deletes mail for an EmailAccount through the
 * Limilabs SMTP and IMAP clients, and turns stored attachments into download links. Each
 * send-style method first gets a MailBuilder. When Mode is "bd" the quoted text comes from the
 * Mails table; otherwise the original message is fetched over IMAP by GetFirstMessage. The method
 * then adds semicolon-separated To and CC addresses and JSON base64 attachments, connects with
 * STARTTLS or plain/SSL, and logs in with a password or an OAuth2 token. In "bd" mode a successful
 * send is stored through Reception under a new GUID in the account's sent folder and linked to
 * ObjectName/ObjectId. Values placed into SQL text pass through EscapeSql.
 */
using OBRIVIA.Data;
using OBRIVIA.Processing;
using OBRIVIA.Security;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using Limilabs.Client.IMAP;
using Limilabs.Client.SMTP;
using Limilabs.Mail;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace OBRIVIA.Mails
{
    /// <summary>
    /// Stateless static helpers; the only shared dependency is the DataManager each method either
    /// receives or creates, plus GlobalVars.ConfToken for path mapping.
    /// </summary>
    public class Sending
    {
        /// <summary>
        /// Builds a new HTML message, sends it over SMTP and, in "bd" mode, records the sent copy
        /// and returns its new id through Ret.Data.
        /// </summary>
        public static void SendEmail(string ObjectName, string ObjectId, EmailAccount EmailAccount, string To, string Subject, string Mode, ref ProcessManager.ProcessHelper Ret, object CC = null, object Body = null, object Attachments = null, DataManager dm = null)
        {
            // Callers can pass their own DataManager so the post-send inserts run on the same
            // instance; otherwise a fresh one is created.
            if (dm == null)
                dm = new DataManager();

            Limilabs.Mail.MailBuilder builder = new Limilabs.Mail.MailBuilder();
            // Body is treated as an HTML fragment: its text is placed between the html and body
            // tags as the message's HTML part.
            builder.Html = "<html><body>" + Body.ToString() + "</body></html>";
            // Square brackets in the subject are prefixed with a backslash before the builder sees
            // them, and the Replace calls after Create work on that escaped text.
            builder.Subject = Subject.Replace("[", @"\[").Replace("]", @"\]");
            // The sender is always the account's own address with its visible name, whatever the
            // caller wants in To.
            builder.From.Add(new Limilabs.Mail.Headers.MailBox(EmailAccount.Account, EmailAccount.VisibleName));

            if (To.Contains(";"))
            {
                foreach (string addr in To.Split(';'))
                {
                    if (!Util.IsBlank(addr.Trim()))
                    {
                        builder.To.Add(new Limilabs.Mail.Headers.MailBox(addr));
                    }
                }
            }
            else
                builder.To.Add(new Limilabs.Mail.Headers.MailBox(To));




            // CC follows the same split rule as To, but only when it is not blank; a blank CC adds
            // no Cc header at all.
            if (!Util.IsBlank(CC))
            {
                if (CC.ToString().Contains(";"))
                {
                    foreach (string addr in CC.ToString().Split(';'))
                    {
                        if (!Util.IsBlank(addr.Trim()))
                        {
                            builder.Cc.Add(new Limilabs.Mail.Headers.MailBox(addr));
                        }
                    }
                }
                else
                    builder.Cc.Add(new Limilabs.Mail.Headers.MailBox(CC.ToString()));
            }

            // Only DBNull skips this block; any other value is read as a JSON array of objects
            // holding "base64", "name" and "extension" keys, and null array entries are ignored.
            if (!Convert.IsDBNull(Attachments))
            {
                foreach (dynamic attach in JsonSerializer.Deserialize<List<Dictionary<string, object>>>(Attachments.ToString()))
                {
                    if (attach != null)
                    {
                        // The "base64" value is a data URL, so the payload starts 7 characters
                        // after "base64" (the word plus its comma): in
                        // "data:application/pdf;base64,JVBER" the word sits at index 21 and
                        // decoding starts at 28, with "JVBER".
                        byte[] fileBytes = Convert.FromBase64String(attach["base64"].ToString().Substring(attach["base64"].ToString().IndexOf("base64") + 7));
                        MimeData mime = builder.AddAttachment(fileBytes);
                        // Name and extension are joined as they are, so "report" and ".pdf" give
                        // "report.pdf".
                        mime.FileName = attach["name"].ToString() + attach["extension"].ToString();
                    }
                }
            }

            // Create freezes the builder into the IMail that is both sent and, in "bd" mode,
            // stored; its MessageID is what Reception receives.
            IMail email = builder.Create();
            email.Subject = email.Subject.Replace(@"[\[", "[").Replace(@"\]", "]");
            using (Smtp smtp = new Smtp())
            {
                // With STARTTLS the connection opens unencrypted and is upgraded; otherwise UseSSL
                // decides whether TLS starts at connect time.
                if (EmailAccount.UseSTARTTLS)
                {
                    smtp.Connect(EmailAccount.SMTPHost, EmailAccount.SMTPPort);
                    // The handler has to be attached before StartTLS because certificate
                    // validation happens during that handshake; the SSL connect path never
                    // attaches it.
                    smtp.ServerCertificateValidate += Validate;
                    smtp.StartTLS();
                }
                else
                    smtp.Connect(EmailAccount.SMTPHost, EmailAccount.SMTPPort, EmailAccount.UseSSL);
                // Only the exact value "basic" uses the stored password; any other AuthTypeId
                // fetches an OAuth2 access token for the account.
                if (EmailAccount.AuthTypeId == "basic")
                {
                    smtp.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                }
                else
                {
                    string token = Processes.getMailToken(EmailAccount.MailAccountId);
                    smtp.LoginOAUTH2(EmailAccount.UserName, token);
                };

                var sendResult = smtp.SendMessage(email);
                // Storing and linking happen only when the server reports Success and Mode is
                // "bd"; other modes send only.
                if (sendResult.Status == SendMessageStatus.Success && Mode == "bd")
                {
                    // Picks the folder mapped to this account with IsSent=1, so the stored copy
                    // lands in the account's sent folder.
                    var sendFolder = dm.GetValue($"Select Mails_Folders.FolderId as Cuenta From Mails_Folders_Accounts INNER JOIN Mails_Folders ON Mails_Folders_Accounts.FolderId = Mails_Folders.FolderId where MailAccountId='{EscapeSql(EmailAccount.MailAccountId)}' and IsSent=1");

                    // The GUID becomes the local message key shared by DownloadEmail, LinkEmail
                    // and the value returned to the caller.
                    var messageGuid = Guid.NewGuid().ToString();
                    // The already-built IMail is handed over, so the sent message is stored from
                    // memory under messageGuid.
                    Reception.DownloadEmail(EmailAccount, email.MessageID, sendFolder.ToString(), Ret.ConfToken.UserSecurity.UserId, ObjectName, dm, email, messageGuid, Ret.ConfToken);
                    // Links the stored copy to the business object with the "sent" direction.
                    Reception.LinkEmail(messageGuid, ObjectName, ObjectId, "sent", dm, Ret.ConfToken);
                    // Ret is passed by ref so the caller receives the new local id as
                    // NewMessageId.
                    Ret.Data = new BaseCollection() { { "NewMessageId", messageGuid } };
                }

                smtp.Close();
            }   
        }

        /// <summary>
        /// Replies to one stored message, sending to the caller's To list and returning the new
        /// local id in "bd" mode.
        /// </summary>
        public static void ReplyEmail(string ObjectName, string ObjectId, EmailAccount EmailAccount, string MessageId, string To, string Subject, string Mode, ref ProcessManager.ProcessHelper Ret, object CC = null, object Body = null, object Attachments = null, DataManager dm = null)
        {
            if (dm == null)
                dm = new DataManager();

            MailBuilder builder;
            // In "bd" mode the reply is rebuilt from the stored HTML, so the IMAP server is not
            // contacted before sending.
            if (Mode == "bd")
            {
                // BodyHtml and MailDate come from two separate lookups keyed on the same
                // MessageId.
                string HtmlBody = dm.GetValue("Select BodyHtml From Mails Where MessageId = '" + EscapeSql(MessageId) + "'").ToString();
                string mailDate = dm.GetValue("Select MailDate From Mails Where MessageId = '" + EscapeSql(MessageId) + "'").ToString();

                // If the stored HTML has a body tag, that tag is replaced with the new text, an
                // "On date wrote:" line and an opening blockquote, and the closing body tag gets a
                // matching close. For "<html><body class=x>Hi</body></html>" and Body "Thanks" the
                // result is "<html><body>Thanks<br /><br />On {date} wrote: <blockquote
                // …>Hi</blockquote></body></html>"; the original body attributes are dropped.
                if (System.Text.RegularExpressions.Regex.IsMatch(HtmlBody, @"<\s*body(.*?)\s*>"))
                {
                    String replacementString = "<body>" + Body.ToString()
                                                + "<br /><br />On " + mailDate + " wrote: <blockquote style=\"margin-left: 1em; padding-left: 1em; border-left: 1px #ccc solid;\">";
                    HtmlBody =
                        Regex.Replace(HtmlBody, @"<\s*body(.*?)\s*>", replacementString, RegexOptions.IgnoreCase)
                        .Replace("</body>", "</blockquote></body>");
                }
                else
                {
                    // Without a body tag, the whole stored HTML goes inside the blockquote of a
                    // new body element.
                    HtmlBody = "<body>" + Body.ToString()
                        + "<br /><br />On " + mailDate + " wrote: <blockquote style=\"margin-left: 1em; padding-left: 1em; border-left: 1px #ccc solid;\">" + HtmlBody + "</blockquote></body>";
                }

                builder = new MailBuilder();
                builder.Html = HtmlBody;
                builder.Subject = Subject.Replace("[", @"\[").Replace("]", @"\]");
                builder.From.Add(new Limilabs.Mail.Headers.MailBox(EmailAccount.Account, EmailAccount.VisibleName));
            }
            else
            {
                // Otherwise the original is fetched from IMAP and Mail.dll's reply builder
                // produces the reply; SubjectReplyTemplate receives the caller's escaped subject.
                var reply = GetFirstMessage(EmailAccount, MessageId, dm).Reply();
                reply.Html = Body.ToString();
                reply.SubjectReplyTemplate = Subject.Replace("[", @"\[").Replace("]", @"\]");
                builder = reply.Reply(new Limilabs.Mail.Headers.MailBox(EmailAccount.Account, EmailAccount.VisibleName));
                // Only To is cleared so that the addresses passed in To take its place; CC entries
                // below are added to whatever Cc the builder already holds.
                builder.To.Clear();
            }

            // Recipient, CC and attachment handling, the SMTP connection and the "bd" storage step
            // are the same as in SendEmail.
            if (To.Contains(";"))
            {
                foreach (string addr in To.Split(';'))
                {
                    if (!Util.IsBlank(addr.Trim()))
                    {
                        builder.To.Add(new Limilabs.Mail.Headers.MailBox(addr));
                    }
                }
            }
            else
                builder.To.Add(new Limilabs.Mail.Headers.MailBox(To));

            if (!Util.IsBlank(CC))
            {
                if (CC.ToString().Contains(";"))
                {
                    foreach (string addr in CC.ToString().Split(';'))
                    {
                        if (!Util.IsBlank(addr.Trim()))
                        {
                            builder.Cc.Add(new Limilabs.Mail.Headers.MailBox(addr));
                        }
                    }
                }
                else
                    builder.Cc.Add(new Limilabs.Mail.Headers.MailBox(CC.ToString()));
            }

            if (!Convert.IsDBNull(Attachments))
            {
                foreach (dynamic attach in JsonSerializer.Deserialize<List<Dictionary<string, object>>>(Attachments.ToString()))
                {
                    if (attach != null)
                    {
                        byte[] fileBytes = Convert.FromBase64String(attach["base64"].ToString().Substring(attach["base64"].ToString().IndexOf("base64") + 7));
                        MimeData mime = builder.AddAttachment(fileBytes);
                        mime.FileName = attach["name"].ToString() + attach["extension"].ToString();
                    }
                }
            }

            IMail email = builder.Create();
            email.Subject = email.Subject.Replace(@"[\[", "[").Replace(@"\]", "]");
            using (Smtp smtp = new Smtp())
            {
                if (EmailAccount.UseSTARTTLS)
                {
                    smtp.Connect(EmailAccount.SMTPHost, EmailAccount.SMTPPort);
                    smtp.ServerCertificateValidate += Validate;
                    smtp.StartTLS();
                }
                else
                    smtp.Connect(EmailAccount.SMTPHost, EmailAccount.SMTPPort, EmailAccount.UseSSL);
                if (EmailAccount.AuthTypeId == "basic")
                {
                    smtp.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                }
                else
                {
                    string token = Processes.getMailToken(EmailAccount.MailAccountId);
                    smtp.LoginOAUTH2(EmailAccount.UserName, token);
                };

                var sendResult = smtp.SendMessage(email);
                if (sendResult.Status == SendMessageStatus.Success && Mode == "bd")
                {
                    var sendFolder = dm.GetValue($"Select Mails_Folders.FolderId as Cuenta From Mails_Folders_Accounts INNER JOIN Mails_Folders ON Mails_Folders_Accounts.FolderId = Mails_Folders.FolderId where MailAccountId='{EscapeSql(EmailAccount.MailAccountId)}' and IsSent=1");
                    var messageGuid = Guid.NewGuid().ToString();
                    Reception.DownloadEmail(EmailAccount, email.MessageID, sendFolder.ToString(), Ret.ConfToken.UserSecurity.UserId, ObjectName, dm, email, messageGuid, Ret.ConfToken);
                    Reception.LinkEmail(messageGuid, ObjectName, ObjectId, "sent", dm, Ret.ConfToken);
                    Ret.Data = new BaseCollection() { { "NewMessageId", messageGuid } };
                }
                smtp.Close();
            }
        }

        /// <summary>
        /// Same flow as ReplyEmail, but the non-"bd" path starts from Mail.dll's reply-to-all
        /// builder; ToAll holds the caller's full recipient list.
        /// </summary>
        public static void ReplyAllEmail(string ObjectName, string ObjectId, EmailAccount EmailAccount, string MessageId, string ToAll, string Subject, string Mode, ref ProcessManager.ProcessHelper Ret, object CC = null, object Body = null, object Attachments = null, DataManager dm = null)
        {
            if (dm == null)
                dm = new DataManager();

            MailBuilder builder;
            if (Mode == "bd")
            {
                string HtmlBody = dm.GetValue("Select BodyHtml From Mails Where MessageId = '" + EscapeSql(MessageId) + "'").ToString();
                string mailDate = dm.GetValue("Select MailDate From Mails Where MessageId = '" + EscapeSql(MessageId) + "'").ToString();

                if (System.Text.RegularExpressions.Regex.IsMatch(HtmlBody, @"<\s*body(.*?)\s*>"))
                {
                    String replacementString = "<body>" + Body.ToString()
                                                + "<br /><br />On " + mailDate + " wrote: <blockquote style=\"margin-left: 1em; padding-left: 1em; border-left: 1px #ccc solid;\">";
                    HtmlBody =
                        Regex.Replace(HtmlBody, @"<\s*body(.*?)\s*>", replacementString, RegexOptions.IgnoreCase)
                        .Replace("</body>", "</blockquote></body>");
                }
                else
                {
                    HtmlBody = "<body>" + Body.ToString()
                        + "<br /><br />On " + mailDate + " wrote: <blockquote style=\"margin-left: 1em; padding-left: 1em; border-left: 1px #ccc solid;\">" + HtmlBody + "</blockquote></body>";
                }

                builder = new MailBuilder();
                builder.Html = HtmlBody;
                builder.Subject = Subject.Replace("[", @"\[").Replace("]", @"\]");
                builder.From.Add(new Limilabs.Mail.Headers.MailBox(EmailAccount.Account, EmailAccount.VisibleName));
            }
            else
            {
                var reply = GetFirstMessage(EmailAccount, MessageId, dm).Reply();
                reply.Html = Body.ToString();
                reply.SubjectReplyTemplate = Subject.Replace("[", @"\[").Replace("]", @"\]");
                // The reply-to-all builder fills both To and Cc from the original, so both lists
                // are cleared and rebuilt only from ToAll and CC.
                builder = reply.ReplyToAll(new Limilabs.Mail.Headers.MailBox(EmailAccount.Account, EmailAccount.VisibleName));
                builder.To.Clear();
                builder.Cc.Clear();
            }

            if (ToAll.Contains(";"))
            {
                foreach (string addr in ToAll.Split(';'))
                {
                    if (!Util.IsBlank(addr.Trim()))
                    {
                        builder.To.Add(new Limilabs.Mail.Headers.MailBox(addr));
                    }
                }
            }
            else
                builder.To.Add(new Limilabs.Mail.Headers.MailBox(ToAll));

            if (!Util.IsBlank(CC))
            {
                if (CC.ToString().Contains(";"))
                {
                    foreach (string addr in CC.ToString().Split(';'))
                    {
                        if (!Util.IsBlank(addr.Trim()))
                        {
                            builder.Cc.Add(new Limilabs.Mail.Headers.MailBox(addr));
                        }
                    }
                }
                else
                    builder.Cc.Add(new Limilabs.Mail.Headers.MailBox(CC.ToString()));
            }

            if (!Convert.IsDBNull(Attachments))
            {
                foreach (dynamic attach in JsonSerializer.Deserialize<List<Dictionary<string, object>>>(Attachments.ToString()))
                {
                    if (attach != null)
                    {
                        byte[] fileBytes = Convert.FromBase64String(attach["base64"].ToString().Substring(attach["base64"].ToString().IndexOf("base64") + 7));
                        MimeData mime = builder.AddAttachment(fileBytes);
                        mime.FileName = attach["name"].ToString() + attach["extension"].ToString();
                    }
                }
            }

            IMail email = builder.Create();
            email.Subject = email.Subject.Replace(@"[\[", "[").Replace(@"\]", "]");
            using (Smtp smtp = new Smtp())
            {
                if (EmailAccount.UseSTARTTLS)
                {
                    smtp.Connect(EmailAccount.SMTPHost, EmailAccount.SMTPPort);
                    smtp.ServerCertificateValidate += Validate;
                    smtp.StartTLS();
                }
                else
                    smtp.Connect(EmailAccount.SMTPHost, EmailAccount.SMTPPort, EmailAccount.UseSSL);
                if (EmailAccount.AuthTypeId == "basic")
                {
                    smtp.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                }
                else
                {
                    string token = Processes.getMailToken(EmailAccount.MailAccountId);
                    smtp.LoginOAUTH2(EmailAccount.UserName, token);
                };

                var sendResult = smtp.SendMessage(email);
                if (sendResult.Status == SendMessageStatus.Success && Mode == "bd")
                {
                    var sendFolder = dm.GetValue($"Select Mails_Folders.FolderId as Cuenta From Mails_Folders_Accounts INNER JOIN Mails_Folders ON Mails_Folders_Accounts.FolderId = Mails_Folders.FolderId where MailAccountId='{EscapeSql(EmailAccount.MailAccountId)}' and IsSent=1");
                    var messageGuid = Guid.NewGuid().ToString();
                    Reception.DownloadEmail(EmailAccount, email.MessageID, sendFolder.ToString(), Ret.ConfToken.UserSecurity.UserId, ObjectName, dm, email, messageGuid, Ret.ConfToken);
                    Reception.LinkEmail(messageGuid, ObjectName, ObjectId, "sent", dm, Ret.ConfToken);
                    Ret.Data = new BaseCollection() { { "NewMessageId", messageGuid } };
                }
                smtp.Close();
            }
        }

        /// <summary>
        /// Removes a message from an object. In "bd" mode only the link is removed; in other modes
        /// the message is also removed from the IMAP server.
        /// </summary>
        public static void DeleteEmail(string ObjectName, string ObjectId, EmailAccount EmailAccount, string MessageIds, string Mode, DataManager dm = null)
        {
            if (dm == null)
                dm = new DataManager();

            if (Mode == "bd")
            {
                BaseCollection bsc = new BaseCollection();
                // MessageIds is passed and compared as one value, never split.
                bsc["MessageId"] = MessageIds;
                bsc["ObjectName"] = ObjectName;
                bsc["ObjectId"] = ObjectId;
                // The stored procedure drops the link for this object; the follow-up runs only
                // when it reports success.
                if (dm.ExecuteStored("pNet_DeleteLinkEmail", bsc))
                {
                    // When no other object still links the message, it is flagged as unlinked and
                    // its attachment folder on disk is removed; the Mails row itself stays.
                    if (Convert.ToInt32(dm.GetValue("Select COUNT(*) From Mails_Objects Where MessageId = '" + EscapeSql(MessageIds) + "'")) == 0)
                    {
                        dm.ExecuteSql("Update Mails Set IsLinked = 0 Where Mails.MessageId = '" + EscapeSql(MessageIds) + "'");
                        DeleteAttachments(dm, ObjectName, MessageIds);
                    }
                }
            }
            else
            {
                // One pass per Mails row for the id, each carrying the IMAP folder name (FolderId)
                // and UID that DeleteMailImap needs.
                string selectFolID = "Select FolderId,Uid From Mails Where MessageId='" + EscapeSql(MessageIds) + "'";
                foreach (DataRow mail in dm.DataTable(string.Format(selectFolID)).Rows)
                {
                    // If any object still links the message, the row is only flagged Deleted, and
                    // the server copy is removed only when the update's result converts to true.
                    if (Convert.ToInt32(dm.GetValue("Select COUNT(*) From Mails_Objects Where MessageId = '" + EscapeSql(MessageIds) + "'")) > 0)
                    {
                        if (Convert.ToBoolean(dm.ExecuteSql(string.Format("Update Mails Set [Deleted] = 1 WHERE MessageId = '{0}'", EscapeSql(MessageIds)))))
                        {
                            DeleteMailImap(EmailAccount, mail["Uid"].ToString(), mail["FolderId"].ToString(), dm);
                        }
                    }
                    else // mensaje no vinculado
                    {
                        // An unlinked message is removed by pNet_DeleteEmail, and then from the
                        // server.
                        BaseCollection bsc = new BaseCollection();
                        bsc["MessageId"] = MessageIds;
                        if (dm.ExecuteStored("pNet_DeleteEmail", bsc))
                        {
                            DeleteMailImap(EmailAccount, mail["Uid"].ToString(), mail["FolderId"].ToString(), dm);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens its own IMAP session and deletes the single message with the given UID from the
        /// named folder. Uids must parse as one long.
        /// </summary>
        public static void DeleteMailImap(EmailAccount EmailAccount, string Uids, string Folder, DataManager dm)
        {
            using (var imap = new Imap())
            {
                // IMAP uses only UseSSL; the account's STARTTLS setting is not consulted here.
                imap.Connect(EmailAccount.PopImapHost, EmailAccount.PopImapPort, EmailAccount.UseSSL);
                if (EmailAccount.AuthTypeId == "basic")
                {
                    imap.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                }
                else
                {
                    string token = Processes.getMailToken(EmailAccount.MailAccountId);
                    imap.LoginOAUTH2(EmailAccount.UserName, token);
                }

                // Folder names are compared case-insensitively; First throws
                // InvalidOperationException when the account has no such folder.
                imap.Select(imap.GetFolders().Where(n => n.Name.ToLower() == Folder.ToLower()).First());

                // Searching by UID confirms that the message still exists, so a message already
                // removed from the server yields an empty list and nothing is deleted.
                List<long> uids = imap.Search(
                Expression.UID(Limilabs.Client.IMAP.Range.One(long.Parse(Uids))));

                if (uids.Count > 0)
                {
                    long uid = uids[0];
                    imap.DeleteMessageByUID(uid);
                }

                imap.Close();
            }
        }

        /// <summary>
        /// Deletes the attachment folder of one message under the path configured for ObjectName in
        /// Mails_Objects_Config.
        /// </summary>
        public static void DeleteAttachments(Data.DataManager dm, string ObjectName, string MessageIds)
        {
            // Eliminacion de archivos adjuntos
            string spath = Convert.ToString(dm.GetValue(string.Format(@"SELECT Path FROM Mails_Objects_Config WHERE ObjectName = '{0}';", EscapeSql(ObjectName))));

            // The separator style follows the configured path: any backslash means backslashes are
            // used throughout, otherwise forward slashes. "mails\att" becomes "mails\att\" and
            // "files/mail" becomes "files/mail/".
            if (!spath.EndsWith("/") && !spath.EndsWith("\\"))
            {
                if (spath.Contains("\\"))
                    spath += "\\";
                else
                    spath += "/";
            }

            // A leading "~" with the same separator is added, so "mails\att\" becomes
            // "~\mails\att\" before MapMailPath resolves it.
            if (!spath.StartsWith("~/") && !spath.StartsWith("~\\"))
            {
                if (spath.Contains("\\"))
                    spath = "~\\" + spath;
                else
                    spath = "~/" + spath;
            }

            // basePath is the mapped root with exactly one trailing separator, which the
            // containment check compares against.
            string basePath = Path.GetFullPath(GlobalVars.ConfToken.MapMailPath(spath))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            // The message folder is the configured root plus MessageIds plus a separator, mapped
            // the same way.
            if (spath.Contains("\\"))
                spath = spath + MessageIds + "\\";
            else
                spath = spath + MessageIds + "/";
            spath = GlobalVars.ConfToken.MapMailPath(spath);

            // GetFullPath resolves any ".." segments, and the trailing separator is trimmed, so
            // the target must lie strictly inside basePath. An empty MessageIds resolves to the
            // root without its separator and returns here without deleting the root.
            string targetPath = Path.GetFullPath(spath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!targetPath.StartsWith(basePath, StringComparison.Ordinal))
                return;

            if (Directory.Exists(targetPath))
            {
                // Recursive delete removes the message folder and every saved attachment in it; a
                // missing folder is left alone.
                Directory.Delete(targetPath, true);
            }
        }

        /// <summary>
        /// Fetches the message from IMAP, saves the attachment whose SafeFileName matches into the
        /// mapped ~\custom\ folder and returns a one-time download link.
        /// </summary>
        public static string DownloadAttachmentImap(EmailAccount EmailAccount, string MessageId, string SafeFileName, DataManager dm = null)
        {
            if (dm == null)
                dm = new DataManager();

            string pathTMP = null;
            using (Imap imap = new Imap())
            {
                imap.Connect(EmailAccount.PopImapHost, EmailAccount.PopImapPort, EmailAccount.UseSSL);
                if (EmailAccount.AuthTypeId == "basic")
                {
                    imap.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                }
                else
                {
                    string token = Processes.getMailToken(EmailAccount.MailAccountId);
                    imap.LoginOAUTH2(EmailAccount.UserName, token);
                }

                // The Mails row gives the folder name and UID for the message.
                string selectUids = "Select FolderId,Uid From Mails Where MessageId='" + EscapeSql(MessageId) + "'";
                foreach (DataRow mail in dm.DataTable(string.Format(selectUids)).Rows)
                {
                    imap.Select(imap.GetFolders().Where(n => n.Name.ToLower() == mail["FolderId"].ToString().ToLower()).First());

                    // The unboxing cast needs the Uid column to come back as a 64-bit integer;
                    // uids[0] throws ArgumentOutOfRangeException when the UID is not found.
                    List<long> uids = imap.Search(
                        Expression.UID(Limilabs.Client.IMAP.Range.One((long)mail["Uid"])));

                    long uid = uids[0];
                    // The raw EML is downloaded and parsed so its attachments can be matched by
                    // SafeFileName.
                    IMail email = new MailBuilder().CreateFromEml(imap.GetMessageByUID(uid));
                    foreach (MimeData attach in email.Attachments)
                    {
                        // Matching is exact and ordinal on SafeFileName, and the loop stops at the
                        // first match.
                        if (attach.SafeFileName == SafeFileName)
                        {
                            pathTMP = GlobalVars.ConfToken.MapFrontPath(@"~\custom\");
                            if (!Directory.Exists(pathTMP))
                                Directory.CreateDirectory(pathTMP);

                            // An existing file of the same name in the temp folder is replaced
                            // instead of causing Save to collide.
                            if (System.IO.File.Exists(pathTMP + SafeFileName))
                                System.IO.File.Delete(pathTMP + SafeFileName);

                            attach.Save(pathTMP + SafeFileName);
                            break;
                        }
                    }
                    imap.Close();
                }
            }
            Download download = new Download();
            download.Path = pathTMP + SafeFileName;
            // The temporary copy is flagged for deletion once it has been downloaded.
            download.DeleteAfterDownload = true;

            return download.GetLink(false);
        }

        /// <summary>
        /// Returns a download link for an attachment already stored on disk, found through
        /// Mails_Attachments by message id and file name.
        /// </summary>
        public static string DownloadAttachmentBD(string MessageId, string SafeFileName, DataManager dm = null)
        {
            if (dm == null)
                dm = new DataManager();

            // Convert.ToString yields an empty string when no row matches.
            String filePath = Convert.ToString(dm.GetValue($"SELECT FilePath FROM Mails_Attachments WHERE MessageId = '{EscapeSql(MessageId)}' and FileName = '{EscapeSql(SafeFileName)}';"));

            Download download = new Download();
            download.Path = filePath;
            // The stored file is kept after download, unlike the IMAP temp copy.
            download.DeleteAfterDownload = false;

            return download.GetLink(false);
        }

        /// <summary>
        /// Forwards a stored message with the caller's text. Attachs decides whether the original
        /// attachments go along; Attachments adds new ones as in SendEmail.
        /// </summary>
        public static void ForwardEmail(string ObjectName, string ObjectId, EmailAccount EmailAccount, string MessageId, string To, string Subject, string Mode, ref ProcessManager.ProcessHelper Ret, bool Attachs, object CC = null, object Body = null, object Attachments = null, DataManager dm = null)
        {
            if (dm == null)
                dm = new DataManager();

            MailBuilder builder;
            // The "bd" branch quotes the stored HTML exactly as ReplyEmail does.
            if (Mode == "bd")
            {
                string HtmlBody = dm.GetValue("Select BodyHtml From Mails Where MessageId = '" + EscapeSql(MessageId) + "'").ToString();
                string mailDate = dm.GetValue("Select MailDate From Mails Where MessageId = '" + EscapeSql(MessageId) + "'").ToString();

                if (System.Text.RegularExpressions.Regex.IsMatch(HtmlBody, @"<\s*body(.*?)\s*>"))
                {
                    String replacementString = "<body>" + Body.ToString()
                                                + "<br /><br />On " + mailDate + " wrote: <blockquote style=\"margin-left: 1em; padding-left: 1em; border-left: 1px #ccc solid;\">";
                    HtmlBody =
                        Regex.Replace(HtmlBody, @"<\s*body(.*?)\s*>", replacementString, RegexOptions.IgnoreCase)
                        .Replace("</body>", "</blockquote></body>");
                }
                else
                {
                    HtmlBody = "<body>" + Body.ToString()
                        + "<br /><br />On " + mailDate + " wrote: <blockquote style=\"margin-left: 1em; padding-left: 1em; border-left: 1px #ccc solid;\">" + HtmlBody + "</blockquote></body>";
                }

                builder = new MailBuilder();
                builder.Html = HtmlBody;
                builder.Subject = Subject.Replace("[", @"\[").Replace("]", @"\]");
                builder.From.Add(new Limilabs.Mail.Headers.MailBox(EmailAccount.Account, EmailAccount.VisibleName));
                // Original attachments are read from their saved FilePath on disk;
                // File.ReadAllBytes throws when a stored file is missing.
                if (Attachs)
                {
                    string selectAttachments = $"Select FileName,FilePath from Mails_Attachments where MessageId='{EscapeSql(MessageId)}'";
                    foreach (DataRow mail in dm.DataTable(string.Format(selectAttachments)).Rows)
                    {
                        builder.AddAttachment(File.ReadAllBytes(mail["FilePath"].ToString())).FileName = mail["FileName"].ToString();
                    }
                }
            }
            else
            {
                // Outside "bd" mode, Mail.dll's forward builder works from the IMAP copy, and
                // IncludeAttachments carries the originals when Attachs is true.
                var forward = GetFirstMessage(EmailAccount, MessageId, dm).Forward();
                forward.Html = Body.ToString();
                forward.SubjectReplyTemplate = Subject.Replace("[", @"\[").Replace("]", @"\]");
                forward.IncludeAttachments = Attachs;
                builder = forward.Forward(new Limilabs.Mail.Headers.MailBox(EmailAccount.Account, EmailAccount.VisibleName));
                // The forward builder's To is cleared so that only the caller's To list is used.
                builder.To.Clear();
            }

            if (To.Contains(";"))
            {
                foreach (string addr in To.Split(';'))
                {
                    if (!Util.IsBlank(addr.Trim()))
                    {
                        builder.To.Add(new Limilabs.Mail.Headers.MailBox(addr));
                    }
                }
            }
            else
                builder.To.Add(new Limilabs.Mail.Headers.MailBox(To));

            if (!Util.IsBlank(CC))
            {
                if (CC.ToString().Contains(";"))
                {
                    foreach (string addr in CC.ToString().Split(';'))
                    {
                        if (!Util.IsBlank(addr.Trim()))
                        {
                            builder.Cc.Add(new Limilabs.Mail.Headers.MailBox(addr));
                        }
                    }
                }
                else
                    builder.Cc.Add(new Limilabs.Mail.Headers.MailBox(CC.ToString()));
            }

            if (!Convert.IsDBNull(Attachments))
            {
                foreach (dynamic attach in JsonSerializer.Deserialize<List<Dictionary<string, object>>>(Attachments.ToString()))
                {
                    if (attach != null)
                    {
                        byte[] fileBytes = Convert.FromBase64String(attach["base64"].ToString().Substring(attach["base64"].ToString().IndexOf("base64") + 7));
                        MimeData mime = builder.AddAttachment(fileBytes);
                        mime.FileName = attach["name"].ToString() + attach["extension"].ToString();
                    }
                }
            }

            IMail email = builder.Create();
            email.Subject = email.Subject.Replace(@"[\[", "[").Replace(@"\]", "]");
            using (Smtp smtp = new Smtp())
            {
                if (EmailAccount.UseSTARTTLS)
                {
                    smtp.Connect(EmailAccount.SMTPHost, EmailAccount.SMTPPort);
                    smtp.ServerCertificateValidate += Validate;
                    smtp.StartTLS();
                }
                else
                    smtp.Connect(EmailAccount.SMTPHost, EmailAccount.SMTPPort, EmailAccount.UseSSL);

                if (EmailAccount.AuthTypeId == "basic")
                {
                    smtp.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                }
                else
                {
                    string token = Processes.getMailToken(EmailAccount.MailAccountId);
                    smtp.LoginOAUTH2(EmailAccount.UserName, token);
                };

                var sendResult = smtp.SendMessage(email);
                // In "bd" mode the sent forward is stored and linked as in SendEmail, but Ret.Data
                // is not assigned here.
                if (sendResult.Status == SendMessageStatus.Success && Mode == "bd")
                {
                    var sendFolder = dm.GetValue($"Select Mails_Folders.FolderId as Cuenta From Mails_Folders_Accounts INNER JOIN Mails_Folders ON Mails_Folders_Accounts.FolderId = Mails_Folders.FolderId where MailAccountId='{EscapeSql(EmailAccount.MailAccountId)}' and IsSent=1");
                    var messageGuid = Guid.NewGuid().ToString();
                    Reception.DownloadEmail(EmailAccount, email.MessageID, sendFolder.ToString(), Ret.ConfToken.UserSecurity.UserId, ObjectName, dm, email, messageGuid, Ret.ConfToken);
                    Reception.LinkEmail(messageGuid, ObjectName, ObjectId, "sent", dm, Ret.ConfToken);
                }
                smtp.Close();
            }
        }

        /// <summary>
        /// Looks up the Mails row for MessageId, selects its IMAP folder and parses the message
        /// with that UID. Returns null when no row matches.
        /// </summary>
        private static IMail GetFirstMessage(EmailAccount EmailAccount, string MessageId, DataManager dm)
        {
            IMail email = null;
            using (Imap imap = new Imap())
            {
                // Authentication follows the same basic/OAuth2 rule as the SMTP senders.
                imap.Connect(EmailAccount.PopImapHost, EmailAccount.PopImapPort, EmailAccount.UseSSL);
                if (EmailAccount.AuthTypeId == "basic")
                {
                    imap.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                }
                else
                {
                    string token = Processes.getMailToken(EmailAccount.MailAccountId);
                    imap.LoginOAUTH2(EmailAccount.UserName, token);
                }

                string selectUids = "Select FolderId,Uid From Mails Where MessageId='" + EscapeSql(MessageId) + "'";
                foreach (DataRow mail in dm.DataTable(string.Format(selectUids)).Rows)
                {
                    imap.Select(imap.GetFolders().Where(n => n.Name.ToLower() == mail["FolderId"].ToString().ToLower()).First());
                    // The unboxing cast needs Uid to be stored as a 64-bit integer;
                    // GetMessageByUID returns the raw EML that MailBuilder parses.
                    email = new MailBuilder().CreateFromEml(imap.GetMessageByUID((long)mail["Uid"]));
                    imap.Close();
                }
            }
            return email;
        }

        /// <summary>
        /// Makes a value fit inside single-quoted SQL literals by doubling each single quote:
        /// "O'Brien" becomes "O''Brien". Null becomes an empty string through Convert.ToString.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Certificate callback for the STARTTLS connections: the server certificate is accepted
        /// only when SslPolicyErrors reports no error at all.
        /// </summary>
        private static void Validate(object sender, Limilabs.Client.ServerCertificateValidateEventArgs e)
        {
            if (e.SslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
            {
                e.IsValid = false;
                return;
            }
            e.IsValid = true;
        }
    }
}
