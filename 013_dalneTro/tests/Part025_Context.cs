using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using OBRIVIA;
using OBRIVIA.Backend.Controllers;
using OBRIVIA.Caching;
using OBRIVIA.Context;
using OBRIVIA.Licensing;
using OBRIVIA.Models.License;
using Xunit;

namespace dalneTro.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, which matters because MyCache and
    /// MySession are static and shared by every test here.
    /// </summary>
    [Collection("TestConfToken Collection")]
    public class Part025_Context
    {
        [Fact]
        public void CachedItemsExpire()
        {
            // The 50 ms lifetime against the 200 ms sleep leaves a wide margin, so the expiry
            // check does not depend on timer precision.
            MyCache.AddItem("Part025.short", "value", TimeSpan.FromMilliseconds(50));
            // The -1 lifetime is expected to outlive the wait, so the entry must be removed
            // explicitly below.
            MyCache.AddItem("Part025.kept", "value", -1);
            Assert.Equal("value", MyCache.GetItem("Part025.short"));
            Thread.Sleep(200);
            Assert.Null(MyCache.GetItem("Part025.short"));
            Assert.Equal("value", MyCache.GetItem("Part025.kept"));
            MyCache.RemoveItem("Part025.kept");
            Assert.Null(MyCache.GetItem("Part025.kept"));
        }

        [Fact]
        public void UserSessionsAreKeptApartAndCleared()
        {
            // The lookup with "PART025.A" must find this entry, so session keys are compared
            // ignoring case.
            MySession.UserSession("Part025.a")["ConfToken"] = 1;
            Assert.True(MySession.UserSession("PART025.A").ContainsKey("ConfToken"));
            Assert.False(MySession.UserSession("Part025.b").ContainsKey("ConfToken"));
            // Clear empties every user's session, not just the ones this test created.
            MySession.Clear();
            Assert.False(MySession.UserSession("Part025.a").ContainsKey("ConfToken"));
        }

        [Fact]
        public void NoLicenceIsEverValid()
        {
            var licence = new LicenseStatus();
            string reason = "";
            // reason is passed by ref, so it has to be assigned before the call.
            Assert.False((bool)licence.GetValue("isValid", ref reason));
            Assert.NotEmpty(reason);
            Assert.True((bool)licence.GetValue("MaximumObjectsReached"));
            Assert.Empty((List<string>)licence.GetValue("activemodules"));
            Assert.False(licence.SetLicense(new SetLicenseRequest { LicenseData = "any" }).Success);
            Assert.False(licence.SetActivationCode("any").Result.Success);
            Assert.ThrowsAny<Exception>(() => LicenseStatus.GenerateEvaluationLicense(null, "/tmp"));
        }

        // What a webhook limited to one origin reads (WebHooks.ProcessWebHookConfig).
        [Fact]
        public void TheRequestsHeadersAreGiven()
        {
            var context = new DefaultHttpContext();
            context.Request.Headers["Origin"] = "http://127.0.0.1";
            // An empty configuration is enough, because the headers come from the request alone.
            var current = new Current(new HttpContextAccessor { HttpContext = context }, new ConfigurationBuilder().Build());
            Assert.Equal("http://127.0.0.1", current.Headers["Origin"]);
        }

        [Fact]
        public void TheLicenceActionsAnswerTheRefusal()
        {
            // ICurrent is resolved from OBRIVIA.ServiceProvider, so this test depends on that
            // provider being set up.
            var controller = new LicenseController((ICurrent)OBRIVIA.ServiceProvider.GetService(typeof(ICurrent)));
            Assert.NotEqual(LicenseState.Valid, Assert.IsType<LicenseInfo>(controller.GetLicenseInfo(true).Value).State);
            Assert.False(Assert.IsType<LicenseOperationResult>(controller.SetLicense(new SetLicenseRequest { LicenseData = "any" }).Value).Success);
            Assert.False(Assert.IsType<LicenseOperationResult>(controller.SetActivationCode("any").Value).Success);
        }
    }
}
