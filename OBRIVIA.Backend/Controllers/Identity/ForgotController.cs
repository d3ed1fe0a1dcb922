using cyriMex.Identity;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Identity;
using OBRIVIA.Models.Identity;

namespace OBRIVIA.Backend.Controllers.Identity
{
    /// <summary>
    /// A forgotten password (004 Forgot): the page's information, the mail with the recovery
    /// link, and the new password set with the link's token.
    /// </summary>
    [ApiController]
    [Route("api/identity/[controller]/[action]")]
    public class ForgotController : ObriviaController
    {
        private readonly ApplicationUserManager<ApplicationUser> _userManager;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public ForgotController(ApplicationUserManager<ApplicationUser> userManager, IHttpContextAccessor httpContextAccessor)
        {
            _userManager = userManager;
            _httpContextAccessor = httpContextAccessor;
        }

        [HttpPost]
        public JsonResult ForgotInfo(AuthInfoRequest parameters) =>
            Answer(() => Forgot.ForgotInfo(parameters));

        /// <summary>
        /// The request names the user by Username and sends the Url that the recovery mail is built
        /// for.
        /// </summary>
        [HttpPost]
        public JsonResult SendRecoveryLink(RecoveryCodeRequest parameters) =>
            Answer(() => Forgot.SendRecoveryLink(parameters.Username, parameters.Url, parameters.CurrentLanguage.ToStringValue(), _userManager, _httpContextAccessor));

        /// <summary>
        /// No sign-in is needed. The user is named by Username and proven by the Token from the
        /// mailed link.
        /// </summary>
        [HttpPost]
        public JsonResult ChangePassword(ChangePasswordRequest parameters) =>
            Answer(() => Forgot.ChangePassword(parameters.Username, parameters.Password, parameters.Token, _userManager));
    }
}
