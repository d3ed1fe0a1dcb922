using Microsoft.AspNetCore.Http;
using System.Web;

namespace OBRIVIA.Identity
{
    public class IdentityHelper
    {
        /// <summary>
        /// The link that confirms a user's e-mail: Account/Confirm with the user id and the token
        /// (the names Register's links use), under the site of the request; without a request
        /// the link is relative.
        /// </summary>
        public static string GetUserConfirmationRedirectUrl(string code, string userId, HttpRequest request)
        {
            string site = request == null ? "" : request.Scheme + "://" + request.Host + request.PathBase;
            return site + "/Account/Confirm?userId=" + HttpUtility.UrlEncode(userId) + "&token=" + HttpUtility.UrlEncode(code);
        }

        /// <summary>
        /// Whether the application restricts the action with this code. The application instance
        /// that answered it under System.Web has no counterpart here, so the restriction can't be
        /// evaluated, and an action that can't be cleared stays restricted.
        /// </summary>
        public static bool IsActionRestricted(string action)
        {
            return true;
        }
    }
}
