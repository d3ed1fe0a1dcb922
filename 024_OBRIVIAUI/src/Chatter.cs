/*
 * Provides static operations for per-record message threads: reading, posting, editing and
 * deleting messages stored through the SysChatter entity, and building the list of people who can
 * be mentioned for a record type. Each operation first loads the sysChatter_Config row for the
 * target object name. That row supplies the key column that locates the destination record,
 * switches in-app and email notifications on or off, and names the entity and view that feed
 * mentions. Permission flags on the loaded entities are checked before any write, and saved
 * messages are read back through the sysChatterMessages view so callers get the author, avatar and
 * attachment count. Posting and editing turn a JSON list of mentions into notice rows and
 * templated emails, posting also broadcasts the new message to all users, and every failure is
 * rethrown wrapped in a LocalizedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using static OBRIVIA.Backend.Models.ui.ChatterControllerModel;
using OBRIVIA.Caching;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Interfaces.SignalR.Events;
using OBRIVIA.Localization;
using OBRIVIA.Mails;
using static OBRIVIA.Models.ui.DocumentManagerControllerModel;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using Microsoft.AspNetCore.Html;
using Exception = System.Exception;

namespace OBRIVIA.UI;

public class Chatter
{
    /// <summary>
    /// Shared by all callers so that only one thread at a time checks the cache and loads the
    /// mention template; without it, two concurrent first posts could both query the database and
    /// both add the cache item.
    /// </summary>
    private static object TemplateLock = new object();

    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal; for example O'Neil
    /// becomes O''Neil. A null input returns null, which the string concatenation and formatting in
    /// the callers turn into an empty string.
    /// </summary>
    private static string EscapeSql(string value)
    {
        return value?.Replace("'", "''");
    }

    /// <summary>
    /// Returns the body of the mail template named notificationChatterTemplate. The body is read
    /// from Mails_Templates on the first call and then served from the cache under a fixed key. The
    /// data manager is closed only on the call that actually ran the query.
    /// </summary>
    private static string GetMentionTemplate(DataManager dm)
    {
        var template = "";
        var cachePath = $"email_Chatter_Mention_Template";

        var templateName = "notificationChatterTemplate";

        lock (TemplateLock)
        {
            // A null cache result is the only case that triggers the database read; the check and
            // the fill both sit inside the lock.
            template = MyCache.GetItem(cachePath)?.ToString();

            if (template == null)
            {
                var result =
                    dm.GetValue("SELECT Body FROM Mails_Templates WHERE [Name] = '" + templateName + "'").ToString();

                // A blank or whitespace body is cached as an empty string, so a missing template
                // is not queried again while the entry stays cached.
                template = string.IsNullOrWhiteSpace(result) ? "" : result;
                MyCache.AddItem(cachePath, template);
                // The data manager passed in belongs to the caller's entity, and it is closed here
                // only after the first load.
                dm.Close();
            }
        }

        return template;
    }

    /// <summary>
    /// Builds the three inline images for the mention email as base64 strings, keyed by the exact
    /// placeholders the template contains. The images are the logo of the webdefault interface, the
    /// author's avatar and a fixed notification icon. A null avatar URL is mapped as an empty path.
    /// </summary>
    private static Dictionary<string, string> GetMentionTemplateIImages(DataManager dm, string? avatarUrl)
    {
        // The SQL isnull supplies ~/img/logo.png only when the Logo column of the webdefault row
        // is null.
        var logoPath = dm.GetValue("select isnull(Logo,'~/img/logo.png') From Interfaces where InterfaceName = 'webdefault' ").ToString();
        var usrAvatarLogoPath = avatarUrl;
        
        // Every path is mapped from an app-relative form to a front-end location before it is
        // converted to base64.
        var logo = Util.imgPathToB64(GlobalVars.ConfToken.MapFrontPath(logoPath));
        var usrAvatarImg = Util.imgPathToB64(GlobalVars.ConfToken.MapFrontPath(usrAvatarLogoPath ?? ""));
        var notificationImg = Util.imgPathToB64(GlobalVars.ConfToken.MapFrontPath("~/img/mails/messageNotification.png"));

        return new Dictionary<string, string>()
        {
            { "{{b64Logo}}", logo },
            { "{{b64Avatar}}", usrAvatarImg },
            { "{{b64Image}}", notificationImg }
        };
    }

    /*GetMessages*/
    public static List<MessageResult> GetMessages(string ObjectName, string ObjectId)
    {
        // Returns the messages of one destination record in the order the view yields them. The
        // record's view permission and the thread's collection view permission must both hold.
        try
        {
            // The table name qualifies the key column in the destination filter; with TableName
            // Accounts and ObjectPK AccountId, ObjectId 42 gives the filter Accounts.AccountId =
            // '42'.
            string chatterTableName = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].TableName;

            EntityObject sysChatterObj;
            EntityObject destinationObj;
            EntityObject configObj;

            // The config row supplies ObjectPK, the name of the column that identifies the
            // destination record.
            configObj = new EntityObject("sysChatter_Config", "ObjectName = '" + EscapeSql(ObjectName) + "'", GlobalVars.ConfToken);

            destinationObj = new EntityObject(ObjectName,
                $"{chatterTableName}.{configObj["ObjectPK"]} = '{EscapeSql(ObjectId)}'",
                GlobalVars.ConfToken);
            sysChatterObj = new EntityObject("SysChatter", GlobalVars.ConfToken);

            // If either right is missing, a warning-severity exception is thrown, which the catch
            // below rewraps as an error.
            if (!sysChatterObj.CanViewCollection || !destinationObj.CanView)
            {
                throw new LocalizedException("Not enough credentials to view messages",
                    LocalizedException.SeverityTypes.Warning, "Security Warning");
            }

            // Reads at most 5000 rows, starting at row 0, from the sysChatterMessages view,
            // filtered by destination name and id, with both values quote-escaped.
            DataTable messages =
                sysChatterObj.GetDataView("sysChatterMessages", 0, 5000,
                    string.Format("[DestinationObjectName] = '{0}' AND [DestinationObjectId] =  '{1}'", EscapeSql(ObjectName),
                        EscapeSql(ObjectId)), "", "");

            List<MessageResult> results = new List<MessageResult>();

            foreach (DataRow row in messages.Rows)
            {
                // Messages without a UserOwner take the login name as author and the blank avatar.
                // The DataTable row is changed before it is copied, so the values below pick up
                // the substitution.
                if (Convert.IsDBNull(row["UserOwner"]))
                {
                    row["author"] = Convert.ToString(row["LoginOwner"]);
                    row["Avatar"] = "~/img/Avatars/avatar_blank.png";
                }

                // A DBNull DestinationParentMessage becomes an empty string, while a non-GUID
                // MessageId or a null AttachmentsCount throws and surfaces as the wrapped
                // exception.
                results.Add(new MessageResult()
                {
                    messageId = Guid.Parse(row["MessageId"].ToString()),
                    avatar = row["Avatar"].ToString(),
                    author = row["Author"].ToString(),
                    userOwner = row["UserOwner"].ToString(),
                    loginOwner = row["LoginOwner"].ToString(),
                    insertionDate = Convert.ToDateTime(row["InsertionDate"]),
                    content = row["Content"].ToString(),
                    contentMarked = row["ContentMarked"].ToString(),
                    parentMessage = row["DestinationParentMessage"].ToString(),
                    attachmentsCount = Convert.ToInt16(row["AttachmentsCount"])
                });
            }

            return results;
        }
        catch (Exception ex)
        {
            // Every failure, including the permission warning above, is rethrown as an
            // Error-severity LocalizedException that wraps the original.
            throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
        }
    }

    /*SetMessage*/
    public static MessageResult SetMessage(string DestinationObjectName, string DestinationObjectId,
        Guid? DestinationParentMessage, string Content, ChatterAttachment[]? Attachments,
        string ContentMarked, string Mentions, string ChatterLink)
    {
        // Saves a new message from the current user, stores its attachments and reads it back
        // through the view. It then notifies the mentioned users, broadcasts a push event to all
        // users and returns the saved message.
        try
        {
            EntityObject sysChatterObj, destinationObj, configObj;
            // The event is built up front, and its sender is set to the final result just before
            // it is fired.
            EventHelper msg = new EventHelper(eEventClass.Push, eEventType.Inserted);
            MessageResult result;
            DataTable messages;
            string chatterTableName = GlobalVars.ConfToken.ObjectsConfiguration[DestinationObjectName].TableName;

            configObj = new EntityObject("sysChatter_Config", "ObjectName = '" + EscapeSql(DestinationObjectName) + "'",
                GlobalVars.ConfToken);

            destinationObj = new EntityObject(DestinationObjectName,
                $"{chatterTableName}.{configObj["ObjectPK"]} = '{EscapeSql(DestinationObjectId)}'",
                GlobalVars.ConfToken);
            sysChatterObj = new EntityObject("SysChatter", GlobalVars.ConfToken);

            // Posting needs insert rights on SysChatter and view rights on the destination record.
            if (!sysChatterObj.CanInsert || !destinationObj.CanView)
            {
                throw new LocalizedException("Not enough credentials to send message",
                    LocalizedException.SeverityTypes.Warning, "Security Warning");
            }

            // A top-level message is tied to the destination object name and id. A reply stores
            // only the parent message id, and its destination columns are left unset here.
            if (Util.IsNull(DestinationParentMessage))
            {
                sysChatterObj["DestinationObjectName"] = DestinationObjectName;
                sysChatterObj["DestinationObjectId"] = DestinationObjectId;
            }
            else
            {
                sysChatterObj["DestinationParentMessage"] = DestinationParentMessage;
            }
            sysChatterObj["Content"] = Content;
            sysChatterObj["ContentMarked"] = ContentMarked;
            // The owner fields come from the current security context, never from the caller.
            sysChatterObj["UserOwner"] = GlobalVars.ConfToken.UserSecurity.UserId;
            sysChatterObj["LoginOwner"] = GlobalVars.ConfToken.UserSecurity.UserName;

            // MessageId is read from the entity after this point, so attachments and the read-back
            // depend on a successful insert.
            if (!sysChatterObj.Insert())
            {
                throw new LocalizedException("Error sending message", LocalizedException.SeverityTypes.Error);
            }

            // Each attachment is stored through DocumentManager as a diskfile upload, linked to
            // SysChatter and the new MessageId, from its base64 content.
            if (Attachments != null && Attachments.Count() > 0)
            {
                foreach (ChatterAttachment att in Attachments)
                {
                    DocumentManager.SetDocument("SysChatter", sysChatterObj["MessageId"].ToString(),
                        att.name, "diskfile", att.base64, null, null, null, "upload", false,
                        false, GlobalVars.ConfToken);
                }
            }

            // The read-back through the view gives the result the view's fields such as Author,
            // Avatar and AttachmentsCount; if no row comes back, the caller gets an empty
            // MessageResult.
            messages = sysChatterObj.GetDataView("sysChatterMessages", 0, 5000,
                string.Format("[MessageId] = '{0}'", sysChatterObj["MessageId"].ToString()), "", "");

            if (messages.Rows.Count > 0)
            {
                result = new MessageResult()
                {
                    messageId = Guid.Parse(messages.Rows[0]["MessageId"].ToString()),
                    avatar = messages.Rows[0]["Avatar"].ToString(),
                    author = messages.Rows[0]["Author"].ToString(),
                    userOwner = messages.Rows[0]["UserOwner"].ToString(),
                    loginOwner = messages.Rows[0]["LoginOwner"].ToString(),
                    insertionDate = Convert.ToDateTime(messages.Rows[0]["InsertionDate"]),
                    content = messages.Rows[0]["Content"].ToString(),
                    contentMarked = messages.Rows[0]["ContentMarked"].ToString(),
                    parentMessage = messages.Rows[0]["DestinationParentMessage"].ToString(),
                    attachmentsCount = Convert.ToInt16(messages.Rows[0]["AttachmentsCount"])
                };
            }
            else
            {
                result = new MessageResult();
            }

            // Notify Mentions

            List<Mention> list = new List<Mention>();

            // The Mentions JSON is parsed only when at least one notification channel is enabled.
            // Otherwise the list stays empty and all notification work below is skipped.
            if (Util.ConvertToBoolean(configObj["ObriviaNotification"]) ||
                Util.ConvertToBoolean(configObj["EmailNotification"]))
            {
                list = JsonSerializer.Deserialize<List<Mention>>(Mentions);
            }

            if (list.Count > 0)
            {
                Translator tr = new Translator();
                // This lookup filters on the key column without the table prefix, and it is used
                // only for the description fallback below.
                EntityObject destinationtObj =
                    new EntityObject(DestinationObjectName,
                        $"{configObj["ObjectPK"]} = '{EscapeSql(DestinationObjectId)}'",
                        GlobalVars.ConfToken);

                // If the config names a Title column, its value is read from the destination
                // record; otherwise the translated description pattern is parsed against the
                // record. For example, a Title of Name with a record whose Name is Acme gives the
                // title "You have been mentioned in a message from Acme".
                object? objTitle = !Util.IsBlank(configObj["Title"])
                    ? destinationObj[configObj["Title"].ToString()]
                    : destinationtObj.ParseString(tr.Translate(destinationtObj.Configuration.ParsedDescription), false)
                        .ToString();

                var notifTitle =
                    $"{tr.Translate("You have been mentioned in a message from ", eTranslation_Areas.App)}{objTitle}";

                //OBRIVIA Notification
                if (Util.ConvertToBoolean(configObj["ObriviaNotification"]))
                {
                    // The in-app notice stays valid for seven days, is not addressed to all users
                    // and points back at the destination record's view through ObjectName and
                    // ObjectWhere. Message holds the raw content, which UpdateMessage and
                    // DeleteMessage later use to find and delete these notices.
                    EntityObject notice = new EntityObject("sysNotice", GlobalVars.ConfToken)
                    {
                        ["NoticeId"] = Guid.NewGuid().ToString(),
                        ["Title"] = notifTitle,
                        ["Message"] = Content,
                        ["ReminderTime"] = DateTime.Now,
                        ["ExpiryTime"] = DateTime.Now.AddDays(7),
                        ["MethodName"] = "app",
                        ["AllUsers"] = 0,
                        ["InsertDate"] = DateTime.Now,
                        ["TargetId"] = "current",
                        ["ObjectName"] = DestinationObjectName,
                        ["ObjectWhere"] = $"{chatterTableName}.{configObj["ObjectPK"]} = '{DestinationObjectId}'",
                        ["TypeId"] = "object",
                        ["PageTypeId"] = "view"
                    };

                    // One sysNoticeUser row links the notice to each mentioned user. These rows
                    // are inserted only when the notice insert succeeds, and the result of each
                    // link insert is not checked.
                    if (notice.InsertProcess(notice.TableName))
                    {
                        foreach (Mention usr in list)
                        {
                            EntityObject noticeUser = new EntityObject("sysNoticeUser", GlobalVars.ConfToken)
                            {
                                ["NoticeId"] = notice["NoticeId"],
                                ["UserId"] = usr.id.ToString()
                            };

                            noticeUser.InsertProcess(noticeUser.TableName);
                        }
                    }
                }

                //Email Notification
                if (Util.ConvertToBoolean(configObj["EmailNotification"]))
                {
                    // When AppPath is set, the incoming ChatterLink is used as the u query value
                    // inside an HTML button; for example, AppPath /app with ChatterLink abc gives
                    // the href /app/index?u=abc. Without AppPath, the link placeholder is emptied.
                    if (Config.AppSettings.Contains("AppPath") && !Util.IsBlank(Config.AppSettings["AppPath"].Value))
                    {
                        string appPath = Config.AppSettings["AppPath"].Value;
                        ChatterLink = @"<table border=""0"" cellpadding=""0"" cellspacing=""0"" role=""presentation"" style=""border-collapse: separate; line-height: 100%;"">" +
                                      "<tbody><tr>" +
                                      "<td align=\"center\" bgcolor=\"#2DB7B0\" role=\"presentation\" style=\"border:none;border-radius:30px;background:#2DB7B0;padding:5px;\" valign=\"middle\">" +
                                      $" <a href = \"{string.Format("{0}/index?u={1}", appPath, ChatterLink)}\" target=\"_blank\" style=\"display:inline-block;background: #2DB7B0;color:white;font-family:Poppins,Helvetica Neue,Helvetica,Arial,Lucida Grande,sans-serif!important;font-size:13px;font-weight:600;line-height:16px;margin:0;text-decoration:none;text-transform:none;padding:8px 18px;border-radius:30px;\" data-linkindex=\"0\"> " +
                                      $"{tr.Translate("View message", eTranslation_Areas.App)}" + "  </a>" +
                                      "</td></tr></tbody></table>  ";
                    }
                    else
                    {
                        ChatterLink = "";
                    }

                    // The template may come from the cache, but Replace returns new strings, so
                    // the cached copy stays unfilled. The placeholders are filled once, and every
                    // recipient gets the same body.
                    var mentionTemplate = GetMentionTemplate(sysChatterObj.DataManager);

                    mentionTemplate = mentionTemplate.Replace("{{message}}",
                        tr.Translate("You have new messages", eTranslation_Areas.App));
                    mentionTemplate = mentionTemplate.Replace("{{mentioned}}",
                        result.author + tr.Translate(" has mentioned you.", eTranslation_Areas.App));
                    mentionTemplate = mentionTemplate.Replace("{{link}}", ChatterLink).Replace("{{sent}}",
                        tr.Translate("sent by ", eTranslation_Areas.App));
                    mentionTemplate = mentionTemplate.Replace("{{contentMessage}}", Content);
                    // Only mentions with a non-blank email get mail. A failed send is swallowed,
                    // so it neither stops the other recipients nor undoes the saved message.
                    foreach (Mention user in list)
                    {
                        if (!Util.IsBlank(user.email))
                        {
                            try
                            {
                                Mail.SendTemplateMail(user.email.ToString(), notifTitle, mentionTemplate,
                                    GetMentionTemplateIImages(sysChatterObj.DataManager, result.avatar));
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                }
            }

            // The broadcast goes to all users whether or not anyone was mentioned, and it runs
            // after the notifications.
            msg.sender = result;
            SignalR.Events.FireGenericAllUserEvent(msg);

            return result;
        }
        catch (Exception ex)
        {
            throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
        }
    }

    /*UpdateMessage*/
    public static MessageResult UpdateMessage(string MessageId, string Content, ChatterAttachment[]? Attachments,
        string ContentMarked, string Mentions, string DestinationObjectName, string DestinationObjectId,
        string ChatterLink)
    {
        // Replaces the text of an existing message and stores any new attachments. It then deletes
        // the in-app notices that matched the old text and issues mention notifications for the
        // new text. No push event is fired here.
        try
        {
            EntityObject sysChatterObj, destinationObj, configObj;
            MessageResult result;
            DataTable messages;
            string oldContent;
            string delQuery;
            string chatterTableName = GlobalVars.ConfToken.ObjectsConfiguration[DestinationObjectName].TableName;

            configObj = new EntityObject("sysChatter_Config", "ObjectName = '" + EscapeSql(DestinationObjectName) + "'",
                GlobalVars.ConfToken);
            // The message is located by its id, and its current row gives the old content that is
            // needed below.
            sysChatterObj = new EntityObject("SysChatter", string.Format("[MessageId] = '{0}'", EscapeSql(MessageId.ToString())),
                GlobalVars.ConfToken);

            destinationObj = new EntityObject(DestinationObjectName,
                $"{chatterTableName}.{configObj["ObjectPK"]} = '{EscapeSql(DestinationObjectId)}'",
                GlobalVars.ConfToken);

            // Only update rights on SysChatter are checked; the destination record is loaded for
            // the notification title.
            if (!sysChatterObj.CanUpdate)
            {
                throw new LocalizedException("Not enough credentials to send message",
                    LocalizedException.SeverityTypes.Warning, "Security Warning");
            }

            // The old text is kept before it is overwritten, because notices are matched by their
            // message text.
            oldContent = sysChatterObj["Content"].ToString();

            sysChatterObj["Content"] = Content;
            sysChatterObj["ContentMarked"] = ContentMarked;

            if (!sysChatterObj.Update())
            {
                throw new LocalizedException("Error sending message", LocalizedException.SeverityTypes.Error);
            }

            if (Attachments != null && Attachments.Count() > 0)
            {
                foreach (ChatterAttachment att in Attachments)
                {
                    DocumentManager.SetDocument("SysChatter", sysChatterObj["MessageId"].ToString(),
                        att.name, "diskfile", att.base64, null, null, null, "upload", false,
                        false, GlobalVars.ConfToken);
                }
            }

            // The read-back through the view gives the result the view-computed author, avatar and
            // attachment count.
            messages = sysChatterObj.GetDataView("sysChatterMessages", 0, 5000,
                string.Format("[MessageId] = '{0}'", sysChatterObj["MessageId"].ToString()), "", "");

            if (messages.Rows.Count > 0)
            {
                result = new MessageResult()
                {
                    messageId = Guid.Parse(messages.Rows[0]["MessageId"].ToString()),
                    avatar = messages.Rows[0]["Avatar"].ToString(),
                    author = messages.Rows[0]["Author"].ToString(),
                    userOwner = messages.Rows[0]["UserOwner"].ToString(),
                    insertionDate = Convert.ToDateTime(messages.Rows[0]["InsertionDate"]),
                    content = messages.Rows[0]["Content"].ToString(),
                    contentMarked = messages.Rows[0]["ContentMarked"].ToString(),
                    parentMessage = messages.Rows[0]["DestinationParentMessage"].ToString(),
                    attachmentsCount = Convert.ToInt16(messages.Rows[0]["AttachmentsCount"])
                };
            }
            else
            {
                result = new MessageResult();
            }

            //Update Notifications
            delQuery = string.Format(
                "DELETE FROM Notices WHERE ObjectName = '{0}' and ObjectWhere = '{1}' and [Message] = '{2}'",
                EscapeSql(DestinationObjectName), $"{chatterTableName}.{configObj["ObjectPK"]} = ''{EscapeSql(DestinationObjectId)}''",
                EscapeSql(oldContent));

            sysChatterObj.DataManager.ExecuteSql(delQuery);

            // Notify Mentions

            List<Mention> list = new List<Mention>();
            if (Util.ConvertToBoolean(configObj["ObriviaNotification"]) ||
                Util.ConvertToBoolean(configObj["EmailNotification"]))
            {
                list = JsonSerializer.Deserialize<List<Mention>>(Mentions);
            }

            if (list.Count > 0)
            {
                Translator tr = new Translator();
                // This lookup uses the table-qualified key, like the destination record above, and
                // it feeds the description fallback for the title.
                EntityObject destinationtObj =
                    new EntityObject(DestinationObjectName,
                        $"{chatterTableName}.{configObj["ObjectPK"]} = '{EscapeSql(DestinationObjectId)}'",
                        GlobalVars.ConfToken);

                object? objTitle = !Util.IsBlank(configObj["Title"])
                    ? destinationObj[configObj["Title"].ToString()]
                    : destinationtObj.ParseString(tr.Translate(destinationtObj.Configuration.ParsedDescription), false)
                        .ToString();

                var notifTitle =
                    $"{tr.Translate("You have been mentioned in a message from ", eTranslation_Areas.App)}{objTitle}";

                //OBRIVIA Notification
                if (Util.ConvertToBoolean(configObj["ObriviaNotification"]))
                {
                    // Same notice shape as in SetMessage, so a later edit or delete can find it
                    // again by record and text.
                    EntityObject notice = new EntityObject("sysNotice", GlobalVars.ConfToken)
                    {
                        ["NoticeId"] = Guid.NewGuid().ToString(),
                        ["Title"] = notifTitle,
                        ["Message"] = Content,
                        ["ReminderTime"] = DateTime.Now,
                        ["ExpiryTime"] = DateTime.Now.AddDays(7),
                        ["MethodName"] = "app",
                        ["AllUsers"] = 0,
                        ["InsertDate"] = DateTime.Now,
                        ["TargetId"] = "current",
                        ["ObjectName"] = DestinationObjectName,
                        ["ObjectWhere"] = $"{chatterTableName}.{configObj["ObjectPK"]} = '{DestinationObjectId}'",
                        ["TypeId"] = "object",
                        ["PageTypeId"] = "view"
                    };

                    if (notice.InsertProcess(notice.TableName))
                    {
                        foreach (Mention usr in list)
                        {
                            EntityObject noticeUser = new EntityObject("sysNoticeUser", GlobalVars.ConfToken)
                            {
                                ["NoticeId"] = notice["NoticeId"],
                                ["UserId"] = usr.id.ToString()
                            };

                            noticeUser.InsertProcess(noticeUser.TableName);
                        }
                    }
                }

                //Email Notification
                if (Util.ConvertToBoolean(configObj["EmailNotification"]))
                {
                    if (Config.AppSettings.Contains("AppPath") && !Util.IsBlank(Config.AppSettings["AppPath"].Value))
                    {
                        string appPath = Config.AppSettings["AppPath"].Value;
                        ChatterLink = @"<table border=""0"" cellpadding=""0"" cellspacing=""0"" role=""presentation"" style=""border-collapse: separate; line-height: 100%;"">" +
                                      "<tbody><tr>" +
                                      "<td align=\"center\" bgcolor=\"#2DB7B0\" role=\"presentation\" style=\"border:none;border-radius:30px;background:#2DB7B0;padding:5px;\" valign=\"middle\">" +
                                      $" <a href = \"{string.Format("{0}/index?u={1}", appPath, ChatterLink)}\" target=\"_blank\" style=\"display:inline-block;background: #2DB7B0;color:white;font-family:Poppins,Helvetica Neue,Helvetica,Arial,Lucida Grande,sans-serif!important;font-size:13px;font-weight:600;line-height:16px;margin:0;text-decoration:none;text-transform:none;padding:8px 18px;border-radius:30px;\" data-linkindex=\"0\"> " +
                                      $"{tr.Translate("View message", eTranslation_Areas.App)}" + "  </a>" +
                                      "</td></tr></tbody></table>  ";
                    }
                    else
                    {
                        ChatterLink = "";
                    }

                    // The images and the template body are built inline here, and the template is
                    // read straight from Mails_Templates on each call without the cache. All seven
                    // placeholders are then filled in the body.
                    string logo = Util.imgPathToB64(GlobalVars.ConfToken.MapFrontPath(sysChatterObj.DataManager
                        .GetValue("select isnull(Logo,'~/img/logo.png') From Interfaces where InterfaceName = 'webdefault' ")
                        .ToString()));
                    string usrAvatarImg = Util.imgPathToB64(GlobalVars.ConfToken.MapFrontPath(result.avatar));
                    string notificationImg =
                        Util.imgPathToB64(GlobalVars.ConfToken.MapFrontPath(
                            "~/img/mails/messageNotification.png"));
                    string template = sysChatterObj.DataManager.GetValue(
                        "select Body from Mails_Templates Where [Name] = 'notificationChatterTemplate'").ToString();

                    template = template.Replace("{{b64Logo}}", logo).Replace("{{b64Image}}", notificationImg)
                        .Replace("{{message}}", tr.Translate("You have new messages", eTranslation_Areas.App));
                    template = template.Replace("{{b64Avatar}}", usrAvatarImg).Replace("{{mentioned}}",
                        result.author + tr.Translate(" has mentioned you.", eTranslation_Areas.App));
                    template = template.Replace("{{link}}", ChatterLink).Replace("{{sent}}",
                        tr.Translate("sent by ", eTranslation_Areas.App));
                    template = template.Replace("{{contentMessage}}", Content);
                    foreach (Mention user in list)
                    {
                        if (!Util.IsBlank(user.email))
                        {
                            try
                            {
                                // Uses a different SendTemplateMail overload from SetMessage,
                                // passing the filled template in two arguments and an empty
                                // string. A failure for one recipient is swallowed.
                                Mail.SendTemplateMail(user.email.ToString(), notifTitle, template, template, "");
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
        }
    }

    /*DeleteMessage*/
    public static bool DeleteMessage(string MessageId, string DestinationObjectName, string DestinationObjectId)
    {
        // Deletes one message after checking delete rights on SysChatter, then removes the notices
        // that matched its text. Returns true on success and throws in every other case.
        try
        {
            EntityObject sysChatterObj, configObj;
            string content;
            string chatterTableName = GlobalVars.ConfToken.ObjectsConfiguration[DestinationObjectName].TableName;

            configObj = new EntityObject("sysChatter_Config", "ObjectName = '" + EscapeSql(DestinationObjectName) + "'",
                GlobalVars.ConfToken);
            sysChatterObj = new EntityObject("SysChatter", string.Format("[MessageId] = '{0}'", EscapeSql(MessageId.ToString())),
                GlobalVars.ConfToken);

            if (!sysChatterObj.CanDelete)
            {
                throw new LocalizedException("Not enough credentials to delete message",
                    LocalizedException.SeverityTypes.Warning, "Security Warning");
            }

            // The text is read before deletion because it is the key for finding the related
            // notices.
            content = sysChatterObj["Content"].ToString();

            if (!sysChatterObj.Delete())
            {
                throw new LocalizedException("Error delete message", LocalizedException.SeverityTypes.Error);
            }
            else
            {
                string query = string.Format(
                    "DELETE FROM Notices WHERE ObjectName = '{0}' and ObjectWhere = '{1}' and [Message] = '{2}'",
                    EscapeSql(DestinationObjectName), $"{chatterTableName}.{configObj["ObjectPK"]} = ''{EscapeSql(DestinationObjectId)}''",
                    EscapeSql(content));
                // Notice cleanup runs only after a successful delete; the result of this statement
                // is not checked.
                sysChatterObj.DataManager.ExecuteSql(query);
            }
            

            return true;
        }
        catch (Exception ex)
        {
            throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
        }
    }

    /*SetMentions*/

    [Serializable]
    public class MessageResult
    {
        /// <summary>
        /// The fields of MessageResult are filled from the sysChatterMessages view columns of the
        /// same names.
        /// </summary>
        public Guid messageId;
        public string avatar;
        public string author;
        public string userOwner;
        public DateTime insertionDate;
        public string content;
        public string contentMarked;
        public string parentMessage;
        public int attachmentsCount;
        public string loginOwner;

        /// <summary>
        /// Starts empty and is never filled by this class.
        /// </summary>
        public List<DocumentResult> attachments = new List<DocumentResult>();
    }

    public class MentionsResult
    {
        /// <summary>
        /// Filled from the id column of the mentions view.
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Empty when the view has no avatar column or returns the blank placeholder avatar.
        /// </summary>
        public string avatar { get; set; }
        /// <summary>
        /// SetMentions always sets this to contact.
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// Stays null unless the view's email passes the address pattern in SetMentions.
        /// </summary>
        public string email { get; set; }
    }

    public class MentionsConfig
    {
        /// <summary>
        /// Pairs the mention candidates with the config's custom options text.
        /// </summary>
        public List<MentionsResult> mentionsResult { get; set; }
        public string customOptions { get; set; }
    }

    public static MentionsConfig SetMentions(string ObjectName)
    {
        // Builds the mention candidates for an object name. The config row names the entity and
        // view to read; up to 5000 rows are read, each row must have id and name columns, and the
        // avatar and email columns are optional.
        try
        {
            EntityObject configObj;
            MentionsConfig customMentions = new MentionsConfig();
            List<MentionsResult> mentionsList = new List<MentionsResult>();

            configObj = new EntityObject("sysChatter_Config", "ObjectName = '" + EscapeSql(ObjectName) + "'", GlobalVars.ConfToken);

            // Rights and data come from the entity named by ObjectNameMentions, not from the
            // object being discussed.
            EntityObject entity = new EntityObject(configObj["ObjectNameMentions"].ToString(), GlobalVars.ConfToken);

            DataTable users = entity.GetDataView(configObj["ViewNameMentions"].ToString(), 0, 5000, "", "", "");

            foreach (DataRow row in users.Rows)
            {
                MentionsResult res;
                // A placeholder avatar maps to an empty string so clients can show their own
                // default, and any other path is resolved to a URL.
                res = new MentionsResult()
                {
                    id = row["id"].ToString(),
                    name = row["name"].ToString(),
                    avatar = users.Columns.Contains("avatar") ?
                        (row["avatar"].ToString() == "~/img/Avatars/avatar_blank.png"
                            ? ""
                            : GlobalVars.ConfToken.ResolveUrl(row["avatar"].ToString())) : "",
                    type = "contact"
                };
                
                // The email is kept only when the column exists and matches a simple local@domain
                // pattern; for example, name@host passes without a dot, while name@host. fails on
                // the trailing dot.
                if (users.Columns.Contains("email") && Regex.IsMatch(row["email"].ToString(),
                        "^[a-zA-Z0-9.!#$%&'*+/=?^_`{|}~-]+@[a-zA-Z0-9-]+(?:\\.[a-zA-Z0-9-]+)*$"))
                {
                    res.email = row["email"].ToString();
                }

                mentionsList.Add(res);
            }

            customMentions.mentionsResult = mentionsList;
            // CustomOptionsMentions is passed through as stored in the config row.
            customMentions.customOptions = configObj["CustomOptionsMentions"].ToString() ?? "";
            return customMentions;
        }
        catch (Exception ex)
        {
            throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
        }
    }
}
