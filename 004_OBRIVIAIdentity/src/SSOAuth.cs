/*
 * Creates a local account from Azure AD attributes and exposes Azure AD sign-in and sign-out
 * addresses built from configuration. NewUserFromAAD follows the same permission check, user
 * creation and cache clearing as the Clave version, but reads every identity value from the
 * ExchangeSuffix key. The address fields are static and filled together by initAAD, which Logout
 * and SSORedirectUrl call lazily when their own address is null or empty. Filled values persist
 * for the life of the process, and nothing resets them once AAD settings change.
 */
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Processing;
using static OBRIVIA.Processing.ProcessManager;
using System;
using System.Collections.Generic;
using System.Web;
using cyriMex.Identity;
using Microsoft.AspNetCore.Identity;
using OBRIVIA.Caching;

namespace OBRIVIA.Identity
{
    public class SSOAuth
    {
        /// <summary>
        /// The ExchangeSuffix entry is required and used unchanged as Email, UserName and NickName.
        /// Unlike the Clave path it is not formatted through a template, and missing name keys fall
        /// back to that same value.
        /// </summary>
        public static bool NewUserFromAAD(EntityObject entity, Dictionary<string, object> userInfo, ref ProcessManager.ProcessHelper ret)
        {
            Translator oTrans = new Translator(ret.ConfToken.UserSecurity.CultureId);

            try
            {
                // Throwing routes the translated message into ret.LastException through the catch
                // below.
                if (IdentityHelper.IsActionRestricted("AOTHPYPAMP"))
                    throw new InvalidOperationException(oTrans.Translate("ACTION_NOT_ALLOWED", eTranslation_Areas.USR));
                #region Check settings.

                // Returns false without writing ret.Success.
                if (!entity.CanInsert)
                {
                    ret.LastException = new LocalizedException(oTrans.Translate("NO_INSERT_PERMISSIONS", eTranslation_Areas.USR)
                        , LocalizedException.SeverityTypes.Warning);

                    return false;
                }
                #endregion

                #region Create User.

                //create the ApplicationUserManager.
                ApplicationUserManager<ApplicationUser> userManager = Account.UserManager;

                //Create the ApplicationUser.
                ApplicationUser user = new ApplicationUser()
                {
                    Name = userInfo.ContainsKey(Strings.UserLastName()) ? userInfo[Strings.UserLastName()].ToString() : userInfo[Strings.ExchangeSuffix()].ToString(),
                    SurName = userInfo.ContainsKey(Strings.UserFirstName()) ? userInfo[Strings.UserFirstName()].ToString() : userInfo[Strings.ExchangeSuffix()].ToString(),
                    Email = userInfo[Strings.ExchangeSuffix()].ToString(),
                    UserName = userInfo[Strings.ExchangeSuffix()].ToString(),
                    NickName = userInfo[Strings.ExchangeSuffix()].ToString(),
                    Avatar = Strings.UserAvatar(),
                    ProfileName = Config.AppSettings["LDAPDefaultProfile"].Value,
                    RoleId = Config.AppSettings["LDAPDefaultRole"].Value,
                    EmailConfirmed = true,
                    CultureId = string.IsNullOrWhiteSpace(Config.AppSettings["LDAPDefaultCulture"].Value) ? Config.AppSettings["DefaultCulture"].Value : Config.AppSettings["LDAPDefaultCulture"].Value,
                    NormalizedUserName = userInfo[Strings.ExchangeSuffix()].ToString().ToUpper(),
                    NormalizedEmail = userInfo[Strings.ExchangeSuffix()].ToString().ToUpper(),
                    elvavelInsertedBy = ret.ConfToken.UserSecurity.UserName,
                    elvavelUpdatedBy = ret.ConfToken.UserSecurity.UserName
                };

                //Create the user.
                IdentityResult IdEntityResult = userManager.CreateAsync(user).Result;

                //Checks the creation of the User.
                if (!IdEntityResult.Succeeded)
                {
                    // Only a translated generic message is kept; the IdentityResult error details
                    // are dropped.
                    ret.Success = false;
                    ret.LastException = new Exception(oTrans.Translate("USER_SECURITY_CHANGER_ERR", eTranslation_Areas.USR));
                    return false;
                }
                #endregion

                #region Clear cache.
                //Clear all cached info.
                MyCache.Clear();
                // Runs only after the user was created.
                MySession.Clear();

                #endregion

                // True is returned only on this path.
                ret.Success = true;
                return true;
            }
            catch(Exception e)
            {
                ret.Success = false;
                ret.LastException = e;
                return false;
            }
        }

        /// <summary>
        /// Never fails: if AAD is not enabled, initAAD leaves _AADLogoutUrl at its initial value
        /// and that value is still placed between the redirect-watcher fragments.
        /// </summary>
        public static bool Logout(EntityObject entity, ref ProcessManager.ProcessHelper ret)
        {
            // Lazy initialisation; initAAD fills every address at once, so SSORedirectUrl later
            // finds its value already set.
            if (string.IsNullOrEmpty(_AADLogoutUrl))
            {
                initAAD();
            }

            ret.JSCode = Strings.RedirectWatcherStart() + _AADLogoutUrl + Strings.RedirectWatcherEnd();
            ret.Success = true;

            return true;
        }

        /// <summary>
        /// The Azure AD sign-in address that auto-login redirects to, built from the AAD settings
        /// on first use like the logout address; empty while AAD_Url is not "true".
        /// </summary>
        public static string SSORedirectUrl
        {
            get
            {
                // As long as AAD stays disabled, initAAD reruns on every read, because the login
                // address is never filled.
                if (string.IsNullOrEmpty(_AADLoginUrl))
                {
                    initAAD();
                }
                return _AADLoginUrl;
            }
        }

        /// <summary>
        /// Reset to false at the start of each initAAD call and set true only when AAD_Url reads
        /// "true".
        /// </summary>
        private static bool _AADLoginEnabled = false;
        private static string _AADLogoutUrl = Strings.EmptyString();
        private static string _AADLoginHost = Strings.EmptyString();
        /// <summary>
        /// Derived from AAD_Login_Uri with the client id, reply path and login host tokens
        /// replaced.
        /// </summary>
        private static string _AADLoginUrl = Strings.EmptyString();
        /// <summary>
        /// AAD_OIDC_Url with only the client id token replaced.
        /// </summary>
        private static string _AADLoginOIDCUrl = Strings.EmptyString();
        private static string _AADLoginADFSUrl = Strings.EmptyString();
        /// <summary>
        /// AAD_Login_QueryStrings with only the client id token replaced.
        /// </summary>
        private static string _AADLoginParameters = Strings.EmptyString();
        private static string _AADReplyPath = Strings.EmptyString();
        private static string _AADType = Strings.EmptyString();
        /// <summary>
        /// Assigns the address fields only inside the enabled branch, so a disabled configuration
        /// leaves any earlier values untouched.
        /// </summary>
        private static void initAAD()
        {
            _AADLoginEnabled = false;

            #region AAD
            // The IDictionary cast allows a ContainsKey check before indexing; the value is
            // lower-cased, so "True" or "TRUE" also enables AAD.
            if (((IDictionary<string, ISetting>)Config.AppSettings).ContainsKey("AAD_Url") && Config.AppSettings["AAD_Url"].Value.ToString().ToLower().Equals("true"))
            {
                _AADLoginEnabled = true;

                string sTempAADTenantName = Config.AppSettings["AAD_TenantName"].Value;
                string sTempAADLoginHostTemplate = Config.AppSettings["AAD_Login_Url"].Value;
                string sTempAADLoginClientId = Config.AppSettings["AAD_ClientId"].Value;
                string sTempAADLoginUriTemplate = Config.AppSettings["AAD_Login_Uri"].Value;
                string sTempAADLogoutUrlTemplate = Config.AppSettings["AAD_Logout_Url"].Value;

                // The host must be resolved first, because the login URL below inserts it through
                // the login host token.
                _AADLoginHost = sTempAADLoginHostTemplate.Replace(Strings.elvavelAADTenantNameToken(), sTempAADTenantName);

                _AADLoginADFSUrl = Config.AppSettings["AAD_ADFS_Uri"].Value;

                _AADReplyPath = Config.AppSettings["AAD_ReplyPath"].Value;

                // The host token is replaced last, so tokens inside the inserted host text are not
                // expanded; the tenant name is already in place from the step above.
                _AADLoginUrl = sTempAADLoginUriTemplate.Replace(Strings.elvavelAADClientIdToken(), sTempAADLoginClientId)
                    .Replace(Strings.elvavelAADReplyPathToken(), _AADReplyPath)
                    .Replace(Strings.elvavelAADLoginHostToken(), _AADLoginHost);

                _AADLoginOIDCUrl = Config.AppSettings["AAD_OIDC_Url"].Value.Replace(Strings.elvavelAADClientIdToken(), sTempAADLoginClientId);

                // The logout template takes the tenant name directly instead of through the login
                // host.
                _AADLogoutUrl = sTempAADLogoutUrlTemplate.Replace(Strings.elvavelAADClientIdToken(), sTempAADLoginClientId)
                    .Replace(Strings.elvavelAADReplyPathToken(), _AADReplyPath)
                    .Replace(Strings.elvavelAADTenantNameToken(), sTempAADTenantName);

                _AADLoginParameters = Config.AppSettings["AAD_Login_QueryStrings"].Value.Replace(Strings.elvavelAADClientIdToken(), sTempAADLoginClientId);

                // Stored as read, with no token replacement.
                _AADType = Config.AppSettings["AAD_Type"].Value;
            }
            #endregion
        }
    }
}
