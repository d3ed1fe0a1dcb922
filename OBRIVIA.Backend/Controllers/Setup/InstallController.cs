using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Models.Setup;

namespace OBRIVIA.Backend.Controllers.Setup
{
    /// <summary>
    /// The install wizard's steps (IInstallService). Each configuring step answers the wizard's
    /// model as the step left it.
    /// </summary>
    [ApiController]
    [Route("api/setup/[controller]/[action]")]
    public class InstallController : ObriviaController
    {
        private readonly IInstallService _install;

        public InstallController(IInstallService install)
        {
            _install = install;
        }

        /// <summary>
        /// The service's HTTP answer passes through as it came, so its status is kept. A missing
        /// frontendEndpoint is sent on as an empty string.
        /// </summary>
        [HttpPost]
        public ContentResult InitializeModel(string frontendEndpoint) =>
            Answer(_install.InitializeModel(frontendEndpoint ?? "", nameof(InitializeModel)).GetAwaiter().GetResult());

        /// <summary>
        /// The model is read after the step has finished, so it carries what the step changed.
        /// </summary>
        [HttpPost]
        public JsonResult ConfigureEndpoints(string backendEndpoint, string frontendEndpoint) =>
            Answer(() => { _install.ConfigureEndpoints(backendEndpoint, frontendEndpoint).GetAwaiter().GetResult(); return _install.Model; });

        [HttpPost]
        public JsonResult ConfigureDatabaseConnection(RequestConfigureConnection request) =>
            Answer(() => { _install.ConfigureDatabaseConnection(request.Server, request.Username, request.Password, request.Datamodel, request.IsConfConn, request.CreateIfNotExists, null, null).GetAwaiter().GetResult(); return _install.Model; });

        /// <summary>
        /// ConfirmDatabaseConnection and TrackProgress return the service's own result outside
        /// Answer, so their exceptions are not turned into AjaxErrorData.
        /// </summary>
        [HttpPost]
        public Task<IActionResult> ConfirmDatabaseConnection(RequestConfigureConnection request) =>
            _install.ConfirmDatabaseConnection(request);

        [HttpPost]
        public JsonResult ConfigureProject(RequestConfigureProject request) =>
            Answer(() => { _install.ConfigureProject(request.ProjectName, request.AdminPassword).GetAwaiter().GetResult(); return _install.Model; });

        [HttpPost]
        public JsonResult ConfigureMailSettings(RequestMailSettings request) =>
            Answer(() => { _install.ConfigureMailSettings(request.Host, request.Port, request.Ssl, request.From, request.UserName, request.Password).GetAwaiter().GetResult(); return _install.Model; });

        [HttpPost]
        public Task<IActionResult> TrackProgress() =>
            _install.TrackProgress();
    }
}
