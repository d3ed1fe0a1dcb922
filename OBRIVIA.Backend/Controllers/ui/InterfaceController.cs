using cyriMex.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Models.Identity;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class InterfaceController : ObriviaController
    {
        /// <summary>
        /// Services are resolved from ServiceProvider on every call, not injected into the
        /// controller.
        /// </summary>
        [HttpPost]
        public JsonResult LoadBundle() =>
            Answer(() => Interface.LoadBundle((ICurrent)ServiceProvider.GetService(typeof(ICurrent))));

        /// <summary>
        /// GetAwaiter().GetResult() blocks the request thread until the preferences are ready, and
        /// rethrows failures unwrapped.
        /// </summary>
        [HttpPost]
        public JsonResult GetUserPreferences() =>
            Answer(() => Interface.GetUserPreferences((SignInManager<ApplicationUser>)ServiceProvider.GetService(typeof(SignInManager<ApplicationUser>)), (ISignInPolicy)ServiceProvider.GetService(typeof(ISignInPolicy)), (ICurrent)ServiceProvider.GetService(typeof(ICurrent))).GetAwaiter().GetResult());
    }
}
