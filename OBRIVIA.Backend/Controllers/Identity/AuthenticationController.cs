using cyriMex.Identity;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Identity;
using OBRIVIA.Models.Identity;

namespace OBRIVIA.Backend.Controllers.Identity
{
    /// <summary>
    /// The two-factor step of a sign-in (004 Authentication). A right code ends the sign-in as
    /// Account/SignIn ends it: with the bearer token of the user.
    /// </summary>
    [ApiController]
    [Route("api/identity/[controller]/[action]")]
    public class AuthenticationController : ObriviaController
    {
        private readonly ApplicationSignInManager<ApplicationUser> _signInManager;
        private readonly ITokenClaimsService _tokenClaimsService;

        public AuthenticationController(ApplicationSignInManager<ApplicationUser> signInManager, ITokenClaimsService tokenClaimsService)
        {
            _signInManager = signInManager;
            _tokenClaimsService = tokenClaimsService;
        }

        [HttpPost]
        public JsonResult AuthInfo(AuthInfoRequest parameters) =>
            Answer(() => Authentication.AuthInfo(parameters, _signInManager, HttpContext));

        /// <summary>
        /// The provider is passed by its enum member's name, so these names must match the
        /// providers the sign-in manager knows.
        /// </summary>
        [HttpPost]
        public JsonResult SendVerificationCode(SendVerificationCodeRequest parameters) =>
            Answer(() => Authentication.SendVerificationCode(parameters.TwoFactorProvider.ToString(), parameters.RememberMe, parameters.CurrentLanguage.ToStringValue(), _signInManager).GetAwaiter().GetResult());

        [HttpPost]
        public JsonResult VerifyCode(RequestVerifyCode parameters) =>
            Answer(() =>
            {
                // The user is the one the pending two-factor sign-in holds, not one from the
                // request. It is null when nothing is pending, and Username is then null.
                var user = _signInManager.GetTwoFactorAuthenticationUserAsync().GetAwaiter().GetResult();
                var response = new LoginResponse { Succeeded = Authentication.VerifyCode(parameters.Code, parameters.TwoFactorProvider.ToString(), parameters.RememberMe, parameters.RememberBrowser, _signInManager), Username = user?.UserName };
                // A wrong code answers Succeeded false with no Token.
                if (response.Succeeded)
                    response.Token = _tokenClaimsService.GetTokenAsync(user.UserName).GetAwaiter().GetResult();
                return response;
            });
    }
}
