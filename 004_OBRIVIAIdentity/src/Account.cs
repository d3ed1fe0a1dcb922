/*
 * Static helpers for the identity side of the application: translated sign-in page texts, masked
 * addresses, mail template bodies and images, and user account operations (create, change or reset
 * a password, resend confirmation mails, unlock). The account operations reach ASP.NET Core
 * Identity through the user manager resolved from the current request's services. NewUser is the
 * only one that can fall back to a fresh service scope when there is no request. Each operation
 * reports through the ProcessHelper passed by ref: it sets Success and LastException, returns
 * Success, and stores caught exceptions there instead of letting them propagate. Error texts are
 * translated with the culture of ret.ConfToken's user.
 */
using cyriMex.Identity;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Mails;
using OBRIVIA.Models.Identity;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Processing;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using Microsoft.AspNetCore.Identity;
using System;
using System.Linq;
using System.Net.Mail;
using System.Web;
namespace OBRIVIA.Identity
{
    public class Account
    {
        /// <summary>
        /// Resolves the accessor from the application-wide provider on every access. The result is
        /// null when the accessor isn't registered or no request is in flight, so callers check it
        /// before touching Request or RequestServices.
        /// </summary>
        private static HttpContext CurrentContext => ((IHttpContextAccessor)ServiceProvider.GetService(typeof(IHttpContextAccessor)))?.HttpContext;

        /// <summary>
        /// The request's user manager; like the OWIN one it replaced, it needs a live HttpContext.
        /// </summary>
        internal static ApplicationUserManager<ApplicationUser> UserManager => (ApplicationUserManager<ApplicationUser>)CurrentContext.RequestServices.GetService(typeof(ApplicationUserManager<ApplicationUser>));

        /// <summary>
        /// The language and the translated texts of a sign-in page. Each entry of request.Texts
        /// comes back under its own key, translated into the preferred language.
        /// </summary>
        public static AccountModelInfo AccountModelInfo(AuthInfoRequest request)
        {
            // info starts with its default LoginLanguage; Undefined means that default is kept
            // rather than overridden.
            var info = new AccountModelInfo();
            if (request.PreferredLanguage != AvailableLanguages.Undefined)
                info.LoginLanguage = request.PreferredLanguage;

            var tr = new Translator(info.LoginLanguage.ToStringValue());
            foreach (var text in request.Texts)
                info.Translations[text.Key] = tr.Translate(text.Value, eTranslation_Areas.Identity);

            return info;
        }

        /// <summary>
        /// Shows only the first character of the address before the @; blank or malformed
        /// addresses come back as they are.
        /// </summary>
        public static string CensorEmail(string email)
        {
            // The null-conditional turns a null address into index -1, so null, addresses without
            // @ and addresses starting with @ (index 0) all take the early return below.
            int at = email?.IndexOf('@') ?? -1;
            if (at < 1)
                return email;
            // Keeps the first character, stars out the rest of the local part and keeps the @ and
            // domain: for "user@host", at is 4, giving "u" + "***" + "@host" = "u***@host".
            return email.Substring(0, 1) + new string('*', at - 1) + email.Substring(at);
        }

        /// <summary>
        /// The body of the mail template of the context (Mails_Templates, name
        /// identity{context}Template) with action in its {{Msg}}; without a template the body is
        /// the action alone.
        /// </summary>
        public static string GetTemplate(AuthContext context, string action)
        {
            return Mail.GetMailTemplate("identity" + context + "Template", action, null);
        }

        /// <summary>
        /// Replaces each {{key}} with its translated text, in the order of the texts, so a text may
        /// carry placeholders that later entries fill.
        /// </summary>
        public static void ReplaceEmailTemplateTexts(ref string template, Dictionary<string, string> texts, Translator tr)
        {
            // string.Replace is ordinal and case-sensitive, so a {{Title}} key does not fill
            // {{title}}. A key with no placeholder in the template leaves it unchanged, but its
            // text is still translated.
            foreach (var text in texts)
                template = template.Replace("{{" + text.Key + "}}", tr.Translate(text.Value, eTranslation_Areas.Identity));
        }

        /// <summary>
        /// The images the templates embed, by placeholder: {{b64Logo}} is the logo of the default
        /// interface, when its file is there.
        /// </summary>
        public static Dictionary<string, string> EmailImages
        {
            get
            {
                var images = new Dictionary<string, string>();
                // The query runs on every read of the property, since nothing here caches the
                // result.
                var logo = new DataManager("ConfConnectionString", false).GetValue("select Logo from Interfaces where InterfaceName = 'webdefault'");
                // A blank or missing Logo falls back to the fixed ~-rooted path, and MapFrontPath
                // turns it into the file-system path that File.Exists and ReadAllBytes need.
                string logoPath = ((ICurrent)ServiceProvider.GetService(typeof(ICurrent))).MapFrontPath(Util.IsBlank(logo) ? "~/img/logo.png" : logo.ToString());
                // When the file is missing the dictionary comes back empty, with no {{b64Logo}}
                // entry. Otherwise the value is plain base64 of the file bytes, without any
                // data-URI prefix.
                if (File.Exists(logoPath))
                    images.Add("{{b64Logo}}", Convert.ToBase64String(File.ReadAllBytes(logoPath)));
                return images;
            }
        }

        /// <summary>
        /// Sets a user's password without knowing the old one: a reset token is generated and spent
        /// at once, so only the two matching new passwords are needed. On success the entity's
        /// must-change flag is cleared and saved through UpdateProcess.
        /// </summary>
        public static bool ChangePasswordAdmin(EntityObject entity, string userId, string newPassword, string repeatPassword, ref ProcessManager.ProcessHelper ret)
        {
            var translator = new Translator(ret.ConfToken.UserSecurity.CultureId);

            try
            {
                // Only the match of the two new passwords is checked here. Length and character
                // rules are applied by ResetPasswordAsync, whose first error becomes the message.
                if (newPassword == repeatPassword)
                {
                    // Recogemos el manager mediante el contexto para recoger los datos de la magageUser y conexión
                    var manager = UserManager;
                    // A user id that matches nobody gives a null user, and the token call then
                    // throws; the catch below turns that into a failed result.
                    var user = manager.FindByIdAsync(userId).Result;
                    string code = manager.GeneratePasswordResetTokenAsync(user).Result;
                    var result = manager.ResetPasswordAsync(user, code, newPassword).Result;
                    if (result.Succeeded)
                    {
                        // The flag is written on the entity, not on the Identity user. If
                        // UpdateProcess fails, the password is already changed but the result
                        // reports failure with the entity's exception.
                        entity[ComConstants.COLUMN_USERNAME_MUSTCHANGEPASSWORD] = false;
                        if (entity.UpdateProcess())
                            ret.Success = true;
                        else
                        {
                            ret.LastException = entity.LastException;
                            ret.Success = false;
                        }
                    }
                    else
                    {
                        // Only the first Identity error is reported; an empty error list gives an
                        // ArgumentException with a null message.
                        ret.LastException = new ArgumentException(result.Errors.FirstOrDefault()?.Description);
                        ret.Success = false;
                    }
                }
                else
                {
                    ret.LastException = new LocalizedException(translator.Translate(ComConstants.LITERAL_PASSWORD_REPEAT_NOT_MATCH_ERROR, eTranslation_Areas.Backend));
                    ret.Success = false;
                }

            }
            catch (Exception ex)
            {
                // Any exception, such as a missing HttpContext, is turned into a failed result
                // instead of being rethrown.
                ret.Success = false;
                ret.LastException = ex;
            }
            return ret.Success;
        }

        /// <summary>
        /// Lets the signed-in user change their own password. The user is found by ret.ConfToken's
        /// UserId, not by the entity, and ChangePasswordAsync checks lastPassword against the
        /// stored hash before setting the new one.
        /// </summary>
        public static bool ChangePasswordProcess(EntityObject entity, string lastPassword, string newPassword, string repeatPassword, ref ProcessManager.ProcessHelper ret)
        {
            var translator = new Translator(ret.ConfToken.UserSecurity.CultureId);
            try
            {
                // The checks run in a fixed order: empty fields, then repeat mismatch, then
                // same-as-old. So for last "", new "a", repeat "b" the empty error wins over the
                // mismatch.
                if (string.IsNullOrEmpty(newPassword) || string.IsNullOrEmpty(lastPassword) || string.IsNullOrEmpty(repeatPassword))
                {
                    ret.LastException = new LocalizedException(translator.Translate(ComConstants.LITERAL_PASSWORD_EMPTY_ERROR, eTranslation_Areas.Backend));
                    ret.Success = false;
                }
                else
                {
                    if (newPassword == repeatPassword)
                    {
                        // Compares the plain strings ordinally, so a new password that differs
                        // from the old one only in letter case passes here.
                        if (lastPassword != newPassword)
                        {
                            var manager = UserManager;
                            // signInManager is obtained from the request's services but nothing in
                            // this method uses it.
                            var signInManager = CurrentContext.RequestServices.GetService(typeof(ApplicationSignInManager<ApplicationUser>));
                            var result = manager.ChangePasswordAsync(manager.FindByIdAsync(ret.ConfToken.UserSecurity.UserId).Result, lastPassword, newPassword).Result;
                            // On success a raw SQL statement runs on the login connection taken
                            // from GlobalVars.ConfToken. The user id is spliced in with each
                            // single quote doubled so it stays inside the SQL string literal, e.g.
                            // ab'c becomes ab''c.
                            if (result.Succeeded)
                            {
                                // Actuzalizamos el estado de la tabla de que no la cambiará
                                (new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings[DATA_LOGIN.connectionName])).ExecuteSql(DATA_LOGIN.update + ret.ConfToken.UserSecurity.UserId?.Replace("'", "''") + DATA_LOGIN.pass);
                                ret.Success = true;
                            }
                            else
                            {
                                ret.LastException = new ArgumentException(result.Errors.FirstOrDefault()?.Description);
                                ret.Success = false;
                            }
                        }
                        else
                        {
                            ret.LastException = new LocalizedException(translator.Translate(ComConstants.LITERAL_PASSWORD_AND_LAST_PASSWORD_SAME_ERROR, eTranslation_Areas.Backend));
                            ret.Success = false;
                        }
                    }
                    else
                    {
                        ret.LastException = new LocalizedException(translator.Translate(ComConstants.LITERAL_PASSWORD_REPEAT_NOT_MATCH_ERROR, eTranslation_Areas.Backend));
                        ret.Success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Success = false;
                ret.LastException = ex;
            }
            return ret.Success;
        }

        /// <summary>
        /// Builds an ApplicationUser from the entity's columns and stores it with CreateAsync, then
        /// mails a confirmation link unless the user is internal or the autogenerate branch already
        /// confirmed the address. Every failure, including FormatException from the bool.Parse
        /// calls, ends as a false return with the reason in ret.
        /// </summary>
        public static bool NewUser(EntityObject entity, ref ProcessManager.ProcessHelper ret)
        {

            var translator = new Translator(ret.ConfToken.UserSecurity.CultureId);

            try
            {
                if (CurrentContext != null)
                {
                    // While the app is set to auto-create the Identity tables, creating users is
                    // refused. The check runs only when there is an HttpContext.
                    if (Convert.ToBoolean(Config.AppSettings["AutoCreateIdentityTables"]?.Value))
                    {
                        throw new InvalidOperationException(translator.Translate(ComConstants.LITERAL_CREATE_SCRIPTS_NOT_AVAIABLE, eTranslation_Areas.Backend));
                    }
                }

                // Recogemos el manager mediante el contexto para recoger el usador de seguridad y conexión
                string UserName = entity[ComConstants.COLUMN_USERNAME].ToString();
                // Each column is read with ToString, so a null column value throws
                // NullReferenceException, which the catch turns into a failed result.
                string EMail = entity[ComConstants.COLUMN_EMAIL].ToString();

                ApplicationUserManager<ApplicationUser> manager;
                // Without a request the manager comes from a new scope of the root provider,
                // because the UserManager property would throw on the missing HttpContext.
                if (CurrentContext == null)
                {
                    manager = (ApplicationUserManager<ApplicationUser>)ServiceProvider.Provider.CreateScope().ServiceProvider.GetService(typeof(ApplicationUserManager<ApplicationUser>));
                }
                else
                    manager = UserManager;

                // Ceramos el usuario y encriptamos password
                var user = new ApplicationUser()
                {
                    UserName = UserName,
                    Email = EMail,
                    Avatar = entity[ComConstants.COLUMN_AVATAR].ToString(),
                    Name = entity[ComConstants.COLUMN_NAME].ToString(),
                    NickName = entity[ComConstants.COLUMN_NICKNAME].ToString(),
                    PhoneNumber = entity[ComConstants.COLUMN_PHONE].ToString(),
                    ProfileName = entity[ComConstants.COLUMN_PROFILENAME].ToString(),
                    RoleId = entity[ComConstants.COLUMN_ROLEID].ToString(),
                    Reference = entity[ComConstants.COLUMN_REFERENCE].ToString(),
                    SubReference = entity[ComConstants.COLUMN_SUBREFERENCE].ToString(),
                    SurName = entity[ComConstants.COLUMN_SURNAME].ToString(),
                    CultureId = entity[ComConstants.COLUMN_CULTUREID].ToString()
                };

                // TwoFactorEnabled is taken from the entity only when an MFA_Type setting exists
                // and is non-empty; otherwise it keeps the ApplicationUser default.
                if (Config.AppSettings.Contains("MFA_Type") && !string.IsNullOrEmpty(Config.AppSettings["MFA_Type"].Value))
                    user.TwoFactorEnabled = bool.Parse(entity[ComConstants.COLUMN_TWOFACTORAUTH].ToString());

                // bool.Parse accepts only "true" or "false" in any letter case, ignoring
                // surrounding whitespace. A value such as "1" or an empty string throws
                // FormatException, and no user is created.
                user.MustChangePassword = bool.Parse(entity[ComConstants.COLUMN_USERNAME_MUSTCHANGEPASSWORD].ToString());
                user.ExclusiveWebAPI = bool.Parse(entity[ComConstants.COLUMN_EXCLUSIVEWEBAPI].ToString());
                // IPGroup and MailAccountId are set only for non-empty values, so an empty column
                // leaves the property at its default instead of an empty string.
                if (!string.IsNullOrEmpty(entity[ComConstants.COLUMN_IPGROUP].ToString()))
                    user.IPGroup = entity[ComConstants.COLUMN_IPGROUP].ToString();

                if (!string.IsNullOrEmpty(entity[ComConstants.COLUMN_MAILACCOUNTID].ToString()))
                    user.MailAccountId = entity[ComConstants.COLUMN_MAILACCOUNTID].ToString();

                // The normalized values are the user name and e-mail upper-cased under the current
                // culture, e.g. "info@site" becomes "INFO@SITE".
                if (!string.IsNullOrEmpty(entity[ComConstants.COLUMN_USERNAME].ToString()))
                    user.NormalizedUserName = entity[ComConstants.COLUMN_USERNAME].ToString().ToUpper();

                if (!string.IsNullOrEmpty(entity[ComConstants.COLUMN_EMAIL].ToString()))
                    user.NormalizedEmail = entity[ComConstants.COLUMN_EMAIL].ToString().ToUpper();

                user.elvavelInsertedBy = ret.ConfToken.UserSecurity.UserName;
                user.elvavelUpdatedBy = ret.ConfToken.UserSecurity.UserName;

                string strPass = entity[ComConstants.COLUMN_PASSWORD].ToString();

                // Solo en el caso de nuevo comprobamos si hay que generar password random y  la validación está ok
                IdentityResult insertResult;

                // Convert.ToBoolean works on the raw column object, unlike the bool.Parse calls
                // above. When it is true, the entity's password is checked and hashed here and the
                // address counts as confirmed, so no confirmation mail is sent later.
                if (Convert.ToBoolean(entity[ComConstants.COLUMN_PASSWORD_AUTOGENERATE]))
                {
                    if (strPass != entity[ComConstants.COLUMN_PASSWORD_REPEAT].ToString())
                    {
                        ret.Success = false;
                        ret.LastException = new LocalizedException(translator.Translate(ComConstants.LITERAL_PASSWORD_REPEAT_NOT_MATCH_ERROR, eTranslation_Areas.Backend), LocalizedException.SeverityTypes.Error);
                        return false;
                    }

                    // PasswordValidator reads its rules from manager.Options.Password, so the
                    // manager's configured policy applies even though the validator is created
                    // here.
                    var validationResult = new PasswordValidator<ApplicationUser>().ValidateAsync(manager, user, strPass);
                    if (!validationResult.Result.Succeeded)
                    {
                        ret.Success = false;
                        ret.LastException = new LocalizedException(validationResult.Result.Errors.FirstOrDefault()?.Description, LocalizedException.SeverityTypes.Error);
                        return false;
                    }

                    // Si la validación está ok encriptamos el password
                    var passwordHasher = new PasswordHasher<ApplicationUser>();
                    // The one-argument CreateAsync below is given the user as built, so this hash
                    // is the password stored with it.
                    user.PasswordHash = passwordHasher.HashPassword(user, strPass);
                    user.EmailConfirmed = true;
                }

                // Si es e-mail interno no envía confirmación
                if (UserName.Contains(ComConstants.LITERAL_EMAIL_INTERNAL))
                    user.EmailConfirmed = true;

                // Without the autogenerate flag no PasswordHash is set, so the user is created
                // without a password and receives only the confirmation mail below.
                insertResult = manager.CreateAsync(user).Result;

                if (insertResult.Succeeded)
                {
                    // The mail goes out only after a successful insert. An exception while
                    // building or sending it falls into the catch and returns false, although the
                    // user already exists.
                    if (!Convert.ToBoolean(entity[ComConstants.COLUMN_PASSWORD_AUTOGENERATE]) && !UserName.Contains(ComConstants.LITERAL_EMAIL_INTERNAL))
                    {
                        // Preparamos el mail de confirmación                    
                        string code = manager.GenerateEmailConfirmationTokenAsync(user).Result;
                        HttpRequest request = null;
                        if (CurrentContext != null)
                            request = CurrentContext.Request;

                        // request stays null when NewUser runs without an HttpContext, and the
                        // link is then built with that null request.
                        string link = IdentityHelper.GetUserConfirmationRedirectUrl(code, user.Id, request);

                        // The text takes the user name as {0} and the link as {1}; the link is
                        // also passed to SendTemplateMail on its own.
                        string strHtmlText = String.Format(ComConstants.LITERAL_USER_NEW_MAIL_TEXT, UserName, link);
                        Mail.SendTemplateMail(EMail, ComConstants.LITERAL_USER_NEW_MAIL_SUBJECTT, link, strHtmlText,
                        ComConstants.MAIL_GENERIC_INFO_TEMPLATE, null, null, null, entity);
                    }

                    ret.Success = true;
                    return true;
                }
                else
                {
                    ret.Success = false;
                    ret.LastException = new LocalizedException(insertResult.Errors.FirstOrDefault()?.Description, LocalizedException.SeverityTypes.Error);
                    return false; // Detenemos el proceso si no crea el usuario en Identity
                }

            }
            catch (Exception ex)
            {
                ret.Success = false;
                ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Generates a new confirmation token for an existing user and mails it. This needs a live
        /// HttpContext.
        /// </summary>
        public static bool ResendConfirmationToken(EntityObject entity, ref ProcessManager.ProcessHelper ret)
        {
            try
            {
                // The user is looked up by the entity's Id column; an unknown id gives a null
                // user, and the token call then throws into the catch.
                string strUserId = entity[ComConstants.COLUMN_ID].ToString();
                string EMail = entity[ComConstants.COLUMN_EMAIL].ToString();

                string token = UserManager
                    .GenerateEmailConfirmationTokenAsync(UserManager.FindByIdAsync(strUserId).Result).Result;
                string link = IdentityHelper.GetUserConfirmationRedirectUrl(token, strUserId, CurrentContext.Request);
                // The first format argument here is the user name, as in NewUser.
                string strHtmlText = String.Format(ComConstants.LITERAL_USER_NEW_MAIL_TEXT, entity[ComConstants.COLUMN_USERNAME].ToString(), link);
                Mail.SendTemplateMail(EMail, ComConstants.LITERAL_USER_NEW_MAIL_SUBJECTT, link, strHtmlText,
                ComConstants.MAIL_GENERIC_INFO_TEMPLATE, null, null, null, entity);

                ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                ret.Success = false;
                ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Resends confirmation mails for each entity in order, sharing the same ret; the first
        /// failure stops the loop and its exception stays in ret.
        /// </summary>
        public static bool ResendConfirmationTokens(EntityCollection entity, ref ProcessManager.ProcessHelper ret)
        {
            // An empty collection counts as success and leaves ret.LastException untouched.
            if (entity.Count == 0)
            {
                ret.Success = true;
                return true;
            }

            foreach (EntityObject item in entity)
            {
                // With three users where the second fails, the first mail is already sent, the
                // third is never tried, and ret holds the second one's exception.
                if (!Account.ResendConfirmationToken(item, ref ret))
                    return false;
            }
            // The assignment both sets ret.Success and yields true as the return value.
            return ret.Success = true;
        }

        /// <summary>
        /// Clears a login lock by running the unlock stored procedure on the login connection, with
        /// the user id as its only parameter. It goes straight to the database rather than through
        /// the user manager.
        /// </summary>
        public static bool UnlockUser(EntityObject entity, string userId, ref ProcessManager.ProcessHelper ret)
        {
            var translator = new Translator(ret.ConfToken.UserSecurity.CultureId);
            try
            {
                // Unlike NewUser, this check runs whether or not there is a request.
                if (Convert.ToBoolean(Config.AppSettings["AutoCreateIdentityTables"]?.Value))
                {
                    throw new InvalidOperationException(translator.Translate(ComConstants.LITERAL_CREATE_SCRIPTS_NOT_AVAIABLE, eTranslation_Areas.Backend));
                }

                // The connection string comes from GlobalVars.ConfToken, not from ret.ConfToken,
                // as in ChangePasswordProcess.
                DataManager dataManager = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings[DATA_LOGIN.connectionName]);

                BaseCollection col = new BaseCollection();
                col.Add(ComConstants.TABLE_LOGIN_USERID, userId);

                // A false return from ExecuteStored is reported with the DataManager's own
                // exception, so a database error reaches the caller as a failed result rather than
                // a throw.
                if (!dataManager.ExecuteStored(DATA_LOGIN.spUnlockUser, col))
                {
                    ret.LastException = dataManager.LastException;
                    return ret.Success = false;
                }

                ret.Success = true;

            }
            catch (Exception ex)
            {
                ret.Success = false;
                ret.LastException = ex;
            }
            return ret.Success;
        }
    }

}
