using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using OBRIVIA.Models.Setup;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace dalneTro.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the TestConfToken fixture and never run in parallel.
    /// </summary>
    [Collection("TestConfToken Collection")]
    public class Part002_OBRIVIASetup
    {
        private readonly TestConfToken _fixture;

        public Part002_OBRIVIASetup(TestConfToken fixture)
        {
            _fixture = fixture;
        }

        // The update service checks where it runs and posts what it found to the callback it was given.
        [Fact]
        public async Task TheEnvironmentCheckPostsItsIssuesToTheCallback()
        {
            // Port 0 lets the system pick a free loopback port, which becomes the callback's port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string callback = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            // The port is released so that HttpListener can bind the same port.
            port.Stop();

            using var listener = new HttpListener();
            listener.Prefixes.Add(callback);
            listener.Start();
            // The request is awaited before the check starts, so an early post is not lost.
            var received = listener.GetContextAsync();

            var check = _fixture.ServiceProvider.GetRequiredService<IUpdateService>().ValidateEnvironment(callback);
            // WhenAny stops waiting once either the post arrives or the check ends. A failing
            // check therefore fails the test instead of hanging it.
            await Task.WhenAny(received, check);
            // If nothing was posted, the check's exception text becomes the assertion message.
            Assert.True(received.IsCompleted, check.Exception?.ToString());
            var context = await received;
            var answer = await JsonSerializer.DeserializeAsync<JsonElement>(context.Request.InputStream);
            // The reply is closed before awaiting check, so a check that waits for the reply can
            // finish.
            context.Response.Close();
            await check;

            var issues = answer.GetProperty("Issues").EnumerateArray().Select(issue => issue.GetString()).ToList();
            Assert.DoesNotContain("HttpContextMissing", issues);
            // Exactly on non-Windows, the issues must include PlatformNotSupported.
            Assert.Equal(!OperatingSystem.IsWindows(), issues.Contains("PlatformNotSupported"));
        }

        // The install wizard's first step reads the settings file: no mail settings yet and the
        // connection strings answer (the front end has given its folder).
        [Fact]
        public async Task TheInstallCheckAnswersTheModelOfTheSettings()
        {
            // InitializeModel needs AppFrontPath in the cache, and the temp folder always exists.
            OBRIVIA.Caching.MyCache.AddItem("AppFrontPath", Path.GetTempPath());
            try
            {
                var install = ActivatorUtilities.CreateInstance<OBRIVIA.Setup.InstallService>(_fixture.ServiceProvider);
                var answer = await install.InitializeModel();
                Assert.True(answer.IsSuccessStatusCode, await answer.Content.ReadAsStringAsync());
                Assert.Equal((false, true, true), (install.Model.HasMailSettings, install.Model.HasConfConnectionString, install.Model.HasDataConnectionString));
            }
            finally
            {
                // Removed in finally, so later tests sharing the cache never see it, even after a
                // failed assertion.
                OBRIVIA.Caching.MyCache.RemoveItem("AppFrontPath");
            }
        }
    }
}
