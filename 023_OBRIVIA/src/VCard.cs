/*
 * Builds a contact card from plain text fields and mails it. The constructor fixes the fields;
 * VCardBody renders them as vCard 2.1 text, while BodyText and BodyHTML render the same fields as
 * readable lines. Send combines all three into one message: the vCard as a card.vcf attachment and
 * the two bodies as alternate views. It uses the signed-in user's own mail account when one is
 * set, otherwise the installation's mail client. Envia_Vcard is the entry point that turns each
 * row of an entity's "vcard" view into a VCard and sends it.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Mime;
using OBRIVIA.Localization;
using OBRIVIA.Web;
using OBRIVIA.Security;
using OBRIVIA.Utilities.General;
using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.Objects;
using System.Data;
using System.Configuration;

namespace OBRIVIA
{
    /// <summary>
    /// All text fields are private and set only by the constructor; Image is the only field that
    /// can be set afterwards, and VCardBody adds it only when it is not blank.
    /// </summary>
    public class VCard
    {
        /// <summary>
        /// First name.
        /// </summary>
        private string FirstName;

        /// <summary>
        /// Last name
        /// </summary>
        private string LastName;

        /// <summary>
        /// Company name.
        /// </summary>
        private string CompanyName;

        /// <summary>
        /// Contact job title
        /// </summary>
        private string JobTitle;

        /// <summary>
        /// Address.
        /// </summary>
        private string StreetAddress;

        /// <summary>
        /// ZIP ocode.
        /// </summary>
        private string Zip;

        /// <summary>
        /// Contact city address
        /// </summary>
        private string City;

        /// <summary>
        /// Country name.
        /// </summary>
        private string CountryName;

        /// <summary>
        /// Phone.
        /// </summary>
        private string Phone;

        /// <summary>
        /// Mobile phone.
        /// </summary>
        private string Mobile;

        /// <summary>
        /// FAX
        /// </summary>
        private string Fax;

        /// <summary>
        /// E-mail.
        /// </summary>
        private string Email;

        /// <summary>
        /// Home page address.
        /// </summary>
        private string HomePage;

        /// <summary>
        /// VCard user id
        /// </summary>
        private string loUid;

        /// <summary>
        /// Contact Image.
        /// </summary>
        public byte[] Image;

        /// <summary>
        /// Contructor por VCard
        /// </summary>
        /// <param name="aFirstName">First name</param>
        /// <param name="aLastName">Last name</param>
        /// <param name="aCompanyName">Company</param>
        /// <param name="aJobTitle">Job title/param>
        /// <param name="aStreetAddress">Address</param>
        /// <param name="aZip">Zipcode</param>
        /// <param name="aCity">City</param>
        /// <param name="aCountryName">Country</param>
        /// <param name="aPhone">Phone number</param>
        /// <param name="aMobile">Mobile phone</param>
        /// <param name="aFax">Fax number</param>
        /// <param name="aEmail">E-mail</param>
        /// <param name="aHomePage">Home page</param>
        /// <param name="aGuid">User identifier</param>
        public VCard(string aFirstName, string aLastName, string aCompanyName, string aJobTitle,
                        string aStreetAddress, string aZip, string aCity, string aCountryName,
                        string aPhone, string aMobile, string aFax, string aEmail, string aHomePage, string aGuid)
        {
            // Values are stored exactly as given, with no checks. A null field is rendered as an
            // empty string by the concatenations and by string.Format further down.
            FirstName = aFirstName;
            LastName = aLastName;
            CompanyName = aCompanyName;
            JobTitle = aJobTitle;
            StreetAddress = aStreetAddress;
            Zip = aZip;
            City = aCity;
            CountryName = aCountryName;
            Phone = aPhone;
            Mobile = aMobile;
            Fax = aFax;
            Email = aEmail;
            HomePage = aHomePage;
            // A blank id is replaced by a fresh GUID, so the UID line always has a value. Two
            // cards built from the same blank id therefore get different UIDs.
            if (Util.IsBlank(aGuid))
                loUid = Guid.NewGuid().ToString();
            else
                loUid = aGuid;
        }

        /// <summary>
        /// Sends VCars to an email
        /// </summary>
        /// <param name="ToEmail">Receiver email address</param>
        public void Send(string ToEmail)
        {
            // Order of work: pick the sender, build the message with the attachment and the two
            // views, configure the SMTP client, then send and dispose.
            Translator lTranslator = new Translator();

            try
            {
                // The installation's address is the default sender, used whenever no user account
                // applies.
                string sFromEmail = Config.MailClient.FromAddress;
                // If exists a specific account use it

                EmailAccount EmailAccount = null;
                
                // A user account is looked up only when someone is logged in and the configuration
                // token is not blank.
                if (GlobalVars.IsLoggedIn && !Util.IsBlank(GlobalVars.ConfToken))
                {
                    EmailAccount = GlobalVars.ConfToken.UserSecurity.EmailAccountSettings;
                };

                if (EmailAccount != null)
                {
                    // The account address replaces the default sender; it is set again with a
                    // display name before sending.
                    sFromEmail = EmailAccount.Account;
                }

                ContentType ctText = new ContentType("text/plain");
                ContentType ctHtml = new ContentType("text/html");

                // The translated label is joined directly to the name, so with "Contact:" and Ann
                // Lee the subject is "Contact:Ann Lee" unless the translation ends with a space.
                string mail_subject = lTranslator.Translate("Contact:", eTranslation_Areas.Web) + FirstName + " " + LastName;
                // The body is left empty because all the readable content is supplied through the
                // alternate views.
                MailMessage Msg = new MailMessage(sFromEmail, ToEmail, mail_subject, "");

                // The vCard text is encoded as UTF-8 to match the CHARSET=utf-8 parameters inside
                // it.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(VCardBody());
                var stream = new MemoryStream();
                stream.Write(bytes, 0, bytes.Length);
                // Write leaves the position at the end of the stream; rewinding makes the
                // attachment read from the first byte instead of finding nothing to read.
                stream.Seek(0, SeekOrigin.Begin);
                ContentType contentType = new ContentType();
                // Sent as a generic octet stream; the receiving client relies on the name card.vcf
                // to recognise the file as a contact card.
                contentType.MediaType = MediaTypeNames.Application.Octet;
                contentType.Name = "card.vcf";
                Attachment attachment = new Attachment(stream, contentType);
                Msg.Attachments.Add(attachment);

                // The plain view is added before the HTML view. In multipart/alternative, mail
                // clients prefer the last part they can show, so HTML is shown where supported.
                AlternateView avText = AlternateView.CreateAlternateViewFromString(
                    BodyText(),
                    ctText
                    );

                Msg.AlternateViews.Add(avText);

                AlternateView avHtml = AlternateView.CreateAlternateViewFromString(
                    BodyHTML(),
                    ctHtml
                    );

                Msg.AlternateViews.Add(avHtml);
                // Without a user account the client is the installation's (Config.MailClient):
                // the MailSettings server.
                SmtpClient client = Config.MailClient.Client;
                // With a user account, the host, credentials, port and SSL flag of the client
                // obtained above are overwritten with that account's settings before sending.
                if (EmailAccount != null)
                {
                    client.Host = EmailAccount.SMTPHost;
                    client.Credentials = new System.Net.NetworkCredential(EmailAccount.UserName, EmailAccount.MailPassword);
                    client.Port = EmailAccount.SMTPPort;
                    client.EnableSsl = EmailAccount.UseSSL;
                    // The From address is set again so that it carries the account's visible name
                    // as well as the address.
                    Msg.From = new MailAddress(EmailAccount.Account, EmailAccount.VisibleName);
                }

                client.Send(Msg);
                // Disposing the message also releases the attachment and its memory stream; this
                // happens only after a successful send.
                Msg.Dispose();
            }
            catch (Exception e)
            {
                // Any failure in building or sending the mail reaches the caller as an
                // InvalidOperationException carrying only the original message text.
                throw new InvalidOperationException(e.Message);
            }
        }

        /// <summary>
        /// Gets the VCard email content in plain text
        /// </summary>
        /// <returns>Plain testo email body</returns>
        public string BodyText()
        {
            // Each line is "label: value" and ends with a literal <BR> followed by a newline. The
            // address is street, city, zip and country joined by semicolons, for example "Main
            // St;Paris;75001;France". The job title is not part of this text.
            Translator lTranslator = new Translator();

            return string.Format(lTranslator.Translate("Name", eTranslation_Areas.Web) + ": {0}" + "<BR>" + System.Environment.NewLine +
                           lTranslator.Translate("Company", eTranslation_Areas.Web) + ": {1}" + "<BR>" + System.Environment.NewLine +
                           lTranslator.Translate("Address", eTranslation_Areas.Web) + ": {2}" + "<BR>" + System.Environment.NewLine +
                           lTranslator.Translate("Phone", eTranslation_Areas.Web) + ": {3}" + "<BR>" + System.Environment.NewLine +
                           lTranslator.Translate("Mobile", eTranslation_Areas.Web) + ": {4}" + "<BR>" + System.Environment.NewLine +
                           lTranslator.Translate("Fax", eTranslation_Areas.Web) + ": {5}" + "<BR>" + System.Environment.NewLine +
                           lTranslator.Translate("Mail", eTranslation_Areas.Web) + ": {6}" + "<BR>" + System.Environment.NewLine +
                           lTranslator.Translate("Web", eTranslation_Areas.Web) + ": {7}" + "<BR>" + System.Environment.NewLine,
                    FirstName + " " + LastName,
                    CompanyName,
                    StreetAddress + ";" + City + ";" + Zip + ";" + CountryName,
                    Phone, Mobile, Fax, Email, HomePage);
        }

        /// <summary>
        /// Gets the VCard email content in HTML
        /// </summary>
        /// <returns>Email HTML body</returns>
        public string BodyHTML()
        {
            Translator lTranslator = new Translator();

            // The same eight values as BodyText, each HTML-encoded; the name placeholder {0} fills
            // both the page title and the Name line. The translated labels are concatenated into
            // the template unencoded, before formatting.
            return string.Format(
                "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 3.2//EN\">" + System.Environment.NewLine +
                "<HTML>" + System.Environment.NewLine +
                "<HEAD>" + System.Environment.NewLine +
                "<META HTTP-EQUIV=\"Content-Type\" CONTENT=\"text/html; charset=utf-8\">" + System.Environment.NewLine +
                "<META NAME=\"Generator\" CONTENT=\"MS Exchange Server version 6.5.7652.24\">" + System.Environment.NewLine +
                "<TITLE>{0}</TITLE>" + System.Environment.NewLine +
                "</HEAD>" + System.Environment.NewLine +
                "<BODY>" + System.Environment.NewLine + "<!-- Converted from text/plain format -->" + System.Environment.NewLine +

                "<P><FONT SIZE=2>" + System.Environment.NewLine +

                lTranslator.Translate("Name", eTranslation_Areas.Web) + ": {0}" + "<BR>" + System.Environment.NewLine +
                lTranslator.Translate("Company", eTranslation_Areas.Web) + ": {1}" + "<BR>" + System.Environment.NewLine +
                lTranslator.Translate("Address", eTranslation_Areas.Web) + ": {2}" + "<BR>" + System.Environment.NewLine +
                lTranslator.Translate("Phone", eTranslation_Areas.Web) + ": {3}" + "<BR>" + System.Environment.NewLine +
                lTranslator.Translate("Mobile", eTranslation_Areas.Web) + ": {4}" + "<BR>" + System.Environment.NewLine +
                lTranslator.Translate("Fax", eTranslation_Areas.Web) + ": {5}" + "<BR>" + System.Environment.NewLine +
                lTranslator.Translate("Mail", eTranslation_Areas.Web) + ": {6}" + "<BR>" + System.Environment.NewLine +
                lTranslator.Translate("Web", eTranslation_Areas.Web) + ": {7}" + "<BR>" + System.Environment.NewLine +

                "<BR>" + System.Environment.NewLine +
                "*~*~*~*~*~*~*~*~*~*<BR>" + System.Environment.NewLine +
                "<BR>" + System.Environment.NewLine +

                "</FONT>" + System.Environment.NewLine +
                "</P>" + System.Environment.NewLine + System.Environment.NewLine +

                "</BODY>" + System.Environment.NewLine +
                "</HTML>",

                System.Net.WebUtility.HtmlEncode(FirstName + " " + LastName),
                System.Net.WebUtility.HtmlEncode(CompanyName),
                System.Net.WebUtility.HtmlEncode(StreetAddress + ";" + City + ";" + Zip + ";" + CountryName),
                System.Net.WebUtility.HtmlEncode(Phone),
                System.Net.WebUtility.HtmlEncode(Mobile),
                System.Net.WebUtility.HtmlEncode(Fax),
                System.Net.WebUtility.HtmlEncode(Email),
                System.Net.WebUtility.HtmlEncode(HomePage));
        }

        /// <summary>
        /// Returns the vcard specification body
        /// </summary>
        /// <returns>VCard body.</returns>
        public string VCardBody()
        {
            // Emits one vCard 2.1 property per line, each ending with Environment.NewLine through
            // AppendLine.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine("BEGIN:VCARD");
            sb.AppendLine("VERSION:2.1");
            // N takes family name first, so Ann Lee gives "N;CHARSET=utf-8:Lee;Ann", while FN
            // below gives "Ann Lee".
            sb.AppendLine("N;CHARSET=utf-8:" + LastName + ";" + FirstName);
            sb.AppendLine("FN;CHARSET=utf-8:" + FirstName + " " + LastName);
            sb.AppendLine("ORG;CHARSET=utf-8:" + CompanyName);
            sb.AppendLine("URL;WORK:" + HomePage);
            sb.AppendLine("TITLE;CHARSET=utf-8:" + JobTitle);
            sb.AppendLine("TEL;WORK;VOICE:" + Phone);
            sb.AppendLine("TEL;WORK;FAX:" + Fax);
            sb.AppendLine("TEL;CELL;VOICE:" + Mobile);
            sb.AppendLine("EMAIL;PREF;INTERNET:" + Email);
            sb.AppendLine("UID:urn:uuid:" + loUid);
            // ADR components are post office box, extended address, street, city, region, postal
            // code and country. The first two and the region are left empty, so Main St, Paris,
            // 75001, France gives ";;Main St;Paris;;75001;France".
            sb.AppendLine("ADR;WORK;ENCODING=QUOTED-PRINTABLE;CHARSET=utf-8:;;" + StreetAddress + ";" +
                            City + ";;" + Zip + ";" + CountryName);
            if (!Util.IsBlank(Image))
            {
                // The whole image is written as one base64 line. The empty line after it closes a
                // BASE64 value in vCard 2.1, so END:VCARD is not read as part of the photo.
                sb.AppendLine("PHOTO;ENCODING=BASE64;TYPE=JPEG:");
                sb.AppendLine(Convert.ToBase64String(Image));
                sb.AppendLine(string.Empty);
            }
            sb.AppendLine("END:VCARD");

            return sb.ToString();
        }

        /// <summary>
        /// Sends a vcard to to an email
        /// </summary>
        /// <param name="Entity">Entity whose vcard view rows are sent</param>
        /// <param name="Ret">Process return object</param>
        /// <param name="email">Email address where vcard is to be sent</param>
        /// <returns> True if the vcard was send, otherwise False </returns>
        public static bool Envia_Vcard(EntityObject Entity, ProcessHelper Ret, string email)
        {
            // Any failure, including a failed send partway through the loop, ends the method with
            // false; cards already mailed for earlier rows stay sent.
            try
            {
                // The rows of the entity's "vcard" view are read with the arguments shown, and
                // each row produces one separate email to the same address.
                foreach (DataRow dr in 
                    Entity.GetDataView("vcard"
                     , 0, 5000, ""
                     , "", "", null, null)
                    .Rows)
                {
                    // Columns are read by name, including "StreetAdress" as spelled. A database
                    // null becomes an empty string through ToString, and an empty "guid" makes the
                    // constructor generate a new UID.
                    VCard lo_VCard = new VCard(dr["FirstName"].ToString(), dr["LastName"].ToString(),
                        dr["CompanyName"].ToString(), dr["JobTitle"].ToString(), dr["StreetAdress"].ToString(),
                        dr["Zip"].ToString(), dr["City"].ToString(), dr["CountryName"].ToString(),
                        dr["Phone"].ToString(), dr["Mobile"].ToString(), dr["Fax"].ToString(),
                        dr["Email"].ToString(), dr["HomePage"].ToString(), dr["guid"].ToString());

                    // Send throws InvalidOperationException on failure, which stops the loop and
                    // is caught below.
                    lo_VCard.Send(email);
                }
                // Success is also reported when the view returns no rows and nothing was sent.
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                // Only the message is kept; the original exception type and stack trace are not
                // passed on to Ret.
                Ret.LastException = new Exception(ex.Message);
                return false;
            }
        }

    }
}
