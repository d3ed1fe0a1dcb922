/*
 * Data shapes for the forgot-password flow. The page model adds the current step and a text shown
 * when email sending is unavailable to AccountModelInfo. The request and response classes carry
 * the username, URL, language, outcome, and a new password with its token.
 */
using System.ComponentModel.DataAnnotations;

namespace OBRIVIA.Models.Identity
{
    public class ForgotControllerModel : AccountModelInfo
    {
        public ForgotStep Step { get; set; }
        public string SendEmailUnavailableText { get; set; } = string.Empty;

    }

    /// <summary>
    /// Required members must be set in an object initializer, and System.Text.Json rejects a
    /// payload that omits them.
    /// </summary>
    public class RecoveryCodeRequest
    {
        /// <summary>
        /// Username.
        /// </summary>
        public required string Username { get; set; }
        public required string Url { get; set; }
        public AvailableLanguages CurrentLanguage { get; set; } = AvailableLanguages.English;
    }

    public class RecoveryCodeResponse
    {
        public ForgotErrorCode ErrorType { get; set; }
        public bool Succeeded { get; set; }
        /// <summary>
        /// Email and Username start empty rather than null when the response is not filled in.
        /// </summary>
        public string Email { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
    }

    public class ChangePasswordRequest
    {
        public required string Username { get; set; }
        public required string Password { get; set; }
        public required string Token { get; set; }
    }
}
