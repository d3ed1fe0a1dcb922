/*
 * Defines the types for the Clave login and logout flow. A login request carries the response data
 * and the language. The responses carry a success flag, redirect or post-form data, and error
 * details. ClaveOperationTypeEnum maps each operation to a fixed parameter name, SAMLRequest for
 * login and logoutRequest for logout.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace OBRIVIA.Models.Identity
{
    public class ClaveLoginRequest
    {
        public required string ResponseData { get; set; }
        public AvailableLanguages CurrentLanguage { get; set; } = AvailableLanguages.English;
    }
    public class ClaveLoginResponse : AuthLoginResponse
    {
        /// <summary>
        /// The new modifier hides the inherited Succeeded. The inherited ApplySignInResult and any
        /// access through a base-typed reference use the base property, so this one stays false
        /// unless set directly. MemberNotNullWhen lets the compiler treat Exception as non-null
        /// when this is false.
        /// </summary>
        [MemberNotNullWhen(false, nameof(Exception))]
        public new bool Succeeded { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until set.
        /// </summary>
        public string ErrorTitle { get; set; }
        public AjaxErrorData? Exception { get; set; }
        public string PostForm { get; set; } = "";
    }


    public class ClaveLogoutResponse
    {
        public string RedirectUrl { get; set; } = "";
        public string PostForm { get; set; } = "";

        /// <summary>
        /// Lets the compiler treat ErrorMessage as non-null after a check that Succeeded is false.
        /// </summary>
        [MemberNotNullWhen(false, nameof(ErrorMessage))]
        public bool Succeeded { get; set; }
        public string? ErrorMessage { get; set; }
    }

    public static class ClaveOperationTypeEnum
    {
        /// <summary>
        /// This method consumes the <see cref="ClaveOperationType"/> enumerate and returns the
        /// called frequently string values.
        /// </summary>
        /// <param name="operation"><see cref="ClaveOperationType"/> enumeration from which obtain the string value.</param>
        /// <returns>The string value of the enum value.</returns>
        public static string ToStringValue(this ClaveOperationType operation)
        {
            // Only Login and Logout have names; any other value throws
            // ArgumentOutOfRangeException.
            switch (operation)
            {
                case ClaveOperationType.Login:
                    return "SAMLRequest";
                case ClaveOperationType.Logout:
                    return "logoutRequest";
                default:
                    throw new ArgumentOutOfRangeException(nameof(operation), operation, null);
            }
        }
    }
}
