/*
 * Turns configurable SQL sentences into outbox mail, SMS and notice rows, sends pending outbox
 * mails and SMS, and validates and saves cron trigger records. BuildMailAndNotices runs each
 * definition's select sentences on the connection the definition names, then passes the result
 * tables to InsertMails, InsertNotices and InsertSms. Those write sysOutboxMail,
 * SysNotice/SysNoticeUser and sysOutboxSms rows with Status set to 1. SendMails and SendSms later
 * load pending rows through stored procedures and send each one. They then report all successful
 * ids in one comma-joined call and each failure in its own call. Most public entry points report
 * through a ProcessManager.ProcessHelper by setting Success and LastException, while the insert
 * helpers signal failure by throwing wrapped InvalidOperationExceptions.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Threading;
using OBRIVIA.Security;
using OBRIVIA.Data;
using System.IO;
using System.Text;
using OBRIVIA.Processing;
using System.Xml.Serialization;
using OBRIVIA.Objects;
using System.Net.Mail;
using OBRIVIA.Mails;
using OBRIVIA.Utilities.General;
using System.Data.Common;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Configuration.Tokens;
using Microsoft.Data.SqlClient;
using OBRIVIA.Exceptions;
using Quartz;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace OBRIVIA
{
    /// <summary>
    /// Holds only static methods and one nested data class, so no state is shared between calls
    /// apart from what each method passes to the next.
    /// </summary>
    public class CronProcesses
    {
        #region CRON PROCESS
        /// <summary>
        /// Loads pending mails and their attachments in one stored procedure call, sends each mail,
        /// then writes back which ids succeeded and why others failed. A failure on one mail is
        /// isolated to that mail, so the method still returns true after a partly failed batch.
        /// Only a failure while loading or while writing statuses makes it return false.
        /// </summary>
        public static bool SendMails(EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            // Only the send loop inside startImpersonation runs impersonated, which covers opening
            // the attachment files and sending. The status updates after the loop run outside it.
            Impersonate impersonate = new Impersonate();
            try
            {
                DataManager dm = new DataManager("ConfConnectionString");
                DataSet ds = new DataSet();
                BaseCollection SendOK = new BaseCollection();
                BaseCollection SendErr = new BaseCollection();
                BaseCollection par = new BaseCollection();

                // The later lookups use ds.Tables["mails"] and ds.Tables["attachments"], so the
                // procedure's result sets must load under those two names.
                if (dm.ExecuteStoredResult("pNet_LoadPendingOutboxMails", par, ref ds, "mails,attachments"))
                {
                    // With no pending rows both result collections stay empty, nothing is written
                    // back and the method still reports success.
                    if (ds.Tables["mails"].Rows.Count > 0)
                    {

                        impersonate.startImpersonation(() =>
                        {
                            foreach (DataRow item in ds.Tables["mails"].Rows)
                            {
                                try
                                {
                                    List<System.Net.Mail.Attachment> AttachList = new List<System.Net.Mail.Attachment>();
                                    // A fresh view per mail filters the shared attachments table
                                    // down to that mail; for a mail with Id 42 the filter is
                                    // MailId='42'.
                                    DataView dv = new DataView(ds.Tables["attachments"]);
                                    dv.RowFilter = String.Format("MailId='{0}'", item["Id"]);
                                    foreach (DataRowView atc in dv)
                                    {
                                        try
                                        {
                                            // Path is the file that gets opened, and FileName
                                            // replaces the name the recipient sees.
                                            AttachList.Add(new System.Net.Mail.Attachment(atc["Path"].ToString()) { Name = atc["FileName"].ToString() });
                                        }
                                        catch (Exception ex)
                                        {
                                            // Wrapping keeps the original cause as InnerException,
                                            // so the catch below stores the underlying message,
                                            // such as a missing-file error, rather than the
                                            // wrapper text.
                                            throw new InvalidOperationException("Error in attacment", ex);
                                        }
                                    }
                                    // Any exception from building attachments or sending skips the
                                    // SendOK entry and is recorded for this mail only, so the loop
                                    // moves on to the next row.
                                    OBRIVIA.Mails.Mail.SendTemplateMail(item["To"].ToString(), item["Subject"].ToString(), item["Body"].ToString(), item["Body"].ToString(), "",
                                        AttachList, item["FromEmail"].ToString(), null, null, item["ReplyTo"].ToString(), item["CC"].ToString(), item["FromName"].ToString(), item["CCO"].ToString());
                                    // Only the keys of SendOK are used later; each key is the mail
                                    // Id as text.
                                    SendOK.Add(item["Id"].ToString(), item["Id"]);
                                }
                                catch (Exception x)
                                {
                                    // The inner message is preferred because the attachment
                                    // wrapper above carries the real cause there.
                                    SendErr.Add(item["Id"].ToString(), x.InnerException?.Message ?? x.Message);
                                }
                            }
                            return true;
                        });
                    }
                }
                // All successful ids go to the database in a single call as one comma-separated
                // string.
                if (SendOK.Count > 0)
                {
                    BaseCollection SendedList = new BaseCollection();
                    StringBuilder OkList = new StringBuilder();
                    foreach (string item in SendOK.Keys)
                    {
                        OkList.Append(item + ",");
                    }
                    // The loop leaves a trailing comma, which is removed here: ids 5, 7 and 9
                    // build "5,7,9," and become "5,7,9". The Count check above guarantees the
                    // string is never empty at this point.
                    SendedList.Add("OKList", OkList.ToString().Remove(OkList.ToString().Length - 1, 1));
                    dm.ExecuteStored("pNet_MailSendUpdateStatusOK", SendedList);
                }
                if (SendErr.Count > 0)
                {
                    // One parameter collection is reused and cleared after each call, so every
                    // status call receives exactly Id and ErrorMsg for one failed mail.
                    BaseCollection par1 = new BaseCollection();
                    foreach (KeyValuePair<string, object> item in SendErr)
                    {
                        par1.Add("Id", item.Key);
                        par1.Add("ErrorMsg", item.Value);
                        dm.ExecuteStored("pNet_MailSendUpdateStatusErr", par1);
                        par1.Clear();
                    }
                }
                // Success here means the batch ran to the end; per-mail failures are visible only
                // in the statuses written above.
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                // Reached when loading or a status update throws; the method then returns false
                // through Ret.Success.
                Ret.Success = false;
                Ret.LastException = ex;
            }
            return Ret.Success;
        }
        /// <summary>
        /// Follows the same load, send and write-back pattern as SendMails, but with a single
        /// result table and no impersonation. The connection is closed in the finally block whether
        /// the method succeeds or fails.
        /// </summary>
        public static bool SendSms(EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            DataManager dm = new DataManager("ConfConnectionString");
            try
            {
                DataTable dts = new DataTable();
                BaseCollection SendOK = new BaseCollection();
                BaseCollection SendErr = new BaseCollection();
                BaseCollection par = new BaseCollection();
                if (dm.ExecuteStoredResult("pNet_LoadPendingOutboxSms", par, ref dts))
                {
                    if (dts.Rows.Count > 0)
                    {
                        foreach (DataRow item in dts.Rows)
                        {
                            try
                            {
                                // The SMS sender gets the same Ret, so any LastException it sets
                                // becomes the inner exception thrown below, and that inner message
                                // is what gets stored for the row.
                                if (OBRIVIA.Sms.JalsaliaSendSms(Entity, item["Phone"].ToString(), item["Text"].ToString(), ref Ret))
                                {
                                    SendOK.Add(item["Id"].ToString(), item["Id"]);
                                }
                                else
                                {
                                    // Throwing turns a false result into the same per-row error
                                    // path used for exceptions, so both are recorded in SendErr.
                                    throw new InvalidOperationException("Error in send sms", Ret.LastException);
                                }
                            }
                            catch (Exception x)
                            {
                                // Like the mail loop, one failed SMS is recorded by id and the
                                // loop carries on with the rest.
                                SendErr.Add(item["Id"].ToString(), x.InnerException?.Message ?? x.Message);
                            }
                        }
                    }
                }

                if (SendOK.Count > 0)
                {
                    BaseCollection SendedList = new BaseCollection();
                    StringBuilder OkList = new StringBuilder();
                    foreach (string item in SendOK.Keys)
                    {
                        OkList.Append(item + ",");
                    }
                    // Trims the trailing comma from the joined ids; with ids 3 and 8 the string
                    // "3,8," becomes "3,8".
                    SendedList.Add("OKList", OkList.ToString().Remove(OkList.ToString().Length - 1, 1));
                    dm.ExecuteStored("pNet_SmsSendUpdateStatusOK", SendedList);
                }
                if (SendErr.Count > 0)
                {
                    // Each failed SMS gets its own status call with exactly Id and ErrorMsg,
                    // because the collection is cleared after every call.
                    BaseCollection par1 = new BaseCollection();
                    foreach (KeyValuePair<string, object> item in SendErr)
                    {
                        par1.Add("Id", item.Key);
                        par1.Add("ErrorMsg", item.Value);
                        dm.ExecuteStored("pNet_SmsSendUpdateStatusErr", par1);
                        par1.Clear();
                    }
                }

                // Overwrites whatever Success value the SMS sender left in Ret while the loop ran.
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
            finally
            {
                // Runs on both the success and the failure path, so the connection opened for
                // loading and status updates is always closed.
                dm.Close();
            }

        }

        /// <summary>
        /// Treats Entity as a collection of sentence definitions, each naming a connection and
        /// optional mail, notice and SMS sentences with matching update sentences. Each kind runs
        /// in its own transaction on that item's connection. A failing item is logged to sb and the
        /// loop continues with the next one. At the end all logged lines become a single
        /// ArgumentException in Ret.LastException.
        /// </summary>
        public static bool BuildMailAndNotices(IEntity Entity, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                bool HasErrors = false;
                // The cast throws when Entity is not an EntityCollection, and the outer catch then
                // reports that exception.
                foreach (EntityObject item in (EntityCollection)Entity)
                {
                    // An item without a connection id is logged and skipped before any connection
                    // is opened.
                    if (Util.IsBlank(item["ConnStringId"].ToString()))
                    {
                        sb.AppendLine(string.Format("Could not execute Mail setenceId {0}. Error {1}", item["SentenceId"], "ConnStringId can Not be blank"));
                        HasErrors = true;
                        continue;
                    }
                    DataManager dtm = null;
                    try
                    {
                        // Each item gets its own DataManager, which the finally below rolls back
                        // if needed and closes.
                        dtm = new DataManager(item["ConnStringId"].ToString());
                        // This timeout applies to every sentence this item runs on dtm.
                        dtm.Timeout = 180;

                        if (!Util.IsBlank(item["MailSentence"].ToString()))
                        {
                            // The transaction starts before the read so that, when the outbox rows
                            // share dtm, the read, the inserts and the update sentence commit or
                            // roll back together.
                            dtm.BeginTrans();
                            DataTable dt = dtm.DataTable(item["MailSentence"].ToString());
                            DataManager dmc = null;
                            // The outbox rows are written through dtm, and so inside its
                            // transaction, only when the item targets the configuration
                            // connection; the comparison ignores case. Otherwise dmc stays null
                            // and the entities are created without a DataManager, so their writes
                            // fall outside this transaction.
                            if (item["ConnStringId"].ToString().ToLower() == "confconnectionstring")
                            {
                                dmc = dtm;
                            }
                            // A failure inside InsertMails comes out as an exception. It is
                            // handled by this item's catch, and the finally then rolls back the
                            // open transaction.
                            if (InsertMails(dt, dmc, item.ConfToken))
                            {
                                if (!Util.IsBlank(item["UpdateMailSentence"].ToString()))
                                {
                                    // ExecuteSql reports failure through LastException rather than
                                    // by throwing, so the result is checked before choosing commit
                                    // or rollback.
                                    dtm.ExecuteSql(item["UpdateMailSentence"].ToString());
                                    if (dtm.LastException == null)
                                    {
                                        dtm.CommitTrans();
                                    }
                                    else
                                    {
                                        dtm.RollbackTrans();
                                    }
                                }
                                else
                                {
                                    dtm.CommitTrans();
                                }
                            }
                            else
                            {
                                dtm.RollbackTrans();
                                sb.AppendLine(string.Format("Could not execute Mail setenceId {0}. Error {1}", item["SentenceId"], dtm.LastException.Message));
                                HasErrors = true;
                            }
                        }
                        if (!Util.IsBlank(item["NoticeSentence"].ToString()))
                        {
                            // Starts a second, independent transaction, so a committed mail step
                            // is kept even if the notice step later rolls back.
                            dtm.BeginTrans();
                            DataTable dt = dtm.DataTable(item["NoticeSentence"].ToString());
                            // This second table supplies recipients for notices whose own rows
                            // carry neither currentReference nor UserId.
                            DataTable dut = dtm.DataTable(item["NoticeUsersSentence"].ToString());
                            DataManager dmc = null;
                            if (item["ConnStringId"].ToString().ToLower() == "confconnectionstring")
                            {
                                dmc = dtm;
                            }
                            if (InsertNotices(dt, dut, dmc, item.ConfToken))
                            {
                                if (!Util.IsBlank(item["UpdateNoticeSentence"].ToString()))
                                {
                                    dtm.ExecuteSql(item["UpdateNoticeSentence"].ToString());
                                    if (dtm.LastException == null)
                                    {
                                        dtm.CommitTrans();
                                    }
                                    else
                                    {
                                        dtm.RollbackTrans();
                                    }
                                }
                                else
                                {
                                    dtm.CommitTrans();
                                }
                            }
                            else
                            {
                                dtm.RollbackTrans();
                                sb.AppendLine(string.Format("Could not execute Notification setenceId {0}. Error {1}", item["SentenceId"], dtm.LastException.Message));
                                HasErrors = true;
                            }
                        }
                        if (!Util.IsBlank(item["SmsSentence"].ToString()))
                        {
                            // The SMS step repeats the mail pattern with its own transaction and
                            // optional update sentence.
                            dtm.BeginTrans();
                            DataTable dt = dtm.DataTable(item["SmsSentence"].ToString());
                            DataManager dmc = null;
                            if (item["ConnStringId"].ToString().ToLower() == "confconnectionstring")
                            {
                                dmc = dtm;
                            }
                            if (InsertSms(dt, dmc, item.ConfToken))
                            {
                                if (!Util.IsBlank(item["UpdateSmsSentence"].ToString()))
                                {
                                    dtm.ExecuteSql(item["UpdateSmsSentence"].ToString());
                                    if (dtm.LastException == null)
                                    {
                                        dtm.CommitTrans();
                                    }
                                    else
                                    {
                                        dtm.RollbackTrans();
                                    }
                                }
                                else
                                {
                                    dtm.CommitTrans();
                                }
                            }
                            else
                            {
                                dtm.RollbackTrans();
                                sb.AppendLine(string.Format("Could not execute Sms setenceId {0}. Error {1}", item["SentenceId"], dtm.LastException.Message));
                                HasErrors = true;
                            }
                        }
                    }
                    catch (Exception excp)
                    {
                        // Util.ReadInnerExceptions puts the whole exception chain into the log
                        // line, so wrapped errors from the insert helpers keep their original
                        // cause.
                        sb.AppendLine(string.Format("Could not execute Notification setenceId {0}. Error {1}", item["SentenceId"], Util.ReadInnerExceptions(excp)));
                        HasErrors = true;
                    }
                    finally
                    {
                        // When an exception leaves a transaction open, it is rolled back here
                        // before the connection is closed.
                        if (dtm != null)
                        {
                            if (dtm.InTrans)
                            {
                                dtm.RollbackTrans();
                            }
                            dtm.Close();
                        }
                    }
                }
                // Any logged line marks the whole run as failed, even if other items committed.
                Ret.Success = !HasErrors;
                if (HasErrors)
                {
                    Ret.LastException = new ArgumentException(sb.ToString());
                }
                return (!HasErrors);
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// For each row, copies the known columns into a new sysOutboxMail entity, saves it with
        /// Status 1, and then adds its attachment rows. FromEmail, To, Subject and Body must exist
        /// as columns; the check is on the table's columns, not on the values. Because the check
        /// runs inside the loop, an empty table returns true whatever its columns are. Any error is
        /// rethrown wrapped as "Error inserting Mails".
        /// </summary>
        private static bool InsertMails(DataTable dt, DataManager dm, ConfToken aConftoken)
        {
            try
            {
                BaseCollection MailAttachments = new BaseCollection();
                bool hasAttach = false;
                foreach (DataRow row in dt.Rows)
                {
                    // Resetting the flag for every row keeps an earlier row's attachments from
                    // being linked to this mail, because MailAttachments itself is not cleared
                    // between rows.
                    hasAttach = false;
                    EntityObject olm;
                    // A null dm means the entity uses its own connection; otherwise it writes
                    // through the caller's DataManager and shares its transaction.
                    if (dm == null)
                    {
                        olm = new EntityObject("sysOutboxMail", aConftoken);
                    }
                    else
                    {
                        olm = new EntityObject("sysOutboxMail", aConftoken, dm);
                    }
                    if (dt.Columns.Contains("FromName"))
                    {
                        olm["FromName"] = row["FromName"];
                    }
                    if (dt.Columns.Contains("FromEmail"))
                    {
                        olm["FromEmail"] = row["FromEmail"];
                    }
                    else
                    {
                        throw new ArgumentException("FromEmail is required");
                    }
                    if (dt.Columns.Contains("To"))
                    {
                        // Recipient lists have Environment.NewLine sequences removed so that
                        // multi-line values are stored on one line.
                        olm["To"] = row["To"].ToString().Replace(System.Environment.NewLine, "");
                    }
                    else
                    {
                        throw new ArgumentException("To is required");
                    }
                    if (dt.Columns.Contains("CC"))
                    {
                        // CC and CCO are copied only when present and non-blank, so an empty value
                        // leaves the field unset instead of storing blank text.
                        if (!Util.IsBlank(row["CC"]))
                        {
                            olm["CC"] = row["CC"].ToString().Replace(System.Environment.NewLine, "");
                        }
                    }
                    if (dt.Columns.Contains("CCO"))
                    {
                        if (!Util.IsBlank(row["CCO"]))
                        {
                            olm["CCO"] = row["CCO"].ToString().Replace(System.Environment.NewLine, "");
                        }
                    }
                    if (dt.Columns.Contains("Subject"))
                    {
                        olm["Subject"] = row["Subject"];
                    }
                    else
                    {
                        throw new ArgumentException("Subject is required");
                    }
                    if (dt.Columns.Contains("Body"))
                    {
                        olm["Body"] = row["Body"];
                    }
                    else
                    {
                        throw new ArgumentException("Body is required");
                    }
                    if (dt.Columns.Contains("UserId"))
                    {
                        olm["UserId"] = row["UserId"];
                    }
                    if (dt.Columns.Contains("SendDate"))
                    {
                        olm["SendDate"] = row["SendDate"];
                    }
                    if (dt.Columns.Contains("ReplyTo"))
                    {
                        olm["ReplyTo"] = row["ReplyTo"];
                    }
                    if (dt.Columns.Contains("ObjectName"))
                    {
                        olm["ObjectName"] = row["ObjectName"];
                    }
                    if (dt.Columns.Contains("ObjectWhere"))
                    {
                        olm["ObjectWhere"] = row["ObjectWhere"];
                    }
                    if (dt.Columns.Contains("Attachments"))
                    {
                        if (!Util.IsBlank(row["Attachments"].ToString()))
                        {
                            // The column holds pipe-separated document GUIDs; "g1|g2" gives two
                            // ids that are resolved to file paths.
                            string[] attachs = row["Attachments"].ToString().Split('|');
                            MailAttachments = AddDocumentManagerFile(attachs, olm);
                            hasAttach = true;
                        }
                    }
                    olm["Status"] = 1;
                    // The save has to come first, because the attachment rows read olm["Id"] to
                    // link back to this mail.
                    if (!olm.Update())
                    {
                        throw new InvalidOperationException(olm.LastException.Message, olm.LastException);
                    }
                    if (hasAttach)
                    {
                        foreach (mAttachment item in MailAttachments.Values)
                        {
                            EntityObject oltm;
                            // Attachment entities are created with the token only, not with the dm
                            // passed in.
                            oltm = new EntityObject("sysOutboxMailAttachment", aConftoken);
                            oltm["mailId"] = olm["Id"];
                            oltm["path"] = item.path;
                            oltm["FileName"] = item.Name;
                            oltm.Insert(true, null, null, false);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error inserting Mails", ex);
            }
        }
        /// <summary>
        /// Resolves document GUIDs to local file paths and display names by querying
        /// Documents_Versions through the entity's own DataManager. Each GUID is sent as a named
        /// parameter, not inlined into the SQL text. Any error makes the method return null instead
        /// of throwing.
        /// </summary>
        private static BaseCollection AddDocumentManagerFile(string[] attachArray, EntityObject ent)
        {

            StringBuilder sb = new StringBuilder();
            BaseCollection Attachment = new BaseCollection();
            try
            {
                List<DbParameter> parameters = new List<DbParameter>();
                int index = 0;
                foreach (string refId in attachArray)
                {
                    // Three ids build "@DocGuid0,@DocGuid1,@DocGuid2," with one parameter per
                    // placeholder; the trailing comma is cut off when the SQL is formatted.
                    sb.Append("@DocGuid" + index + ",");
                    parameters.Add(new SqlParameter("@DocGuid" + index, refId));
                    index++;
                }

                string sql = string.Format("Select Filepath From Documents_Versions Where DocGuid in ({0})", sb.ToString().Substring(0, sb.Length - 1));
                DataTable dtAtt = ent.DataManager.DataTable(sql, parameters);
                foreach (DataRow item in dtAtt.Rows)
                {
                    mAttachment att = new mAttachment();
                    // The stored Filepath is turned into a usable path by
                    // ConfToken.MapDocumentPath, while the name below is taken from the unmapped
                    // value.
                    att.path = ent.ConfToken.MapDocumentPath(item["Filepath"].ToString());
                    // Only '/' counts as a separator: "docs/x/a.pdf" gives "a.pdf", and a path
                    // with no slash gets an empty name.
                    int pos = item["Filepath"].ToString().LastIndexOf("/");
                    if (pos >= 0)
                    {
                        att.Name = item["Filepath"].ToString().Substring(pos + 1);
                    }
                    else
                    {
                        att.Name = "";
                    }
                    // Keys are numbered by the current count (mailAttachment0, mailAttachment1,
                    // ...), so each key stays unique.
                    Attachment.Add("mailAttachment" + Attachment.Count, att);
                }
                return Attachment;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Carries a resolved file path and display name from AddDocumentManagerFile to
        /// InsertMails, which reads only path and Name.
        /// </summary>
        public class mAttachment
        {
            public int MailId;
            public string Name;
            public string path;
        }
        /// <summary>
        /// Saves one sysOutboxSms entity per row with Status 1. Phone and Text must exist as
        /// columns, while UserId, SendDate, ObjectName and ObjectWhere are copied only when
        /// present. Because the column checks run inside the loop, an empty table returns true.
        /// Errors are rethrown wrapped as "Error inserting Sms".
        /// </summary>
        private static bool InsertSms(DataTable dt, DataManager dm, ConfToken aConftoken)
        {
            try
            {
                foreach (DataRow row in dt.Rows)
                {
                    EntityObject ols;
                    if (dm == null)
                    {
                        ols = new EntityObject("sysOutboxSms", aConftoken);
                    }
                    else
                    {
                        ols = new EntityObject("sysOutboxSms", aConftoken, dm);
                    }
                    if (dt.Columns.Contains("Phone"))
                    {
                        ols["Phone"] = row["Phone"];
                    }
                    else
                    {
                        throw new ArgumentException("Phone is required");
                    }
                    if (dt.Columns.Contains("Text"))
                    {
                        ols["Text"] = row["Text"];
                    }
                    else
                    {
                        throw new ArgumentException("Text is required");
                    }
                    if (dt.Columns.Contains("UserId"))
                    {
                        ols["UserId"] = row["UserId"];
                    }
                    if (dt.Columns.Contains("SendDate"))
                    {
                        ols["SendDate"] = row["SendDate"];
                    }
                    if (dt.Columns.Contains("ObjectName"))
                    {
                        ols["ObjectName"] = row["ObjectName"];
                    }
                    if (dt.Columns.Contains("ObjectWhere"))
                    {
                        ols["ObjectWhere"] = row["ObjectWhere"];
                    }
                    ols["Status"] = 1;
                    if (!ols.Update())
                    {
                        throw new InvalidOperationException(ols.LastException.Message, ols.LastException);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error inserting Sms", ex);
            }
        }
        /// <summary>
        /// Saves one SysNotice per row and then, unless the row's AllUsers value converts to true,
        /// links recipients to it. Title, Message, MethodName, ReminderTime, ExpiryTime, AllUsers
        /// and TypeId must exist as columns, and the other known columns are copied only when
        /// present. Recipients come from the first source found: the row's currentReference column,
        /// then its UserId column, then the separate table dtu. Every dtu row is linked to every
        /// notice, so two notices and three dtu rows produce six SysNoticeUser rows.
        /// </summary>
        public static bool InsertNotices(DataTable dt, DataTable dtu, DataManager dm, ConfToken aConftoken)
        {
            try
            {
                EntityObject oln;
                foreach (DataRow row in dt.Rows)
                {
                    if (dm == null)
                    {
                        oln = new EntityObject("SysNotice", aConftoken);
                    }
                    else
                    {
                        oln = new EntityObject("SysNotice", aConftoken, dm);
                    }
                    if (dt.Columns.Contains("Title"))
                    {
                        oln["Title"] = row["Title"];
                    }
                    else
                    {
                        throw new ArgumentException("Title is required");
                    }
                    if (dt.Columns.Contains("Message"))
                    {
                        oln["Message"] = row["Message"];
                    }
                    else
                    {
                        throw new ArgumentException("Message is required");
                    }
                    if (dt.Columns.Contains("MethodName"))
                    {
                        oln["MethodName"] = row["MethodName"];
                    }
                    else
                    {
                        throw new ArgumentException("MethodName is required");
                    }
                    if (dt.Columns.Contains("ReminderTime"))
                    {
                        oln["ReminderTime"] = row["ReminderTime"];
                    }
                    else
                    {
                        throw new ArgumentException("ReminderTime is required");
                    }
                    if (dt.Columns.Contains("ExpiryTime"))
                    {
                        oln["ExpiryTime"] = row["ExpiryTime"];
                    }
                    else
                    {
                        throw new ArgumentException("ExpiryTime is required");
                    }
                    if (dt.Columns.Contains("AllUsers"))
                    {
                        oln["AllUsers"] = row["AllUsers"];
                    }
                    else
                    {
                        throw new ArgumentException("AllUsers is required");
                    }
                    if (dt.Columns.Contains("TypeId"))
                    {
                        oln["TypeId"] = row["TypeId"];
                    }
                    else
                    {
                        throw new ArgumentException("TypeId is required");
                    }
                    if (dt.Columns.Contains("AfterClickEvent"))
                    {
                        oln["AfterClickEvent"] = row["AfterClickEvent"];
                    }
                    if (dt.Columns.Contains("CSSClass"))
                    {
                        oln["CSSClass"] = row["CSSClass"];
                    }
                    if (dt.Columns.Contains("Params"))
                    {
                        oln["Params"] = row["Params"];
                    }
                    if (dt.Columns.Contains("Url"))
                    {
                        oln["Url"] = row["Url"];
                    }
                    if (dt.Columns.Contains("TargetId"))
                    {
                        oln["TargetId"] = row["TargetId"];
                    }
                    if (dt.Columns.Contains("ProcessName"))
                    {
                        oln["ProcessName"] = row["ProcessName"];
                    }
                    if (dt.Columns.Contains("PageTypeId"))
                    {
                        oln["PageTypeId"] = row["PageTypeId"];
                    }
                    if (dt.Columns.Contains("PageName"))
                    {
                        oln["PageName"] = row["PageName"];
                    }
                    if (dt.Columns.Contains("ReportName"))
                    {
                        oln["ReportName"] = row["ReportName"];
                    }
                    if (dt.Columns.Contains("HelpId"))
                    {
                        oln["HelpId"] = row["HelpId"];
                    }
                    if (dt.Columns.Contains("ReportWhere"))
                    {
                        oln["ReportWhere"] = row["ReportWhere"];
                    }
                    if (dt.Columns.Contains("ObjectName"))
                    {
                        oln["ObjectName"] = row["ObjectName"];
                    }
                    if (dt.Columns.Contains("ObjectWhere"))
                    {
                        oln["ObjectWhere"] = row["ObjectWhere"];
                    }
                    if (dt.Columns.Contains("SQLSentence"))
                    {
                        oln["SQLSentence"] = row["SQLSentence"];
                    }
                    if (dt.Columns.Contains("SQLConStringId"))
                    {
                        oln["SQLConStringId"] = row["SQLConStringId"];
                    }
                    if (dt.Columns.Contains("WebComponent"))
                    {
                        oln["WebComponent"] = row["WebComponent"];
                    }
                    if (dt.Columns.Contains("TableName"))
                    {
                        oln["TableName"] = row["TableName"];
                    }
                    if (dt.Columns.Contains("CausesSync"))
                    {
                        oln["CausesSync"] = row["CausesSync"];
                    }
                    if (dt.Columns.Contains("JavaFunction"))
                    {
                        oln["JavaFunction"] = row["JavaFunction"];
                    }
                    // InsertDate always takes the server's local current time, whatever the source
                    // row holds.
                    oln["InsertDate"] = DateTime.Now;
                    if (oln.Update())
                    {
                        // NoticeId is read after Update, so the recipient rows depend on the save
                        // filling in the new id.
                        string noticeId = oln["NoticeId"].ToString();
                        if (!Util.ConvertToBoolean(row["AllUsers"]))
                        {
                            if (dt.Columns.Contains("currentReference"))
                            {
                                // A currentReference column takes precedence; its value may hold
                                // several ';'-separated references, each resolved to a user id.
                                InsertNoticeUsers(noticeId, row["currentReference"].ToString(), dm, aConftoken, true);
                            }
                            else if (dt.Columns.Contains("UserId"))
                            {
                                InsertNoticeUsers(noticeId, row["UserId"].ToString(), dm, aConftoken);
                            }
                            else if (dtu.Columns.Contains("currentReference") || dtu.Columns.Contains("UserId"))
                            {
                                InsertNoticeUsers(dtu, noticeId, dm, aConftoken);
                            }
                        }

                    }
                    else
                    {
                        throw new InvalidOperationException(oln.LastException.Message, oln.LastException);
                    }
                }
                return true;

            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error inserting Notices", ex);
            }
        }
        /// <summary>
        /// Splits the id text on ';' and saves one SysNoticeUser per part; "12;15" gives two rows.
        /// With useReference, each part is stored as currentReference and its user id is looked up.
        /// Blank input inserts nothing and returns true.
        /// </summary>
        private static bool InsertNoticeUsers(string NoticeId, string UsersId, DataManager dm, ConfToken aConftoken, bool useReference = false)
        {
            try
            {
                if (!Util.IsBlank(UsersId))
                {
                    // Split keeps empty parts, so "12;;15" yields three rows, one of them with an
                    // empty value.
                    string[] users = UsersId.Split(';');

                    foreach (string user in users)
                    {
                        EntityObject oltu;
                        if (dm == null)
                        {
                            oltu = new EntityObject("SysNoticeUser", aConftoken);
                        }
                        else
                        {
                            oltu = new EntityObject("SysNoticeUser", aConftoken, dm);
                        }
                        oltu["NoticeId"] = NoticeId;
                        if (useReference)
                        {
                            oltu["currentReference"] = user;
                            oltu["UserId"] = getUserIdFromReference(user);
                        }
                        else
                        {
                            oltu["UserId"] = user;
                        }
                        if (!oltu.Update())
                        {
                            throw new InvalidOperationException(oltu.LastException.Message, oltu.LastException);
                        }
                    }
                }
                return true;
            }
            catch (Exception elu)
            {
                throw new InvalidOperationException("Error inserting notice users", elu);
            }
        }
        /// <summary>
        /// Saves one SysNoticeUser per row of dtu, all linked to the given NoticeId and written
        /// through dm when it is supplied.
        /// </summary>
        public static bool InsertNoticeUsers(DataTable dtu, string NoticeId, DataManager dm, ConfToken aConftoken)
        {
            try
            {
                foreach (DataRow rowu in dtu.Rows)
                {
                    EntityObject oltu;
                    if (dm == null)
                    {
                        oltu = new EntityObject("SysNoticeUser", aConftoken);
                    }
                    else
                    {
                        oltu = new EntityObject("SysNoticeUser", aConftoken, dm);
                    }
                    oltu["NoticeId"] = NoticeId;
                    if (dtu.Columns.Contains("UserId"))
                    {
                        oltu["UserId"] = rowu["UserId"];
                    }
                    if (dtu.Columns.Contains("currentReference"))
                    {
                        oltu["currentReference"] = rowu["currentReference"];
                        // When both columns exist, the id looked up from the reference overwrites
                        // the UserId copied just above.
                        oltu["UserId"] = getUserIdFromReference(rowu["currentReference"].ToString());
                    }
                    if (!oltu.Update())
                    {
                        throw new InvalidOperationException(oltu.LastException.Message, oltu.LastException);
                    }
                }
                return true;
            }
            catch (Exception elu)
            {
                throw new InvalidOperationException("Error inserting notice users", elu);
            }
        }
        /// <summary>
        /// Looks up a user id on its own ConfConnectionString DataManager, so the lookup is not
        /// part of any transaction the caller holds. A blank reference returns "-1" without
        /// querying. Otherwise the query takes the first user with that Reference whose ProfileName
        /// is not 'guest'.
        /// </summary>
        private static string getUserIdFromReference(string Reference)
        {
            DataManager dma = new DataManager("ConfConnectionString");
            string userId = "-1";
            try
            {
                if (!Util.IsBlank(Reference))
                {
                    List<DbParameter> parameters = new List<DbParameter> { new SqlParameter("@Reference", Reference) };
                    userId = dma.GetValue("Select Top (1) id from aspnetUsers where Reference=@Reference and ProfileName<>'guest'", parameters).ToString();
                }
                return userId;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error Reading Id from reference", ex);
            }
        }
        /// <summary>
        /// Checks the expression with Quartz, which throws for an invalid expression. The outcome
        /// goes into Ret.Data as "Result", plus "Error" with the message when invalid. Ret.Success
        /// is set true on both paths, so callers must use the return value or Data["Result"] to
        /// learn whether the expression is valid.
        /// </summary>
        public static bool CheckCronExpression(string cronExpression, ProcessManager.ProcessHelper Ret)
        {
            try
            {
                CronExpression.ValidateExpression(cronExpression);
                Ret.Data.Add("Result", true);
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = true;
                Ret.Data.Add("Result", false);
                Ret.Data.Add("Error", ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Runs three steps in order: the insert permission check, cron expression validation, and
        /// the insert itself. Each step stops the method with false and a LastException on failure.
        /// The cron check's error text is copied from Ret.Data into LastException, and Success is
        /// reset to false, because the check left it true.
        /// </summary>
        public static bool InsertCronTrigger(EntityObject Entity, ProcessManager.ProcessHelper Ret)
        {
            try
            {
                if (!Entity.CanInsert)
                {
                    Ret.LastException = new LocalizedException("You do Not have enough credentials to insert this Object.", LocalizedException.SeverityTypes.Warning);
                    return false;
                }
                if (!CheckCronExpression(Entity["TriggerExpression"].ToString(), Ret))
                {
                    Ret.LastException = new Exception(Ret.Data["Error"].ToString());
                    Ret.Success = false;
                    return false;
                }
                if (Entity.InsertProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard, ""))
                {
                    Ret.Success = true;
                    return true;
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }

            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        /// <summary>
        /// Mirrors InsertCronTrigger with the update permission check and UpdateProcess. The
        /// expression is validated on every update, so changing other fields still requires a valid
        /// TriggerExpression.
        /// </summary>
        public static bool UpdateCronTrigger(EntityObject Entity, ProcessManager.ProcessHelper Ret)
        {
            try
            {
                if (!Entity.CanUpdate)
                {
                    Ret.LastException = new LocalizedException("You do Not have enough credentials to update this Object.", LocalizedException.SeverityTypes.Warning);
                    return false;
                }
                if (!CheckCronExpression(Entity["TriggerExpression"].ToString(), Ret))
                {
                    // The check wrote its error text into Ret.Data, so it is rebuilt here as the
                    // exception the caller sees.
                    Ret.LastException = new Exception(Ret.Data["Error"].ToString());
                    Ret.Success = false;
                    return false;
                }
                if (Entity.UpdateProcess(ObjectSettings.eUpdateType.Standard, ""))
                {
                    Ret.Success = true;
                    return true;
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }

            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion CRON PROCESS
    }
}
