using cyriMex.Identity;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Identity;
using OBRIVIA.Models;
using OBRIVIA.Models.Identity;

namespace OBRIVIA.Backend.Controllers.Identity
{
    /// <summary>
    /// A new account (004 Register): creating it (which mails its confirmation link), mailing the
    /// link again, and confirming the address with the link's token.
    /// </summary>
    [ApiController]
    [Route("api/identity/[controller]/[action]")]
    public class RegisterController : ObriviaController
    {
        private readonly ApplicationUserManager<ApplicationUser> _userManager;

        public RegisterController(ApplicationUserManager<ApplicationUser> userManager)
        {
            _userManager = userManager;
        }

        /// <summary>
        /// The error that stopped an account the handler could place (ErrorType) comes back in
        /// the response's ErrorData.
        /// </summary>
        [HttpPost]
        public JsonResult CreateAccount(CreateAccountRequest parameters) =>
            Answer(() =>
            {
                var (response, error) = Register.CreateAccount(parameters, _userManager);
                if (error != null)
                    response.ErrorData = new AjaxErrorData { Title = "Error", Message = error.Message, InnerMessage = error.InnerException?.Message, Msgtype = EajaxExceptionType.ErrorMsg };
                return response;
            });

        [HttpPost]
        public JsonResult ForwardVerificationEmail(ForwardVerificationEmailRequest parameters) =>
            Answer(() => Register.ForwardVerificationEmail(parameters.Username, parameters.ConfirmUrl, parameters.CurrentLanguage.ToStringValue(), _userManager));

        [HttpPost]
        public JsonResult ConfirmEmail(ConfirmEmailRequest parameters) =>
            Answer(() => Register.ConfirmEmail(parameters.UserId, parameters.Token, parameters.CurrentLanguage.ToStringValue(), _userManager));
    }
}
