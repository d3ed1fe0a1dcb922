/*
 * Defines the payloads for login, two-factor and change-password calls. A sign-in outcome is built
 * as an ApplicationSigInResult and copied into LoginResponse or AuthLoginResponse by
 * ApplySignInResult. That method takes the success, two-factor, error code and message fields but
 * leaves the user and two-factor provider behind. LoginRequest and LoginResponse keep a
 * correlation id in a protected field exposed only through a method, so serializers that read
 * public properties leave it out.
 */
using cyriMex.Identity;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Security.Policy;

namespace OBRIVIA.Models.Identity
{
    /// <summary>
    /// Represents a login request using username and password.
    /// </summary>
    public class LoginRequest
    {
        /// <summary>
        /// Returns the correlation ID as a read-only value.
        /// </summary>
        public Guid CorrelationId() => _correlationId;

        /// <summary>
        /// Username.
        /// </summary>
        public required string Username { get; set; }

        /// <summary>
        /// Password.
        /// </summary>
        public required string Password { get; set; }

        /// <summary>
        /// Indicates whether to remember the user's login.
        /// </summary>
        public bool RememberMe { get; set; }

        /// <summary>
        /// Optional query parameters (JSON object).
        /// </summary>
        public Dictionary<string, string> QueryString { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Preferred user language.
        /// </summary>
        public AvailableLanguages CurrentLanguage { get; set; } = AvailableLanguages.English;

        /// <summary>
        /// Each new request gets a random id; a derived class can replace it because the field is
        /// protected.
        /// </summary>
        protected Guid _correlationId = Guid.NewGuid();
    }

    /// <summary>
    /// Represents the result of a login attempt.
    /// </summary>
    public class LoginResponse
    {
        /// <summary>
        /// Returns the correlation ID as a read-only value.
        /// </summary>
        public Guid CorrelationId() => _correlationId;

        /// <summary>
        /// Indicates whether the login succeeded.
        /// </summary>
        public bool Succeeded { get; set; }

        public bool RequiresTwoFactor { get; set; }


        /// <summary>
        /// ErrorMessage and ReturnUrl have no initializer, so they stay null until set, unlike
        /// Token and Username, which start empty.
        /// </summary>
        public LoginErrorCode ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string Token { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;

        public string ReturnUrl { get; set; }

        protected Guid _correlationId = Guid.NewGuid();

        /// <summary>
        /// Passing the request's CorrelationId() here ties the response to that request. The
        /// parameterless constructor instead keeps the random id from the field initializer.
        /// </summary>
        public LoginResponse(Guid correlationId)
        {
            _correlationId = correlationId;
        }
        public LoginResponse()
        {
        }
        /// <summary>
        /// Copies only the status fields from the sign-in result; Token, Username and ReturnUrl are
        /// left as they were.
        /// </summary>
        public void ApplySignInResult(ApplicationSigInResult result)
        {
            Succeeded = result.Succeeded;
            RequiresTwoFactor = result.RequiresTwoFactor;
            ErrorCode = result.ErrorCode;
            ErrorMessage = result.ErrorMessage;
        }

    }
    public class ApplicationSigInResult
    {
        public bool Succeeded { get; set; }
        public bool RequiresTwoFactor { get; set; }
        /// <summary>
        /// Not copied by either ApplySignInResult, so the user object stays only on the result it
        /// was set on.
        /// </summary>
        public ApplicationUser User { get; set; }
        public LoginErrorCode ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public TwoFactorProviders TwoFactorProvider { get; set; }
    }

    public class AuthenticatedChangePasswordRequest
    {
        public Dictionary<string, string> QueryString { get; set; } = new Dictionary<string, string>();
        public required string CurrentPassword { get; set; }
        public required string NewPassword { get; set; }
    }

    public class AuthenticatedChangePasswordResponse
    {
        public bool Succeeded { get; set; }
        public string? ReturnUrl { get; set; }
        public ChangePasswordErrorCode ErrorCode { get; set; }
        public string? ErrorMessage { get; set; }
    }

    /// <summary>
    /// Texts, AccessToken and the preferred language are carried into LoginInfoRequest through
    /// inheritance.
    /// </summary>
    public class AuthInfoRequest
    {
        public Dictionary<string, string> Texts { get; set; } = new Dictionary<string, string>();
        public string? AccessToken { get; set; }
        public AvailableLanguages PreferredLanguage { get; set; }
    }

    /// <summary>
    /// Inherits the sign-in fields, so ApplySignInResult copies another result onto itself. The
    /// inherited User and TwoFactorProvider are not copied.
    /// </summary>
    public class AuthLoginResponse : ApplicationSigInResult
    {
        public string? ReturnUrl { get; set; }
        public void ApplySignInResult(ApplicationSigInResult result)
        {
            Succeeded = result.Succeeded;
            RequiresTwoFactor = result.RequiresTwoFactor;
            ErrorCode = result.ErrorCode;
            ErrorMessage = result.ErrorMessage;
        }

        public string RedirectUrl { get; set; } = "";

    }

    public class AccountModelInfo
    {
        public AvailableLanguages LoginLanguage { get; set; } = AvailableLanguages.English;
        public Dictionary<string, string> Translations { get; set; } = new Dictionary<string, string>();
        public string? ErrorScript { get; set; }
        public string? Script { get; set; }

        /// <summary>
        /// Translations is assigned by reference, so both models share one dictionary afterwards
        /// and a change made through either is seen by both.
        /// </summary>
        public void ApplyAuthInfo(AccountModelInfo authInfo)
        {
            LoginLanguage = authInfo.LoginLanguage;
            Translations = authInfo.Translations;
            ErrorScript = authInfo.ErrorScript;
            Script = authInfo.Script;
        }

    }
}
