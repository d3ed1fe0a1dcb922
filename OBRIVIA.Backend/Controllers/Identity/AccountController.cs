using cyriMex.Identity;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Identity;
using OBRIVIA.Models.Identity;

namespace OBRIVIA.Backend.Controllers.Identity
{
    /// <summary>
    /// The sign-in page (004 Login): its information, signing in (which answers the bearer token
    /// of the user), signing out, the direct sign-in of the request's own user and the change of
    /// the signed-in user's password.
    /// </summary>
    [ApiController]
    [Route("api/identity/[controller]/[action]")]
    public class AccountController : ObriviaController
    {
        private readonly ApplicationSignInManager<ApplicationUser> _signInManager;
        private readonly ITokenClaimsService _tokenClaimsService;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public AccountController(ApplicationSignInManager<ApplicationUser> signInManager, ITokenClaimsService tokenClaimsService, IHttpContextAccessor httpContextAccessor)
        {
            _signInManager = signInManager;
            _tokenClaimsService = tokenClaimsService;
            _httpContextAccessor = httpContextAccessor;
        }

        [HttpPost]
        public JsonResult LoginInfo(LoginInfoRequest parameters) =>
            Answer(() => Login.LoginInfo(parameters, HttpContext, _signInManager).GetAwaiter().GetResult());

        [HttpPost]
        public JsonResult SignIn(LoginRequest parameters) =>
            Answer(() => Login.SignIn(parameters, _signInManager, _tokenClaimsService, _httpContextAccessor).GetAwaiter().GetResult());

        [HttpPost]
        public JsonResult Logout() =>
            Answer(() => Login.Logout(_signInManager));

        /// <summary>
        /// Signs in the user the request already carries (its bearer token), with the two-factor
        /// step when the user needs one; without one the user is not found.
        /// </summary>
        [HttpPost]
        public JsonResult DirectSignIn(AvailableLanguages CurrentLanguage = AvailableLanguages.English) =>
            Answer(() =>
            {
                var response = new AuthLoginResponse();
                response.ApplySignInResult(Login.DirectSignIn(_signInManager.UserManager.GetUserAsync(User).GetAwaiter().GetResult(), CurrentLanguage.ToStringValue(), _signInManager).GetAwaiter().GetResult());
                return response;
            });

        [HttpPost]
        public JsonResult ChangePassword(AuthenticatedChangePasswordRequest parameters) =>
            Answer(() => Login.ChangePassword(parameters.CurrentPassword, parameters.NewPassword, _signInManager));
    }
}
