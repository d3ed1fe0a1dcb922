/*
 * Registers user accounts and runs email verification through the Identity user manager, blocking
 * on each async call with `.Result`. CreateAccount builds a user from the request plus default
 * profile, role and culture read from app settings, creates it, then mails a confirmation link
 * carrying the user id and a URL-encoded token. ForwardVerificationEmail sends a fresh link of the
 * same shape for an existing user, and ConfirmEmail redeems the token from such a link. Every
 * verification mail is filled from a copy of the shared EmailTexts defaults.
 */
using cyriMex.Identity;
using static OBRIVIA.Config;
using OBRIVIA.Localization;
using OBRIVIA.Models.Identity;
using OBRIVIA.Web;
using OBRIVIA.Utilities.General;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using OBRIVIA.Mails;
using System.Web;

namespace OBRIVIA.Identity
{
    public class Register
    {
        /// <summary>
        /// Backing field for EmailTexts, built on first access and then shared by every caller.
        /// </summary>
        private static Dictionary<string, string> _emailTexts;

        /// <summary>
        /// Default texts for the verification mail; the UserName and link entries start empty and
        /// are filled per message on a copy, never on this shared instance.
        /// </summary>
        public static Dictionary<string, string> EmailTexts
        {
            get
            {
                if (_emailTexts == null)
                {
                    _emailTexts = new Dictionary<string, string>
                    {
                        { "title", "Email Verification" },
                        { "headerMessage", "Hello {{UserName}}," },
                        { "message", "Your account is nearly set up. Please use this link to verify your email Address." },
                        { "action", "<a style=\"text-decoration: none;color: inherit;display: block;width: 100%;text-transform: capitalize;height: 100%;\" href=\"{{link}}\" target=\"_blank\">{{linkText}}</a>" },
                        { "warningMessage", "If you're having issues with email verification or creating an account, please contact with your administrator." },
                        { "waterMark", "sent by obrivia" },
                        { "linkText", "click here" },
                        { "UserName", "" },
                        { "link", "" },
                    };
                }
                return _emailTexts;
            }
        }
        /// <summary>
        /// Returns the censored email and the username on success; known failures come back as the
        /// response plus the caught exception, while failures classified as Unknown are rethrown
        /// instead of returned.
        /// </summary>
        public static (CreateAccountResponse response, Exception error) CreateAccount(CreateAccountRequest request, ApplicationUserManager<ApplicationUser> manager)
        {
            CreateAccountResponse response = new CreateAccountResponse() { Email = Identity.Account.CensorEmail(request.Email) };
            // Tracks how far registration got, so the error handler can tell a failure before the
            // account exists from one after it.
            RegisterStep regStep = RegisterStep.AddingUser;

            IdentityResult result = null;
            try
            {
                ApplicationUser user = new ApplicationUser() { Name = request.FirstName, SurName = request.LastName, Email = request.Email, UserName = request.Username, NickName = request.Username, Avatar = "~/img/Avatars/avatar_blank.png", ProfileName = Config.AppSettings["UserRegistrationDefaultProfile"].Value, RoleId = Config.AppSettings["UserRegistrationDefaultRole"].Value, CultureId = Config.AppSettings["UserRegistrationDefaultCultureId"].Value };

                result = manager.CreateAsync(user, request.Password).Result;
                if (!result.Succeeded)
                {
                    // Thrown so the catch block sees a non-null failed result and classifies the
                    // error as AccountNotCreated with Identity's first error description.
                    throw new Exception("Error creating account");
                }

                // Any failure from here on (token generation or mailing) happens after the account
                // already exists.
                regStep = RegisterStep.AccountCreated;
                response.Username = user.UserName;

                var confirmationToken = manager.GenerateEmailConfirmationTokenAsync(user).Result;
                // The token is URL-encoded so it survives as a query-string value; ConfirmEmail
                // later receives the userId and token parts of this link.
                var confirmationLink = $"{request.ConfirmUrl}?userId={user.Id}&token={HttpUtility.UrlEncode(confirmationToken)}";
                SendConfirmAccountMail(user, confirmationLink, request.CurrentLanguage.ToStringValue());
                return (response, null);
            }
            catch (Exception ex)
            {
                // If CreateAsync itself throws, result is still null and the step is AddingUser,
                // so the error stays Unknown and is rethrown.
                HandleRegisterError(ref response, regStep, request.CurrentLanguage.ToStringValue(), result);
                if (response.ErrorType == CreateAccountError.Unknown)
                {
                    throw;
                }
                return (response, ex);
            }
        }

        public static bool ForwardVerificationEmail(string username, string url, string lang, ApplicationUserManager<ApplicationUser> manager)
        {
            try
            {
                // Accepts either an email address or a username to locate the account.
                var user = manager.FindByEmailOrUserName(username);

                var confirmationToken = manager.GenerateEmailConfirmationTokenAsync(user).Result;
                var confirmationLink = $"{url}?userId={user.Id}&token={HttpUtility.UrlEncode(confirmationToken)}";
                SendConfirmAccountMail(user, confirmationLink, lang);

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Succeeded is set only when the user exists and the token is accepted; a rejected token
        /// reports Identity's first error, and an unknown id reports a translated not-found
        /// message.
        /// </summary>
        public static ConfirmEmailResponse ConfirmEmail(string userId, string token, string lang, ApplicationUserManager<ApplicationUser> manager)
        {
            ConfirmEmailResponse response = new ConfirmEmailResponse();
            try
            {
                var user = manager.FindByIdAsync(userId).Result;
                if (user != null)
                {
                    response.Username = user.UserName;
                    var confirmEmailResult = manager.ConfirmEmailAsync(user, token).Result;
                    if (confirmEmailResult.Succeeded)
                    {
                        response.Succeeded = true;
                    }
                    else
                    {
                        response.ErrorType = ConfirmAccountError.TokenError;
                        response.ErrorDescription = confirmEmailResult.Errors.First().Description;
                    }
                }
                else
                {
                    var translator = new Translator(lang);
                    response.ErrorType = ConfirmAccountError.AccountNotFound;
                    response.ErrorDescription = translator.Translate("Couldn't find your account.", eTranslation_Areas.Login);
                }
                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Classification order: a failed create result wins; otherwise, after account creation, an
        /// invalid mail client configuration gives SmtpNotConfigured and a valid one gives
        /// MailNotSent. For example, step AccountCreated with Validate() returning true yields
        /// MailNotSent; step AddingUser with no create result stays Unknown.
        /// </summary>
        private static void HandleRegisterError(ref CreateAccountResponse response, RegisterStep step, string lang, IdentityResult createResult = null)
        {
            Translator translator = new Translator(lang);

            response.ErrorType = CreateAccountError.Unknown;
            if (createResult != null && !createResult.Succeeded)
            {
                response.ErrorType = CreateAccountError.AccountNotCreated;
                response.ErrorDescription = createResult.Errors.First().Description;
                return;
            }

            if (step == RegisterStep.AccountCreated && !MailClient.Validate())
            {
                response.ErrorType = CreateAccountError.SmtpNotConfigured;
                return;
            }

            if (step == RegisterStep.AccountCreated)
            {
                response.ErrorType = CreateAccountError.MailNotSent;
                return;
            }
        }

        public static void SendConfirmAccountMail(ApplicationUser user, string url, string lang)
        {
            try
            {
                Translator translator = new Translator(lang);

                // A user without an email gets no mail and no error, so CreateAccount still
                // reports success.
                if (user.Email == null)
                {
                    return;
                }

                var action = "<a href=\"" + url + "\" target=\"_blank\">confirm account</a>";
                var template = Account.GetTemplate(AuthContext.Login, action);

                // Copied so filling the placeholders never changes the shared defaults used by
                // later mails.
                var emailTexts = new Dictionary<string, string>(EmailTexts);
                emailTexts["link"] = url;
                // A null username is written as an empty string so the template placeholder is
                // still replaced.
                emailTexts["UserName"] = user.UserName ?? "";
                Account.ReplaceEmailTemplateTexts(ref template, emailTexts, translator);
                // The subject line is translated into the requested language, and the email images
                // are passed along with the filled template.
                Mail.SendTemplateMail(user.Email, translator.Translate("Email Verification", eTranslation_Areas.Login), template, Account.EmailImages);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
