/*
 * Defines the login page's data. LoginInfoRequest extends AuthInfoRequest with a certificate flag
 * and a request id. AccountControllerModel extends AccountModelInfo with login state, URLs, an
 * error message and an SSOInfo block describing single sign-on display and behaviour.
 */
using cyriMex.Identity;
using OBRIVIA.Models.Identity;
using System;
using System.Security.Cryptography.X509Certificates;

namespace OBRIVIA.Models.Identity
{
    public class LoginInfoRequest : AuthInfoRequest
    {
        public bool GenerateCert { get; set; } = true;
        /// <summary>
        /// A new GUID string is generated for each instance, so every request object has its own id
        /// unless the caller overwrites it.
        /// </summary>
        public string RequestId { get; set; } = System.Guid.NewGuid().ToString();
    }
    public class AccountControllerModel : AccountModelInfo
    {
        /// <summary>
        /// Starts as an empty SSOInfo rather than null, so its fields can be read without a null
        /// check.
        /// </summary>
        public SSOInfo SSO { get; set; } = new SSOInfo();
        public bool InstallMode { get; set; }
        public bool IsLoggedIn { get; set; }
        public string? RedirectUrl { get; set; }
        public string? RegistrationUrl { get; set; }
        public string? ErrorMessage { get; set; }
    }
    public class SSOInfo
    {
        public bool IsEnabled { get; set; }
        public AuthTypes Type { get; set; }
        public string Logo { get; set; } = "";
        public string Text { get; set; } = "";
        public bool AutoLoginEnabled { get; set; }
        public string PostForm { get; set; } = "";
    }
}
