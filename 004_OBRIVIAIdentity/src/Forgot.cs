/*
 * Implements forgotten-password recovery. The page model warns when mail delivery is unavailable,
 * a recovery request mails a reset link carrying a password-reset token, and the reset step uses
 * that token to set a new password. SendRecoveryLink and ChangePassword both find the user by
 * email or user name. The link carries the name the user typed, so ChangePassword later looks up
 * the same account. Lookup failures in SendRecoveryLink come back as an error type on the
 * response, while ChangePassword reports failures as exceptions carrying the Identity error text.
 */
using cyriMex.Identity;
using static OBRIVIA.Config;
using OBRIVIA.Localization;
using OBRIVIA.Mails;
using OBRIVIA.Models.Identity;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace OBRIVIA.Identity
{
    public class Forgot
    {
        /// <summary>
        /// Default reset email texts, built once and shared. SendResetPasswordMail copies them
        /// before filling link and UserName, so the defaults keep their placeholders.
        /// </summary>
        private static Dictionary<string, string> _emailTexts;
        public static Dictionary<string, string> EmailTexts
        {
            get
            {
                if (_emailTexts == null)
                {
                    _emailTexts = new Dictionary<string, string> { 
                        { "title", "Reset Password" },
                        { "headerMessage", "Hello {{UserName}}," },
                        { "message", "We received a request to access your obrivia account, The reset password link is:" },
                        { "action", "<a style=\"text-decoration: none;color: inherit;display: block;width: 100%;text-transform: capitalize;height: 100%;\" href=\"{{link}}\" target=\"_blank\">{{linkText}}</a>" },
                        { "warningMessage", "If you did not request this, someone else might be trying to access your account. Do not forward or share this code with anyone." },
                        { "waterMark", "sent by obrivia" },
                        { "linkText", "click here" },
                        { "link", "" },
                        { "UserName", "" }
                    };
                }

                return _emailTexts;
            }
        }

        public static ForgotControllerModel ForgotInfo(AuthInfoRequest request)
        {
            var model = new ForgotControllerModel();

            // When mail validation fails, the page gets a notice translated into the request's
            // preferred language.
            if (!MailClient.Validate())
            {
                var tr = new Translator(AvailableLanguagesEnum.ToStringValue(request.PreferredLanguage));
                model.SendEmailUnavailableText = tr.Translate("Email delivery is currently unavailable. Please contact your Administrator for assistance.", eTranslation_Areas.Identity);
            }

            model.ApplyAuthInfo(Account.AccountModelInfo(request));

            return model;
        }

        /// <summary>
        /// An unknown user and a user with an unconfirmed email get the same InvalidUsernameOrEmail
        /// result. If mail validation fails after that, the response comes back with neither
        /// Succeeded set nor an error type.
        /// </summary>
        public static RecoveryCodeResponse SendRecoveryLink(string username, string url, string lang, ApplicationUserManager<ApplicationUser> userManager, IHttpContextAccessor httpContextAccessor)
        {
            try
            {                
                var response = new RecoveryCodeResponse { Username = username };
                var user = userManager.FindByEmailOrUserName(username);
                if (user == null || !userManager.IsEmailConfirmedAsync(user).Result)
                {
                    response.ErrorType = ForgotErrorCode.InvalidUsernameOrEmail;
                    return response;
                }

                if (MailClient.Validate())
                {
                    string token = userManager.GeneratePasswordResetTokenAsync(user).Result;
                    // Both values are URL-encoded so that characters in the token survive the
                    // query string. For example, a + becomes %2b instead of being read back as a
                    // space.
                    var callbackUrl = $"{url}?username={HttpUtility.UrlEncode(username)}&token={HttpUtility.UrlEncode(token)}";
                    SendResetPasswordMail(user, callbackUrl, lang);
                    response.Succeeded = true;
                    // When the user typed a user name rather than the email, the response shows a
                    // masked form of the address the link was sent to.
                    if (username != user.Email)
                    {
                        response.Email = Account.CensorEmail(user.Email);
                    }
                }

                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true only on success. A missing user throws, and so does a rejected token or
        /// password, with the first Identity error description or a generic message when none is
        /// given.
        /// </summary>
        public static bool ChangePassword(string username, string password, string token, ApplicationUserManager<ApplicationUser> userManager)
        {
            try
            {
                var user = userManager.FindByEmailOrUserName(username);
                if (user == null)
                {
                    throw new Exception("The user '" + username + "' not found.");
                }
                
                var result = userManager.ResetPasswordAsync(user, token, password).Result;
                if (result.Succeeded)
                {                                       
                    return true;
                }

                var error = result.Errors.FirstOrDefault();
                if (error != null)
                {
                    throw new Exception(error.Description);
                }

                throw new Exception("Something went wrong.");
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static void SendResetPasswordMail(ApplicationUser user, string url, string lang)
        {
            try
            {
                var tr = new Translator(lang);
                // A user without an email address gets no mail and no error.
                if (user.Email == null)
                { return; }

                // The url goes both into this anchor, which is passed to GetTemplate, and into the
                // link entry of the texts.
                var action = "<a href=\"" + url + "\" target=\"_blank\">confirm account</a>";
                var template = Account.GetTemplate(AuthContext.Forgot, action);

                var emailTexts = new Dictionary<string, string>(EmailTexts);
                emailTexts["link"] = url;
                emailTexts["UserName"] = user.UserName ?? "";
                Account.ReplaceEmailTemplateTexts(ref template, emailTexts, tr);
                Mail.SendTemplateMail(user.Email, tr.Translate("Reset Password", eTranslation_Areas.Identity), template, Account.EmailImages);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
