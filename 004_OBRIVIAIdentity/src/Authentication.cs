/*
 * Supports the two-factor step of login. It tells the login page which second factor is configured
 * and whether one is pending, generates a token for a user and sends it by email or SMS, and
 * checks a submitted code. The MFA_Type setting is read both for the reported provider and for the
 * delivery channel. A code can only be sent once a user is found, either from the two-factor
 * cookie left by the first sign-in step or by user id.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;
using cyriMex.Identity;
using OBRIVIA.Localization;
using OBRIVIA.Mails;
using Microsoft.AspNetCore.Identity;
using OBRIVIA.Models.Identity;
using System.Collections.Generic;

namespace OBRIVIA.Identity
{
    public class Authentication
    {
        /// <summary>
        /// Default texts for the security code email, built once on first read and then shared.
        /// Send2FactorCode copies the dictionary before filling action and UserName, so the shared
        /// defaults keep their {{...}} placeholders.
        /// </summary>
        private static Dictionary<string, string> _emailTexts;
        public static Dictionary<string, string> EmailTexts
        {
            get
            {
                if (_emailTexts == null)
                {
                    _emailTexts = new Dictionary<string, string> {
                        { "title", "Security Code" },
                        { "headerMessage", "Hello {{UserName}}," },
                        { "message", "You recently tried to perform an action that requires additional verification. In order to complete this action, please use the following code." },
                        { "warningMessage", "If this wasn't you, please <a href=\"{{urlChangePassword}}\" target=\"_blank\">change your password</a>." },
                        { "waterMark", "sent by obrivia" },
                        { "action", "" },
                        { "UserName", "" },
                        { "urlChangePassword", ""}
                    };
                }

                return _emailTexts;
            }
        }

        #region Login

        /// <summary>
        /// Builds the login page model from app settings, the two-factor cookie and the request.
        /// </summary>
        public static AuthenticationControllerModel AuthInfo(AuthInfoRequest request, ApplicationSignInManager<ApplicationUser> signInManager, HttpContext httpContext)
        {
            var model = new AuthenticationControllerModel();

            var rememberBrowserFromCookie = 0;
            // MFA_cookie_duration must parse as a positive integer for remember-browser to be
            // offered. A failed parse leaves 0, so "abc" gives RememberBrowserAvailable false,
            // while "30" gives true.
            int.TryParse(OBRIVIA.Config.AppSettings["MFA_cookie_duration"].Value, out rememberBrowserFromCookie); //0: disabled

            // A missing MFA_Type key parses the empty string, which fails, so TwoFactorProvider
            // keeps the model's initial value.
            if (Enum.TryParse(OBRIVIA.Config.AppSettings.ContainsKey("MFA_Type") ? OBRIVIA.Config.AppSettings["MFA_Type"].Value.ToLower() : "", true, out TwoFactorProviders mfaType))
            {
                model.TwoFactorProvider = mfaType;
            }

            // A pending second factor is reported only when a provider is configured and the
            // two-factor user id cookie is present. For email the page shows a masked address; for
            // any other provider it shows the phone number.
            if (model.TwoFactorProvider != TwoFactorProviders.None 
                && httpContext != null 
                && httpContext.Request.Cookies.ContainsKey(IdentityConstants.TwoFactorUserIdScheme))
            {
                var user = signInManager.GetTwoFactorAuthenticationUserAsync().Result;
                model.UserInfo = model.TwoFactorProvider == TwoFactorProviders.Email ? Account.CensorEmail(user?.Email) : user?.PhoneNumber;
                model.HasPendingTwoFactorAuth = true;
            }

            model.RememberBrowserAvailable = rememberBrowserFromCookie > 0;

            model.ApplyAuthInfo(Account.AccountModelInfo(request));

            return model;
        }

        /// <summary>
        /// Overload that takes the user from the two-factor cookie set by the first sign-in step.
        /// </summary>
        public static async Task<SendVerificationCodeResponse> SendVerificationCode(string provider, bool rememberMe, string lang, ApplicationSignInManager<ApplicationUser> signInManager)
        {
            var user = signInManager.GetTwoFactorAuthenticationUserAsync().Result;
            return await SendVerificationCode(user, provider,rememberMe, lang, signInManager);
        }

        /// <summary>
        /// Overload that resolves the user by id instead of from the cookie.
        /// </summary>
        public static async Task<SendVerificationCodeResponse> SendVerificationCode(string userId, string provider, bool rememberMe, string lang, ApplicationSignInManager<ApplicationUser> signInManager)
        {
            var user = signInManager.CustomUserManager.FindByIdAsync(userId).Result;
            return await SendVerificationCode(user, provider, rememberMe, lang, signInManager);
        }

        /// <summary>
        /// Generates a token for the given provider and sends it. Any failure, including a null
        /// user, is caught and returned as ErrorMessage instead of being thrown, with Succeeded
        /// left unset.
        /// </summary>
        private static async Task<SendVerificationCodeResponse> SendVerificationCode(ApplicationUser user, string provider, bool rememberMe, string lang, ApplicationSignInManager<ApplicationUser> signInManager)
        {
            var response = new SendVerificationCodeResponse();
            var tr = new Translator(lang);

            try
            {
                if (user == null)
                {
                    throw new Exception("Error in TwoFactorCookie to find the verified user.");
                }

                var code = signInManager.CustomUserManager.GenerateTwoFactorTokenAsync(user, provider).Result;
                Send2FactorCode(user, code, lang);
                response.Succeeded = true;
            }
            catch (Exception ex)
            {
                response.ErrorMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Completes the second factor through the sign-in manager and returns false for a wrong
        /// code. With rememberBrowser set, Identity stores a cookie so that this browser can skip
        /// the code on later logins.
        /// </summary>
        public static bool VerifyCode(string code, string provider, bool rememberMe, bool rememberBrowser, ApplicationSignInManager<ApplicationUser> signInManager)
        {
            try
            {
                return signInManager.TwoFactorSignInAsync(provider, code, rememberMe, rememberBrowser).Result.Succeeded;
            }
            catch(Exception)
            {
                throw;
            }
        }

        private static void Send2FactorCode(ApplicationUser user, string code, string lang)
        {
            try
            {
                var tr = new Translator(lang);

                // The channel follows MFA_Type: a value of "email" in any letter case sends mail,
                // and any other value sends SMS.
                if (OBRIVIA.Config.AppSettings["MFA_Type"].Value.ToLower() == "email")
                {
                    //EMAIL
                    var emailTexts = new Dictionary<string, string>(EmailTexts);
                    // The code goes into the action entry, which is also the value passed to
                    // GetTemplate.
                    emailTexts["action"] = code;
                    emailTexts["UserName"] = user.UserName;
                    emailTexts["urlChangePassword"] = "";
                    var template = Account.GetTemplate(AuthContext.Auth, emailTexts["action"]);
                    Account.ReplaceEmailTemplateTexts(ref template, emailTexts, tr);
                    Mail.SendTemplateMail(user.Email, tr.Translate("Security Code", eTranslation_Areas.Identity), template, Account.EmailImages);
                }
                else
                {
                    //SMS
                    var textMsg = tr.Translate("{0} is your security code.", eTranslation_Areas.Identity);
                    // The translated text must keep a {0} slot, which receives the code.
                    textMsg = string.Format(textMsg, code);
                    Exception ex = new();
                    Sms.JalsaliaSendSmsMFA(user.PhoneNumber, textMsg, ref ex);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

    }
}
