using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Utilities.General;
using OBRIVIA.Localization;
using Xunit;

namespace dalneTro.Tests
{
    public class Part005_Utilities
    {
        [Fact]
        public void EncryptedTextIsRecognisedAndComesBack()
        {
            var encryption = new Encryption();
            string secret = encryption.Encrypt("Server=127.0.0.1;Database=conf");
            Assert.NotEqual("Server=127.0.0.1;Database=conf", secret);
            Assert.True(encryption.IsEncrypted(secret));
            // Plain text is not taken for a secret.
            Assert.False(encryption.IsEncrypted("Server=127.0.0.1;Database=conf"));
            Assert.Equal("Server=127.0.0.1;Database=conf", encryption.DeCrypt(secret));
        }

        [Fact]
        public void HtmlEncryptionSurvivesAUrl()
        {
            var encryption = new Encryption();
            string token = encryption.EncryptHTML("sysUser||UserId=1");
            // A decode followed by an encode gives the token back unchanged, so it passes through
            // a query string as it is.
            Assert.Equal(token, System.Net.WebUtility.UrlEncode(System.Net.WebUtility.UrlDecode(token)));
            Assert.Equal("sysUser||UserId=1", encryption.DeCryptHTML(token));
        }

        [Fact]
        public void StringValuesMapBothWays()
        {
            Assert.Equal("Exceptions", StringEnum.GetStringValue(eTranslation_Areas.Exceptions));
            // With ignoreCase, "node_text" finds Node_Text. Without it, the result is null rather
            // than an exception.
            Assert.Equal(eTranslation_Areas.Node_Text, StringEnum.Parse(typeof(eTranslation_Areas), "node_text", true));
            Assert.Null(StringEnum.Parse(typeof(eTranslation_Areas), "node_text", false));
        }
    }
}
