using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using Xunit;

namespace dalneTro.Tests
{
    public class Part017_Localization
    {
        [Fact]
        public void UntranslatedTextComesBackAsItIs()
        {
            var translator = new Translator("es-es");
            Assert.Equal("Save", translator.Translate("Save", eTranslation_Areas.Buttons));
            // A null text comes back as an empty string, not null.
            Assert.Equal("", translator.Translate(null, eTranslation_Areas.Buttons));
        }

        [Fact]
        public void ExceptionMessagesTakeTheirArguments()
        {
            var inner = new InvalidOperationException("boom");
            // The arguments fill {0} and {1} in the order given.
            var ex = new LocalizedException(inner, "Error loading Object {0} fields {1}", "sysUser", "Name");
            Assert.Equal("Error loading Object sysUser fields Name", ex.Message);
            Assert.Same(inner, ex.InnerException);
            Assert.Equal(LocalizedException.SeverityTypes.Critical, new LocalizedException("x", LocalizedException.SeverityTypes.Critical).Severity);
        }
    }
}
