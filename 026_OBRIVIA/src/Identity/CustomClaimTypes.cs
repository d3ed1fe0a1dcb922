/*
 * Holds claim type strings; Name, NameIdentifier, Role and AuthenticationMethod equal the standard
 * claim URIs used by System.Security.Claims.ClaimTypes.
 */
namespace OBRIVIA.Identity
{
    public static class CustomClaimTypes
    {
        public const string Name = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name";
        public const string NameIdentifier = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier";
        public const string Role = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";

        /// <summary>
        /// These two are short plain strings rather than URIs.
        /// </summary>
        public const string CultureId = "CultureId";
        public const string IsAdmin = "IsAdmin";
        public const string AuthenticationMethod = "http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationmethod";
    }
}
