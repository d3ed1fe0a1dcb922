/*
 * Builds the login page information, signs users in by password, token or Windows identity, sends
 * two-factor codes, logs out and changes the current user's password. Every path goes through
 * ApplicationSignInManager, and each method builds a Translator, from the request language or the
 * current user's culture, to localize error messages. Config.AppSettings decides which login
 * branches run and what the login page shows. GlobalVars supplies the logged-in flag for LDAP
 * auto-login and the current user's id, culture and connection string for ChangePassword. Sign-in
 * and password failures are reported in the response objects, while exceptions reach the caller.
 */
using cyriMex.Identity;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.briroRa;
using OBRIVIA.Localization;
using OBRIVIA.Models.Identity;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using RestSharp;
using System;
using System.Linq;
using System.Reflection.Metadata;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;

namespace OBRIVIA.Identity
{
    public class Login
    {
        /// <summary>
        /// Fills the response in a fixed order: registration link, SSO button, account info, then
        /// the auto-login attempts. Later steps can overwrite earlier values, and the method may
        /// return early with a redirect or a sign-in result.
        /// </summary>
        public static async Task<AccountControllerModel> LoginInfo(LoginInfoRequest request, HttpContext httpContext, ApplicationSignInManager<ApplicationUser> signInManager)
        {
            AccountControllerModel response = new AccountControllerModel();
            var translator = new Translator(request.PreferredLanguage.ToStringValue());

            #region Registration
            // Only UserRegistrationEnabled is checked for presence, and bool.Parse throws if its
            // value is not "true" or "false". The URL is set only when registration is enabled and
            // the form setting is not blank.
            if (Config.AppSettings.ContainsKey("UserRegistrationEnabled") && bool.Parse(Config.AppSettings["UserRegistrationEnabled"].Value) && !Config.AppSettings["UserRegistrationForm"].Value.IsBlank())
            {
                response.RegistrationUrl = Config.AppSettings["UserRegistrationForm"].Value;
            }
            #endregion

            #region AAD (Single Sign On - Microsoft Azure Active Directory)
            response.SSO.IsEnabled = Convert.ToBoolean(Config.AppSettings["aadLoginEnabled"].Value);
            if (response.SSO.IsEnabled)
            {
                response.SSO.Text = Config.AppSettings["aadButtonText"].Value.ToString();
                response.SSO.Logo = Config.AppSettings["aadButtonLogo"].Value.ToString();
                response.SSO.Type = AuthTypes.SSO;
                // When the redirect URL contains "ClaveAuth", CheckAppSettings decides whether SSO
                // stays enabled. If it fails, the type becomes Other and the error names the
                // setting it reported through its out parameter.
                if (Config.AppSettings["aadRedirecturl"].Value.Contains("ClaveAuth"))
                {
                    response.SSO.IsEnabled = Settings.CheckAppSettings(request.RequestId, request.GenerateCert, out string setting, out string postform, httpContext);
                    response.SSO.Type = response.SSO.IsEnabled ? AuthTypes.Clave : AuthTypes.Other;
                    if (response.SSO.IsEnabled)
                    {
                        response.SSO.PostForm = postform;
                    }
                    else
                    {
                        // The setting name is inserted into the translated template, so the
                        // translation must keep the {0} placeholder.
                        response.ErrorMessage = string.Format(translator.Translate("The Setting {0} is not configured.", eTranslation_Areas.Login), setting);
                    }
                }
            }
            #endregion

            #region AuthInfo
            // ApplyAuthInfo may override the default values of the LoginInfoResponse
            response.ApplyAuthInfo(Identity.Account.AccountModelInfo(request));
            #endregion

            #region AAD AutoLogin
            // Redirects to the AAD sign-in only when the client has no token yet. The early return
            // skips both sign-in branches below.
            if (string.IsNullOrEmpty(request.AccessToken) && Convert.ToBoolean(Config.AppSettings["aadAutoLogin"].Value))
            {
                response.RedirectUrl = SSOAuth.SSORedirectUrl;
                return response;
            }
            #endregion

            #region SSO AutoLogin

            #region Microsoft AD
            // With a token, the name of the first identity on the request is used. If httpContext
            // is null, the null-conditional makes the comparison false and the block is skipped.
            if (!string.IsNullOrEmpty(request.AccessToken))
            {
                if (httpContext?.User.Identities.Count() > 0 && !string.IsNullOrEmpty(httpContext.User.Identities.ElementAt(0).Name))
                {
                    var username = httpContext.User.Identities.ElementAt(0).Name ?? "";
                    // Signs in with an empty password plus the access token, persistently and
                    // without lockout. The return that follows runs whatever the outcome, so LDAP
                    // is never tried on this path.
                    var result = await signInManager.PasswordSignIn(username, "", isPersistent: true, lockoutOnFailure: false, request.AccessToken);
                    if (result.Succeeded)
                    {
                        response.IsLoggedIn = true;
                    }
                    else
                    {
                        response.IsLoggedIn = false;
                        response.ErrorMessage = translator.Translate(result.ErrorMessage, eTranslation_Areas.Login);
                    }
                    return response;
                }
            }
            #endregion

            #region LDAP
            // Runs only when LDAP auto-login is enabled, GlobalVars says nobody is logged in, and
            // the process is on Windows.
            if (Convert.ToBoolean(Config.AppSettings["LDAPAutoLogin"].Value) && !GlobalVars.IsLoggedIn && OperatingSystem.IsWindows())
            {
                var username = Utilities.General.Security.GetWindowsIdentity()?.Name ?? "";
                // The first attempt uses no token and counts failures toward lockout. The retry
                // happens only when a token exists, which here means the request carried no named
                // identity.
                var result = await signInManager.PasswordSignIn(username, "", isPersistent: false, lockoutOnFailure: true, "");
                if (!result.Succeeded && !string.IsNullOrEmpty(request.AccessToken))
                {
                    result = await signInManager.PasswordSignIn(username, "", isPersistent: true, lockoutOnFailure: false, request.AccessToken);
                }
                if (result.Succeeded)
                {
                    response.IsLoggedIn = true;
                }
                else
                {
                    response.IsLoggedIn = false;
                    response.ErrorMessage = translator.Translate(result.ErrorMessage, eTranslation_Areas.Login);
                }
            }
            #endregion

            #endregion

            return response;
        }

        /// <summary>
        /// Sign in login user filling login information
        /// </summary>
        /// <returns>Login information information, with status result</returns>
        public static async Task<LoginResponse> SignIn(LoginRequest request, ApplicationSignInManager<ApplicationUser> signInManager, ITokenClaimsService tokenClaimsService, IHttpContextAccessor httpContextAccessor)
        {
            LoginResponse response = new LoginResponse(request.CorrelationId());
            var translator = new Translator(request.CurrentLanguage.ToStringValue());

            try
            {
                // Password sign-in with lockout on failure and no token. ApplySignInResult copies
                // the outcome, including RequiresTwoFactor and ErrorCode, into the response.
                var result = await signInManager.PasswordSignIn(request.Username, request.Password, request.RememberMe, lockoutOnFailure: true, "");
                response.ApplySignInResult(result);
                response.Username = request.Username;
                // When two-factor is required, a code is sent through the user's provider instead
                // of issuing a token. A failed send becomes VoiceSendError and keeps the sender's
                // message.
                if (response.RequiresTwoFactor && response.ErrorCode == LoginErrorCode.None && result.User != null)
                {
                    var verificationResponse = await Authentication.SendVerificationCode(result.User.Id, result.TwoFactorProvider.ToString(), request.RememberMe, request.CurrentLanguage.ToStringValue(), signInManager);
                    if (!verificationResponse.Succeeded)
                    {
                        response.ErrorCode = LoginErrorCode.VoiceSendError;
                        response.ErrorMessage = verificationResponse.ErrorMessage;
                    }
                }
                else if (response.Succeeded)
                {
                    if (!string.IsNullOrEmpty(result.User?.UserName))
                    {
                        // Blocks on the token task. No token is issued when the user or user name
                        // is missing.
                        response.Token = tokenClaimsService.GetTokenAsync(result.User.UserName).Result;
                    }
                }

                // Runs last, so a message from the verification step is translated too.
                response.ErrorMessage = translator.Translate(response.ErrorMessage, eTranslation_Areas.Login);

                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static bool Logout(ApplicationSignInManager<ApplicationUser> signInManager)
        {
            return signInManager.Logout();
        }

        /// <summary>
        /// Sign in login user filling login information
        /// </summary>
        /// <returns>Login information information, with status result</returns>
        public static async Task<ApplicationSigInResult> DirectSignIn(ApplicationUser user, string lang, ApplicationSignInManager<ApplicationUser> signInManager)
        {
            ApplicationSigInResult loginResult = new ApplicationSigInResult();
            var translator = new Translator(lang);

            try
            {
                // Signs in the given user without a password and always remembers them. Unlike
                // SignIn, no token is issued; only the two-factor code is sent when required.
                loginResult = signInManager.DirectSignIn(user, rememberMe: true);
                if (loginResult.RequiresTwoFactor && loginResult.ErrorCode == LoginErrorCode.None)
                {
                    var verificationResponse = await Authentication.SendVerificationCode(user.Id, loginResult.TwoFactorProvider.ToString(), true, lang, signInManager);
                    if (!verificationResponse.Succeeded)
                    {
                        loginResult.ErrorCode = LoginErrorCode.VoiceSendError;
                        loginResult.ErrorMessage = verificationResponse.ErrorMessage;
                    }
                }

                loginResult.ErrorMessage = translator.Translate(loginResult.ErrorMessage, eTranslation_Areas.Login);
                
                return loginResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region After login methods
        public static AuthenticatedChangePasswordResponse ChangePassword(string currentPassword, string newPassword, ApplicationSignInManager<ApplicationUser> signInManager)
        {
            AuthenticatedChangePasswordResponse response = new AuthenticatedChangePasswordResponse();
            // The user and culture come from GlobalVars.ConfToken, so this works only after login
            // has filled that token.
            var translator = new Translator(GlobalVars.ConfToken.UserSecurity.CultureId);

            try
            {
                var user = signInManager.UserManager.FindByIdAsync(GlobalVars.ConfToken.UserSecurity.UserId).Result;

                if (user == null)
                {
                    // A missing user raises a LocalizedException that carries the user id as its
                    // argument, instead of returning a response.
                    throw new LocalizedException(translator.Translate("The user with Id = {0} was not found.", eTranslation_Areas.Login), GlobalVars.ConfToken.UserSecurity.UserId);
                }

                IdentityResult result = signInManager.UserManager.ChangePasswordAsync(user, currentPassword, newPassword).Result;

                // Only the first error is inspected, and its code is compared case-insensitively
                // with "passwordmismatch". That case sets IncorrectPassword without a message; any
                // other failure becomes Undefined with the translated description of the first
                // error.
                if (!result.Succeeded && result.Errors?.FirstOrDefault()?.Code.ToLower() == "passwordmismatch")
                {
                    response.ErrorCode = ChangePasswordErrorCode.IncorrectPassword;
                }
                else if (!result.Succeeded)
                {
                    response.ErrorCode = ChangePasswordErrorCode.Undefined;
                    response.ErrorMessage = translator.Translate(result.Errors?.FirstOrDefault()?.Description, eTranslation_Areas.Account);
                }

                // After a successful change, clears the MustChangePassword flag with raw SQL on
                // ConfConnectionString. Single quotes in the id are doubled so the value stays
                // inside the string literal, and a null id becomes an empty string.
                if (result.Succeeded)
                    new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]).ExecuteSql("UPDATE AspNetUsers SET MustChangePassword=0 WHERE id='" + (GlobalVars.ConfToken.UserSecurity.UserId ?? "").Replace("'", "''") + "'");

                response.Succeeded = result.Succeeded;

                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
