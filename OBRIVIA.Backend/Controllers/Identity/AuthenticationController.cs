using cyriMex.Identity;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Identity;
using OBRIVIA.Models.Identity;

namespace OBRIVIA.Backend.Controllers.Identity
{
    /// <summary>
    /// The two-factor step of a sign-in (004 Authentication).
    /// </summary>
    [ApiController]
    [Route("api/identity/[controller]/[action]")]
    public class AuthenticationController : ObriviaController
    {
        private readonly ApplicationSignInManager<ApplicationUser> _signInManager;

        public AuthenticationController(ApplicationSignInManager<ApplicationUser> signInManager)
        {
            _signInManager = signInManager;
        }

        [HttpPost]
        public JsonResult AuthInfo(AuthInfoRequest parameters) =>
            Answer(() => Authentication.AuthInfo(parameters, _signInManager, HttpContext));

        [HttpPost]
        public JsonResult SendVerificationCode(SendVerificationCodeRequest parameters) =>
            Answer(() => Authentication.SendVerificationCode(parameters.TwoFactorProvider.ToString(), parameters.RememberMe, parameters.CurrentLanguage.ToStringValue(), _signInManager).GetAwaiter().GetResult());

        [HttpPost]
        public JsonResult VerifyCode(RequestVerifyCode parameters) =>
            Answer(() => Authentication.VerifyCode(parameters.Code, parameters.TwoFactorProvider.ToString(), parameters.RememberMe, parameters.RememberBrowser, _signInManager));
    }
}
