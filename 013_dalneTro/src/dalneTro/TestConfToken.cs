/*
 * Sets up a shared xUnit fixture that gives tests a mocked signed-in HTTP request, a
 * dependency-injection container and a ConfToken. The constructor first builds the HttpContext
 * mock, then registers it with configuration and services in a container that is handed to
 * OBRIVIA.ServiceProvider.Initialize. It then reads the ConfToken from MySession, or builds one
 * and passes it to GlobalVars.SetConfToken. The nested collection definition lets test classes
 * share one instance of this fixture.
 */
using OBRIVIA;
using OBRIVIA.Caching;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Context;
using OBRIVIA.Data;
using OBRIVIA.Interfaces.Embedded;
using OBRIVIA.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Moq;
using System.Security.Claims;
using Xunit;

namespace dalneTro;

/// <summary>
/// Attribute that only stores the category string passed to its constructor.
/// </summary>
internal class TestCategoryAttribute : System.Attribute
{
    public string _testCategory { get; set; }
    public TestCategoryAttribute(string testCategory)
    {
        _testCategory = testCategory;
    }
}
public class TestConfToken
{
    /// <summary>
    /// Fully qualified because the OBRIVIA using brings in its own ServiceProvider type, which
    /// initDI calls as a static.
    /// </summary>
    public Microsoft.Extensions.DependencyInjection.ServiceProvider ServiceProvider { get; private set; }
    public ConfToken ?_conftoken { get; private set; }
    /// <summary>
    /// Kept as a settable property so initConfToken can put a fresh mock here when the current one
    /// returns no HttpContext.
    /// </summary>
    public Mock<IHttpContextAccessor> httpContextAccessor { get; private set; }
    public TestConfToken()
    {
        // Order matters: the mock must exist before initDI registers it, and the container is
        // built before the session and token are touched.
        httpContextAccessor = getMockedHttpContext();
        initDI(httpContextAccessor.Object);
        initConfToken();
    }

    IConfiguration initAppSettings()
    {
        //Constants
        string currentDir = Directory.GetCurrentDirectory();
        // Resolved against the working directory, so running from /repo/bin reads from
        // /repo/conf/.
        string appSettingsFolder = "../conf/";

        string path = Path.GetFullPath(appSettingsFolder, currentDir);

        // Both files are optional, so missing files give empty configuration instead of an
        // exception; keys in appsettings.local.json override the same keys in appsettings.json
        // because it is added later.
        var instanceConfig = new ConfigurationBuilder()
        .SetBasePath(path)
        .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
        .AddJsonFile("appsettings.local.json", optional: true, reloadOnChange: true)
        .Build();

        return instanceConfig;
    }
    void initConfToken()
    {
        var configuration = initAppSettings();

        if (httpContextAccessor.Object.HttpContext == null)
        {
            //Sometimes the Moq disappears, we create it again if it is the case
            httpContextAccessor = getMockedHttpContext();
        }
       
        // Reuses a token already in the session; otherwise builds one for user "admin", the same
        // name the mocked claims carry.
        if (MySession.Contains("ConfToken") == false)
        {
            _conftoken = new ConfToken(new UserConnectionCollection("ConfConnectionString", "DataConnectionString"), "admin");
            GlobalVars.SetConfToken(_conftoken);
        }
        else
        {
            // An explicit cast, so an item of another type under this key throws
            // InvalidCastException.
            _conftoken = (ConfToken?)MySession.GetItem("ConfToken");
        }
    }
    void initDI(IHttpContextAccessor httpContextAccessor)
    {
        var instanceConfig = initAppSettings();

        var services = new ServiceCollection();
        // AddHttpContextAccessor adds the default accessor only if none exists; the mock added
        // next is the last registration, so resolving IHttpContextAccessor returns the mock.
        services.AddHttpContextAccessor();
        services.AddSingleton<IHttpContextAccessor>(httpContextAccessor);
        services.AddSingleton<IConfiguration>(instanceConfig);
        services.AddSingleton<Microsoft.AspNetCore.DataProtection.IDataProtectionProvider>(provider => Microsoft.AspNetCore.DataProtection.DataProtectionProvider.Create("CheckConnection"));
        services.AddSingleton<IApplication, Application>();
        services.AddSingleton<ICurrent, Current>();
        services.AddSingleton<IMemoryCache, MemoryCache>();
        services.AddSingleton<IEmbedded, Embedded>();
        services.AddSingleton<IApplicationInfoProvider, ApplicationInfoProvider>();
        services.AddSingleton<OBRIVIA.Models.Setup.IUpdateService, OBRIVIA.Setup.UpdateService>();
        // AddMemoryCache only adds services that are not already registered, so the MemoryCache
        // registered above is kept.
        services.AddMemoryCache();

        ServiceProvider = services.BuildServiceProvider();

        OBRIVIA.ServiceProvider.Initialize(ServiceProvider);
    }
    //Moq to simulate HttpContext
    public static Mock<IHttpContextAccessor> getMockedHttpContext()
    {
        // Builds a chain in which the accessor returns a context, and the context returns the
        // mocked request, response, connection and user.
        var httpContextAccessorMock = new Mock<IHttpContextAccessor>();
        var httpContextMock = new Mock<HttpContext>();
        var httpRequestMock = new Mock<HttpRequest>();
        var httpResponseMock = new Mock<HttpResponse>();
        var httpConnectionInfoMock = new Mock<ConnectionInfo>();
        var claimsPrincipalMock = new Mock<ClaimsPrincipal>();
        var claimsIdentityMock = new Mock<ClaimsIdentity>();

        var requestHeaders = new HeaderDictionary { { "user-agent", "Chrome" } };
        var tweaksEmptyRequest = new HeaderDictionary();
        var tweaksEmptyResponse = new HeaderDictionary();

        httpRequestMock.Setup(x => x.Headers).Returns(requestHeaders);
        httpRequestMock.Setup(x => x.Scheme).Returns("http");
        httpRequestMock.Setup(x => x.Host).Returns(new HostString("localhost"));
        httpRequestMock.Setup(x => x.PathBase).Returns("/test");
        httpRequestMock.Setup(x => x.Path).Returns("/api");
        httpConnectionInfoMock.Setup(x => x.RemoteIpAddress).Returns(System.Net.IPAddress.Parse("127.0.0.1"));

        var claims = new List<Claim>
        {
            new Claim(ClaimTypes.Name, "admin"),
            new Claim(ClaimTypes.NameIdentifier, "1"),
            new Claim("CultureId", "en-gb")
        };

        claimsIdentityMock.Setup(x => x.IsAuthenticated).Returns(true);
        claimsIdentityMock.Setup(x => x.Name).Returns("admin");
        claimsIdentityMock.Setup(x => x.Claims).Returns(claims);

        claimsIdentityMock.Setup(x => x.FindFirst(ClaimTypes.Name)).Returns(new Claim(ClaimTypes.Name, "admin"));
        claimsIdentityMock.Setup(x => x.FindFirst(ClaimTypes.NameIdentifier)).Returns(new Claim(ClaimTypes.NameIdentifier, "1"));
        claimsIdentityMock.Setup(x => x.FindFirst("CultureId")).Returns(new Claim("CultureId", "en-gb"));

        claimsPrincipalMock.Setup(x => x.Identity).Returns(claimsIdentityMock.Object);
        claimsPrincipalMock.Setup(x => x.Claims).Returns(claims);
        // Any claim type is looked up in the list and yields null if none matches; the three
        // setups that follow are added later, so Moq uses them for those exact types.
        claimsPrincipalMock.Setup(x => x.FindFirst(It.IsAny<string>())).Returns<string>(type => claims.FirstOrDefault(c => c.Type == type));

        // Setup claims
        claimsPrincipalMock.Setup(x => x.FindFirst(ClaimTypes.Name)).Returns(new Claim(ClaimTypes.Name, "admin"));
        claimsPrincipalMock.Setup(x => x.FindFirst(ClaimTypes.NameIdentifier)).Returns(new Claim(ClaimTypes.NameIdentifier, "1"));
        claimsPrincipalMock.Setup(x => x.FindFirst("CultureId")).Returns(new Claim("CultureId", "en-gb"));

        // Setup request
        httpContextMock.Setup(x => x.Request).Returns(httpRequestMock.Object);
        httpContextMock.Setup(x => x.Response).Returns(httpResponseMock.Object);
        httpContextMock.Setup(x => x.Connection).Returns(httpConnectionInfoMock.Object);
        httpContextMock.Setup(x => x.User).Returns(claimsPrincipalMock.Object);
        // Without this the accessor's HttpContext would be null, which initConfToken checks for.
        httpContextAccessorMock.Setup(x => x.HttpContext).Returns(httpContextMock.Object);

        return httpContextAccessorMock;
    }

    /// <summary>
    /// xUnit creates one TestConfToken and passes it to every test class marked with this
    /// collection name, so the constructor runs once for them.
    /// </summary>
    [CollectionDefinition("TestConfToken Collection")]
    public class TestConfTokenCollection : ICollectionFixture<TestConfToken>
    {
    }


}
