/*
 * Carries a success flag and error text, defaulting to failure with no message.
 */
using System.Text.Json.Serialization;

namespace OBRIVIA.Models.License
{
    public class LicenseActivationResult
    {
        public bool Success { get; set; } = false;
        public string ErrorMessage { get; set; } = string.Empty;
    }
}
