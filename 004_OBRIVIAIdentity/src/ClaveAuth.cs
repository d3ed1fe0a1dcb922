/*
 * Creates a local identity account from attributes returned by Clave, and builds the browser
 * script that posts a signed logout request to Clave. NewUserFromClave checks a restricted-action
 * flag and the entity's insert permission. It then maps the userInfo dictionary onto a new
 * ApplicationUser, creates it through the shared user manager, and clears the cache and session.
 * Logout signs a logout XML document with a key and certificate made on each call, base64-encodes
 * it, and wraps a POST to the Clave logout address in script. Both methods report through the
 * ProcessHelper passed by ref.
 */
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Processing;
using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.briroRa;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using cyriMex.Identity;
using Microsoft.AspNetCore.Identity;
using System.Xml;
using System.Security.Cryptography;
using OBRIVIA.Caching;

namespace OBRIVIA.Identity
{
    public class ClaveAuth
    {
        /// <summary>
        /// userInfo must hold the email key, because it is indexed without a ContainsKey check; the
        /// last-name and first-name keys are optional and fall back to the email value, so a map
        /// holding only an email gives Name and SurName equal to it. Email is built by formatting
        /// the email value into Strings.OutlookAddress(), and NormalizedEmail upper-cases that same
        /// result.
        /// </summary>
        public static bool NewUserFromClave(EntityObject entity, Dictionary<string, object> userInfo, ref ProcessManager.ProcessHelper ret)
        {
            // Created outside the try block, so an exception while reading the culture reaches the
            // caller instead of ret.
            Translator oTrans = new Translator(ret.ConfToken.UserSecurity.CultureId);

            try
            {
                // Throwing here lets the catch below store the translated message in
                // ret.LastException.
                if (IdentityHelper.IsActionRestricted("AOTHPYPAMP"))
                    throw new InvalidOperationException(oTrans.Translate("ACTION_NOT_ALLOWED", eTranslation_Areas.USR));
                #region Check settings.


                // This path returns false without setting ret.Success, so the caller's earlier
                // value stays in place.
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
                    Name = userInfo.ContainsKey(Strings.UserLastName()) ? userInfo[Strings.UserLastName()].ToString() : userInfo[Strings.UserEmail()].ToString(),
                    SurName = userInfo.ContainsKey(Strings.UserFirstName()) ? userInfo[Strings.UserFirstName()].ToString() : userInfo[Strings.UserEmail()].ToString(),
                    Email = string.Format(Strings.OutlookAddress(), userInfo[Strings.UserEmail()]),
                    UserName = userInfo[Strings.UserEmail()].ToString(),
                    NickName = userInfo[Strings.UserEmail()].ToString(),
                    Avatar = Strings.UserAvatar(),
                    ProfileName = Config.AppSettings["LDAPDefaultProfile"].Value,
                    RoleId = Config.AppSettings["LDAPDefaultRole"].Value,
                    EmailConfirmed = true,
                    CultureId = string.IsNullOrEmpty(Config.AppSettings["LDAPDefaultCulture"].Value) ? Config.AppSettings["DefaultCulture"].Value : Config.AppSettings["LDAPDefaultCulture"].Value,
                    NormalizedUserName = userInfo[Strings.UserEmail()].ToString().ToUpper(),
                    NormalizedEmail = string.Format(Strings.OutlookAddress(), userInfo[Strings.UserEmail()]).ToUpper(),
                    elvavelInsertedBy = ret.ConfToken.UserSecurity.UserName,
                    elvavelUpdatedBy = ret.ConfToken.UserSecurity.UserName
                };

                //Create the user.
                IdentityResult IdEntityResult = userManager.CreateAsync(user).Result;

                //Checks the creation of the User.
                if (!IdEntityResult.Succeeded)
                {
                    // CreateAsync is waited on synchronously through Result; the errors in
                    // IdentityResult are not copied, and only a translated generic message is
                    // recorded.
                    ret.Success = false;
                    ret.LastException = new Exception(oTrans.Translate("USER_SECURITY_CHANGER_ERR", eTranslation_Areas.USR));
                    return false;
                }
                #endregion

                #region Clear cache.
                //Clear all cached info.
                MyCache.Clear();
                // Reached only after a successful create, so a failed creation leaves cache and
                // session as they were.
                MySession.Clear();

                #endregion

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
        /// Returns ret.Success; on success ret.JSCode holds script that performs the logout POST.
        /// </summary>
        public static bool Logout(EntityObject entity, ref ProcessManager.ProcessHelper ret)
        {
            Translator myTrans = new Translator(ret.ConfToken.UserSecurity.CultureId);

            try
            {
                X509Certificate2 myCert;
                XmlDocument document = Xml.LogOut();
                object key = Certificate.CreateKey();
                myCert = Certificate.CreateCert();

                // The key is cast to RSACryptoServiceProvider; any other type from CreateKey
                // throws InvalidCastException, which the catch turns into the logout error.
                document = Certificate.SignXmlFile((RSACryptoServiceProvider)key, myCert, document, null);

                // Encoded after signing, so the base64 payload includes the signature element.
                string content = Convert.ToBase64String(Encoding.UTF8.GetBytes(document.OuterXml));

                // The POST built by ResponseHandler.PreparePost is wrapped between the
                // watch-reload start and end fragments.
                ret.JSCode = Strings.WatchReloadStart() + ResponseHandler.PreparePost(content, Strings.ClaveLogOutURL(), Strings.MethodEntryPoint()) + Strings.WatchReloadEnd();
                ret.Success = true;
            }
            catch (Exception ex)
            {
                ret.Success = false;

                string sMsg = myTrans.Translate("SSO_LOGOUT_PROBLEM", eTranslation_Areas.USR);

                // The client URL setting, the Clave logout URL setting and the original message go
                // along with the translated text, with the inner exception kept.
                ret.LastException = new LocalizedException(ex, sMsg, new string[] { Config.AppSettings["ClienteURL"].Value, Config.AppSettings["ClaveLogOutURL"].Value, ex.Message });
            }

            return ret.Success;
        }
    }
}
