using System;
using System.Net;
using System.Security.Cryptography;
using Microsoft.AspNetCore.DataProtection;

namespace OBRIVIA.Utilities.Cryptography
{
    /// <summary>
    /// Encrypts connection strings, SQL sentences and object tokens with ASP.NET Core data
    /// protection; its keys are kept by the framework on this machine.
    /// </summary>
    public class Encryption
    {
        private static readonly IDataProtector _protector = DataProtectionProvider.Create("OBRIVIA").CreateProtector("OBRIVIA.Utilities.Cryptography.Encryption");

        public string Encrypt(string text)
        {
            return _protector.Protect(text ?? string.Empty);
        }

        public string DeCrypt(string text)
        {
            return _protector.Unprotect(text);
        }

        /// <summary>
        /// True when the text is something that Encrypt made with this machine's keys.
        /// </summary>
        public bool IsEncrypted(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            try
            {
                _protector.Unprotect(text);
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Encrypt, made safe for a URL or an HTML attribute.
        /// </summary>
        public string EncryptHTML(string text)
        {
            return WebUtility.UrlEncode(Encrypt(text));
        }

        public string DeCryptHTML(string text)
        {
            return DeCrypt(WebUtility.UrlDecode(text));
        }
    }
}
