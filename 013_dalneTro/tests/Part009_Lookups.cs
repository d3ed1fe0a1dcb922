using OBRIVIA;
using Xunit;
using static OBRIVIA.Processing.ProcessManager;
using static dalneTro.Tests.Part024_OBRIVIAUI;

namespace dalneTro.Tests
{
    // Incoming webhooks: the hook's row names its process, which runs with the guest user's token;
    // a hook that requires a signed-in user is not served to a call without one.
    [Collection("TestConfToken Collection")]
    public class Part009_Lookups
    {
        [Fact]
        public void AWebHookRunsItsProcessAsTheGuest()
        {
            try
            {
                // TypeId 3: a JavaScript process, whose code comes back in the answer.
                Sql("INSERT INTO Processes (ProcessName, TypeId, Code) VALUES ('Part009.hook', 3, 'obrivia.hooked();')");
                Sql("INSERT INTO WebHooks (WebHookId, Origin, ProcessName, ReturnsOnlyData, RequiresAuthorization) VALUES ('Part009.open', '*', 'Part009.hook', 0, 0), ('Part009.signed', '*', 'Part009.hook', 0, 1)");

                var run = Assert.IsType<ProcessHelper>(WebHooks.ProcessWebHookConfig("Part009.open", false));
                Assert.True(run.Success, run.LastException?.Message);
                Assert.Equal("obrivia.hooked();", run.JSCode);
                Assert.Equal("guest", run.ConfToken.UserSecurity.UserName);

                Assert.Equal(401, Assert.Throws<WebHookResponseException>(() => WebHooks.ProcessWebHookConfig("Part009.signed", false)).StatusCode);
            }
            finally
            {
                Sql("DELETE FROM WebHooks WHERE WebHookId LIKE 'Part009.%'");
                Sql("DELETE FROM Processes WHERE ProcessName = 'Part009.hook'");
            }
        }
    }
}
