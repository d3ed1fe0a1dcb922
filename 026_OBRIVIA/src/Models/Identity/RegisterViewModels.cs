/*
 * Data shapes for account registration and email confirmation. The page model adds the current
 * step to AccountModelInfo. The requests carry required account details, a confirmation URL, or a
 * user id and token, each with a language that defaults to English. The responses report the
 * outcome with an error type and optional description.
 */
using System.ComponentModel.DataAnnotations;

namespace OBRIVIA.Models.Identity
{
    public class RegisterControllerModel : AccountModelInfo
    {
        public RegisterStep Step { get; set; }
    }

    /// <summary>
    /// Every field except CurrentLanguage is required, so an initializer or JSON payload without
    /// any of them is rejected.
    /// </summary>
    public class CreateAccountRequest
    {
        public required string FirstName { get; set; }
        public required string LastName { get; set; }
        public required string Email { get; set; }
        public required string Username { get; set; }
        public required string Password { get; set; }
        public required string ConfirmUrl { get; set; }
        public AvailableLanguages CurrentLanguage { get; set; } = AvailableLanguages.English;
    }
    /// <summary>
    /// Username and Email start empty, while ErrorDescription and ErrorData stay null unless an
    /// error is filled in.
    /// </summary>
    public class CreateAccountResponse
    {
        public string Username { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string? ErrorDescription { get; set; }
        public AjaxErrorData? ErrorData { get; set; }

        public CreateAccountError ErrorType { get; set; }
    }

    public class ForwardVerificationEmailRequest
    {
        public required string Username { get; set; }
        public required string ConfirmUrl { get; set; }
        public AvailableLanguages CurrentLanguage { get; set; } = AvailableLanguages.English;
    }

    /// <summary>
    /// UserId and Token are both required and are passed together in the confirmation request.
    /// </summary>
    public class ConfirmEmailRequest
    {
        public required string UserId { get; set; }
        public required string Token { get; set; }
        public AvailableLanguages CurrentLanguage { get; set; } = AvailableLanguages.English;
    }

    public class ConfirmEmailResponse
    {
        public string? Username { get; set; }
        public bool Succeeded { get; set; }
        public string? ErrorDescription { get; set; }
        public ConfirmAccountError ErrorType { get; set; }
    }

    /// <summary>
    /// A required code plus the language, defaulting to English.
    /// </summary>
    public class SSOLoginRequest
    {
        public required string Code { get; set; }
        public AvailableLanguages CurrentLanguage { get; set; } = AvailableLanguages.English;
    }
}
