using System.Security.Principal;
using Microsoft.AspNetCore.Http;

namespace OBRIVIA.Utilities.General
{
    public class Security
    {
        /// <summary>
        /// The identity of an authenticated user; null when there is no user or it is not
        /// authenticated.
        /// </summary>
        public static IIdentity getIdentity(IPrincipal User)
        {
            if (User == null || User.Identity == null || !User.Identity.IsAuthenticated)
                return null;
            return User.Identity;
        }

        /// <summary>
        /// The Windows identity of the current request's user (Windows authentication); null when
        /// the request has none.
        /// </summary>
        public static WindowsIdentity GetWindowsIdentity()
        {
            IHttpContextAccessor accessor = (IHttpContextAccessor)ServiceProvider.GetService(typeof(IHttpContextAccessor));
            return accessor?.HttpContext?.User?.Identity as WindowsIdentity;
        }
    }
}
