/*
 * Keeps IMAP mailboxes in step with SQL tables and serves messages either from the server or from
 * the stored rows. The account's folder tree is read from the server once, then always served from
 * the database. DownloadMails stores the newest messages of a folder under a lock for each account
 * and folder. On a first download it hands the remaining UIDs to SyncDownloadMails on a background
 * task, which saves them in batches and sends the user an event when it finishes. GetMailHeader
 * turns a parsed message into a header record for every download and listing path. LinkEmail runs
 * DownloadEmail, which stores the message and writes its files through DownloadAttachments, and
 * then records the link.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Interfaces.SignalR.Events;
using OBRIVIA.Objects;
using OBRIVIA.Processing;
using OBRIVIA.Security;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

using Limilabs.Client;
using Limilabs.Client.IMAP;

using Limilabs.Mail;
using Limilabs.Mail.Headers;
using Limilabs.Mail.Licensing;
using Limilabs.Mail.MIME;

namespace OBRIVIA.Mails
{
    /// <summary>
    /// Stateless apart from the shared lock table below. Every IMAP path connects, logs in with the
    /// user name and password when AuthTypeId is "basic" and otherwise with an OAuth2 token from
    /// Processes.getMailToken, and then works on one folder.
    /// </summary>
    public class Reception
    {
        /// <summary>
        /// Maps an account-id-plus-folder key to its own lock object. The collection itself is
        /// locked only while an entry is looked up or added, so two threads cannot create two
        /// different lock objects for the same key. Entries are never removed.
        /// </summary>
        private static BaseCollection DownloadMailsLock = new BaseCollection();

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal. For example,
        /// O'Neil becomes O''Neil. Null stays null, which string.Format and concatenation render as
        /// empty text. Values that are not strings go through ToString, so a bool becomes True or
        /// False and a DateTime uses the current culture's format.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        public static List<MailFolder> ListFolders(EmailAccount EmailAccount)
        {
            List<MailFolder> lstFolders = new List<MailFolder>();

            // A null account yields an empty list without opening a connection.
            if (EmailAccount == null) return lstFolders;

            DataManager dm = new DataManager("ConfConnectionString", false, null, null, null);

            // The server is queried only while the account has no stored folder rows. Once any row
            // exists, the database is the only source, so folders created later on the server are
            // not picked up here.
            if (Convert.ToInt32(dm.GetValue(string.Format("Select count(*) as Cuenta from Mails_Folders_Accounts where MailAccountId='{0}'", EscapeSql(EmailAccount.MailAccountId)), null)) == 0)
            {
                using (Imap mailclient = new Imap())
                {
                    mailclient.Connect(EmailAccount.PopImapHost, EmailAccount.PopImapPort, EmailAccount.UseSSL);

                    // Any AuthTypeId other than exactly "basic" takes the OAuth2 branch.
                    if (EmailAccount.AuthTypeId == "basic")
                    {
                        mailclient.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                    }
                    else
                    {
                        string strToken = Processes.getMailToken(EmailAccount.MailAccountId);
                        mailclient.LoginOAUTH2(EmailAccount.UserName, strToken);
                    }

                    List<FolderInfo> folders = mailclient.GetFolders();

                    // GetFolders filters the server tree down to useful folders, and SaveFolders
                    // writes it depth-first before it is read back below.
                    SaveFolders(GetFolders(folders, true), EmailAccount, dm);

                    mailclient.Close();
                }
            }

            // Reads the tree back from the database, starting at rows whose Parent is NULL, so the
            // result has the same shape whether or not the server was just queried.
            lstFolders = GetFoldersSQL(EmailAccount, dm);

            // One connection serves both the save and the read and is closed only here. If an
            // exception is thrown earlier, this line is skipped.
            dm.Close();

            return lstFolders;
        }

        /// <summary>
        /// Builds the folder tree recursively. Each call loads the account's folders under one
        /// parent, then for each folder counts its children and recurses when there are any. That
        /// costs one count query per folder plus one select per folder that has children. The Error
        /// column is 1 when SyncError holds any text, which lets the item show a failed sync.
        /// </summary>
        public static List<MailFolder> GetFoldersSQL(EmailAccount EmailAccount, DataManager dm, String Parent = null)
        {
            string strSQL = "Select MailAccountId,Mails_Folders.FolderId,Mails_Folders.IconName,Mails_Folders.Descrip,Mails_Folders.IsInbox,Mails_Folders.IsSent,Mails_Folders.IsOutbox,Mails_Folders.CanSelect,Mails_Folders.Parent,Sync,CASE WHEN SyncError is not null then 1 else 0 end as Error From Mails_Folders_Accounts INNER JOIN Mails_Folders ON Mails_Folders_Accounts.FolderId = Mails_Folders.FolderId where MailAccountId='{0}' ";

            // A null Parent must use IS NULL, because comparing with = NULL matches no row in SQL.
            if (Parent == null)
            {
                strSQL += "And Mails_Folders.Parent IS NULL";
            }
            else
            {
                // Parent holds the full server name of the parent folder, which GetFolders stores
                // and which matches the parent's FolderId.
                strSQL += "And Mails_Folders.Parent ='" + EscapeSql(Parent) + "'";
            }

            DataTable dtFolders = dm.DataTable(string.Format(strSQL, EscapeSql(EmailAccount.MailAccountId)), null);
            List<MailFolder> mailFolders = new List<MailFolder>();

            foreach (DataRow folder in dtFolders.Rows)
            {
                MailFolder fld = new MailFolder
                {
                    Name = folder["Descrip"].ToString(),
                    IsInbox = Util.ConvertToBoolean(folder["IsInbox"]),
                    ImapName = folder["FolderId"].ToString(),
                    CanSelect = Util.ConvertToBoolean(folder["CanSelect"]),
                    Sync = Util.ConvertToBoolean(folder["Sync"]),
                    SyncError = Util.ConvertToBoolean(folder["Error"])
                };

                // Recurses only when children exist; otherwise Folders keeps whatever MailFolder
                // sets by default.
                if (Convert.ToInt32(dm.GetValue(string.Format("Select count(*) as Cuenta From Mails_Folders_Accounts INNER JOIN Mails_Folders ON Mails_Folders_Accounts.FolderId = Mails_Folders.FolderId where MailAccountId='{0}' and Parent='{1}'", EscapeSql(EmailAccount.MailAccountId), EscapeSql(folder["FolderId"])), null)) > 0)
                {
                    fld.Folders = GetFoldersSQL(EmailAccount, dm, folder["FolderId"].ToString());
                }

                mailFolders.Add(fld);
            }

            return mailFolders;
        }


        /// <summary>
        /// Saves each folder through pNet_SaveMails_Folders and then its subfolders, so a parent is
        /// written before its children. The first false result stops the whole walk by throwing.
        /// Folders already saved stay saved. The true return is reached only when every save
        /// succeeds.
        /// </summary>
        private static bool SaveFolders(List<MailFolder> Folders, EmailAccount EmailAccount, DataManager dm)
        {
            foreach (MailFolder folder in Folders)
            {
                BaseCollection coll = new BaseCollection();
                coll["MailAccountId"] = EmailAccount.MailAccountId;
                coll["FolderId"] = folder.ImapName;
                coll["Descrip"] = folder.Name;
                coll["IsInbox"] = folder.IsInbox;
                coll["IsSent"] = folder.IsSent;
                coll["IsOutbox"] = folder.IsOutbox;
                coll["CanSelect"] = folder.CanSelect;
                coll["Parent"] = folder.Parent;

                if (dm.ExecuteStored("pNet_SaveMails_Folders", coll))
                {
                    if (folder.Folders != null)
                    {
                        SaveFolders(folder.Folders, EmailAccount, dm);
                    }
                }
                else
                {
                    // Only the message of the DataManager's last exception is carried over into
                    // the new exception.
                    throw new Exception(dm.LastException.Message);
                }
            }

            return true;
        }

        /// <summary>
        /// Counts stored unseen messages in the account's folders flagged as inbox. It reads the
        /// database, not the server, so the number is only as fresh as the last download.
        /// </summary>
        public static int GetUnreadMails(EmailAccount EmailAccount)
        {
            DataManager dm = new DataManager("ConfConnectionString", false, null, null, null);
            int Count = 0;

            try
            {
                // The return sits inside try, so the finally block still closes the connection for
                // a null account, and 0 is returned.
                if (EmailAccount == null) return Count;

                // TryParse leaves Count at 0 when the scalar's text is not an integer.
                int.TryParse((dm.GetValue("Select COUNT(*) as  Cuenta From Mails inner join Mails_Folders ON Mails.FolderId = Mails_Folders.FolderId INNER JOIN Mails_Folders_Accounts ON Mails_Folders.FolderId = Mails_Folders_Accounts.FolderId and Mails_Folders_Accounts.MailAccountId = Mails.MailAccountId Where Mails_Folders_Accounts.MailAccountId='" + EscapeSql(EmailAccount.MailAccountId) + "' and IsInbox = 1 and Seen = 0", null)).ToString(), out Count);
            }
            catch (Exception ex)
            {
                // Failures go to LocalizedException.ThrowLocalizedException. If that call returns,
                // Count is returned as it stands.
                LocalizedException.ThrowLocalizedException(ex);
            }
            finally
            {
                dm.Close();
            }
            
            return Count;
        }

        /// <summary>
        /// A connection test: it connects, logs in, selects the inbox and runs an unseen search.
        /// The outcome goes into Ret, not into a return value that matters, and the unseen count is
        /// discarded. The method returns Ret.Success.
        /// </summary>
        public static bool TestGetUnreadMails(IEntity Entity, string MailAccountId, ref ProcessManager.ProcessHelper Ret)
        {
            EmailAccount EmailAccount = new EmailAccount(MailAccountId);

            try
            {
                if (EmailAccount == null) throw new ArgumentException("No Email Account.");

                using (Imap mailclient = new Imap())
                {
                    mailclient.Connect(EmailAccount.PopImapHost, EmailAccount.PopImapPort, EmailAccount.UseSSL);

                    if (EmailAccount.AuthTypeId == "basic")
                    {
                        mailclient.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                    }
                    else
                    {
                        string strToken = Processes.getMailToken(MailAccountId);
                        // With no stored OAuth token there is no login. Processes.getAuthMail
                        // supplies JavaScript that starts the user's authorization, Ret is filled
                        // with it and a warning, and the method returns early. The using block
                        // disposes the client without Close.
                        if(strToken == null)
                        {

                            Processes.AuthMail m = Processes.getAuthMail(EmailAccount.MailAccountId, Ret.ConfToken.UserSecurity.UserId);
                            Ret.JSCode = m.AuthJSCode;
                            Ret.Success = m.AuthSuccess;
                            Ret.WarningMessage = "Need user authentication first.";
                            return Ret.Success;
                        }

                        mailclient.LoginOAUTH2(EmailAccount.UserName, strToken);
                    }

                    mailclient.SelectInbox();
                    // The count is not used; the search only proves that the session can query the
                    // mailbox.
                    int TotalRecentMails = mailclient.Search(Expression.Not(Expression.HasFlag(Flag.Seen))).Count;

                    mailclient.Close();
                }

                Ret.SuccessMessage = "Test done correctly.";
                Ret.Success = true;

                return Ret.Success;
            }
            catch (Exception Ex)
            {
                // Every failure, from connecting, logging in or searching, is reported through Ret
                // rather than thrown.
                Ret.LastException = Ex;
                Ret.Success = false;

                return false;
            }
        }

        /// <summary>
        /// Converts the server folder tree into MailFolder items and keeps a folder only when it is
        /// the inbox, carries the Sent flag, or has at least one kept child. For example, a folder
        /// "Root" whose only child "Root/Sent" has the Sent flag is kept with that child, while a
        /// childless, unflagged "Projects" is dropped.
        /// </summary>
        private static List<MailFolder> GetFolders(IReadOnlyCollection<FolderInfo> Folders,bool first)
        {
            List<MailFolder> mailFolders = new List<MailFolder>();

            foreach (FolderInfo folder in Folders)
            {
                MailFolder fld = new MailFolder
                {
                    Name = folder.ShortName,
                    IsInbox = folder.IsInbox,
                    ImapName = folder.Name,
                    CanSelect = folder.CanSelect,
                    Folders = new List<MailFolder>()
                };

                // Brackets are removed only from the display name, so "[Mail]" shows as "Mail".
                // ImapName keeps the full server name, which later lookups match against.
                fld.Name = fld.Name.Replace("[", "").Replace("]", "");

                // Children are converted and filtered first, so the parent's keep-or-drop test
                // below sees only the children that survived.
                if (Convert.ToBoolean(folder.HasChildren)) fld.Folders = GetFolders(folder.SubFolders, false);

                // A parent whose children were all filtered out has an empty Folders list here and
                // is dropped, unless it is itself the inbox or the Sent folder.
                if ((folder.IsInbox) || (fld.Folders.Count > 0)|| (folder.Flags.Contains(FolderFlag.Sent)))
                {
                    // Parent is the parent's full server name, the same value saved as that
                    // parent's FolderId, which is what GetFoldersSQL joins on.
                    if(folder.Parent != null) fld.Parent = folder.Parent.Name;
                    if (folder.Flags.Contains(FolderFlag.Sent)) fld.IsSent = true;
                    mailFolders.Add(fld);
                }
            }

            return mailFolders;
        }

        /// <summary>
        /// Mode "imap" reads the message live from the server, and also marks it seen there and in
        /// the database. Any other value reads the stored row. Neither path loads the bytes of
        /// ordinary attachments.
        /// </summary>
        public static MailItem GetEmail(EmailAccount EmailAccount, string MessageId, string Mode, DataManager dm)
        {
            if (Mode == "imap")
            {
                return _GetEmail(EmailAccount, MessageId, false, dm);
            }
            else //bd
            {
                // The stored path opens and closes its own connection instead of using dm.
                return _GetEmailBD(EmailAccount, MessageId, false);
            }
        }

        /// <summary>
        /// In "bd" mode MessageId is the stored row key, a GUID assigned at download. In the other
        /// mode it is compared with the message's Message-ID header on the server.
        /// </summary>
        public static void MarkMessageSeen(EmailAccount EmailAccount, string MessageId, string Mode)
        {
            if (Mode == "bd")
            {
                DataManager dm = new DataManager("ConfConnectionString", false, null, null, null);

                // Updates every stored row with this key; the server flag is not touched.
                dm.ExecuteSql("Update Mails Set Seen = 1 Where Mails.MessageId = '" + EscapeSql(MessageId) + "'");
                dm.Close();
            }
            else
            {
                using (Imap mailclient = new Imap())
                {
                    mailclient.Connect(EmailAccount.PopImapHost, EmailAccount.PopImapPort, EmailAccount.UseSSL);
                    if (EmailAccount.AuthTypeId == "basic")
                    {
                        mailclient.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                    }
                    else
                    {
                        string strToken = Processes.getMailToken(EmailAccount.MailAccountId);
                        mailclient.LoginOAUTH2(EmailAccount.UserName, strToken);
                    }
                    mailclient.SelectInbox();
                    // Only the inbox is searched, so a message in another folder is not found and
                    // nothing changes.
                    List<long> uids = mailclient.Search(Expression.Header("Message-ID", MessageId));

                    // No match is a no-op. With several matches only the first UID is flagged.
                    if (uids.Count > 0)
                    {
                        long uid = uids[0];
                        mailclient.MarkMessageSeenByUID(uid);
                    }

                    mailclient.Close();
                }
            }
        }

        /// <summary>
        /// When no parsed message is passed in, the stored FolderId and Uid for the row key
        /// MessageId are used to fetch it from the server. The message is marked seen there and in
        /// the database, and its header is built. Inline parts then fill Images with their data,
        /// and other parts fill Attachments, with data only when WithAttachments is set. A message
        /// the server no longer holds is deleted and null is returned.
        /// </summary>
        private static MailItem _GetEmail(EmailAccount EmailAccount, string MessageId, bool WithAttachments, DataManager dm, IMail email = null)
        {
            MailItem mailItem = null;
            List<Flag> flags = null;

            if (email == null)
            {
                using (Imap mailclient = new Imap())
                {
                    mailclient.Connect(EmailAccount.PopImapHost, EmailAccount.PopImapPort, EmailAccount.UseSSL);

                    if (EmailAccount.AuthTypeId == "basic")
                    {
                        mailclient.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                    }
                    else
                    {
                        string strToken = Processes.getMailToken(EmailAccount.MailAccountId);
                        mailclient.LoginOAUTH2(EmailAccount.UserName, strToken);
                    }

                    // MessageId is the stored row key here, not the header Message-ID.
                    string strSQL = "Select FolderId,Uid From Mails Where MessageId='" + EscapeSql(MessageId) + "'";

                    foreach (DataRow mail in dm.DataTable(string.Format(strSQL), null).Rows)
                    {
                        // Select opens the folder read-write, which the seen flag set below needs.
                        // Folder names are compared case-insensitively, and First throws when no
                        // folder matches.
                        mailclient.Select(mailclient.GetFolders().Where(n => n.Name.ToLower() == mail["FolderId"].ToString().ToLower()).First());

                        // Searching by the stored UID confirms the message still exists in that
                        // folder.
                        List<long> uids = mailclient.Search(Expression.UID(Limilabs.Client.IMAP.Range.One((long)mail["Uid"])));

                        if (uids.Count == 0)
                        {
                            mailclient.Close();
                            // The message is removed in "imap" mode through Sending.DeleteEmail.
                            // The null return tells DownloadEmail there is nothing to store.
                            Sending.DeleteEmail("{{ObjectName}}", "{{ObjectId}}", EmailAccount, MessageId, "imap");
                            return mailItem;
                        }

                        long uid = uids[0];

                        // Marks the message seen on the server and in the database before fetching
                        // it.
                        mailclient.MarkMessageSeenByUID(uid);
                        dm.ExecuteSql("Update Mails Set Seen = 1 Where Mails.MessageId = '" + EscapeSql(MessageId) + "'");
                        email = new MailBuilder().CreateFromEml(mailclient.GetMessageByUID(uid));
                        // Flags are read after the message is marked, so the header's Seen
                        // normally comes out true.
                        flags = mailclient.GetFlagsByUID(uid);

                        mailItem = new MailItem(GetMailHeader(email, flags, EmailAccount.Account, dm));

                        mailclient.Close();
                    }
                }
            }
            else
            {
                // A message passed in by the caller needs no server access. With flags left null,
                // its header reports Seen as false.
                mailItem = new MailItem(GetMailHeader(email, flags, EmailAccount.Account, dm));
            }

            // Visual parts are inline images, and their data is always copied.
            mailItem.Images = new List<MailAttach>();
            foreach (MimeData visual in email.Visuals)
            {
                MailAttach atch = new MailAttach
                {
                    ContentType = visual.ContentType + "",
                    AttachmentId = visual.ContentId
                };

                atch.Data = visual.Data;
                atch.Size = visual.Size;

                mailItem.Images.Add(atch);
            }

            mailItem.Attachments = new List<MailAttach>();
            foreach (MimeData visual in email.NonVisuals)
            {
                MailAttach atch = new MailAttach
                {
                    ContentType = visual.ContentType + "",
                    AttachmentId = visual.ContentId
                };

                // Attachment bytes are copied only on request; size and file name are always
                // filled.
                if (WithAttachments)
                    atch.Data = visual.Data;

                atch.Size = visual.Size;
                atch.SafeFileName = visual.SafeFileName;

                mailItem.Attachments.Add(atch);
            }

            // The HTML body is taken from the parsed message, not from the header.
            mailItem.BodyHTML = email.Html;

            return mailItem;
        }

        /// <summary>
        /// Marks the row seen, then loads the stored row and its attachment rows. Inline images are
        /// read from disk at their FilePath; other files are read only when WithAttachments is set.
        /// An unknown MessageId yields an empty MailItem with empty lists.
        /// </summary>
        private static MailItem _GetEmailBD(EmailAccount EmailAccount, string MessageId, bool WithAttachments, IMail email = null)
        {
            MailItem mailItem = new MailItem();

            DataManager dm = new DataManager("ConfConnectionString", false, null, null, null);

            // Because the update runs first, the Seen value read below is already 1.
            dm.ExecuteSql("Update Mails Set Seen = 1 Where Mails.MessageId = '" + EscapeSql(MessageId) + "'");

            string strSQL = "Select MessageId,MailDate,[Subject],BodyHtml,BodyText,BodyRtf,InReplyTo,PartialId,Importance,MimeVersion,RcptTo,ReturnPath,MailAccountId,FolderId,IsForward,IsReply,IsPartial,IsEncrypted,IsSigned,IsLinked,HasAttachments,FromAddress,FromName,MailTo,MailCC,Seen from Mails where MessageId='{0}'";

            // If several rows share the key, each overwrites the previous one and the last row
            // wins.
            foreach (DataRow mail in dm.DataTable(string.Format(strSQL, EscapeSql(MessageId)), null).Rows)
            {
                mailItem.MessageId = MessageId;
                // The cast needs a non-null MailDate; a DBNull throws.
                mailItem.MailDate = (DateTime)mail["MailDate"];
                mailItem.Subject = mail["Subject"].ToString();
                mailItem.BodyHTML = mail["BodyHtml"].ToString();
                mailItem.BodyText = mail["BodyText"].ToString();
                mailItem.IsForward = Util.ConvertToBoolean(mail["IsForward"]);
                mailItem.IsReply = Util.ConvertToBoolean(mail["IsReply"]);
                mailItem.HasAttachments = Util.ConvertToBoolean(mail["HasAttachments"]);
                mailItem.FromAddress = mail["FromAddress"].ToString();
                if (!Convert.IsDBNull(mail["FromName"])) mailItem.FromName = mail["FromName"].ToString();
                if (!Convert.IsDBNull(mail["MailTo"])) mailItem.MailTo = mail["MailTo"].ToString();
                if (!Convert.IsDBNull(mail["MailCC"])) mailItem.MailCC = mail["MailCC"].ToString();
                mailItem.Seen = Util.ConvertToBoolean(mail["Seen"]);
            }

            mailItem.Images = new List<MailAttach>();

            // IsEmbebed '1' rows are the inline images that DownloadAttachments saved as embedded.
            foreach (DataRow mail in dm.DataTable(string.Format("Select MessageId,AttachmentId,FileName,ContentType,FilePath,Size from Mails_Attachments where MessageId='{0}' and IsEmbebed='1'", EscapeSql(MessageId)), null).Rows)
            {
                MailAttach atch = new MailAttach
                {
                    ContentType = mail["ContentType"].ToString(),
                    AttachmentId = mail["AttachmentId"].ToString()
                };

                // Reading throws if the file has been moved or deleted.
                atch.Data = File.ReadAllBytes(mail["FilePath"].ToString());
                atch.Size = Convert.ToInt64(mail["Size"]);

                mailItem.Images.Add(atch);
            }

            mailItem.Attachments = new List<MailAttach>();
            foreach (DataRow mail in dm.DataTable(string.Format("Select MessageId,AttachmentId,FileName,ContentType,FilePath,Size from Mails_Attachments where MessageId='{0}' and IsEmbebed='0'", EscapeSql(MessageId)), null).Rows)
            {
                MailAttach atch = new MailAttach
                {
                    ContentType = mail["ContentType"].ToString(),
                    AttachmentId = mail["AttachmentId"].ToString()
                };

                if (WithAttachments)
                    atch.Data = File.ReadAllBytes(mail["FilePath"].ToString());

                atch.Size = Convert.ToInt64(mail["Size"]);
                atch.SafeFileName = mail["FileName"].ToString();

                mailItem.Attachments.Add(atch);
            }
            dm.Close();

            return mailItem;
        }

        /// <summary>
        /// Lists stored, undeleted, synchronized messages of one folder, newest UID first, at most
        /// Pagesize rows. Paging is by key: pass the smallest Uid of the previous page. For
        /// example, with Pagesize 50, the first call (Uid 0) returns UIDs 500 to 451, and a call
        /// with Uid 451 returns 450 to 401.
        /// </summary>
        public static List<MailHeader> ListMails(EmailAccount EmailAccount, string Folder = "inbox", bool Seen = false, string MailAddress = "", string Subject = "", string Body = "", Object MailDateMin = null, Object MailDateMax = null, long Uid = 0, int Pagesize = 50)
        {
            List<MailHeader> lstMails = new List<MailHeader>();
            DataManager dm = new DataManager("ConfConnectionString", false, null, null, null);

            string strSQL = "Select TOP " + Pagesize.ToString() + " MessageId,HeaderMessageId,Uid,MailDate,Subject,BodyHtml,BodyText,BodyRtf,InReplyTo,PartialId,Importance,MimeVersion,RcptTo,ReturnPath,MailAccountId,FolderId,IsForward,IsReply,IsPartial,IsEncrypted,IsSigned,IsLinked,HasAttachments,FromAddress,FromName,MailTo,MailCC,Seen from Mails Where [Deleted] = 0 And Sincronizado = 1 And MailAccountId = '" + EscapeSql(EmailAccount.MailAccountId) + "' And FolderId='" + EscapeSql(Folder) + "'";

            // Uid 0 or below means the first page.
            if (Uid > 0)
            {
                strSQL += " and Uid < " + Uid.ToString();
            }

            if (!Util.IsBlank(MailAddress))
            {
                // The address is a substring match on sender or recipients; MailCC is not
                // searched.
                strSQL += " and (FromAddress like '%" + EscapeSql(MailAddress) + "%' or MailTo like '%" + EscapeSql(MailAddress) + "%')";
            }

            if (!Util.IsBlank(Subject))
            {
                strSQL += " and Subject like '%" + EscapeSql(Subject) + "%'";
            }

            if (!Util.IsBlank(Body))
            {
                // Body search looks only at the HTML column.
                strSQL += " and BodyHtml like '%" + EscapeSql(Body) + "%'";
            }

            if (MailDateMax != null)
            {
                // Both date bounds compare dates without time and include their own day. The
                // values are rendered through ToString, so the text SQL must parse depends on the
                // current culture.
                strSQL += " and CONVERT(date,MailDate) <= '" + EscapeSql(MailDateMax) + "'";
            }

            if (MailDateMin != null)
            {
                strSQL += " and CONVERT(date,MailDate) >= '" + EscapeSql(MailDateMin) + "'";
            }

            if (!Seen)
            {
                // Seen false limits the list to unseen messages; true returns seen and unseen
                // alike.
                strSQL += " and Seen = 0";
            }

            strSQL += " order by Uid desc";

            foreach (DataRow mail in dm.DataTable(string.Format(strSQL), null).Rows)
            {
                MailHeader mailHeader = new MailHeader();
                mailHeader.MessageId = mail["MessageId"].ToString();
                // The unboxing cast needs the column to come back as a 64-bit integer.
                mailHeader.Uid = (long)mail["Uid"];
                mailHeader.MailDate = (DateTime)mail["MailDate"];
                mailHeader.FromAddress = mail["FromAddress"].ToString();
                mailHeader.HasAttachments = Util.ConvertToBoolean(mail["HasAttachments"]);
                mailHeader.IsForward = Util.ConvertToBoolean(mail["IsForward"]);
                mailHeader.IsReply = Util.ConvertToBoolean(mail["IsReply"]);
                mailHeader.Seen = Util.ConvertToBoolean(mail["Seen"]);
                mailHeader.IsLink = Util.ConvertToBoolean(mail["IsLinked"]);
                if (!Convert.IsDBNull(mail["FromName"])) mailHeader.FromName = mail["FromName"].ToString();
                if (!Convert.IsDBNull(mail["MailTo"])) mailHeader.MailTo = mail["MailTo"].ToString();
                if (!Convert.IsDBNull(mail["MailCC"])) mailHeader.MailCC = mail["MailCC"].ToString();

                if (!Convert.IsDBNull(mail["Subject"])) mailHeader.Subject = mail["Subject"].ToString();

                if (!Convert.IsDBNull(mail["BodyText"])) mailHeader.BodyText = mail["BodyText"].ToString();

                lstMails.Add(mailHeader);
            }

            dm.Close();

            return lstMails;
        }

        /// <summary>
        /// Descarga los mensajes del buzon y guarda en base de datos
        /// </summary>
        public static List<Mails> DownloadMails(EmailAccount EmailAccount, string Folder, int Pagesize = 50, ConfToken aConfToken = null)
        {
            //bloqueo del task en caso de que se este ejecutando ya uno para este buzon.
            string lockKey = EmailAccount.MailAccountId + Folder;

            // Two locks: the table lock is held only to find or create this key's lock object, and
            // that object is then held for the whole download. Calls for the same account and
            // folder therefore run one after another, while different folders can run in parallel.
            // The background task started below runs after this lock is released.
            object downloadLock;
            lock (DownloadMailsLock)
            {
                if(!DownloadMailsLock.ContainsKey(lockKey))
                    DownloadMailsLock.Add(lockKey, new object());

                downloadLock = DownloadMailsLock[lockKey];
            }

            lock (downloadLock)
            {
                // Without a token the global one is used. Its user name is captured now as text,
                // because the background task receives only that string.
                if (aConfToken == null)
                {
                    aConfToken = GlobalVars.ConfToken;
                }

                string userName = aConfToken.UserSecurity.UserName.ToString();

                DataManager dm = new DataManager("ConfConnectionString", false, null, null, null);
                // Raises this connection's command timeout to 60; the background sync uses 90.
                dm.Timeout = 60;

                List<Mails> lstMails = new List<Mails>();

                int count = 0;
                bool error = false;

                // The mail library's license is checked before any server work. An invalid status
                // throws and names the status.
                LicenseStatus status = LicenseHelper.GetLicenseStatus();
                if (status != LicenseStatus.Valid)
                    throw new ArgumentException(string.Format("Mail license is not valid: {0}.", status));

                // LastUid is the highest UID stored for this account and folder among undeleted
                // rows. Zero means nothing is stored yet and selects first-download mode.
                long LastUid = (long)dm.GetValue("Select isnull(Max(Uid),0) From Mails Where FolderId='" + EscapeSql(Folder) + "' And MailAccountId = '" + EscapeSql(EmailAccount.MailAccountId) + "' And Deleted = 0", null);
                List<long> uids;

                using (Imap mailclient = new Imap())
                {
                    mailclient.Connect(EmailAccount.PopImapHost, EmailAccount.PopImapPort, EmailAccount.UseSSL);
                    if (EmailAccount.AuthTypeId == "basic")
                    {
                        mailclient.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                    }
                    else
                    {
                        string strToken = Processes.getMailToken(EmailAccount.MailAccountId);
                        mailclient.LoginOAUTH2(EmailAccount.UserName, strToken);
                    }

                    // Examine opens the folder read-only, so fetching message bodies does not set
                    // the seen flag on the server.
                    mailclient.Examine(mailclient.GetFolders().Where(n => n.Name.ToLower() == Folder.ToLower()).First());

                    if (LastUid == 0)
                    {
                        // A first download considers only messages sent within the last year.
                        uids = mailclient.Search().Where(Expression.SentSince(DateTime.Now.AddYears(-1)));
                    }
                    else
                    {
                        // UID ranges of the form n:* include n itself, and they return the newest
                        // message even when n is above every UID. So LastUid is removed, and the
                        // uid < LastUid check below skips the rest. For example, with LastUid 120
                        // and server UIDs 118 to 125, the search gives 120 to 125, and 121 to 125
                        // remain.
                        uids = mailclient.Search().Where(Expression.UID(Limilabs.Client.IMAP.Range.From(LastUid)));
                        uids.Remove(LastUid);
                    }

                    //invierte el orden de las UIDS (las mas recientes primero)
                    uids.Reverse();

                    //si es la primera descarga (LastUid = 0) guarda como maximo 2 PageSize mensajes,
                    //el resto se descarga despues en el task.
                    foreach (long uid in uids)
                    {
                        // After the in-place reverse the loop runs newest first, so a first
                        // download stores the most recent messages.
                        try
                        {
                            if (uid < LastUid) continue;

                            // A first download stops after twice Pagesize stored messages, 100 for
                            // Pagesize 50. Incremental downloads have no cap. count grows only for
                            // messages actually added.
                            if (count == Pagesize * 2 && LastUid == 0) break;

                            IMail email = new MailBuilder().CreateFromEml(mailclient.GetMessageByUID(uid));
                            List<Flag> flags = mailclient.GetFlagsByUID(uid);
                            MailHeader mail = GetMailHeader(email, flags, EmailAccount.Account, dm);

                            Mails Mail = new Mails();

                            // The row key is a new GUID. The server's Message-ID is kept in
                            // HeaderMessageId, and every other method uses the GUID as MessageId.
                            Mail.MessageId = Guid.NewGuid().ToString();
                            if (mail.MessageId != null) Mail.HeaderMessageId = mail.MessageId;
                            Mail.Uid = uid;
                            Mail.MailDate = mail.MailDate;
                            if (mail.Subject != null) Mail.Subject = mail.Subject;
                            Mail.BodyHtml = email.Html;
                            if (mail.BodyText != null) Mail.BodyText = mail.BodyText;
                            if (!Util.IsBlank(email.Rtf)) Mail.BodyRtf = email.Rtf;
                            if (email.InReplyTo != null) Mail.InReplyTo = email.InReplyTo;
                            if (email.PartialId != null) Mail.PartialId = email.PartialId;
                            if (email.Importance != null) Mail.Importance = email.Importance.ToString();
                            if (email.MimeVersion != null) Mail.MimeVersion = email.MimeVersion;
                            // RcptTo and ReturnPath are stored as empty text.
                            Mail.RcptTo = "";
                            Mail.ReturnPath = "";
                            Mail.MailAccountId = EmailAccount.MailAccountId;
                            Mail.FolderId = Folder;
                            Mail.IsForward = mail.IsForward;
                            Mail.IsReply = mail.IsReply;
                            Mail.IsPartial = email.IsPartial;
                            Mail.IsEncrypted = email.IsEncrypted;
                            Mail.IsSigned = email.IsSigned;
                            Mail.IsLinked = mail.IsLink;
                            Mail.HasAttachments = mail.HasAttachments;
                            if (mail.FromAddress != null) Mail.FromAddress = mail.FromAddress;
                            // A message without a sender address is skipped: it is not stored and
                            // not counted.
                            if (Mail.FromAddress == null) continue;
                            if (mail.FromName != null) Mail.FromName = mail.FromName;
                            if (mail.MailTo != null) Mail.MailTo = mail.MailTo;
                            if (mail.MailCC != null) Mail.MailCC = mail.MailCC;
                            Mail.Seen = mail.Seen;

                            lstMails.Add(Mail);
                            count++;

                        }
                        catch (Exception ex)
                        {
                            // A failing message is logged in SyncError and the loop goes on. When
                            // several fail, the last message wins. The error flag keeps the final
                            // update from clearing the log.
                            error = true;
                            dm.ExecuteSql(string.Format("Update Mails_Folders_Accounts set SyncError = '{0}' where MailAccountId = '{1}' and FolderId='{2}'", EscapeSql(ex.Message), EscapeSql(EmailAccount.MailAccountId), EscapeSql(Folder)));
                        }
                    }

                    mailclient.Close();
                }

                //guarda los mensajes descargados en la BD 
                if (lstMails.Count > 0)
                {
                    // All messages gathered in this call are saved in one table-valued call to
                    // pNet_SaveEmails.
                    DataTable dataTable = SQLUtilities.ArrayToDatatable(lstMails);

                    // A failed save throws. The lock is still released by the lock statement, and
                    // no background task is started.
                    if (!dm.ExecuteStored("pNet_SaveEmails", new BaseCollection { { "Tbl_Mails", dataTable } }))
                    {
                        throw new Exception(dm.LastException.Message);
                    }
                }

                //Si es la primera descarga crea la tarea para descargar el resto de mensajes
                if (LastUid == 0)
                {
                    //Ajuste de la Pivota, pues aqui se descargan dos pivotas como maximo.
                    if (uids.Count > Pagesize * 2)
                    {
                        // The list is newest first, so dropping the first twice-Pagesize entries
                        // leaves the older UIDs for the background task. For example, with 230
                        // UIDs and Pagesize 50, 100 are removed and 130 remain.
                        uids.RemoveRange(0, Pagesize * 2);
                    }
                    else
                    {
                        // With fewer UIDs than the cap all were handled here, so the list ends
                        // empty and no task starts.
                        uids.RemoveRange(0, uids.Count);
                    }

                    //bulk insert con los uids restantes de la descarga
                    if (uids.Count > 0)
                    {
                        // The task is not awaited and uses its own connection and client. It
                        // receives the UID list and the user name captured above.
                        Task.Run(() => SyncDownloadMails(EmailAccount, Folder, uids, Pagesize, userName));
                    }
                }

                //actualiza el estado de sincronizacion del buzon. (para indicarle al grid que ya termino.
                if (!error)
                {
                    // On success the folder is marked as not syncing and its error is cleared.
                    // After a failure the logged SyncError stays.
                    dm.ExecuteSql(string.Format("Update Mails_Folders_Accounts set Sync = 0, SyncError = null where MailAccountId = '{0}' and FolderId='{1}'", EscapeSql(EmailAccount.MailAccountId), EscapeSql(Folder)));
                }

                dm.Close();

                // Only this call's batch is returned, sorted by UID descending.
                return lstMails.OrderByDescending(mail => mail.Uid).ToList();
            }
        }

        /// <summary>
        /// Runs in the background. It marks the folder as syncing, fetches each UID read-only, and
        /// saves messages in batches of PageSize with the remainder at the end. It then resets the
        /// sync flag and sends the user a "finishMailSync" event whose sender dictionary carries
        /// the success value. It returns true whatever happens; the outcome travels in the event.
        /// </summary>
        public static bool SyncDownloadMails(EmailAccount EmailAccount, string Folder, List<long> Uids, int PageSize, string UserName)
        {
            DataManager dm = new DataManager("ConfConnectionString", false, null, null, null);
            dm.Timeout = 90;

            List<Mails> Mails = new List<Mails>();

            // The event is built before the try block, so the finally block can send it even after
            // a failure.
            EventHelper e = new EventHelper(eEventClass.Push, eEventType.Notify);

            Dictionary<string, object> coll = new Dictionary<string, object>();

            bool error = false;

            try
            {
                // The dictionary is attached now and filled with "success" later. The event holds
                // the same instance, so the key is present when it is sent.
                e.sender = coll;
                e.detailIdentity = Folder;
                e.masterIdentity = "finishMailSync";

                // Sync = 1 marks the folder busy until the finally block resets it.
                dm.ExecuteSql(string.Format("Update Mails_Folders_Accounts set Sync = 1,SyncError = null where MailAccountId = '{0}' and FolderId='{1}'", EscapeSql(EmailAccount.MailAccountId), EscapeSql(Folder)));

                using (Imap mailclient = new Imap())
                {
                    mailclient.Connect(EmailAccount.PopImapHost, EmailAccount.PopImapPort, EmailAccount.UseSSL);
                    if (EmailAccount.AuthTypeId == "basic")
                    {
                        mailclient.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                    }
                    else
                    {
                        string strToken = Processes.getMailToken(EmailAccount.MailAccountId);
                        mailclient.LoginOAUTH2(EmailAccount.UserName, strToken);
                    }

                    mailclient.Examine(mailclient.GetFolders().Where(n => n.Name.ToLower() == Folder.ToLower()).First());

                    // UIDs are processed in the order given, which from DownloadMails is newest
                    // first.
                    foreach (long uid in Uids)
                    {
                        try
                        {
                            IMail email = new MailBuilder().CreateFromEml(mailclient.GetMessageByUID(uid));
                            List<Flag> flags = mailclient.GetFlagsByUID(uid);
                            MailHeader mail = GetMailHeader(email, flags, EmailAccount.Account, dm);

                            Mails Mail = new Mails();

                            Mail.MessageId = Guid.NewGuid().ToString();
                            if (mail.MessageId != null) Mail.HeaderMessageId = mail.MessageId;
                            Mail.Uid = uid;
                            Mail.MailDate = mail.MailDate;
                            if (mail.Subject != null) Mail.Subject = mail.Subject;
                            Mail.BodyHtml = email.Html;
                            if (mail.BodyText != null) Mail.BodyText = mail.BodyText;
                            if (!Util.IsBlank(email.Rtf)) Mail.BodyRtf = email.Rtf;
                            if (email.InReplyTo != null) Mail.InReplyTo = email.InReplyTo;
                            if (email.PartialId != null) Mail.PartialId = email.PartialId;
                            if (email.Importance != null) Mail.Importance = email.Importance.ToString();
                            if (email.MimeVersion != null) Mail.MimeVersion = email.MimeVersion;
                            Mail.RcptTo = "";
                            Mail.ReturnPath = "";
                            Mail.MailAccountId = EmailAccount.MailAccountId;
                            Mail.FolderId = Folder;
                            Mail.IsForward = mail.IsForward;
                            Mail.IsReply = mail.IsReply;
                            Mail.IsPartial = email.IsPartial;
                            Mail.IsEncrypted = email.IsEncrypted;
                            Mail.IsSigned = email.IsSigned;
                            Mail.IsLinked = mail.IsLink;
                            Mail.HasAttachments = mail.HasAttachments;
                            if (mail.FromAddress != null) Mail.FromAddress = mail.FromAddress;
                            if (Mail.FromAddress == null) continue;
                            if (mail.FromName != null) Mail.FromName = mail.FromName;
                            if (mail.MailTo != null) Mail.MailTo = mail.MailTo;
                            if (mail.MailCC != null) Mail.MailCC = mail.MailCC;
                            Mail.Seen = mail.Seen;

                            Mails.Add(Mail);

                            // Flushes when the batch reaches PageSize. For example, 130 UIDs at
                            // PageSize 50 save 50, 50 and then the last 30 after the loop. If a
                            // save fails, the list is not cleared and grows past PageSize, so the
                            // == test no longer fires and everything left is saved in the final
                            // call.
                            if (Mails.Count == PageSize)
                            {
                                DataTable dataTable = SQLUtilities.ArrayToDatatable(Mails);

                                if (dm.ExecuteStored("pNet_SaveEmails", new BaseCollection { { "Tbl_Mails", dataTable } }))
                                {
                                    Mails.Clear();
                                }
                                else
                                {
                                    throw new Exception(dm.LastException.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The inner catch also catches a failed batch save, logs it and goes
                            // on to the next UID.
                            error = true;
                            dm.ExecuteSql(string.Format("Update Mails_Folders_Accounts set SyncError = '{0}' where MailAccountId = '{1}' and FolderId='{2}'", EscapeSql(ex.Message), EscapeSql(EmailAccount.MailAccountId), EscapeSql(Folder)));
                        }
                    }

                    mailclient.Close();
                }

                //guarda los mensajes descargados en la BD 
                if (Mails.Count > 0)
                {
                    DataTable dataTable = SQLUtilities.ArrayToDatatable(Mails);

                    if (!dm.ExecuteStored("pNet_SaveEmails", new BaseCollection { { "Tbl_Mails", dataTable } }))
                    {
                        throw new Exception(dm.LastException.Message);
                    }
                }

                // Any failure of a single message reports the sync as unsuccessful.
                if (error)
                {
                    coll.Add("success", false);
                }
                else
                {
                    coll.Add("success", true);
                }

            }
            catch (Exception ex)
            {
                // Catches failures outside the loop, such as connecting, logging in, finding the
                // folder or the final save. It stops the sync flag and records the error message.
                dm.ExecuteSql(string.Format("Update Mails_Folders_Accounts set Sync = 0 , SyncError = '{0}' where MailAccountId = '{1}' and FolderId='{2}'", EscapeSql(ex.Message), EscapeSql(EmailAccount.MailAccountId), EscapeSql(Folder)));
                coll.Add("success", false);
            }
            finally
            {
                // Runs in every case. It clears the sync flag again but leaves any SyncError in
                // place, then closes the connection before the event is sent.
                dm.ExecuteSql(string.Format("Update Mails_Folders_Accounts set Sync = 0 where MailAccountId = '{0}' and FolderId='{1}'", EscapeSql(EmailAccount.MailAccountId), EscapeSql(Folder)));
                dm.Close();

                // The event is addressed to the user name passed in, which DownloadMails captured
                // from its token.
                OBRIVIA.SignalR.Events.FireGenericUserEvent(e, UserName);
            }

            return true;
        }


        /// <summary>
        /// Lists messages live from the server. The given filters are combined with AND, and pages
        /// are taken from the end of the UID list, newest first. A null account returns an empty
        /// list before the license check.
        /// </summary>
        public static List<MailHeader> ListEmails(EmailAccount EmailAccount, DataManager dm, string Folder = "inbox", bool Seen = false, string MailAddress = "", string Subject = "", string Body = "", Object MailDateMin = null, Object MailDateMax = null, int Page = 0, int Pagesize = 50)
        {
            List<MailHeader> lstMails = new List<MailHeader>();

            if (EmailAccount == null) return lstMails;

            FolderInfo fi;

            LicenseStatus status = LicenseHelper.GetLicenseStatus();
            if (status != LicenseStatus.Valid)
                throw new ArgumentException(string.Format("Mail license is not valid: {0}.", status));

            using (Imap mailclient = new Imap())
            {
                mailclient.Connect(EmailAccount.PopImapHost, EmailAccount.PopImapPort, EmailAccount.UseSSL);
                if (EmailAccount.AuthTypeId == "basic")
                {
                    mailclient.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
                }
                else
                {
                    string strToken = Processes.getMailToken(EmailAccount.MailAccountId);
                    mailclient.LoginOAUTH2(EmailAccount.UserName, strToken);
                }

                // "inbox" is resolved through CommonFolders from the server's folder list; any
                // other name must match a server folder name case-insensitively, or First throws.
                if (Folder == "inbox")
                {
                    CommonFolders cf = new CommonFolders(mailclient.GetFolders());
                    fi = cf.Inbox;
                }
                else
                {
                    fi = mailclient.GetFolders().Where(n => n.Name.ToLower() == Folder.ToLower()).First();
                }

                // Examine opens the folder read-only, so listing does not mark messages seen.
                mailclient.Examine(fi);

                //Filtrado
                ICriterion criteria = null;

                if (!Util.IsBlank(MailAddress))
                {
                    // The address is matched against the From and To headers; Cc is not searched.
                    criteria = Expression.Or(Expression.Header("From", MailAddress), Expression.Header("To", MailAddress));
                }

                if (!Util.IsBlank(Subject))
                {
                    if (criteria == null)
                    {
                        criteria = Expression.Subject(Subject);
                    }
                    else
                    {
                        criteria = Expression.And(criteria, Expression.Subject(Subject));
                    }
                }

                if (!Util.IsBlank(Body))
                {
                    if (criteria == null)
                    {
                        criteria = Expression.Body(Body);
                    }
                    else
                    {
                        criteria = Expression.And(criteria, Expression.Body(Body));
                    }
                }

                if (MailDateMax != null)
                {
                    if (criteria == null)
                    {
                        // The bound must be a boxed DateTime or the cast throws. SentBefore
                        // excludes the given day while SentSince includes it, and both compare
                        // dates only.
                        criteria = Expression.SentBefore((DateTime)MailDateMax);
                    }
                    else
                    {
                        criteria = Expression.And(criteria, Expression.SentBefore((DateTime)MailDateMax));
                    }
                }

                if (MailDateMin != null)
                {
                    if (criteria == null)
                    {
                        criteria = Expression.SentSince((DateTime)MailDateMin);
                    }
                    else
                    {
                        criteria = Expression.And(criteria, Expression.SentSince((DateTime)MailDateMin));
                    }
                }

                if (!Seen)
                {
                    if (criteria == null)
                    {
                        // Seen false limits results to messages without the seen flag.
                        criteria = Expression.Not(Expression.HasFlag(Flag.Seen));
                    }
                    else
                    {
                        criteria = Expression.And(criteria, Expression.Not(Expression.HasFlag(Flag.Seen)));
                    }
                }

                List<long> uids;

                if (criteria == null)
                {
                    // With no criteria at all, which happens only when Seen is true and no filter
                    // is set, every UID in the folder is listed.
                    uids = mailclient.GetAll();
                }
                else
                {
                    uids = mailclient.Search().Where(criteria);
                }

                int count = 0;

                //Carga los mensajes
                for (int i = 0; i < uids.Count; i++)
                {
                    // count caps the page at Pagesize messages.
                    if (count >= Pagesize) break;

                    // Stops once the index would fall below zero, which ends the last, shorter
                    // page.
                    if ((uids.Count - 1 - i - (Pagesize * Page)) < 0) break;
                    // Counts back from the newest UID, skipping Page full pages. For example, with
                    // 120 UIDs and Pagesize 50, page 0 reads indexes 119 to 70, page 1 reads 69 to
                    // 20, and page 2 reads 19 to 0 and stops.
                    long uid = uids[uids.Count - 1 - i - (Pagesize * Page)];
                    IMail email = new MailBuilder().CreateFromEml(mailclient.GetMessageByUID(uid));
                    List<Flag> flags = mailclient.GetFlagsByUID(uid);
                    // The header lookup uses dm to decide whether a stored copy of the message is
                    // linked.
                    lstMails.Add(GetMailHeader(email, flags, EmailAccount.Account, dm));
                    count++;
                }

                mailclient.Close();
            }

            return lstMails;
        }

        /// <summary>
        /// Builds the list-view header. It shortens the body text to a preview and builds recipient
        /// lists that leave out the account's own address. Seen is derived from the flags, and
        /// IsLink from whether a stored copy with the same header Message-ID is linked to an
        /// object.
        /// </summary>
        private static MailHeader GetMailHeader(IMail email, List<Flag> flags, string emailAccount, DataManager dm)
        {
            MailHeader mailHeader = new MailHeader
            {
                MessageId = email.MessageID,
                MailDate = (DateTime)email.Date,
                Subject = email.Subject,
                BodyText = email.Text,
                IsForward = email.IsForward,
                IsReply = email.IsReply,
                HasAttachments =  email.NonVisuals.Count > 0,
                Seen = false,
                IsLink = false
            };

            // Removes inline markers such as "[image: logo.png]" from the plain-text body.
            mailHeader.BodyText = Regex.Replace(mailHeader.BodyText, @"\[image:([^\[\]]+)\]", "", RegexOptions.IgnoreCase);
            // Removes angle-bracketed links that start with "<http" from the plain text.
            mailHeader.BodyText = Regex.Replace(mailHeader.BodyText, @"\<http([^\[\]]+)\>", "", RegexOptions.IgnoreCase);

            // Text longer than 103 characters becomes its first 100 characters plus "...", so a
            // 150-character body gives 103 characters. Text of 103 characters or fewer is kept
            // whole.
            if (mailHeader.BodyText.Length > 103) mailHeader.BodyText = mailHeader.BodyText.Substring(0, 100) + "...";

            // Only the first From entry is used.
            if (email.From.Count > 0)
            {
                mailHeader.FromAddress = email.From[0].Address;
                if(!Util.IsBlank(email.From[0].Name))
                    mailHeader.FromName = email.From[0].Name;
            }

            if (email.To.Count > 0)
            {
                StringBuilder Emails = new StringBuilder();
                StringBuilder Users = new StringBuilder();

                foreach (MailAddress To in email.To)
                {
                    // Only single mailboxes count; groups are skipped. The account's own address
                    // is left out by an exact, case-sensitive comparison.
                    if (To is MailBox && ((MailBox)To).Address != emailAccount)
                    {
                        // Names are joined with ", " and addresses with ";".
                        if (!Util.IsBlank(Users.ToString())) Users.Append(", ");
                        if (!Util.IsBlank(Emails.ToString())) Emails.Append(";");
                        Emails.Append(((MailBox)To).Address);

                        if (Util.IsBlank(To.Name))
                        {
                            Users.Append(((MailBox)To).Address);
                        }
                        else
                        {
                            Users.Append(To.Name);
                        }
                    }
                }

                // MailTo is a reply-all list that puts the sender first unless the sender is the
                // account itself. For example, if sender A writes to the account and to B, MailTo
                // is "A;B". If the account was the only recipient, MailTo is just A.
                if (Emails.Length > 0)
                {
                    if (mailHeader.FromAddress != emailAccount)
                    {
                        mailHeader.MailTo = mailHeader.FromAddress + ";" + Emails.ToString();
                    }
                    else
                    {
                        mailHeader.MailTo = Emails.ToString();
                    }
                }
                else
                {
                    mailHeader.MailTo = mailHeader.FromAddress;
                }

                // MailToName holds only the other recipients, not the sender.
                mailHeader.MailToName = Users.ToString();
            }

            if (email.Cc.Count > 0)
            {
                StringBuilder Emails = new StringBuilder();
                StringBuilder Users = new StringBuilder();

                foreach (MailAddress To in email.Cc)
                {
                    if (To is MailBox && ((MailBox)To).Address != emailAccount)
                    {
                        if (!Util.IsBlank(Users.ToString())) Users.Append(", ");
                        if (!Util.IsBlank(Emails.ToString())) Emails.Append(";");
                        Emails.Append(((MailBox)To).Address);

                        if (Util.IsBlank(To.Name))
                        {
                            Users.Append(((MailBox)To).Address);
                        }
                        else
                        {
                            Users.Append(To.Name);
                        }
                    }
                }

                    // MailCC is set even when the filter leaves nothing, giving empty text rather
                    // than null.
                    mailHeader.MailCC = Emails.ToString();
                    mailHeader.MailCCName = Users.ToString();
            }

            // With no flags, Seen stays false. Any flag whose name contains "seen" in any case
            // sets it.
            if (flags != null)
            {
                foreach (Flag Flag in flags)
                {
                    if (Flag.Name.ToLower().Contains("seen"))
                    {
                        mailHeader.Seen = true;
                    }
                }
            }

            // Counts stored rows with this header Message-ID that have an entry in Mails_Objects.
            if(Convert.ToInt32(dm.GetValue("Select COUNT(*) From Mails INNER JOIN Mails_Objects ON Mails.MessageId = Mails_Objects.MessageId Where Mails.HeaderMessageId = '" + EscapeSql(mailHeader.MessageId) + "'", null)) > 0)
            {
                mailHeader.IsLink = true;
            }
    
            return mailHeader;
        }

        /// <summary>
        /// Stores the message if needed, then links it to the object. The DataManager is created
        /// when none is given. The true return is reached only if neither call throws.
        /// </summary>
        public static bool LinkEmail(EmailAccount EmailAccount, string MessageId,string Objectname,string ObjectId, string FolderId, string UserId, DataManager dm = null, ConfToken aConfToken = null)
        {
            if(dm == null) dm = new DataManager("ConfConnectionString", false, null, null, null);

            // No parsed message and no new key are passed, so DownloadEmail fetches the message
            // from the server by its stored row key.
            DownloadEmail(EmailAccount, MessageId, FolderId, UserId, Objectname, dm, null, null, aConfToken);

            LinkEmail(MessageId, Objectname, ObjectId, FolderId, dm, aConfToken);

            return true;
        }

        /// <summary>
        /// Records the link through pNet_LinkEmail for the row key, object and folder.
        /// </summary>
        public static void LinkEmail(string MessageId, string Objectname, string ObjectId, string FolderId, DataManager dm = null, ConfToken aConfToken = null)
        {
            if(aConfToken == null)
                aConfToken = GlobalVars.ConfToken;

            if (dm == null) 
                dm = new DataManager("ConfConnectionString", false, null, null, null);

            BaseCollection coll = new BaseCollection();
            coll["MessageId"] = MessageId;
            coll["Objectname"] = Objectname;
            coll["ObjectId"] = ObjectId;
            coll["FolderId"] = FolderId;

            dm.ExecuteStored("pNet_LinkEmail", coll);

            // The procedure's result flag is ignored; a failure is detected through
            // dm.LastException and rethrown.
            if (dm.LastException != null) throw dm.LastException;
        }

        /// <summary>
        /// Does nothing when the message is already linked to this object name. Otherwise it gets
        /// the message with attachment data. An existing row with no stored attachments gets its
        /// attachments written. A message with no row gets a new row marked as linked, then its
        /// attachments. The method returns quietly when the server no longer holds the message.
        /// </summary>
        public static void DownloadEmail(EmailAccount EmailAccount, string MessageId, string FolderId, string UserId, string Objectname, DataManager dm = null, IMail email = null, string NewMessageId = null, ConfToken aConfToken = null)
        {

            //Descarga el email
            if (aConfToken == null)
                aConfToken = GlobalVars.ConfToken;

            if (dm == null) dm = new DataManager("ConfConnectionString", false, null, null, null);

            // Links are checked per object name, so the same message can be downloaded once for
            // each object type.
            if (Convert.ToInt32(dm.GetValue(string.Format("Select count(*) as Cuenta from Mails_Objects where MessageId='{0}' and ObjectName='{1}'", EscapeSql(MessageId), EscapeSql(Objectname)), null)) == 0)
            {
                IMail mail = email;
                // WithAttachments is true here, so attachment bytes are loaded for writing to
                // disk.
                MailItem mailItem = _GetEmail(EmailAccount, MessageId, true, dm, mail);

                // Null means _GetEmail found the message gone from the server and deleted it.
                if (mailItem == null) return;

                if (Convert.ToInt32(dm.GetValue(string.Format("Select count(*) as Cuenta from Mails where MessageId='{0}'", EscapeSql(MessageId)), null)) > 0)
                {
                    // Attachments are written only once for each row key.
                    if (Convert.ToInt32(dm.GetValue(string.Format("Select count(*) as Cuenta from Mails_Attachments where MessageId='{0}'", EscapeSql(MessageId)), null)) == 0)
                    {
                        DownloadAttachments(dm, mailItem, Objectname, MessageId, aConfToken);
                    }
                }
                else
                {
                    BaseCollection coll = new BaseCollection();

                    if (Util.IsBlank(NewMessageId))
                    {
                        // A new GUID becomes the row key when the caller supplies none.
                        NewMessageId = Guid.NewGuid().ToString();
                    }

                    coll["MessageId"] = NewMessageId;
                    if (mailItem.MessageId != null) coll["HeaderMessageId"] = mailItem.MessageId;
                    coll["Uid"] = mailItem.Uid;
                    coll["MailDate"] = mailItem.MailDate;
                    if (mailItem.Subject != null) coll["Subject"] = mailItem.Subject;
                    coll["BodyHtml"] = mailItem.BodyHTML;
                    if (mailItem.BodyText != null) coll["BodyText"] = mailItem.BodyText;
                    if (!Util.IsBlank(mail.Rtf)) coll["BodyRtf"] = mail.Rtf;
                    if (mail.InReplyTo != null) coll["InReplyTo"] = mail.InReplyTo;
                    if (mail.PartialId != null) coll["PartialId"] = mail.PartialId;
                    if (mail.Importance != null) coll["Importance"] = mail.Importance;
                    if (mail.MimeVersion != null) coll["MimeVersion"] = mail.MimeVersion;
                    coll["RcptTo"] = "";
                    coll["ReturnPath"] = "";
                    coll["MailAccountId"] = EmailAccount.MailAccountId;
                    coll["FolderId"] = FolderId;
                    coll["IsForward"] = mailItem.IsForward;
                    coll["IsReply"] = mailItem.IsReply;
                    coll["IsPartial"] = mail.IsPartial;
                    coll["IsEncrypted"] = mail.IsEncrypted;
                    coll["IsSigned"] = mail.IsSigned;
                    // A row created here exists for a link, so it is stored as linked.
                    coll["IsLinked"] = true;
                    coll["HasAttachments"] = mailItem.HasAttachments;
                    if (mailItem.FromAddress != null) coll["FromAddress"] = mailItem.FromAddress;
                    if (mailItem.FromName != null) coll["FromName"] = mailItem.FromName;
                    if (mailItem.MailTo != null) coll["MailTo"] = mailItem.MailTo;
                    if (mailItem.MailCC != null) coll["MailCC"] = mailItem.MailCC;
                    coll["Seen"] = mailItem.Seen;

                    // Files are written under the new key only when the row insert succeeds.
                    if (dm.ExecuteStored("pNet_SaveEmail", coll))
                    {
                        DownloadAttachments(dm, mailItem, Objectname, NewMessageId, aConfToken);
                    }
                }
            }

            // Any failure recorded on the DataManager during these steps is rethrown.
            if (dm.LastException != null) throw dm.LastException;
        }

        /// <summary>
        /// Builds the folder for this message from the Path configured for the object name. It
        /// registers each inline image and attachment through pNet_SaveEmailAttachments, then
        /// writes the file, adding a numbered suffix when the name is taken. For example, Path
        /// "mails/orders" becomes "~/mails/orders/&lt;MessageId&gt;/" before it is mapped.
        /// </summary>
        public static void DownloadAttachments(DataManager dm, MailItem mail, string Objectname, string MessageId, ConfToken aConfToken = null)
        {
            string path = Convert.ToString(dm.GetValue($"SELECT Path FROM Mails_Objects_Config WHERE ObjectName = '{EscapeSql(Objectname)}';", null));

            if (aConfToken == null)
                aConfToken = GlobalVars.ConfToken;

            //SE USA LA VIEJA FORMA PORQUE COMBINE CREA RUTAS CON STARTS: '/' DENTRO DE LA RUTA DE RETRORNO
            if (!path.EndsWith("/") && !path.EndsWith("\\"))
            {
                // The trailing separator follows the style already in the path: a backslash if the
                // path contains one, otherwise a slash. For example, "docs\files" becomes
                // "docs\files\".
                if (path.Contains("\\"))
                    path += "\\";
                else
                    path += "/";
            }

            if (!path.StartsWith("~/") && !path.StartsWith("~\\"))
            {
                // Adds the "~" prefix in the same separator style, so "mails/x/" becomes
                // "~/mails/x/".
                if (path.Contains("\\"))
                    path = @"~\" + path;
                else
                    path = "~/" + path;
            }

            if (path.Contains("\\"))
                path = path + MessageId + @"\";
            else
                path = path + MessageId + "/";

            // The mapped path is the directory that the existence checks and writes below use.
            path = aConfToken.MapMailPath(path);

            // One collection is reused; every key is set again for each file, so no value carries
            // over.
            BaseCollection coll = new BaseCollection();

            //guarda los adjuntos y las imagenes
            Regex rgx = new Regex("[^\\w- \\.]+");
            // rgx removes every character other than word characters, hyphen, space and dot.
            foreach (MailAttach atch in mail.Images)
            {
                int i = 0;
                string file = atch.AttachmentId;

                // The extension comes from the content type: "image/png" gives "/png", then
                // ".png".
                string ext = rgx.Replace(atch.ContentType.Substring(atch.ContentType.LastIndexOf("/")).Replace(@"/", "."), "");
                // The file name comes from the Content-ID with disallowed characters removed, so
                // "img001@part" becomes "img001part".
                string name = rgx.Replace(file, "");
                string name2 = name;
                // The bytes are decoded from the attachment's base64 text.
                byte[] data = Convert.FromBase64String(atch.B64);

                //si el attach ya existe en el directorio de runtime, 
                //ajusta el nombre con un correlativo
                while (File.Exists(path + name + ext))
                {
                    // If "logo.png" exists, the name becomes "logo_1.png", then "logo_2.png".
                    // name2 keeps the base, so the suffixes do not pile up.
                    i++;
                    name = name2 + "_" + i;
                }

                string FilePath = path + name + ext;
                coll["MessageId"] = MessageId;
                // Embedded images keep their Content-ID as AttachmentId, while ordinary
                // attachments get a new GUID below.
                coll["AttachmentId"] = atch.AttachmentId;
                coll["FileName"] = name + ext;
                coll["ContentType"] = atch.ContentType;
                coll["FilePath"] = FilePath;
                coll["Size"] = atch.Size;
                coll["IsEmbebed"] = true;

                // The database row comes first. The file is written only after the row is saved,
                // and the folder is created only when the first file needs it.
                if (dm.ExecuteStored("pNet_SaveEmailAttachments", coll))
                {
                    //si no existe el directorio lo crea 
                    //y guarda el attach en el mismo
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    File.WriteAllBytes(FilePath, data);
                }
            }

            foreach (MailAttach atch in mail.Attachments)
            {
                int i = 0;
                string file = atch.SafeFileName;

                // The extension is taken from the last dot and lowercased, so "Report.Final.PDF"
                // gives the name "Report.Final" and the extension ".pdf". A name with no dot has
                // no extension.
                int dot = file.LastIndexOf(".");
                string ext = dot >= 0 ? file.Substring(dot).ToLower() : "";
                string name = rgx.Replace(dot >= 0 ? file.Substring(0, dot) : file, "");
                string name2 = name;
                byte[] data = Convert.FromBase64String(atch.B64);

                //si el attach ya existe en el directorio de runtime, 
                //ajusta el nombre con un correlativo
                while (File.Exists(path + name + ext))
                {
                    i++;
                    name = name2 + "_" + i;
                }

                string FilePath = path + name + ext;
                coll["MessageId"] = MessageId;
                coll["AttachmentId"] = Guid.NewGuid().ToString();
                coll["FileName"] = name + ext;
                coll["ContentType"] = atch.ContentType;
                coll["FilePath"] = FilePath;
                coll["Size"] = atch.Size;
                coll["IsEmbebed"] = false;

                if (dm.ExecuteStored("pNet_SaveEmailAttachments", coll))
                {
                    //si no existe el directorio lo crea 
                    //y guarda el attach en el mismo
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    File.WriteAllBytes(FilePath, data);
                }
            }

            // A failure of a stored procedure does not stop the loop; files whose row failed are
            // not written, and the last recorded exception is rethrown after all items.
            if (dm.LastException != null) throw dm.LastException;
        }
    }
}
