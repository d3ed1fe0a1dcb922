using OBRIVIA;
using OBRIVIA.Caching;
using OBRIVIA.Context;
using OBRIVIA.Interfaces.Datamanager;
using OBRIVIA.Interfaces.Embedded;
using Microsoft.AspNetCore.DataProtection;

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
builder.Services.AddMemoryCache();
builder.Services.AddSingleton<OBRIVIA.norveRia.IGlobalVars, OBRIVIA.Web.GlobalVars>();
builder.Services.AddSignalR();
builder.Services.AddSingleton<OBRIVIA.Interfaces.SignalR.Events.ISignalRProvider, ObriVia.SignalR.SignalRProvider>();
// The request models' object-typed values (KeyValuePairs.Value …) reach the handlers as the plain
// values Newtonsoft.Json reads, as the rest of the code uses it.
builder.Services.AddControllers().AddNewtonsoftJson();

var app = builder.Build();

OBRIVIA.ServiceProvider.Initialize(app.Services);

app.MapControllers();
app.MapHub<ObriVia.SignalR.genericHub>("/signalr");

app.Run();
