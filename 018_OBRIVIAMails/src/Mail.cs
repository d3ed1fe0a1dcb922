/*
 * Builds and sends e-mail through System.Net.Mail, or through MailKit with OAuth2 for accounts
 * whose auth type is "token", and reads mail settings, templates and template subjects from the
 * configuration database. Every SendTemplateMail overload ends in the full overload, which fills a
 * MailMessage, picks the sender, optionally wraps the body in a named template, checks attachment
 * sizes against app settings and sends. The sender account comes from the logged-in user's token
 * first, then from the entity's token. Each database helper opens its own DataManager on
 * "ConfConnectionString" and closes it in finally. The password change and account tester report
 * through a ProcessHelper passed by ref and never throw.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using System.Net.Mail;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Security;
using OBRIVIA.Web;
using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.Processing;
using OBRIVIA.Utilities.General;
using MailKit.Security;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Linq;
using System.Text;
using OBRIVIA.Interfaces;

namespace OBRIVIA.Mails
{
    /// <summary>
    /// Holds no state: all members are static, so every call stands alone apart from the shared
    /// GlobalVars and Config objects it reads.
    /// </summary>
    public class Mail
    {
        /// <summary>
        /// Según la entidad, se obtienen los elementos de configuración
        /// </summary>
        /// <param name="ObjectName">Entidad de la que se requiere obtener el objeto</param>
        /// <returns></returns>
        public static MailObjectSettings GetConfigObj(string ObjectName)
        {
            DataManager DM = new DataManager("ConfConnectionString");
            try
            {
                // Single quotes in the name are doubled so a name such as O'Neil still matches its
                // row; only the first matching row is read.
                DataTable dt = DM.DataTable("SELECT TOP 1 * FROM Mails_Objects_Config WHERE ObjectName = '" + ObjectName?.Replace("'", "''") + "';");
                if (dt.Rows.Count > 0)
                {
                    return new MailObjectSettings()
                    {
                        EmailField = dt.Rows[0]["EmailField"].ToString(),
                        DomainFilter = Util.ConvertToBoolean(dt.Rows[0]["DomainFilter"]),
                        KeyProperty = dt.Rows[0]["KeyProperty"].ToString()
                    };
                }
                else
                {
                    // A missing row gives null, not an empty settings object, so callers must
                    // check for null.
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a column missing from the row, is rethrown as a
                // LocalizedException that wraps the original.
                throw new LocalizedException(ex, "Error getting categories.", Exceptions.LocalizedException.SeverityTypes.Error);
            }
            finally
            {
                // Runs after both return paths and after a throw, so the connection is released in
                // every case.
                DM.Close();
            }
        }

        /// <summary>
        /// This method send template mails
        /// </summary>
        /// <param name="EMail">mail to</param>
        /// <param name="subject">subject</param>
        /// <param name="Body">mail body</param>
        /// <param name="TemplateName">template name</param>
        /// <param name="ReportsList">attachments</param>
        /// <returns></returns>
        public static bool SendTemplateMail(string EMail, string subject, string Body, string TemplateName, List<System.Net.Mail.Attachment> ReportsList, EntityObject Entity = null, string ReplyTo = null, string CC = null)
        {
            // Body is passed as both the HTML and the plain-text body, From is empty so the sender
            // falls back to the account or the configured address, and a null SmtpServer selects
            // the configured client.
            return SendTemplateMail(EMail, subject, Body, Body, TemplateName, ReportsList, "", null, Entity, ReplyTo, CC);
        }

        public static bool SendTemplateMail(string EMail, string subject, string Body, string From, string CC, string FromName, string ReplyTo)
        {
            // No template and no attachments; the sender is the given From, with FromName as the
            // display name when it is not blank.
            return SendTemplateMail(EMail, subject, Body, Body, "", null, From, null, null, ReplyTo, CC, FromName);
        }

        public static bool SendTemplateMail(string EMail, string subject, string Body, string From, string CC, string FromName, string ReplyTo, string CCO)
        {
            // Same as the overload above, with CCO added as blind copies.
            return SendTemplateMail(EMail, subject, Body, Body, "", null, From, null, null, ReplyTo, CC, FromName, CCO);
        }

        /// <summary>
        /// This method send template mails
        /// </summary>
        /// <param name="EMail">mail to</param>
        /// <param name="subject">subject</param>
        /// <param name="Body">mail body</param>
        /// <param name="TemplateName">template name</param>
        /// <param name="ReportsList">attachments</param>
        /// <param name="From">From</param>
        /// <param name="SmtpServer">Smtp Server</param>
        /// <returns></returns>
        public static bool SendTemplateMail(string EMail, string subject, string HTMLBody, string TextBody, string TemplateName, List<System.Net.Mail.Attachment> ReportsList, string From, SmtpClient SmtpServer, EntityObject Entity = null, string ReplyTo = null, string CC = null, string FromName = "", string CCO = null, MailMessage? m = null)
        {
            // A message passed in by the Base64 image overload already holds an HTML view with
            // linked images; either way the message is disposed in finally, so a caller's message
            // cannot be reused afterwards.
            if(m==null)
                m = new MailMessage();

            EmailAccount UserEmailAccount = null;
            // The logged-in user's token wins over the entity's; when neither is present
            // UserEmailAccount stays null and the sender must come from From or the configured
            // default.
            if (GlobalVars.IsLoggedIn && !Util.IsBlank(GlobalVars.ConfToken))
            {
                UserEmailAccount = GlobalVars.ConfToken.UserSecurity.EmailAccountSettings;
            }
            else if (!Util.IsBlank(Entity) && !Util.IsBlank(Entity.ConfToken))
            {
                UserEmailAccount = Entity.ConfToken.UserSecurity.EmailAccountSettings;
            }


            try
            {
                //opciones de envío de mesnajes
                m.Subject = subject;


                if (EMail.Contains(";"))
                {
                    foreach (string to in EMail.Split(';'))
                    {
                        if (!Util.IsBlank(to.Trim()))
                        {
                            m.To.Add(to);
                        }
                    }
                }
                else
                {
                    m.To.Add(EMail);
                }

                // Sender order: explicit From, then the account's address with its visible name;
                // if both are blank, From stays unset until the configured default is applied.
                if (!Util.IsBlank(From))
                {
                    if (!Util.IsBlank(FromName))
                    {
                        m.From = new MailAddress(From, FromName);
                    }
                    else
                    {
                        m.From = new MailAddress(From);
                    }
                }
                else if (UserEmailAccount != null && !Util.IsBlank(UserEmailAccount.Account))
                {
                    if (!Util.IsBlank(UserEmailAccount.VisibleName))
                    {
                        m.From = new MailAddress(UserEmailAccount.Account, UserEmailAccount.VisibleName);
                    }
                    else
                    {
                        m.From = new MailAddress(UserEmailAccount.Account);
                    }
                }

                // Reply-To, CC and the blind copies below are split on ';' the same way as the To
                // list.
                if (!Util.IsBlank(ReplyTo))
                {
                    if (ReplyTo.Contains(";"))
                    {
                        foreach (string to in ReplyTo.Split(';'))
                        {
                            if (!Util.IsBlank(to.Trim()))
                            {
                                m.ReplyToList.Add(new MailAddress(to));
                            }
                        }
                    }
                    else
                    {
                        m.ReplyToList.Add(new MailAddress(ReplyTo));
                    }
                }

                if (!Util.IsBlank(CC))
                {
                    if (CC.Contains(";"))
                    {
                        foreach (string to in CC.Split(';'))
                        {
                            if (!Util.IsBlank(to.Trim()))
                            {
                                m.CC.Add(to);
                            }

                        }
                    }
                    else
                    {
                        m.CC.Add(CC);
                    }
                }

                //BCO
                if (!Util.IsBlank(CCO))
                {
                    if (CCO.Contains(";"))
                    {
                        foreach (string to in CCO.Split(';'))
                        {
                            if (!Util.IsBlank(to.Trim()))
                            {
                                m.Bcc.Add(to);
                            }

                        }
                    }
                    else
                    {
                        m.Bcc.Add(CCO);
                    }
                }

                // The template only changes the HTML body and the subject; TextBody is sent as
                // given.
                if (!Util.IsBlank(TemplateName))
                {
                    HTMLBody = GetMailTemplate(TemplateName, HTMLBody, Entity);
                    m.Subject = GetMailSubject(TemplateName, subject);
                }


                // The HTML view goes to index 0, ahead of any view already on the message, while
                // Body stays plain text with IsBodyHtml false, so the message carries a text body
                // plus an HTML alternative.
                AlternateView htmlView = AlternateView.CreateAlternateViewFromString(HTMLBody, null, "text/html");
                m.AlternateViews.Insert(0, htmlView);

                m.Body = TextBody;
                m.BodyEncoding = System.Text.Encoding.UTF8;
                m.IsBodyHtml = false;

                //si se agregan documentos como archivos adjuntos, se agregan
                decimal TotalSizeMail = 0;
                if (ReportsList != null)
                {
                    foreach (System.Net.Mail.Attachment a in ReportsList)
                    {

                        // Sizes are measured only when at least one limit setting has a value;
                        // otherwise TotalSizeMail stays 0 and no limit is checked.
                        if ((Config.AppSettings.Contains("MaxSizeMail") && !Util.IsBlank(Config.AppSettings["MaxSizeMail"].Value)) || (Config.AppSettings.Contains("MaxSizeAttachment") && !Util.IsBlank(Config.AppSettings["MaxSizeAttachment"].Value)))
                        {
                            // Bytes to megabytes: a 3,145,728-byte stream gives 3; with
                            // MaxSizeAttachment set to 2 the next check throws.
                            decimal SizeAttachmentmb = (decimal)(a.ContentStream.Length / 1048576.0);
                            //attachment
                            if (Config.AppSettings.Contains("MaxSizeAttachment") && !Util.IsBlank(Config.AppSettings["MaxSizeAttachment"].Value) && SizeAttachmentmb > Convert.ToInt32(Config.AppSettings["MaxSizeAttachment"].Value))
                            {
                                throw new LocalizedException("Document " + a.Name + " exceeds the size limit");
                            }
                            TotalSizeMail += SizeAttachmentmb;
                        }
                        try
                        {
                            m.Attachments.Add(a);
                        }
                        catch (Exception ex)
                        {
                            throw new InvalidOperationException("Error attaching document " + a.Name, ex);
                        }
                    }

                    //total mail
                    if (Config.AppSettings.Contains("MaxSizeMail") && !Util.IsBlank(Config.AppSettings["MaxSizeMail"].Value) && TotalSizeMail > Convert.ToInt32(Config.AppSettings["MaxSizeMail"].Value))
                    {
                        throw new LocalizedException("Could Not send mail because the mail size exceeds the limit");
                    }
                }

                //se envía el correo
                if (SmtpServer == null)
                {
                    // The default From is applied only on this path; with a caller-supplied
                    // SmtpServer the message goes out with whatever From was set above.
                    SmtpClient SmtpMsn = Config.MailClient.Client;
                    if (Util.IsBlank(m.From))
                    {
                        m.From = m.From = new MailAddress(Config.MailClient.FromAddress);
                    }

                    if (UserEmailAccount != null)
                    {
                        // Token accounts skip System.Net.Mail: the message is converted to a
                        // MimeMessage and sent over MailKit with OAuth2, and the method returns
                        // here, with finally still disposing the message.
                        if (UserEmailAccount.AuthTypeId == "token")
                        {
                            string token = Processes.getMailToken(UserEmailAccount.MailAccountId);
                            // A null token means the account has no usable token yet; the
                            // exception is wrapped again by the outer catch.
                            if (token == null)
                            {
                                throw new LocalizedException("Need user authentication first.");
                            }
                            using (var client = new MailKit.Net.Smtp.SmtpClient())
                            {
                                client.Connect(UserEmailAccount.SMTPHost, UserEmailAccount.SMTPPort, SecureSocketOptions.Auto);
                                client.Authenticate(new SaslMechanismOAuth2(UserEmailAccount.UserName, token));
                                client.Send(MimeKit.MimeMessage.CreateFromMailMessage(m));

                                client.Disconnect(true);
                            }
                            return true;
                        }

                        // The account's host and credentials go on a client of its own, so the
                        // shared Config client keeps its settings for later sends.
                        SmtpMsn = new SmtpClient();
                        SmtpMsn.Host = UserEmailAccount.SMTPHost;
                        SmtpMsn.Credentials = new NetworkCredential(UserEmailAccount.UserName, UserEmailAccount.MailPassword);
                        SmtpMsn.Port = UserEmailAccount.SMTPPort;
                        SmtpMsn.EnableSsl = UserEmailAccount.UseSSL;
                    }

                    // Any non-null value of this setting switches to international delivery
                    // format; the value itself is not read.
                    if (Config.AppSettings["SmptDeliveryFormat"].Value != null)
                    {
                        SmtpMsn.DeliveryFormat = SmtpDeliveryFormat.International;
                    }

                    SmtpMsn.Send(m);

                }
                else
                {
                    // The caller's client gets the same delivery-format rule before sending.
                    if (Config.AppSettings["SmptDeliveryFormat"].Value != null)
                    {
                        SmtpServer.DeliveryFormat = SmtpDeliveryFormat.International;
                    }

                    SmtpServer.Send(m);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every failure is wrapped here, including the size and token exceptions thrown
                // above, so callers see this message with the cause as the inner exception.
                throw new LocalizedException(ex, "Could Not send template mail");
            }
            finally
            {
                // Disposing the message also disposes its attachments and views, so the
                // attachments in ReportsList cannot be reused after this call.
                m.Dispose();
            }
        }

        /// <summary>
        /// Each dictionary key is text to find in HTMLBody and each value is a Base64 image,
        /// optionally a data URI; images get content IDs embeddedImage0, embeddedImage1 and so on
        /// in enumeration order and are all declared as image/jpeg.
        /// </summary>
        public static bool SendTemplateMail(string Email, string subject, string HTMLBody, Dictionary<string, string> b64Images)
        {
            List<LinkedResource> LinkedResources = new List<LinkedResource>();
            int ImageIndex = 0;
            foreach (var item in b64Images)
            {
                
                var image = new LinkedResource(new MemoryStream(Convert.FromBase64String(FixBase64ForImage(item.Value))), "image/jpeg");
                image.ContentId = $"embeddedImage{ImageIndex}";

                // Every occurrence of the key is replaced, so a key such as "{{logo}}" becomes
                // "cid:embeddedImage0" and an img src using it resolves to the linked resource.
                HTMLBody = HTMLBody.Replace(item.Key, $"cid:{image.ContentId}");
                LinkedResources.Add(image);
                ImageIndex++;
                
            }
            MailMessage MailMess = new MailMessage();
            // Create an alternate view
            var alternateView = AlternateView.CreateAlternateViewFromString(HTMLBody, null, "text/html");
            foreach (var item in LinkedResources)
            {
                alternateView.LinkedResources.Add(item);
            }

            MailMess.AlternateViews.Add(alternateView);

            // The prepared message carries the view with the linked images; the main overload then
            // places its own HTML view ahead of it, so the view with the images stays last.
            return (SendTemplateMail(Email, subject, HTMLBody, "", "", null, "", null, null, null, null, "", null, MailMess));


        }

        public static string FixBase64ForImage(string Image)
        {
            // The prefix group is optional and the capture takes the first run of Base64
            // characters and whitespace; if nothing matches, the input is kept as it is.
            var regex = new Regex(@"(?:data:.*?;base64,)?(?<base64>[A-Za-z0-9+/=\s]+)");
            var match = regex.Match(Image);
            Image = match.Success ? match.Groups["base64"].Value : Image;

            var sbText = new StringBuilder(Image,
              Image.Length);
            // Only CRLF pairs and spaces are removed: "data:image/png;base64,AAAA BBBB" becomes
            // "AAAABBBB".
            sbText.Replace("\r\n", String.Empty);
            sbText.Replace(" ", String.Empty);
            return sbText.ToString();
        }
        /// <summary>
        /// This method send template mail without attachment
        /// </summary>
        /// <param name="Email">mail to</param>
        /// <param name="subject">sbuject</param>
        /// <param name="Body">mail body</param>
        /// <param name="TemplateName">template name</param>
        /// <returns></returns>
        public static bool SendTemplateMail(string Email, string subject, string HTMLBody, string TextBody, string TemplateName)
        {
            // Uses the configured client and the sender fallback, with no attachments.
            return SendTemplateMail(Email, subject, HTMLBody, TextBody, TemplateName, ReportsList: null, From: "", SmtpServer: null);
        }

        /// <summary>
        /// This method send template mail
        /// </summary>
        /// <param name="EMail">mail to</param>
        /// <param name="subject">sbuject</param>
        /// <param name="Body">mail body</param>
        /// <param name="TemplateName">template name</param>
        /// <param name="ReportsList">attachments</param>
        /// <returns></returns>
        public static bool SendTemplateMail(string EMail, string subject, string Body, string TemplateName, ArrayList docs = null, EntityObject Entity = null, string ReplyTo=null, string CC=null)
        {
            try
            {
                List<System.Net.Mail.Attachment> ReportsList = new List<System.Net.Mail.Attachment>();
                if (docs != null)
                {
                    // Every element must be a string path; a non-string element throws
                    // InvalidCastException, which is wrapped below.
                    foreach (string doc in docs)
                    {
                        try
                        {
                            // A path that cannot be opened is skipped without notice, so the mail
                            // still goes out without that file.
                            ReportsList.Add(new System.Net.Mail.Attachment(doc));
                        }
                        catch (Exception)
                        {

                        }
                    }
                }

                // Goes through the List overload, which sends Body as both the HTML and the text
                // body.
                return SendTemplateMail(EMail, subject, Body, TemplateName, ReportsList, Entity, ReplyTo, CC);
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Could Not send template mail");
            }
        }

        /// <summary>
        /// This method returns the mail Template 
        /// </summary>
        /// <param name="TemplateName">Template name</param>
        /// <param name="Msg">Body message</param>
        /// <returns></returns>
        public static string GetMailTemplate(string TemplateName, string Msg, EntityObject Entity)
        {
            DataManager DM = null;
            try
            {
                DM = new DataManager("ConfConnectionString");
                // Quotes in the name are doubled before the lookup; a missing row or a blank Body
                // selects the else branch below.
                object Template = DM.GetValue(string.Format("select Body from Mails_Templates where name='{0}'", TemplateName?.Replace("'", "''")));
                if (!Util.IsBlank(Template))
                {
                    // Order of substitution: {{Msg}} first, then the token's default variables,
                    // then one {{Key}} per entity property, so a template "<p>{{Msg}}</p>{{Code}}"
                    // with Msg "Hi" and Code "A1" gives "<p>Hi</p>A1".
                    string body = Template.ToString().Replace("{{Msg}}", Msg);
                    if (GlobalVars.IsLoggedIn && !Util.IsBlank(GlobalVars.ConfToken))
                    {
                        body = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(body );
                    }
                    else if (!Util.IsBlank(Entity) && !Util.IsBlank(Entity.ConfToken))
                    {
                        body = Entity.ConfToken.UserSecurity.ParseDefaultVars(body );
                    }

                    if (!Util.IsBlank(Entity))
                    {
                        foreach (KeyValuePair<string, ObjectProperty> item in Entity.Properties())
                        {
                            body = body.Replace("{{" + item.Key + "}}", Entity[item.Key].ToString());
                        }
                    }
                    return body;
                }
                else
                {
                    // Without a template the message itself is returned, still run through the
                    // default variables, but entity {{Key}} placeholders are left as they are.
                    string body = Msg;
                    if (GlobalVars.IsLoggedIn && !Util.IsBlank(GlobalVars.ConfToken))
                    {
                        body = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(Msg);
                    }
                    else if (!Util.IsBlank(Entity) && !Util.IsBlank(Entity.ConfToken))
                    {
                        body = Entity.ConfToken.UserSecurity.ParseDefaultVars(Msg );
                    }
                    return body;
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error building Template Mail");
            }
            finally
            {
                DM?.Close();
            }
        }


        /// <summary>
        /// This method returns the subjecto of the mail template
        /// </summary>
        /// <param name="TemplateName">Template name</param>
        /// <param name="Msg">subject</param>
        /// <returns></returns>
        public static string GetMailSubject(string TemplateName, string subject)
        {
            DataManager DM = null;
            try
            {
                DM = new DataManager("ConfConnectionString");
                object Template = DM.GetValue(string.Format("select isnull(subject,'') as subject from Mails_Templates where name='{0}'", TemplateName?.Replace("'", "''")));
                // ISNULL turns a null subject into '', and a missing template row makes Template
                // null, which becomes '' here so the caller's subject is kept.
                string templateSubject = Convert.ToString(Template);
                // A blank template subject keeps the subject the caller passed.
                if (!Util.IsBlank(templateSubject))
                {
                    return templateSubject;
                }
                else
                    return subject;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error getting subject from Template Mail");
            }
            finally
            {
                DM?.Close();
            }
        }

        /// <summary>
        /// Changes the password only for the account held in the logged-in user's session; if there
        /// is no account or the ID differs, Ret.Success is returned unchanged.
        /// </summary>
        public static bool MailAccountChangePassword(EntityObject Entity, string MailAccountId, string MailPassword, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject Emails = Entity;
                // A null ConfToken throws here; the catch turns that into a false result with the
                // exception stored in Ret.
                EmailAccount EmailAccount = GlobalVars.ConfToken.UserSecurity.EmailAccountSettings;
                if (EmailAccount != null)
                {
                    if (EmailAccount.MailAccountId == MailAccountId)
                    {

                        if (MailPassword != EmailAccount.MailPassword)
                        {
                            Emails["MailPassword"] = MailPassword;
                            // A failed Update sets Ret.Success to false and leaves the cached
                            // password as it was.
                            if (!Emails.Update())
                                Ret.Success = false;
                            else
                            {
                                // The cached settings are changed only after the entity saved, so
                                // later sends in this session use the new password.
                                EmailAccount.MailPassword = MailPassword;
                                Ret.SuccessMessage = "The mail password was changed successfully";
                                Ret.Success = true;
                            }
                        }
                        else
                        {
                            // An unchanged password counts as success but carries a warning
                            // instead of a success message.
                            Ret.WarningMessage = "The mail password was the same";
                            Ret.Success = true;
                        }
                    }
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
        /// Sends a test message with the given subject and no body through a new SmtpClient built
        /// only from the parameters, so the connection details are tried before they are stored.
        /// </summary>
        public static bool MailAccountTester(IEntity Entity, string MailAccountId, string Account, string UserName, string VisibleName, string PopImapHost, string SMTPHost, string MailPassword, int SMTPPort, int PopImapPort, bool UseSSL, string aSubject, string aTo, ref ProcessHelper Ret)
        {
            SmtpClient Smtp = new SmtpClient();
            var Msg = new MailMessage();
            try
            {
                Smtp.Host = SMTPHost;
                Smtp.Credentials = new NetworkCredential(UserName, MailPassword);
                Smtp.Port = SMTPPort;
                Smtp.EnableSsl = UseSSL;

                Msg.Subject = aSubject;

                // Recipients are split on ';' and blank parts skipped, as in SendTemplateMail.
                if (aTo.Contains(";"))
                {
                    foreach (string to in aTo.Split(';'))
                    {
                        if (!Util.IsBlank(to.Trim()))
                        {
                            Msg.To.Add(to);
                        }
                    }
                }
                else
                {
                    Msg.To.Add(aTo);
                }

                if (!Util.IsBlank(Account))
                {
                    if (!Util.IsBlank(VisibleName))
                    {
                        Msg.From = new MailAddress(Account, VisibleName);
                    }
                    else
                    {
                        Msg.From = new MailAddress(Account);
                    }
                }

                if (Smtp != null)
                {
                    Smtp.Send(Msg);
                    Msg.Dispose();
                    Ret.SuccessMessage = "The mail was sent successfully.";
                    Ret.Success = true;
                }

                return Ret.Success;
            }
            catch (Exception ex)
            {
                // Errors are not thrown; the caller reads Ret.LastException to see why the test
                // failed.
                Ret.LastException = ex;
                Ret.Success = false;
                return false;
            }
            finally
            {
                Msg.Dispose();
            }
        }
    }
}
