using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Web;
using Xunit;

namespace dalneTro.Tests
{
    [Collection("TestConfToken Collection")]
    public class Part016_Web
    {
        // Every request reads the signed-in user's token from the user's session; a token made
        // for the user takes its place there.
        [Fact]
        public void TheSignedInUsersTokenIsKeptInTheSession()
        {
            ConfToken current = GlobalVars.ConfToken;
            try
            {
                Assert.Equal("admin", current.UserSecurity.UserName);
                Assert.Same(current, GlobalVars.ConfToken);

                ConfToken made = GlobalVars.CreateConfToken("admin");
                Assert.NotSame(current, made);
                Assert.Equal("admin", made.UserSecurity.UserName);
                Assert.Same(made, GlobalVars.ConfToken);
            }
            finally
            {
                GlobalVars.SetConfToken(current);
            }
        }
    }
}
