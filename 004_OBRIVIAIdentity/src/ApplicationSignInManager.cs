using OBRIVIA;
using OBRIVIA.Utilities.General;
using OBRIVIA.Models.Identity;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PostSharp.Aspects;
using System;
using System.DirectoryServices;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using OBRIVIA.Caching;
using OBRIVIA.Data;
using OBRIVIA.Objects;
using PostSharp.Patterns.Diagnostics;
using OBRIVIA.Web;
using OBRIVIA.Processing;
using cyriMex.Identity;


namespace OBRIVIA.Identity
{
    public class ApplicationSignInManager<TUser> : SignInManager<TUser>
    where TUser : ApplicationUser
    {

        private readonly ISignInPolicy _policy;
        private ApplicationUserManager<TUser> _customUserManager;

        #region Overrides

        public ApplicationSignInManager(
                ISignInPolicy policy,
                UserManager<TUser> userManager,
                IHttpContextAccessor contextAccessor,
                IUserClaimsPrincipalFactory<TUser> claimsFactory,
                IOptions<IdentityOptions> optionsAccessor,
                ILogger<SignInManager<TUser>> logger,
                IAuthenticationSchemeProvider schemes,
                IUserConfirmation<TUser> confirmation)
                : base(
                        userManager,
                        contextAccessor,
                        claimsFactory,
                        optionsAccessor,
                        logger,
                        schemes,
                        confirmation)
        {
            _policy = policy;
        }

        public ApplicationUserManager<TUser> CustomUserManager
        {
            get
            {
                if (_customUserManager == null)
                {
                    _customUserManager = UserManager as ApplicationUserManager<TUser>;
                    if (_customUserManager == null)
                    {
                        throw new InvalidCastException("UserManager is not of type ApplicationUserManager.");
                    }
                }
                return _customUserManager;
            }
        }

        public async Task<ApplicationSigInResult> PasswordSignIn(string username, string password, bool isPersistent, bool lockoutOnFailure, string token = "")
        {
            var loginResult = await CustomSignIn(username, password, isPersistent, lockoutOnFailure, token);
            if (loginResult.ErrorCode == LoginErrorCode.PasswordExpired || loginResult.ErrorCode == LoginErrorCode.UserNotAllowed)
                Logout();
            LogUserLogin(GetSignInStatus(loginResult), username);
            return loginResult;
        }

        private async Task<ApplicationSigInResult> CustomSignIn(string username, string password, bool isPersistent, bool shouldLockout, string token = "")
        {
            var loginResult = new ApplicationSigInResult();
            var user = CustomUserManager.FindByEmailOrUserName(username);
            if (user == null)
            {
                loginResult.ErrorCode = LoginErrorCode.InvalidUsernameOrEmail;
                return loginResult;
            }

            loginResult.User = user;

            var (CanSignIn, ErrorCode, ErrorMessage) = await _policy.CanUserSignInAsync(user);

            if (!CanSignIn)
            {
                loginResult.Succeeded = false;
                loginResult.ErrorCode = ErrorCode;
                loginResult.ErrorMessage = ErrorMessage;
                return loginResult;
            }

            TwoFactorProviders provider = TwoFactorProviders.None;
            if (user.TwoFactorEnabled && !CheckMFAConfiguration(user, out string reason, ref provider))
            {
                if (GetLoginType(username, password, token) == LoginType.SQL && !await UserManager.CheckPasswordAsync(user, password))
                {
                    loginResult.ErrorCode = LoginErrorCode.IncorrectPassword;
                    return loginResult;
                }
                var forceResult = await ForceSignIn(user, isPersistent, false);
                if (!forceResult.Succeeded)
                    return forceResult;
                loginResult.ErrorMessage = reason;
                loginResult.ErrorCode = LoginErrorCode.DisabledMFA;
                loginResult.RequiresTwoFactor = true;
                return loginResult;
            }

            loginResult.TwoFactorProvider = provider;

            var loginType = GetLoginType(username, password, token);
            switch (loginType)
            {
                case LoginType.Token:
                    {
                        var forceResult = await ForceSignIn(user, isPersistent, false);
                        if (!forceResult.Succeeded)
                            return forceResult;
                        loginResult.Succeeded = true;
                        break;
                    }

                case LoginType.SQL:
                    {
                        var result = PasswordSignInAsync(user, password, isPersistent, shouldLockout).Result;
                        GetSignInResult(ref loginResult, username, password, result);

                        break;
                    }

                case LoginType.Net:
                    {
                        if (OperatingSystem.IsWindows())
                        {
                            if (username.ToLower() == Utilities.General.Security.GetWindowsIdentity()?.Name?.ToLower())
                            {
                                var forceResult = await ForceSignIn(user, isPersistent, false);
                                if (!forceResult.Succeeded)
                                    return forceResult;
                                loginResult.Succeeded = true;
                                break;
                            }
                        }
                        loginResult.Succeeded = false;
                        loginResult.ErrorCode = LoginErrorCode.IncorrectPassword;
                        break;
                    }

                case LoginType.LDAP:
                    {
                        var check = AuthenticateLDAP(username, password);
                        if (!check)
                        {
                            loginResult.Succeeded = false;
                            loginResult.ErrorCode = LoginErrorCode.IncorrectPassword;
                        }
                        else
                        {
                            var forceResult = await ForceSignIn(user, isPersistent, false);
                            if (!forceResult.Succeeded)
                                return forceResult;
                            loginResult.Succeeded = true;
                        }

                        break;
                    }
                default:
                    throw new NotSupportedException("The login type " + loginType + " is not available");
            }

            if (!loginResult.Succeeded)
            {
                switch (loginResult.ErrorCode)
                {
                    case LoginErrorCode.UserLockedOut:
                        loginResult.ErrorMessage = "The user is currently locked.";
                        break;

                    case LoginErrorCode.UserNotAllowed:
                        loginResult.ErrorMessage = "The user requires some type of confirmation to log in.";
                        break;
                }
                if (loginResult.RequiresTwoFactor)
                {
                    loginResult.User = user;
                }

                return loginResult;
            }


            var mySession = MySession.UserSession(user.UserName != username && !string.IsNullOrEmpty(user.UserName) ? user.UserName : username);
            mySession.Clear();
            return loginResult;
        }

        public async Task<ApplicationSigInResult> ForceSignIn(TUser user, bool rememberMe, bool log = true)
        {
            var loginResult = new ApplicationSigInResult();

            if (user == null)
            {
                loginResult.ErrorCode = LoginErrorCode.InvalidUsernameOrEmail;
                loginResult.ErrorMessage = "Couldn't find your account.";
                return loginResult;
            }

            loginResult.User = user;

            var (CanSignIn, ErrorCode, ErrorMessage) = await _policy.CanUserSignInAsync(user);

            if (!CanSignIn)
            {
                loginResult.Succeeded = false;
                loginResult.ErrorCode = ErrorCode;
                loginResult.ErrorMessage = ErrorMessage;
                return loginResult;
            }

            SignInAsync(user: user, isPersistent: rememberMe).Wait();
            loginResult.Succeeded = true;

            LogUserLogin(GetSignInStatus(loginResult), user.UserName, log);

            return loginResult;
        }

        public ApplicationSigInResult DirectSignIn(TUser user, bool rememberMe)
        {
            if (user == null)
            {
                return new ApplicationSigInResult { ErrorCode = LoginErrorCode.InvalidUsernameOrEmail, ErrorMessage = "Couldn't find your account." };
            }

            var loginResult = new ApplicationSigInResult { User = user, RequiresTwoFactor = user.TwoFactorEnabled };

            var reason = "";
            var provider = new TwoFactorProviders();
            if (loginResult.RequiresTwoFactor && CheckMFAConfiguration(user, out reason, ref provider))
            {
                loginResult.TwoFactorProvider = provider;
                if (IsTwoFactorClientRememberedAsync(user).Result)
                {
                    loginResult.Succeeded = true;
                    loginResult.RequiresTwoFactor = false;
                    SignInAsync(user, rememberMe).Wait();
                }
                else
                {
                    var identity = new ClaimsIdentity(IdentityConstants.TwoFactorUserIdScheme);
                    identity.AddClaim(new Claim(ClaimTypes.Name, user.Id));
                    identity.AddClaim(new Claim(ClaimTypes.AuthenticationMethod, provider.ToString()));
                    Context.SignInAsync(IdentityConstants.TwoFactorUserIdScheme, new ClaimsPrincipal(identity)).Wait();
                }
            }
            else if (loginResult.RequiresTwoFactor)
            {
                loginResult.ErrorMessage = reason;
                loginResult.ErrorCode = LoginErrorCode.DisabledMFA;
                SignInAsync(user, rememberMe).Wait();
            }
            else
            {
                loginResult.Succeeded = true;
                SignInAsync(user, rememberMe).Wait();
            }

            LogUserLogin(GetSignInStatus(loginResult), user.UserName);

            return loginResult;
        }

        public bool Logout()
        {
            try
            {
                var user = Utilities.General.Security.getIdentity(Context.User);
                if (Config.AppSettings.ContainsKey("AfterLogoffProcess") && !Util.IsBlank(Config.AppSettings["AfterLogoffProcess"].Value)
                    && user != null && !Util.IsBlank(user.Name) && user.Name != null
                    && MySession.UserSession(user.Name).ContainsKey("Conftoken"))
                {
                    ProcessManager processManager = new ProcessManager(Config.AppSettings["AfterLogoffProcess"].Value, GlobalVars.ConfToken);
                    var entity = new EntityObject("sysUser", "UserName='" + GlobalVars.ConfToken.UserSecurity.UserName?.Replace("'", "''") + "'", GlobalVars.ConfToken);

                    var ph = processManager.run(entity, true);
                    if (!ph.Success)
                    {
                        string sysName = "Obrivia";
                        try
                        {
                            sysName = Config.AppSettings["ProjectName"].Value;
                        }
                        catch (Exception)
                        {
                        }
                        Util.LogError("Error on AfterLogoffProcess " + Config.AppSettings["AfterLogoffProcess"].Value + ": " + ph.LastException.Message.ToString(), sysName);
                    }
                }

                MySession.Clear();
                SignOutAsync().Wait();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Overrides

        #region Private
        [Log(AttributeExclude = true)]
        private void LogUserLogin(SignInStatus status, string username, bool log = true)
        {
            if (Context == null || string.IsNullOrEmpty(username) || !log)
                return;

            try
            {
                DataManager dm = new DataManager("ConfConnectionString", false);

                BaseCollection ht = new BaseCollection();
                ht.Add("UserName", username);
                ht.Add("IP", Context.Connection.RemoteIpAddress?.ToString() ?? "");
                ht.Add("Browser", Context.Request.Headers.UserAgent);
                ht.Add("Culture", Context.Request?.Headers["Accept-Language"].ToString()?.Split(',')[0]?.ToLower() ?? "");
                ht.Add("Success", status == SignInStatus.Success);
                ht.Add("ResultCode", (int)status);
                ht.Add("CausesLockout", false);

                dm.ExecuteStored("pNet_UserLoginLog", ht);
                if (Util.ConvertToBoolean(ht["CausesLockout"]))
                {
                    MyCache.RemoveItem("flxIPLockout");
                }
            }
            catch (Exception)
            {
            }
        }

        private bool CheckMFAConfiguration(TUser user, out string reason, ref TwoFactorProviders provider)
        {
            try
            {
                string MFA_Type = Config.AppSettings.ContainsKey("MFA_Type") ? Config.AppSettings["MFA_Type"].Value.ToLower() : "";
                if (System.Enum.TryParse(MFA_Type, true, out TwoFactorProviders _provider))
                    provider = _provider;

                MFA_Type = provider.ToString();

                if (!CustomUserManager.GetValidTwoFactorProvidersAsync(user).Result.Any(p => p.Equals(MFA_Type, StringComparison.OrdinalIgnoreCase)))
                {
                    reason = "Invalid 2-Factor provider.";
                    return false;
                }

                if (MFA_Type.ToLower() == "sms")
                {
                    System.Data.DataTable smsconfig = new System.Data.DataTable();
                    if (!OBRIVIA.Sms.IsConfigured(ref smsconfig))
                    {
                        reason = "Please contact your administrator, SMS service is not configured properly.";
                        return false;
                    }
                    if (Util.IsBlank(user?.PhoneNumber))
                    {
                        reason = "Please contact your administrator, you need to have a phone number configured to use MFA by SMS.";
                        return false;
                    }
                }
                else if (MFA_Type.ToLower() == "email")
                {
                    if (!Config.MailClient.Validate())
                    {
                        reason = "Email delivery is currently unavailable. Please contact your Administrator for assistance.";
                        return false;
                    }
                    if (Util.IsBlank(user?.Email))
                    {
                        reason = "Please contact your administrator, you need to have a email address configured tu use MFA by Email.";
                        return false;
                    }
                }

                reason = "";
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private LoginType GetLoginType(string username, string password, string token)
        {
            if (!Util.IsBlank(token))
                return LoginType.Token;
            if (username.Contains("\\") && Util.IsBlank(password))
                return LoginType.Net;
            if (username.Contains("\\"))
                return LoginType.LDAP;
            return LoginType.SQL;
        }

        private SignInStatus GetSignInStatus(ApplicationSigInResult result)
        {
            if (result.RequiresTwoFactor)
                return SignInStatus.RequiresTwoFactor;
            if (result.ErrorCode == LoginErrorCode.None)
                return SignInStatus.Success;
            if (result.ErrorCode == LoginErrorCode.UserLockedOut)
                return SignInStatus.LockedOut;
            return SignInStatus.Failure;
        }

        private void GetSignInResult(ref ApplicationSigInResult loginResult, string username, string password, Microsoft.AspNetCore.Identity.SignInResult result)
        {
            loginResult.RequiresTwoFactor = result.RequiresTwoFactor;

            if (result.Succeeded)
            {
                loginResult.Succeeded = true;
            }
            else if (result.IsNotAllowed)
            {
                loginResult.ErrorCode = LoginErrorCode.UserNotAllowed;
            }
            else if (result.IsLockedOut)
            {
                loginResult.ErrorCode = LoginErrorCode.UserLockedOut;
            }
            else
            {
                var user = CustomUserManager.FindByEmailOrUserName(username);
                if (user == null)
                {
                    loginResult.ErrorCode = LoginErrorCode.InvalidUsernameOrEmail;
                }
                else
                {
                    if (UserManager.CheckPasswordAsync(user, password).Result == false)
                        loginResult.ErrorCode = LoginErrorCode.IncorrectPassword;
                }
            }
        }

        private bool AuthenticateLDAP(string user, string password)
        {
            if (!OperatingSystem.IsWindows())
                return false;

            try
            {
                string domain = user.Substring(0, user.IndexOf("\\"));
                string username = user.Substring(user.IndexOf("\\") + 1);

                DirectoryEntry dirEntry = new DirectoryEntry("LDAP://" + domain, username, password);
                object nativeObject = dirEntry.NativeObject;


                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion Private
    }
}
