using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using cyriMex.Identity;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using OBRIVIA;
using OBRIVIA.Backend.Controllers;
using OBRIVIA.Backend.Controllers.Identity;
using OBRIVIA.Context;
using OBRIVIA.Identity;
using OBRIVIA.Interfaces.Embedded;
using OBRIVIA.Models;
using OBRIVIA.Models.Identity;
using Xunit;

namespace dalneTro.Tests
{
    /// <summary>
    /// Sign-in, accounts and registration through the identity controllers, with the services
    /// the program's start registers for them (Identity on the configuration database, the
    /// sign-in policy, the bearer tokens), a signing key of the test's own and an SMTP server on
    /// 127.0.0.1 that takes the mails. The sign-in policy's licence check refuses everyone but
    /// admin, as the licence here is never valid.
    /// </summary>
    [Collection("TestConfToken Collection")]
    public class Part004_OBRIVIAIdentity : IDisposable
    {
        private const string Password = "Part004-Secret1";

        private readonly TestConfToken _fixture;
        private readonly Microsoft.Extensions.DependencyInjection.ServiceProvider _services;
        private readonly IServiceScope _scope;
        private readonly TcpListener _smtp;
        private readonly HttpContext _request;
        private readonly List<string> _users = new();

        public Part004_OBRIVIAIdentity(TestConfToken fixture)
        {
            _fixture = fixture;
            _smtp = new TcpListener(IPAddress.Loopback, 0);
            _smtp.Start();

            var configuration = new ConfigurationBuilder()
                .SetBasePath(Path.GetFullPath("../conf/", Directory.GetCurrentDirectory()))
                .AddJsonFile("appsettings.json", optional: true)
                .AddJsonFile("appsettings.local.json", optional: true)
                .AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["JwtSettings:SecretKey"] = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)),
                    ["MailSettings:Host"] = "127.0.0.1",
                    ["MailSettings:Port"] = ((IPEndPoint)_smtp.LocalEndpoint).Port.ToString(),
                    ["MailSettings:From"] = "obrivia@localhost"
                })
                .Build();
            string key = configuration["JwtSettings:SecretKey"];
            string connection = configuration.GetConnectionString("ConfConnectionString");

            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton<IConfiguration>(configuration);
            services.AddHttpContextAccessor();
            services.AddSingleton<Microsoft.AspNetCore.DataProtection.IDataProtectionProvider>(provider => Microsoft.AspNetCore.DataProtection.DataProtectionProvider.Create("CheckConnection"));
            services.AddSingleton<IApplication, Application>();
            services.AddSingleton<ICurrent, Current>();
            services.AddSingleton<IEmbedded, Embedded>();
            services.AddMemoryCache();
            services.AddSingleton<IMailClient, OBRIVIA.Mails.SmtpMailClient>();
            services.AddDbContext<AppIdentityDbContext>(options => options.UseMySql(connection, ServerVersion.AutoDetect(connection)));
            services.AddScoped<ISignInPolicy, ApplicationSignInPolicy>();
            services.AddIdentity<ApplicationUser, IdentityRole>()
                .AddEntityFrameworkStores<AppIdentityDbContext>()
                .AddUserManager<ApplicationUserManager<ApplicationUser>>()
                .AddSignInManager<ApplicationSignInManager<ApplicationUser>>()
                .AddDefaultTokenProviders();
            services.AddScoped<ITokenClaimsService, IdentityTokenClaimService>();
            services.AddAuthentication().AddJwtBearer(options => options.TokenValidationParameters = new TokenValidationParameters
            {
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(key)),
                ValidateIssuer = false,
                ValidateAudience = false
            });
            _services = services.BuildServiceProvider();
            // The code reads services (the mail client among them) through OBRIVIA.ServiceProvider:
            // these while the test runs, the fixture's again afterwards.
            OBRIVIA.ServiceProvider.Initialize(_services);

            _scope = _services.CreateScope();
            _request = new DefaultHttpContext { RequestServices = _scope.ServiceProvider };
            _request.Connection.RemoteIpAddress = IPAddress.Loopback;
            _scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = _request;
        }

        public void Dispose()
        {
            OBRIVIA.ServiceProvider.Initialize(_fixture.ServiceProvider);
            foreach (string username in _users)
            {
                var user = UserManager.FindByNameAsync(username).Result;
                if (user != null)
                    UserManager.DeleteAsync(user).Wait();
            }
            _scope.Dispose();
            _services.Dispose();
            _smtp.Stop();
        }

        private ApplicationSignInManager<ApplicationUser> SignInManager => _scope.ServiceProvider.GetRequiredService<ApplicationSignInManager<ApplicationUser>>();
        private ApplicationUserManager<ApplicationUser> UserManager => _scope.ServiceProvider.GetRequiredService<ApplicationUserManager<ApplicationUser>>();

        private T Controller<T>(T controller) where T : ControllerBase
        {
            controller.ControllerContext = new ControllerContext { HttpContext = _request };
            return controller;
        }

        private AccountController Account => Controller(new AccountController(SignInManager, _scope.ServiceProvider.GetRequiredService<ITokenClaimsService>(), _scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>()));
        private RegisterController Register => Controller(new RegisterController(UserManager));
        private ForgotController Forgot => Controller(new ForgotController(UserManager, _scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>()));
        private AuthenticationController TwoFactor => Controller(new AuthenticationController(SignInManager, _scope.ServiceProvider.GetRequiredService<ITokenClaimsService>()));

        private static T Answer<T>(JsonResult result)
        {
            Assert.IsType<T>(result.Value);
            return (T)result.Value;
        }

        // Takes one mail: answers each SMTP command and gives back the message, its quoted-printable
        // lines joined (the sender keeps the connection open after the message).
        internal static async Task<string> ReceiveOneMail(TcpListener smtp)
        {
            using TcpClient client = await smtp.AcceptTcpClientAsync();
            using NetworkStream stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            var message = new StringBuilder();
            writer.WriteLine("220 127.0.0.1 ESMTP");
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                string command = line.ToUpperInvariant();
                if (command == "DATA")
                {
                    writer.WriteLine("354 Go ahead");
                    while ((line = await reader.ReadLineAsync()) != null && line != ".")
                        message.Append(line.EndsWith("=") ? line[..^1] : line + "\n");
                    writer.WriteLine("250 Queued");
                    break;
                }
                else
                    writer.WriteLine("250 OK");
            }
            return message.ToString().Replace("=3D", "=");
        }

        private Task<string> ReceiveOneMail() => ReceiveOneMail(_smtp);

        // A new account, registered through the controller, with its confirmation mail.
        private async Task<(string Username, string Mail)> NewAccount()
        {
            string username = "part004_" + Guid.NewGuid().ToString("N")[..8];
            _users.Add(username);
            var mail = Task.Run(ReceiveOneMail).WaitAsync(TimeSpan.FromSeconds(30));
            var created = Answer<CreateAccountResponse>(Register.CreateAccount(new CreateAccountRequest { FirstName = "Ann", LastName = "Lee", Email = username + "@example.test", Username = username, Password = Password, ConfirmUrl = "http://127.0.0.1/confirm" }));
            Assert.Equal(CreateAccountError.None, created.ErrorType);
            return (username, await mail);
        }

        private static string LinkValue(string mail, string name) =>
            HttpUtility.UrlDecode(Regex.Match(mail, name + "=([^&\"]+)").Groups[1].Value);

        private async Task SetAdminPassword()
        {
            var admin = await UserManager.FindByNameAsync("admin");
            Assert.True((await UserManager.ResetPasswordAsync(admin, await UserManager.GeneratePasswordResetTokenAsync(admin), Password)).Succeeded);
        }

        private LoginResponse SignIn(string username, string password) =>
            Answer<LoginResponse>(Account.SignIn(new LoginRequest { Username = username, Password = password }));

        // The bearer token checked as the program checks it; the test's request becomes a request
        // of the token's user.
        private async Task<ClaimsPrincipal> Bearer(string token)
        {
            var request = new DefaultHttpContext { RequestServices = _scope.ServiceProvider };
            request.Request.Headers.Authorization = "Bearer " + token;
            var result = await request.AuthenticateAsync(JwtBearerDefaults.AuthenticationScheme);
            Assert.True(result.Succeeded);
            _request.User = result.Principal;
            return result.Principal;
        }

        [Fact]
        public void LoginInfoDescribesTheSignInPage()
        {
            var info = Answer<AccountControllerModel>(Account.LoginInfo(new LoginInfoRequest { PreferredLanguage = AvailableLanguages.Spanish, Texts = { ["title"] = "Sign in" } }));
            Assert.False(info.IsLoggedIn);
            Assert.False(info.SSO.IsEnabled);
            Assert.Equal(AvailableLanguages.Spanish, info.LoginLanguage);
            Assert.Equal("Sign in", info.Translations["title"]);
        }

        [Fact]
        public void ClaveSignInChecksItsSettingsAndSignsItsRequest()
        {
            var enabled = OBRIVIA.Config.AppSettings["aadLoginEnabled"];
            var redirect = OBRIVIA.Config.AppSettings["aadRedirecturl"];
            var saved = (enabled.Value, redirect.Value);
            var added = new List<string>();
            string pfx = Path.GetTempFileName();
            using (var rsa = RSA.Create(2048))
                File.WriteAllBytes(pfx, new CertificateRequest("CN=Part004", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1)).Export(X509ContentType.Pfx, "Part004"));
            try
            {
                enabled.Value = "true";
                redirect.Value = "https://example.test/ClaveAuth";
                // Each setting the answer names as missing gets a row: the certificate's file and
                // its password first, as the check asks for them.
                JsonResult answer;
                while ((answer = Account.LoginInfo(new LoginInfoRequest())).Value is AccountControllerModel info)
                {
                    Assert.False(info.SSO.IsEnabled);
                    string name = Regex.Match(info.ErrorMessage, "The Setting (.+) is not configured").Groups[1].Value;
                    Assert.DoesNotContain(name, added);
                    added.Add(name);
                    Part024_OBRIVIAUI.Sql("INSERT INTO Settings (SettingName, SettingValue) VALUES (@p0, @p1)", name, added.Count == 1 ? pfx : added.Count == 2 ? "Part004" : "x");
                    ((OBRIVIA.Config.Settings)OBRIVIA.Config.AppSettings).Reload();
                }
                // The request is built and signed with the certificate's key taken as an
                // RSACryptoServiceProvider, which only Windows gives.
                Assert.Contains("RSACryptoServiceProvider", Answer<AjaxErrorData>(answer).Message);
                var unsigned = Answer<AccountControllerModel>(Account.LoginInfo(new LoginInfoRequest { GenerateCert = false }));
                Assert.True(unsigned.SSO.IsEnabled);
                Assert.Equal(AuthTypes.Clave, unsigned.SSO.Type);
            }
            finally
            {
                enabled.Value = saved.Item1;
                redirect.Value = saved.Item2;
                foreach (string name in added)
                    Part024_OBRIVIAUI.Sql("DELETE FROM Settings WHERE SettingName = @p0", name);
                ((OBRIVIA.Config.Settings)OBRIVIA.Config.AppSettings).Reload();
                File.Delete(pfx);
            }
        }

        [Fact]
        public void OutsideSignInsCreateNoUser()
        {
            var ret = new OBRIVIA.Processing.ProcessManager.ProcessHelper { ConfToken = _fixture._conftoken };
            Assert.False(SSOAuth.NewUserFromAAD(null, new Dictionary<string, object>(), ref ret));
            Assert.IsType<InvalidOperationException>(ret.LastException);
            ret = new OBRIVIA.Processing.ProcessManager.ProcessHelper { ConfToken = _fixture._conftoken };
            Assert.False(ClaveAuth.NewUserFromClave(null, new Dictionary<string, object>(), ref ret));
            Assert.IsType<InvalidOperationException>(ret.LastException);
        }

        [Fact]
        public async Task SignInIssuesTheTokenOfTheUser()
        {
            await SetAdminPassword();
            var signedIn = SignIn("admin", Password);
            Assert.True(signedIn.Succeeded);
            var user = await Bearer(signedIn.Token);
            Assert.Equal("1", user.FindFirstValue(ClaimTypes.NameIdentifier));
            Assert.Equal("admin", OBRIVIA.Web.GlobalVars.ConfToken.UserSecurity.UserName);
        }

        [Fact]
        public async Task SignInRefusesWrongPasswordsAndUnlicensedUsers()
        {
            var wrong = SignIn("admin", "Not-" + Password);
            Assert.False(wrong.Succeeded);
            Assert.Equal(LoginErrorCode.IncorrectPassword, wrong.ErrorCode);
            Assert.Empty(wrong.Token);

            Assert.Equal(LoginErrorCode.InvalidUsernameOrEmail, SignIn("part004_nobody", Password).ErrorCode);

            // A domain user name (admin's mail here): off Windows the Windows sign-in (no password)
            // and the LDAP one (with a password) fail, and the answer says so.
            var admin = await UserManager.FindByNameAsync("admin");
            string email = admin.Email;
            try
            {
                admin.Email = "part004\\admin";
                Assert.True((await UserManager.UpdateAsync(admin)).Succeeded);
                foreach (string password in new[] { "", Password })
                {
                    var refused = SignIn("part004\\admin", password);
                    Assert.False(refused.Succeeded);
                    Assert.Equal(LoginErrorCode.IncorrectPassword, refused.ErrorCode);
                }
            }
            finally
            {
                admin.Email = email;
                await UserManager.UpdateAsync(admin);
            }

            // Two-factor on, but its SMS service not set up: the password is still checked.
            var mfa = OBRIVIA.Config.AppSettings["MFA_Type"];
            string saved = mfa.Value;
            try
            {
                mfa.Value = "sms";
                await UserManager.SetTwoFactorEnabledAsync(await UserManager.FindByNameAsync("admin"), true);
                Assert.Equal(LoginErrorCode.IncorrectPassword, SignIn("admin", "Not-" + Password).ErrorCode);
            }
            finally
            {
                mfa.Value = saved;
                await UserManager.SetTwoFactorEnabledAsync(await UserManager.FindByNameAsync("admin"), false);
            }

            // The licence is never valid here: only admin is let through.
            var (username, _) = await NewAccount();
            var unlicensed = SignIn(username, Password);
            Assert.False(unlicensed.Succeeded);
            Assert.Equal(LoginErrorCode.NotLicensed, unlicensed.ErrorCode);
            Assert.Empty(unlicensed.Token);
        }

        [Fact]
        public async Task EachSignInIsLogged()
        {
            await SetAdminPassword();
            string agent = "Part004-" + Guid.NewGuid().ToString("N");
            _request.Request.Headers.UserAgent = agent;
            SignIn("admin", Password);
            SignIn("admin", "Not-" + Password);
            var dm = new OBRIVIA.Data.DataManager("ConfConnectionString", false);
            var browser = dm._connector.GetDbParameter("@Browser", System.Data.DbType.String, 4000);
            browser.Value = agent;
            Assert.Equal("1:1,0:0", dm.GetValue("SELECT GROUP_CONCAT(Success, ':', ResultCode ORDER BY Id) FROM Users_Login_Log WHERE Browser = @Browser", new List<System.Data.Common.DbParameter> { browser })?.ToString());
            dm.Close();
        }

        [Fact]
        public async Task DirectSignInAndLogoutOfTheTokensUser()
        {
            await SetAdminPassword();
            await Bearer(SignIn("admin", Password).Token);
            var direct = Answer<AuthLoginResponse>(Account.DirectSignIn());
            Assert.True(direct.Succeeded);
            Assert.Null(direct.User);
            Assert.Equal(true, Account.Logout().Value);
        }

        [Fact]
        public async Task SignedInUserChangesPassword()
        {
            await SetAdminPassword();
            await Bearer(SignIn("admin", Password).Token);
            var dm = new OBRIVIA.Data.DataManager("ConfConnectionString", false);
            dm.ExecuteSql("UPDATE AspNetUsers SET MustChangePassword=1 WHERE UserName='admin'");
            var wrong = Answer<AuthenticatedChangePasswordResponse>(Account.ChangePassword(new AuthenticatedChangePasswordRequest { CurrentPassword = "Not-" + Password, NewPassword = Password + "2" }));
            Assert.Equal(ChangePasswordErrorCode.IncorrectPassword, wrong.ErrorCode);
            Assert.Equal("True", dm.GetValue("SELECT MustChangePassword FROM AspNetUsers WHERE UserName='admin'")?.ToString());
            Assert.True(Answer<AuthenticatedChangePasswordResponse>(Account.ChangePassword(new AuthenticatedChangePasswordRequest { CurrentPassword = Password, NewPassword = Password + "2" })).Succeeded);
            Assert.Equal("False", dm.GetValue("SELECT MustChangePassword FROM AspNetUsers WHERE UserName='admin'")?.ToString());
            dm.Close();
            Assert.True(SignIn("admin", Password + "2").Succeeded);
        }

        [Fact]
        public void TwoFactorStepNeedsAPendingSignIn()
        {
            var controller = TwoFactor;
            var info = Answer<AuthenticationControllerModel>(controller.AuthInfo(new AuthInfoRequest()));
            Assert.Equal(TwoFactorProviders.None, info.TwoFactorProvider);
            Assert.False(info.HasPendingTwoFactorAuth);
            Assert.False(Answer<SendVerificationCodeResponse>(controller.SendVerificationCode(new SendVerificationCodeRequest { TwoFactorProvider = TwoFactorProviders.Email })).Succeeded);
            var refused = Answer<LoginResponse>(controller.VerifyCode(new RequestVerifyCode { Code = "000000", TwoFactorProvider = TwoFactorProviders.Email }));
            Assert.False(refused.Succeeded);
            Assert.Empty(refused.Token);
        }

        [Fact]
        public async Task TwoFactorSignInEndsWithATokenAfterTheRightCode()
        {
            await SetAdminPassword();
            var mfa = OBRIVIA.Config.AppSettings["MFA_Type"];
            string saved = mfa.Value;
            try
            {
                mfa.Value = "email";
                await UserManager.SetTwoFactorEnabledAsync(await UserManager.FindByNameAsync("admin"), true);
                var mail = Task.Run(ReceiveOneMail).WaitAsync(TimeSpan.FromSeconds(30));
                var pending = SignIn("admin", Password);
                Assert.True(pending.RequiresTwoFactor);
                Assert.Empty(pending.Token);
                string code = Regex.Match(await mail, @"^\d{6}$", RegexOptions.Multiline).Value;
                var verified = Answer<LoginResponse>(TwoFactor.VerifyCode(new RequestVerifyCode { Code = code, TwoFactorProvider = TwoFactorProviders.Email }));
                Assert.True(verified.Succeeded);
                Assert.Equal("admin", (await Bearer(verified.Token)).FindFirstValue(ClaimTypes.Name));
            }
            finally
            {
                mfa.Value = saved;
                await UserManager.SetTwoFactorEnabledAsync(await UserManager.FindByNameAsync("admin"), false);
            }
        }

        [Fact]
        public async Task ForgottenPasswordMailsALinkThatSetsANewPassword()
        {
            Assert.Empty(Answer<ForgotControllerModel>(Forgot.ForgotInfo(new AuthInfoRequest())).SendEmailUnavailableText);
            var mail = Task.Run(ReceiveOneMail).WaitAsync(TimeSpan.FromSeconds(30));
            var sent = Answer<RecoveryCodeResponse>(Forgot.SendRecoveryLink(new RecoveryCodeRequest { Username = "admin", Url = "http://127.0.0.1/reset" }));
            Assert.True(sent.Succeeded);
            Assert.Equal("a****@localhost", sent.Email);
            string link = await mail;
            Assert.Contains("To: admin@localhost", link);

            Assert.Equal(true, Forgot.ChangePassword(new ChangePasswordRequest { Username = LinkValue(link, "username"), Password = Password + "3", Token = LinkValue(link, "token") }).Value);
            Assert.True(SignIn("admin", Password + "3").Succeeded);

            var unknown = Answer<RecoveryCodeResponse>(Forgot.SendRecoveryLink(new RecoveryCodeRequest { Username = "part004_nobody", Url = "http://127.0.0.1/reset" }));
            Assert.False(unknown.Succeeded);
            Assert.Equal(ForgotErrorCode.InvalidUsernameOrEmail, unknown.ErrorType);
        }

        [Fact]
        public async Task RegisteredAccountIsConfirmedByItsMailedLink()
        {
            var (username, mail) = await NewAccount();
            Assert.Contains("To: " + username + "@example.test", mail);
            Assert.False((await UserManager.FindByNameAsync(username)).EmailConfirmed);

            var again = Task.Run(ReceiveOneMail).WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(true, Register.ForwardVerificationEmail(new ForwardVerificationEmailRequest { Username = username, ConfirmUrl = "http://127.0.0.1/confirm" }).Value);
            Assert.Contains(username, await again);

            var confirmed = Answer<ConfirmEmailResponse>(Register.ConfirmEmail(new ConfirmEmailRequest { UserId = LinkValue(mail, "userId"), Token = LinkValue(mail, "token") }));
            Assert.True(confirmed.Succeeded);
            Assert.True((await UserManager.FindByNameAsync(username)).EmailConfirmed);

            var taken = Answer<CreateAccountResponse>(Register.CreateAccount(new CreateAccountRequest { FirstName = "Bo", LastName = "Ek", Email = "other@example.test", Username = username, Password = Password, ConfirmUrl = "http://127.0.0.1/confirm" }));
            Assert.Equal(CreateAccountError.AccountNotCreated, taken.ErrorType);
            Assert.NotNull(taken.ErrorData);
        }

        [Fact]
        public async Task TokenEndpointGrantsAndRefreshes()
        {
            await SetAdminPassword();
            var controller = new TokenController(SignInManager, _scope.ServiceProvider.GetRequiredService<ITokenClaimsService>());
            var granted = (TokenControllerModel.TokenResponse)Assert.IsType<OkObjectResult>(await controller.Token(new TokenControllerModel.TokenRequest { grant_type = "password", Username = "admin", Password = Password })).Value;
            Assert.Equal("Bearer", granted.TokenType);
            Assert.InRange(granted.ExpiryDate, 1, 7 * 24 * 3600);
            Assert.Equal("admin", (await Bearer(granted.AccessToken)).FindFirstValue(ClaimTypes.Name));

            var refreshed = (TokenControllerModel.TokenResponse)Assert.IsType<OkObjectResult>(await controller.Token(new TokenControllerModel.TokenRequest { grant_type = "refresh_token", refresh_token = granted.RefreshToken })).Value;
            Assert.NotEqual(granted.RefreshToken, refreshed.RefreshToken);
            // A refresh token serves once: the answer's new one takes its place.
            var used = Assert.IsType<BadRequestObjectResult>(await controller.Token(new TokenControllerModel.TokenRequest { grant_type = "refresh_token", refresh_token = granted.RefreshToken }));
            Assert.Equal("invalid_grant", ((TokenControllerModel.ErrorResponse)used.Value).Error);

            var wrong = Assert.IsType<BadRequestObjectResult>(await controller.Token(new TokenControllerModel.TokenRequest { grant_type = "password", Username = "admin", Password = "Not-" + Password }));
            Assert.Equal(nameof(LoginErrorCode.IncorrectPassword), ((TokenControllerModel.ErrorResponse)wrong.Value).Details);
            Assert.IsType<BadRequestObjectResult>(await controller.Token(new TokenControllerModel.TokenRequest { grant_type = "client_credentials" }));
        }
    }
}
