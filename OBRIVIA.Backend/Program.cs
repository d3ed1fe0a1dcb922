using OBRIVIA;
using OBRIVIA.Caching;
using OBRIVIA.Context;
using OBRIVIA.Interfaces.Datamanager;
using OBRIVIA.Interfaces.Embedded;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

// The web program's start: the same services that the test fixture (013 TestConfToken) registers,
// the controllers, and the static service provider that the code resolves services through.
var builder = WebApplication.CreateBuilder(args);

// Settings: conf/appsettings.json (and an optional appsettings.local.json) at the repository root.
string confFolder = Path.GetFullPath(Path.Combine(builder.Environment.ContentRootPath, "..", "conf"));
builder.Configuration
    .AddJsonFile(Path.Combine(confFolder, "appsettings.json"), optional: true, reloadOnChange: true)
    .AddJsonFile(Path.Combine(confFolder, "appsettings.local.json"), optional: true, reloadOnChange: true);

builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton<IDataProtectionProvider>(provider => DataProtectionProvider.Create("CheckConnection"));
builder.Services.AddSingleton<IApplication, Application>();
builder.Services.AddSingleton<ICurrent, Current>();
builder.Services.AddSingleton<IEmbedded, Embedded>();
builder.Services.AddSingleton<IApplicationInfoProvider, ApplicationInfoProvider>();
builder.Services.AddSingleton<OBRIVIA.Models.Setup.IInstallService, OBRIVIA.Setup.InstallService>();
builder.Services.AddSingleton<OBRIVIA.Models.Setup.IUpdateService, OBRIVIA.Setup.UpdateService>();
builder.Services.AddSingleton<DevExpress.XtraReports.Services.IReportProvider, OBRIVIA.UI.ReportProvider>();
builder.Services.AddMemoryCache();
builder.Services.AddHttpClient();
builder.Services.AddSingleton<OBRIVIA.norveRia.IGlobalVars, OBRIVIA.Web.GlobalVars>();
builder.Services.AddSignalR();
builder.Services.AddSingleton<OBRIVIA.Interfaces.SignalR.Events.ISignalRProvider, ObriVia.SignalR.SignalRProvider>();
// Sign-in: Identity's users on the configuration database (EF Core, MariaDB), the platform's user
// and sign-in managers with its sign-in policy (licence and IP checks), and the bearer tokens that
// a sign-in issues, signed with the installation's JwtSettings:SecretKey; a request that carries
// one is the request of that user.
string identityConnection = builder.Configuration.GetConnectionString("ConfConnectionString");
// The server's version is asked once, when the first context is made, not at every request.
var identityServerVersion = new Lazy<ServerVersion>(() => ServerVersion.AutoDetect(identityConnection));
builder.Services.AddDbContext<cyriMex.Identity.AppIdentityDbContext>(options => options.UseMySql(identityConnection, identityServerVersion.Value));
builder.Services.AddScoped<OBRIVIA.Models.Identity.ISignInPolicy, OBRIVIA.Identity.ApplicationSignInPolicy>();
builder.Services.AddIdentity<cyriMex.Identity.ApplicationUser, IdentityRole>()
    .AddEntityFrameworkStores<cyriMex.Identity.AppIdentityDbContext>()
    .AddUserManager<OBRIVIA.Identity.ApplicationUserManager<cyriMex.Identity.ApplicationUser>>()
    .AddSignInManager<OBRIVIA.Identity.ApplicationSignInManager<cyriMex.Identity.ApplicationUser>>()
    .AddDefaultTokenProviders();
builder.Services.AddScoped<OBRIVIA.Identity.ITokenClaimsService, cyriMex.Identity.IdentityTokenClaimService>();
// The mails the sign-in pages send (and any other sent with Config.MailClient) go through the
// SMTP server of the MailSettings.
builder.Services.AddSingleton<IMailClient, OBRIVIA.Mails.SmtpMailClient>();
string jwtKey = builder.Configuration["JwtSettings:SecretKey"];
builder.Services.AddAuthentication(options =>
    {
        options.DefaultAuthenticateScheme = Microsoft.AspNetCore.Authentication.JwtBearer.JwtBearerDefaults.AuthenticationScheme;
        options.DefaultChallengeScheme = Microsoft.AspNetCore.Authentication.JwtBearer.JwtBearerDefaults.AuthenticationScheme;
    })
    .AddJwtBearer(options => options.TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters
    {
        // Without a key no token is issued, and none is accepted.
        IssuerSigningKey = string.IsNullOrEmpty(jwtKey) ? null : new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(System.Text.Encoding.ASCII.GetBytes(jwtKey)),
        ValidateIssuer = false,
        ValidateAudience = false
    });
// The request models' object-typed values (KeyValuePairs.Value …) reach the handlers as the plain
// values Newtonsoft.Json reads, as the rest of the code uses it.
builder.Services.AddControllers().AddNewtonsoftJson();

var app = builder.Build();

OBRIVIA.ServiceProvider.Initialize(app.Services);

// The web API and its token endpoint (~/token, where SysProcess.WebApiIsEnabled looks) answer only
// when the WebAPI_Enabled setting is true at the start; EnableWebApi restarts the program to change it.
if (!OBRIVIA.Utilities.General.Util.ConvertToBoolean(Config.AppSettings["WebAPI_Enabled"].Value))
    app.UseWhen(c => c.Request.Path.StartsWithSegments("/webapi") || c.Request.Path.StartsWithSegments("/token"), off => off.Run(c => { c.Response.StatusCode = 404; return Task.CompletedTask; }));

app.UseAuthentication();
app.UseAuthorization();

app.MapControllers();
app.MapHub<ObriVia.SignalR.genericHub>("/signalr");

// The scheduled jobs (pNet_LoadJobs) start with the program, beside it. JobScheduler keeps them in
// its SQL Server job store (Jobs_Qrtz_* tables), so on another database the start fails and says so.
_ = Task.Run(() => OBRIVIA.QuartzSheduler.JobScheduler.Start(new OBRIVIA.Data.DataManager("ConfConnectionString", false, null, null, null)))
    .ContinueWith(t => app.Logger.LogError(t.Exception.GetBaseException(), "The job scheduler did not start"), TaskContinuationOptions.OnlyOnFaulted);

app.Run();
