/*
 * Checks that one Encryption instance turns a short string through Encrypt and then DeCrypt back
 * into the same text.
 */
using Xunit;
using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Utilities;

namespace OBRIVIA.Testing
{
    public class flxEncrypter
    {
        [Fact]
        public void EncryptAndDecrypt()
        {
            string sample = "Hola obrivia";
            var encrypter = new Encryption();
            
            Assert.Equal(sample, encrypter.DeCrypt(encrypter.Encrypt(sample)));
        }
    }
}
