using OBRIVIA.Identity;

namespace OBRIVIA.Models.Identity
{
    /// <summary>
    /// Why a sign-in was refused; None means no error.
    /// </summary>
    public enum LoginErrorCode
    {
        None,
        Undefined,
        InvalidUsernameOrEmail,
        IncorrectPassword,
        UserLockedOut,
        UserLocked,
        UserNotAllowed,
        IpNotAllowed,
        NotLicensed,
        DisabledMFA,
        /// <summary>
        /// Refers to the Clave sign-in flow, also used in UserCreationType and AuthTypes.
        /// </summary>
        ClaveRequestInvalid,
        PasswordExpired,
        VoiceSendError,
    }

    public enum UserCreationType
    {
        Generic,
        Clave,
        SSO
	}

	public enum ChangePasswordErrorCode
    {
        None,
        Undefined,
        IncorrectPassword,
    }

    /// <summary>
    /// Order follows the registration wizard; the values after Password are outcomes, not input
    /// steps.
    /// </summary>
    public enum RegisterStep
    {
        NameAndLastName,
        EmailAndUsername,
        Password,
        AccountCreated,                 // Account created and email verification no required.
        AccountCreatedNoSmtp,           // Account created but email verification can't be sent by SMTP not configured.
        AccountCreatedRetryEmail,       // Account created but email verification can't be sent by SMTP error.
        LinkSent,                       // Account created and email sent successfully.
        EmailConfirmed,                 // Email confirmed successfully.
        EmailVerificationUserNotFound,  // Email verification failed because user not found.
        EmailVerificationFailed,        // Email verification failed because token is invalid or expired.
        AddingUser,                     // Account being created.
    }

    /// <summary>
    /// Refers to the same outcomes as the AccountCreated* steps of RegisterStep.
    /// </summary>
    public enum CreateAccountError
    {
        None,
        SmtpNotConfigured,          // SMTP server not configured.
        MailNotSent,                // An error occurred while sending the email.
        AccountNotCreated,          // Account not created.
        Unknown,                    // Unknown error.
    }

    public enum ConfirmAccountError
    {
        None,
        AccountNotFound,
        TokenError,
    }

    /// <summary>
    /// Order follows the password reset flow.
    /// </summary>
    public enum ForgotStep
    {
        VerifyEmail,
        LinkSent,
        ChangePassword,
        PasswordChanged,
    }

    public enum ForgotErrorCode
    {
        None,
        InvalidUsernameOrEmail,
        IncorrectCode,
        Unknown,
	}

    public enum LoginType
    {
        Net,
        SQL,
        LDAP,
        LDAP_Direct,
        Token,
    }

    public enum TwoFactorProviders
    {
        None,
        Email,
        Sms
    }

    /// <summary>
    /// Explicit values; LockedOut is negative so every failure is 0 or below.
    /// </summary>
    public enum SignInStatus
    {
        LockedOut = -1,
        Failure = 0,
        Success = 1,
        RequiresTwoFactor = 2
    }

    public enum AuthTypes
    {
        Other,
        SSO,
        Clave
    }

    /// <summary>
    /// Cookies shared across the sign-in flow; Undefined is the default 0 value.
    /// </summary>
    public enum SharedCookies
    {
        Undefined,
        Logged,
        TwoFactorUserId,
        RememberBrowser,
        ClaveCertificateId,
    }
}
