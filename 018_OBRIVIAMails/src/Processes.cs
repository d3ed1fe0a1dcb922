/*
 * Exposes the mail actions that the process layer calls: linking, sending, replying, forwarding
 * and deleting mails, downloading attachments, listing and saving IMAP folders, and keeping the
 * user's mail account and its OAuth 2.0 tokens. Most mail actions share one shape. Each reads the
 * account from Ret.ConfToken, opens a transaction on a DataManager, and runs the Reception or
 * Sending call inside an impersonation lambda that commits; the catch rolls back and finally
 * closes the connection. Results and errors go back through Ret (Success, LastException,
 * WarningMessage, JSCode) as well as the return value. Non-basic accounts log in with a token from
 * getMailToken, which first tries refreshMailToken; when no token is stored, getAuthMail builds a
 * popup to the provider's authorization page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using OBRIVIA;
using OBRIVIA.Data;
using OBRIVIA.Utilities.General;
using OBRIVIA.Security;
using OBRIVIA.Processing;
using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Web;
using Limilabs.Client.IMAP;
using MailKit;

namespace OBRIVIA.Mails {
    /// <summary>
    /// Holds static methods only and keeps no state between calls; each database step uses a
    /// DataManager created inside the calling method.
    /// </summary>
    public class Processes {
		/// <summary>
		/// Links the mails in MessageIds, separated by '|', to the Objectname record whose key
		/// equals ObjectId, and returns Ret.Success. The target record is checked before any
		/// transaction starts, so a missing record fails with nothing written. All
		/// Reception.LinkEmail calls share dm's transaction.
		/// </summary>
		public static bool LinkEmails(EntityObject Entity, ProcessManager.ProcessHelper Ret, string MessageIds, string Objectname, string ObjectId, string FolderId)
		{			
			DataManager dm = new DataManager("ConfConnectionString");
			Impersonate m = new Impersonate();
			try
			{
				// The account comes from the signed-in user's security settings. When none is set,
				// the throw lands in the outer catch, so the caller gets false and the message in
				// Ret.LastException.
				EmailAccount EmailAccount = Ret.ConfToken.UserSecurity.EmailAccountSettings;
				if (EmailAccount == null)
				{
					throw new ArgumentException("Email account not configured.");
				}

				// A blank list, or one equal to the literal token, counts as no selection. The
				// call reports success with a warning and links nothing, instead of failing.
				if (Util.IsBlank(MessageIds) || MessageIds == "{{MessageIds}}")//No llega el objeto
				{
					Ret.WarningMessage = "Please select an email first.";
					Ret.Success = true;
					return true;
				}

				try
				{
					// Mail.GetConfigObj supplies the key column for the object type. Any failure
					// here, including an unknown object name, is reported by the inner catch the
					// same way as a missing record.
					MailObjectSettings mailObjectSettings = Mail.GetConfigObj(Objectname);
					// The filter reads KeyProperty='ObjectId' with single quotes doubled. For
					// KeyProperty Code and ObjectId O'Brien it becomes Code='O''Brien'; a null
					// ObjectId formats as Code=''.
					EntityObject Eobj = new EntityObject(Objectname, string.Format(mailObjectSettings.KeyProperty + "='{0}'", ObjectId?.Replace("'", "''")), Ret.ConfToken);
					// IsNew means no row matched the filter; a load error is also treated as a
					// missing record.
					if (Eobj.IsNew || Eobj.LastException != null)
					{
						Ret.LastException = new ArgumentException("Linked object does not exist");
						Ret.Success = false;
						return false;
					}
				}
				catch (Exception)
				{
					Ret.LastException = new ArgumentException("Linked object does not exist");
					Ret.Success = false;
					return false;
				}

				// The transaction opens before impersonation starts, so every LinkEmail call below
				// joins it through dm.
				dm.BeginTrans();
				Ret.Success = (bool)m.startImpersonation(() => {
					// Split keeps empty pieces, so 'a||b' makes three calls, the middle one with
					// an empty id.
					foreach (string MessageId in MessageIds.Split('|'))
					{
						Reception.LinkEmail(EmailAccount, MessageId, Objectname, ObjectId, FolderId, Ret.ConfToken.UserSecurity.UserId, dm, Ret.ConfToken);
					}

					// The commit runs only after every id is linked. If a call throws and the
					// exception reaches the outer catch, the commit is skipped and the open
					// transaction is rolled back there.
					if (dm.InTrans)
						dm.CommitTrans();
					return true;
				});	
				// Ret.Success holds the lambda's result, cast from the object that
				// startImpersonation returns.
				return Ret.Success;
			}
			catch (Exception Ex)
			{
				if (dm.InTrans)
					dm.RollbackTrans();
				Ret.LastException = Ex;
				Ret.Success = false;
				return false;
			}
			finally
			{
				dm.Close();
			}
		}


		/// <summary>
		/// Reads the selectable folders of the user's IMAP mailbox and returns them as one
		/// FormAction for the Folder field, with changeSQL set and the rows as FolderId/Descrip
		/// pairs in newSqlItems. On any error it returns null, with Ret.Success false and the
		/// exception in Ret.LastException.
		/// </summary>
		public static List<FormAction> SetFolders(FormSender aSender, ref ProcessManager.ProcessHelper Ret)
		{
			try
			{
                EmailAccount EmailAccount = Ret.ConfToken.UserSecurity.EmailAccountSettings;
                List<BaseCollection> ret = new List<BaseCollection>();
				if (EmailAccount == null)
				{
					throw new ArgumentException("Email account not configured.");
				}
				FormAction formAction = new FormAction();
                formAction.PropertyName = "Folder";
				formAction.changeSQL = true;
				using (Imap imap = new Imap())
				{
					imap.Connect(EmailAccount.PopImapHost, EmailAccount.PopImapPort, EmailAccount.UseSSL);
					// AuthTypeId 'basic' logs in with the user name and stored password. Any other
					// value uses OAuth 2.0 with the access token from getMailToken, which first
					// tries to refresh an expired token.
					if (EmailAccount.AuthTypeId == "basic")
					{
						imap.UseBestLogin(EmailAccount.UserName, EmailAccount.MailPassword);
					}
					else
					{
						string token = Processes.getMailToken(EmailAccount.MailAccountId);
						imap.LoginOAUTH2(EmailAccount.UserName, token);
					}

					foreach (FolderInfo folder in imap.GetFolders())
					{
						// Skips folders that cannot be selected, and the virtual all-mail folders
						// that list every message of the mailbox.
						if (folder.CanSelect == true && folder.Flags.Contains(FolderFlag.XAllMail) == false && folder.Flags.Contains(FolderFlag.All) == false)
						{
                            BaseCollection row = new BaseCollection();
                            row.Add("FolderId", folder.Name);
                            // The display text drops square brackets, so '[Root]/Sent' becomes
                            // 'Root/Sent'. FolderId keeps the full name unchanged.
                            row.Add("Descrip", folder.Name.Replace("[", "").Replace("]", ""));
                            ret.Add(row);
						}
					}

					imap.Close();
				}

				formAction.newSqlItems = ret;
				Ret.Success = true; 
                return new List<FormAction>() { formAction };
			}
            catch (Exception Ex)
			{
				Ret.Success = false;
				Ret.LastException = Ex;
				return null;
			}
        }

        /// <summary>
        /// Saves the IMAP folder named Folder into the folder table through SyncFolder, together
        /// with any parents not yet stored for the account. The server's folder list is read once
        /// and passed in, so the recursion looks up parents in the same list.
        /// </summary>
        public static bool NewFolder(EntityObject Entity, ref ProcessManager.ProcessHelper Ret, string Folder)
        {
            DataManager dm = new DataManager("ConfConnectionString");
            try
            {
                EmailAccount EmailAccount = Ret.ConfToken.UserSecurity.EmailAccountSettings;
                if (EmailAccount == null)
                {
                    throw new ArgumentException("Email account not configured.");
                }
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

                    // Folder must equal a full server folder name. An unknown name saves nothing
                    // and the method still reports success.
                    SyncFolder(EmailAccount, imap.GetFolders(), Folder, dm);

                    imap.Close();
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception Ex)
            {
                if (dm.InTrans)
                    dm.RollbackTrans();
                Ret.LastException = Ex;
                Ret.Success = false;
                return false;
            }
            finally
            {
                dm.Close();
            }
        }

        /// <summary>
        /// Stores the folder whose name equals Folder, saving missing ancestors first so that each
        /// parent row exists before its child. Example: for C with parent B and grandparent A,
        /// where only A is stored, B counts as missing. It recurses to save B, whose parent A is
        /// found, and then saves C. It returns true whenever it does not throw, including when no
        /// folder matches.
        /// </summary>
        private static bool SyncFolder(EmailAccount EmailAccount, IReadOnlyCollection<FolderInfo> Folders, string Folder, DataManager dm)
        {
            foreach (FolderInfo folder in Folders)
            {
                if (folder.Name == Folder)
                {
                    BaseCollection parms = new BaseCollection();
                    parms["MailAccountId"] = EmailAccount.MailAccountId;
                    parms["FolderId"] = folder.Name;
                    // Descrip uses the folder's short name without brackets, unlike SetFolders,
                    // which shows the full name.
                    parms["Descrip"] = folder.ShortName.Replace("[", "").Replace("]", "");
                    parms["IsInbox"] = folder.IsInbox;
                    // IsSent comes from the special-use Sent flag. IsOutbox is always written as
                    // false here.
                    parms["IsSent"] = folder.Flags.Contains(FolderFlag.Sent) ? true : false;
                    parms["IsOutbox"] = false;
                    parms["CanSelect"] = folder.CanSelect;
                    // Parent is null for top-level folders; such folders take the last branch
                    // below.
                    parms["Parent"] = folder.Parent == null ? null : folder.Parent.Name;

                    if (folder.Parent != null)
                    {
                        // The parent check matches on FolderId within this account.
                        if (Convert.ToInt32(dm.GetValue("Select Count(*) as Cuenta From Mails_Folders_Accounts Where FolderId = '" + folder.Parent.Name.Replace("'", "''") + "' and MailAccountId = {~@MailAccountId|16|128|" + EmailAccount.MailAccountId + "~}")) == 0)
                        {
                            // The recursive call returns true unless it throws, so the child is
                            // saved right after its missing parent.
                            if (SyncFolder(EmailAccount, Folders, folder.Parent.Name, dm))
                            {
                                if (!dm.ExecuteStored("pNet_SaveMails_Folders", parms))
                                {
                                    // The DataManager's message is rethrown, so the caller's catch
                                    // sees the stored procedure failure.
                                    throw new Exception(dm.LastException.Message);
                                }
                            }
                        }
                        else
                        {
                            if (!dm.ExecuteStored("pNet_SaveMails_Folders", parms))
                            {
                                throw new Exception(dm.LastException.Message);
                            }

                        }
                    }
                    else
                    {
                        if (!dm.ExecuteStored("pNet_SaveMails_Folders", parms))
                        {
                            throw new Exception(dm.LastException.Message);
                        }

                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Sends a new mail tied to ObjectName/ObjectId through Sending.SendEmail inside one
        /// transaction; CC, Body and Attachments pass through as plain objects. Ret goes to Sending
        /// by ref, but Ret.Success is overwritten afterwards with the lambda's result.
        /// </summary>
        public static bool SendEmail(EntityCollection Entity, ProcessManager.ProcessHelper Ret, string ObjectName, string ObjectId, string To, string Subject, string Mode, object CC = null, object Body = null, object Attachments = null)
        {
            DataManager dm = new DataManager("ConfConnectionString");
            Impersonate m = new Impersonate();
            try
            {
                EmailAccount EmailAccount = Ret.ConfToken.UserSecurity.EmailAccountSettings;
                if (EmailAccount == null)
                {
                    throw new ArgumentException("Email account not configured.");
                }
                // The transaction opens before impersonation, so the Sending call and the commit
                // use the same dm.
                dm.BeginTrans();
                Ret.Success = (bool)m.startImpersonation(() => {
                    Sending.SendEmail(ObjectName, ObjectId, EmailAccount, To, Subject, Mode, ref Ret, CC, Body, Attachments, dm);
                    if (dm.InTrans)
                    dm.CommitTrans();
					return true;
				});
                return Ret.Success;
            }
            catch (Exception Ex)
            {
                if (dm.InTrans)
                    dm.RollbackTrans();
                Ret.LastException = Ex;
                Ret.Success = false;
                return false;
            }
            finally
            {
                dm.Close();
            }
        }

        /// <summary>
        /// Follows the SendEmail pattern, with MessageId naming the mail being answered, passed to
        /// Sending.ReplyEmail.
        /// </summary>
        public static bool ReplyEmail(EntityObject Entity, ProcessManager.ProcessHelper Ret, string ObjectName, string ObjectId, string MessageId, string To, string Subject, string Mode, object CC = null, object Body = null, object Attachments = null)
        {
            DataManager dm = new DataManager("ConfConnectionString");
            Impersonate m = new Impersonate();
            try
            {
                EmailAccount EmailAccount = Ret.ConfToken.UserSecurity.EmailAccountSettings;
                if (EmailAccount == null)
                {
                    throw new ArgumentException("Email account not configured.");
                }
                dm.BeginTrans();
				Ret.Success = (bool)m.startImpersonation(() => {
					Sending.ReplyEmail(ObjectName, ObjectId, EmailAccount, MessageId, To, Subject, Mode, ref Ret, CC, Body, Attachments, dm);
					if (dm.InTrans)
						dm.CommitTrans();
					return true;
				});
                return Ret.Success;
            }
            catch (Exception Ex)
            {
                if (dm.InTrans)
                    dm.RollbackTrans();
                Ret.LastException = Ex;
                Ret.Success = false;
                return false;
            }
            finally
            {
                dm.Close();
            }
        }

        /// <summary>
        /// Works like ReplyEmail, but ToAll carries the recipient list for Sending.ReplyAllEmail.
        /// </summary>
        public static bool ReplyAllEmail(EntityObject Entity, ProcessManager.ProcessHelper Ret, string ObjectName, string ObjectId, string MessageId, string ToAll, string Subject, string Mode, object CC = null, object Body = null, object Attachments = null)
        {
            DataManager dm = new DataManager("ConfConnectionString");
            Impersonate m = new Impersonate();
            try
            {
                EmailAccount EmailAccount = Ret.ConfToken.UserSecurity.EmailAccountSettings;
                if (EmailAccount == null)
                {
                    throw new ArgumentException("Email account not configured.");
                }
                dm.BeginTrans();
				Ret.Success = (bool)m.startImpersonation(() => {
					Sending.ReplyAllEmail(ObjectName, ObjectId, EmailAccount, MessageId, ToAll, Subject, Mode, ref Ret, CC, Body, Attachments, dm);
					if (dm.InTrans)
						dm.CommitTrans();
					return true;
				});
                return Ret.Success;
            }
            catch (Exception Ex)
            {
                if (dm.InTrans)
                    dm.RollbackTrans();
                Ret.LastException = Ex;
                Ret.Success = false;
                return false;
            }
            finally
            {
                dm.Close();
            }
        }

        /// <summary>
        /// Deletes the mails in MessageIds for the linked object through Sending.DeleteEmail,
        /// passing Mode unchanged. Ret is not given to Sending, so only success or the caught
        /// exception reach the caller.
        /// </summary>
        public static bool DeleteEmail(EntityObject Entity, ref ProcessManager.ProcessHelper Ret, string ObjectName, string ObjectId, string MessageIds, string Mode)
        {
            DataManager dm = new DataManager("ConfConnectionString");
            Impersonate m = new Impersonate();
            try
            {
                EmailAccount EmailAccount = Ret.ConfToken.UserSecurity.EmailAccountSettings;
                if (EmailAccount == null)
                {
                    throw new ArgumentException("Email account not configured.");
                }
                dm.BeginTrans();
                Ret.Success = (bool)m.startImpersonation(() => {
                    Sending.DeleteEmail(ObjectName, ObjectId, EmailAccount, MessageIds, Mode, dm);
                    if (dm.InTrans)
					dm.CommitTrans();
					return true;
				});
                return Ret.Success;
            }
            catch (Exception Ex)
            {
                if (dm.InTrans)
                    dm.RollbackTrans();
                Ret.LastException = Ex;
                Ret.Success = false;
                return false;
            }
            finally
            {
                dm.Close();
            }
        }

        /// <summary>
        /// Fetches the attachment SafeFileName of MessageId and answers with JSCode that opens its
        /// link in a new window.
        /// </summary>
        public static bool DownloadAttachment(EntityObject Entity, ProcessManager.ProcessHelper Ret, string MessageId, string SafeFileName, string Mode)
        {
            DataManager dm = new DataManager("ConfConnectionString");
            Impersonate m = new Impersonate();
            try
            {
                EmailAccount EmailAccount = Ret.ConfToken.UserSecurity.EmailAccountSettings;
                if (EmailAccount == null)
                {
                    throw new ArgumentException("Email account not configured.");
                }
                dm.BeginTrans();
                Ret.Success = (bool)m.startImpersonation(() => {
                    string link;
                    // Mode 'bd' reads through Sending.DownloadAttachmentBD using only dm. Any
                    // other value goes through Sending.DownloadAttachmentImap with the account.
                    if (Mode == "bd")
                    {
                        link = Sending.DownloadAttachmentBD(MessageId, SafeFileName, dm);
                    }
                    else
                    {
                        link = Sending.DownloadAttachmentImap(EmailAccount, MessageId, SafeFileName, dm);
                    }

                    if (dm.InTrans)
                        dm.CommitTrans();

                    // ResolveUrl turns the returned link into a browser URL. JSCode is set only
                    // after the commit, so a failed download returns no script.
                    Ret.JSCode = string.Format("window.open('{0}')", Ret.ConfToken.ResolveUrl(link));
					return true;
				});
                return Ret.Success;
            }
            catch (Exception Ex)
            {
                if (dm.InTrans)
                    dm.RollbackTrans();
                Ret.LastException = Ex;
                Ret.Success = false;
                return false;
            }
            finally
            {
                dm.Close();
            }
        }

        /// <summary>
        /// Follows the SendEmail pattern. The extra Attachs flag goes to Sending.ForwardEmail
        /// alongside the new Attachments.
        /// </summary>
        public static bool ForwardEmail(EntityObject Entity, ProcessManager.ProcessHelper Ret, string ObjectName, string ObjectId, string MessageId, string To, string Subject, string Mode, bool Attachs, object CC = null, object Body = null, object Attachments = null)
        {
            DataManager dm = new DataManager("ConfConnectionString");
            Impersonate m = new Impersonate();
            try
            {
                EmailAccount EmailAccount = Ret.ConfToken.UserSecurity.EmailAccountSettings;
                if (EmailAccount == null)
                {
                    throw new ArgumentException("Email account not configured.");
                }
                dm.BeginTrans();
                Ret.Success = (bool)m.startImpersonation(() => {
                    Sending.ForwardEmail(ObjectName, ObjectId, EmailAccount, MessageId, To, Subject, Mode, ref Ret, Attachs, CC, Body, Attachments, dm);
                    if (dm.InTrans)
                    dm.CommitTrans();
					return true;
				});
                return Ret.Success;
            }
            catch (Exception Ex)
            {
                if (dm.InTrans)
                    dm.RollbackTrans();
                Ret.LastException = Ex;
                Ret.Success = false;
                return false;
            }
            finally
            {
                dm.Close();
            }
        }

        /// <summary>
        /// Creates or updates the signed-in user's sysMailAccount row from the given settings, then
        /// checks it. Basic accounts are checked by reading unread mails; others start or refresh
        /// OAuth through getAuthMail. The return value and Ret.Success both carry the check's
        /// outcome.
        /// </summary>
        public static bool SetUserMailAccount(EntityObject Entity, ProcessManager.ProcessHelper Ret, string Account, string MailPassword, string PopImapHost, int PopImapPort, string SMTPHost, int SMTPPort, string UserName, bool UseSSL, bool UseTLS, bool UseSTARTTLS, string VisibleName, string MailAuthId,object MailAccountEndpoint=null)
        {
            try
            {
                AuthMail authMail = new AuthMail();
                // The user row is found by the Id in the token. Its MailAccountId decides between
                // a new account row and an update of the existing one.
                EntityObject E = new EntityObject("sysUser", string.Format("Id='{0}'", Ret.ConfToken.UserSecurity.UserId), Ret.ConfToken);
                EntityObject ea;

                if (Util.IsBlank(E["MailAccountId"]))
                {
                    ea = new EntityObject("sysMailAccount", Entity.ConfToken);
                }
                else
                {
                    ea = new EntityObject("sysMailAccount", "MailAccountId='" + E["MailAccountId"]?.ToString() + "'", Entity.ConfToken);
                }

                ea["Account"] = Account;
                ea["MailPassword"] = MailPassword;
                ea["PopImapHost"] = PopImapHost;
                ea["PopImapPort"] = PopImapPort;
                ea["SMTPHost"] = SMTPHost;
                ea["SMTPPort"] = SMTPPort;
                ea["UserName"] = UserName;
                ea["UseSSL"] = UseSSL;
                ea["UseTLS"] = UseTLS;
                ea["UseSTARTTLS"] = UseSTARTTLS;
                ea["VisibleName"] = VisibleName;
                // MailAccountEndpoint is stored as given, which is null when the caller omits it.
                ea["MailAccountEndpointId"] = MailAccountEndpoint;
                ea["AuthTypeId"] = MailAuthId;

                // A new account is linked to the user only after Insert succeeds and has produced
                // a MailAccountId. If Insert returns false, the user row is left unchanged and no
                // error is raised here.
                if (ea.IsNew)
                {
                    if (ea.Insert(true))
                    {
                        E["MailAccountId"] = ea["MailAccountId"];
                        E.UpdateProcess(ObjectSettings.eUpdateType.Standard, "");
                    }
                }
                else
                {
                    ea.Update(true);
                }

                // Both caches are cleared, so later reads of the account settings come from the
                // updated rows rather than from cached values.
                Caching.MyCache.Clear();
                Caching.MySession.Clear();

                // When the test fails, Ret.Success is not set here and keeps whatever
                // TestGetUnreadMails left in Ret.
                if (ea["AuthTypeId"].ToString() == "basic")
                {
                    if (Reception.TestGetUnreadMails(null, ea["MailAccountId"].ToString(), ref Ret))
                    {
                        Ret.Success = true;
                        // The script re-runs init() on every element matched by elvavel-maillist.
                        Ret.JSCode = "$('elvavel-maillist').each((el,itm)=>{itm.init();})";
                    }
                }
                else
                {
                    // For non-basic auth, AuthJSCode either opens the authorization popup or is
                    // null when a stored token was refreshed instead.
                    authMail = getAuthMail(ea["MailAccountId"].ToString(), Ret.ConfToken.UserSecurity.UserId);
                    Ret.JSCode = authMail.AuthJSCode;
                    Ret.Success = authMail.AuthSuccess;
                }

                return Ret.Success;
            }
            catch (Exception ex)
            {
                Ret.LastException = ex;
                Ret.Success = false;
                return false;
            }
        }

        /// <summary>
        /// Inserts Entity after checking CanInsert, and clears both caches on success.
        /// </summary>
        public static bool InsertMailAccount(EntityObject Entity, ProcessManager.ProcessHelper Ret)
		{
			try
			{
				// Without insert rights it returns false with a localized error, but leaves
				// Ret.Success as it was.
				if (!Entity.CanInsert)
				{
					Ret.LastException = new Exceptions.LocalizedException("You do Not have enough credentials to insert this Object.");
					return false;
				}
				if (Entity.InsertProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard))
				{
					Caching.MyCache.Clear();
					Caching.MySession.Clear();
					Ret.Success = true;
					return true;
				}
				Ret.Success = false;
				// A failed InsertProcess reports its own LastException instead of throwing.
				Ret.LastException = Entity.LastException;
				return false;
			}
			catch (Exception ex)
			{
				Ret.Success = false;
				Ret.LastException = ex;
				return false;
			}
		}

		/// <summary>
		/// Updates Entity after checking CanUpdate, and clears both caches on success.
		/// </summary>
		public static bool UpdateMailAccount(EntityObject Entity, ProcessManager.ProcessHelper Ret)
		{
			try
			{
				// Without update rights it returns false with a localized error, but leaves
				// Ret.Success untouched.
				if (!Entity.CanUpdate)
				{
					Ret.LastException = new Exceptions.LocalizedException("You do Not have enough credentials to update this Object.");
					return false;
				}
				if (Entity.UpdateProcess(ObjectSettings.eUpdateType.Standard, ""))
				{
					Caching.MyCache.Clear();
					Caching.MySession.Clear();
					Ret.Success = true;
					return true;
				}
				Ret.Success = false;
				Ret.LastException = Entity.LastException;
				return false;
			}
			catch (Exception ex)
			{
				Ret.Success = false;
				Ret.LastException = ex;
				return false;
			}
		}

		/// <summary>
		/// Deletes Entity after checking CanDelete, and clears both caches on success.
		/// </summary>
		public static bool DeleteMailAccount(EntityObject Entity, ProcessManager.ProcessHelper Ret)
		{
			try
			{
				// Without delete rights it returns false with a localized error, but leaves
				// Ret.Success untouched.
				if (!Entity.CanDelete)
				{
					Ret.LastException = new Exceptions.LocalizedException("You do Not have enough credentials to delete this Object.");
					return false;
				}
				if (Entity.DeleteProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard, ""))
				{
					Caching.MyCache.Clear();
					Caching.MySession.Clear();
					Ret.Success = true;
					return true;
				}
				Ret.Success = false;
				Ret.LastException = Entity.LastException;
				return false;
			}
			catch (Exception ex)
			{
				Ret.Success = false;
				Ret.LastException = ex;
				return false;
			}
		}
        /// <summary>
        /// Result of an authorization check: a success flag plus an optional script for the client
        /// to run.
        /// </summary>
        [Serializable]
        public class AuthMail
        {
            /// <summary>
            /// True when a popup script was prepared or a token refresh succeeded. It does not by
            /// itself mean a valid token is stored.
            /// </summary>
            public bool AuthSuccess;
            /// <summary>
            /// A window.open script for the authorization page, or null when no popup is needed.
            /// </summary>
            public string AuthJSCode;
        }

        /// <summary>
        /// Chooses between sending the user to the provider's sign-in page and refreshing a token
        /// already stored. The choice depends on whether any access token exists for the account
        /// and its token type.
        /// </summary>
        public static AuthMail getAuthMail(string MailAccountId,string UserId)
        {
            DataManager dm = new DataManager("ConfConnectionString");
			AuthMail ret = new AuthMail();
			MailHelper MailHelper = Processes.getMailUserInfo(MailAccountId);
            // Takes the newest stored token by ExpiryDate, expired or not; only the absence of any
            // token triggers the sign-in popup.
            if (Util.IsBlank(dm.GetValue("Select top 1 AccessToken from AspNetUsers_Tokens where AppName='" + MailAccountId.ToString().Replace("'", "''") + "' and TokenType='" + MailHelper.TokenType + "' order by ExpiryDate desc")))
            {
				// Placeholders in the stored endpoint template are filled by account type. For any
				// other AccountTypeId, the template is used as stored.
				switch (MailHelper.AccountTypeId)
				{
                    case "office":
                        // The redirect points to this site's MailToken.aspx page. The state value,
                        // which OAuth returns with the callback, carries MailAccountId so the
                        // answer can be matched to its account.
                        MailHelper.AuthorizationEndpoint = MailHelper.AuthorizationEndpoint
                        .Replace("{tenant}", MailHelper.TenantId)
                        .Replace("{clientId}", MailHelper.ClientId)
                        .Replace("{redirectUrl}", GlobalVars.GetPath() + "/Webhooks/MailToken.aspx")
                        .Replace("{state}", MailAccountId);
						break;
					// The 'google' template also takes the configured scopes and a fresh GUID on
					// every call.
					case "google":
                        MailHelper.AuthorizationEndpoint = MailHelper.AuthorizationEndpoint
                        .Replace("{clientId}", MailHelper.ClientId)
                        .Replace("{redirectUrl}", GlobalVars.GetPath() + "/Webhooks/MailToken.aspx")
                        .Replace("{scope}", MailHelper.Scopes)
						.Replace("{newGUID}", Guid.NewGuid().ToString())
                        .Replace("{state}", MailAccountId);
						break;
				}

                // Opens the authorization page in a popup of 500 by 500 pixels.
                ret.AuthJSCode = "window.open('" + MailHelper.AuthorizationEndpoint.ToString() + "', '', 'width=500,height=500')";
                
				ret.AuthSuccess = true;
            }
            else
            {
                // With a token on file, a refresh is tried instead and AuthJSCode stays null.
                ret.AuthSuccess = Processes.refreshMailToken(MailAccountId, UserId);
            }

            return ret;
        }
        /// <summary>
        /// Shortcut that refreshes on behalf of the user in Ret's token.
        /// </summary>
        public static bool refreshMailToken(string MailAccountId, ProcessManager.ProcessHelper Ret)
        {
            return refreshMailToken(MailAccountId, Ret.ConfToken.UserSecurity.UserId);
		}

        /// <summary>
        /// Exchanges the newest expired refresh token of the account for a new access token, using
        /// the OAuth 2.0 refresh_token grant, and stores the result. With a basic account or no
        /// expired token row, it returns true without sending a request. It returns the stored
        /// procedure's result after saving. It returns false on a non-OK reply or on a reply
        /// without access_token.
        /// </summary>
        public static bool refreshMailToken(string MailAccountId, string UserId)
        {
            DataManager dm = new DataManager("ConfConnectionString");
			try
			{
				EmailAccount EmailAccount = new EmailAccount(MailAccountId);
				if(EmailAccount.AuthTypeId == "basic")
				{
					return true;
				}

				MailHelper MailHelper = Processes.getMailUserInfo(MailAccountId);
                // ExpiryDate < GETDATE() limits the search to tokens that have already expired.
                object RefreshToken = dm.GetValue("Select top 1 RefreshToken from AspNetUsers_Tokens where AppName='" + MailAccountId?.Replace("'", "''") + "' and TokenType='" + MailHelper.TokenType + "' and ExpiryDate < GETDATE() order by ExpiryDate desc");

                if (Util.IsBlank(RefreshToken) == true)
                {
                    return true;
                }

                if (MailHelper.AccountTypeId == "office")
                {
                    // 'office' token endpoints carry a {tenant} placeholder, filled from the
                    // configuration.
                    MailHelper.TokenEndpoint = MailHelper.TokenEndpoint.Replace("{tenant}", MailHelper.TenantId);
                }
                // Takes the named client "GenericClient" from the IHttpClientFactory registered in
                // the service container.
                System.Net.Http.HttpClient client = ((System.Net.Http.IHttpClientFactory)ServiceProvider.GetService(typeof(System.Net.Http.IHttpClientFactory))).CreateClient("GenericClient");
                Dictionary<string, object> dict = new Dictionary<string, object>()
                                {
                                    { "client_id", MailHelper.ClientId },
                                    { "grant_type", "refresh_token" },
                                    { "refresh_token", RefreshToken},
                                    { "client_secret", MailHelper.ClientSecret },
                                };
                // The scope parameter is sent only for 'office' accounts.
                if (MailHelper.AccountTypeId == "office")
                {
                    dict.Add("scope", MailHelper.Scopes);
                }
                string JSON = System.Text.Json.JsonSerializer.Serialize(dict);
                System.Net.Http.HttpRequestMessage requestMessage = new System.Net.Http.HttpRequestMessage();
                requestMessage.Method = System.Net.Http.HttpMethod.Post;
                requestMessage.RequestUri = new Uri(MailHelper.TokenEndpoint);
                requestMessage.Content = new System.Net.Http.StringContent(JSON, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
                // The request is sent synchronously and blocks until the reply arrives.
                System.Net.Http.HttpResponseMessage responseMessage = client.Send(requestMessage);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    Dictionary<string, object> result = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(responseMessage.Content.ReadAsStringAsync().Result);
                    if (result.ContainsKey("access_token"))
                    {
                        BaseCollection parms = new BaseCollection();
                        parms.Add("Id", UserId);
                        parms.Add("TokenType", MailHelper.TokenType);
                        parms.Add("AccessToken", result["access_token"].ToString());
                        // Only the 'office' branch saves a new refresh token from the reply. The
                        // reply must also contain scope and expires_in; a missing key throws and
                        // goes to the catch.
                        if (MailHelper.AccountTypeId == "office")
                        {
                            parms.Add("RefreshToken", result["refresh_token"].ToString());
                        }

                        parms.Add("Scope", result["scope"].ToString());
                        // The expiry is now plus expires_in seconds, parsed with the invariant
                        // culture: expires_in 3599 at 10:00:00 gives 10:59:59.
                        parms.Add("ExpiryDate", DateTime.Now.AddSeconds(Convert.ToDouble(result["expires_in"].ToString(), System.Globalization.CultureInfo.InvariantCulture)));
                        parms.Add("AppName", MailAccountId);
                        return dm.ExecuteStored("pNet_InsertAspNetUserToken", parms);
                    }
                }
                else
                {
                    return false;
                }
            }
			catch (Exception ex)
			{
				// The error goes to ThrowLocalizedException, and false is returned only if that
				// call returns.
				Exceptions.LocalizedException.ThrowLocalizedException(ex);
			}
            return false;
        }

        /// <summary>
        /// Returns the newest stored access token for the account after trying to refresh it, or
        /// null when none is stored.
        /// </summary>
        public static string getMailToken(string MailAccountId)
        {
			try
			{
				DataManager dm = new DataManager("ConfConnectionString");
                string tokenType = "";
				DataTable dt = new DataTable();
				BaseCollection parms = new BaseCollection();
                parms.Add("MailAccountId", MailAccountId);
                if (dm.ExecuteStoredResult("pNet_getMailAccountEndpointConfig", parms, ref dt))
                {
                    // Each endpoint configuration row triggers a refresh for the user id in that
                    // row. The last row's TokenType is the one used for the lookup below.
                    foreach (DataRow row in dt.Rows)
					{
                        tokenType = row["TokenType"].ToString();
                        refreshMailToken(MailAccountId, row["Id"].ToString());
					}
				}

                // Picks the newest token by ExpiryDate, so a token saved by the refresh above is
                // the one returned.
                object MailToken = dm.GetValue("Select top 1 AccessToken from AspNetUsers_Tokens where AppName='" + MailAccountId?.Replace("'", "''") + "' and TokenType='" + tokenType + "' order by ExpiryDate desc");
                return MailToken?.ToString();
			}
			catch (Exception ex)
			{
				Exceptions.LocalizedException.ThrowLocalizedException(ex);
			}
            return null;
        }

        /// <summary>
        /// Loads the endpoint configuration of the current request's own mail account, taken from
        /// GlobalVars.ConfToken. If several rows come back the last one wins; on a failed call
        /// every field stays null.
        /// </summary>
        static public MailHelper getMailUserInfo()
		{
			DataManager dm = new DataManager("ConfConnectionString");
			MailHelper MailHelper = new MailHelper();
			DataTable dt = new DataTable();
			BaseCollection parms = new BaseCollection();
            parms.Add("MailAccountId", GlobalVars.ConfToken.UserSecurity.EmailAccountSettings.MailAccountId);
            if (dm.ExecuteStoredResult("pNet_getMailAccountEndpointConfig", parms, ref dt))
            {
                foreach (DataRow row in dt.Rows)
				{
                    MailHelper.TenantId = row["TenantId"].ToString();
                    MailHelper.ClientId = row["ClientId"].ToString();
                    MailHelper.ClientSecret = row["ClientSecret"].ToString();
                    MailHelper.AuthorizationEndpoint = row["AuthEndpoint"].ToString();
                    MailHelper.TokenEndpoint = row["TokenEndpoint"].ToString();
                    MailHelper.Scopes = row["Scopes"].ToString();
                    MailHelper.AccountTypeId = row["AccountTypeId"].ToString();
                    MailHelper.AccountType = row["AccountType"].ToString();
                    MailHelper.TokenType = row["TokenType"].ToString();
				}
				return MailHelper;
			}
			return MailHelper;
		}

        /// <summary>
        /// Same as the parameterless overload, but for the given MailAccountId.
        /// </summary>
        static public MailHelper getMailUserInfo(string MailAccountId)
        {
            DataManager dm = new DataManager("ConfConnectionString");
            MailHelper MailHelper = new MailHelper();
            DataTable dt = new DataTable();
            BaseCollection parms = new BaseCollection();
            parms.Add("MailAccountId", MailAccountId);
            if (dm.ExecuteStoredResult("pNet_getMailAccountEndpointConfig", parms, ref dt))
            {
                foreach (DataRow row in dt.Rows)
                {
                    MailHelper.TenantId = row["TenantId"].ToString();
                    MailHelper.ClientId = row["ClientId"].ToString();
                    MailHelper.ClientSecret = row["ClientSecret"].ToString();
                    MailHelper.AuthorizationEndpoint = row["AuthEndpoint"].ToString();
                    MailHelper.TokenEndpoint = row["TokenEndpoint"].ToString();
                    MailHelper.Scopes = row["Scopes"].ToString();
                    MailHelper.AccountTypeId = row["AccountTypeId"].ToString();
                    MailHelper.AccountType = row["AccountType"].ToString();
                    MailHelper.TokenType = row["TokenType"].ToString();
                }
                return MailHelper;
            }
            return MailHelper;
        }

        /// <summary>
        /// Endpoint and client settings of one account, as read from
        /// pNet_getMailAccountEndpointConfig.
        /// </summary>
        [Serializable]
        public class MailHelper
        {
            /// <summary>
            /// Authorization URL template whose placeholders getAuthMail replaces by account type.
            /// </summary>
            public string AuthorizationEndpoint;
            /// <summary>
            /// For 'office' accounts, refreshMailToken fills {tenant} before posting to this URL.
            /// </summary>
            public string TokenEndpoint;
            public string ClientId;
            public string TenantId;
            public string ClientSecret;
            public string Scopes;
            /// <summary>
            /// The values 'office' and 'google' select the branches in getAuthMail and
            /// refreshMailToken.
            /// </summary>
            public string AccountTypeId;
            public string AccountType;
            /// <summary>
            /// Together with the account id kept in AppName, selects the account's rows in
            /// AspNetUsers_Tokens.
            /// </summary>
            public string TokenType;
        }

        /// <summary>
        /// Returns AuthSuccess false when OAuth does not apply: no account, no endpoint id, or
        /// basic auth. Otherwise it tries getMailToken, which also refreshes. Without a token it
        /// returns getAuthMail's result with its popup script; with one, it returns true and no
        /// script.
        /// </summary>
        public static AuthMail checkMailToken(EmailAccount EmailAccount, string userid)
        {
            AuthMail authMail = new AuthMail();
            authMail.AuthSuccess = true;
			if (EmailAccount == null || Util.IsBlank(EmailAccount.MailAccountEndpointId) || EmailAccount.AuthTypeId == "basic")
            {
                authMail.AuthSuccess = false;
                return authMail;
            }

            if (Util.IsBlank(getMailToken(EmailAccount.MailAccountId)))
            {
                return getAuthMail(EmailAccount.MailAccountId, userid);
            }

            return authMail;
        }


	}
}
