using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Models.Setup;

namespace OBRIVIA.Backend.Controllers.Setup
{
    /// <summary>
    /// The backend's update actions (IUpdateService), asked for with the backend updater requests.
    /// </summary>
    [ApiController]
    [Route("api/setup/[controller]/[action]")]
    public class UpdaterController : ObriviaController
    {
        private readonly IUpdateService _update;
        private readonly IApplicationInfoProvider _appInfo;

        public UpdaterController(IUpdateService update, IApplicationInfoProvider appInfo)
        {
            _update = update;
            _appInfo = appInfo;
        }

        /// <summary>
        /// The answer is true once the check has finished. A failing check reaches the client only
        /// as Answer's AjaxErrorData.
        /// </summary>
        [HttpPost]
        public JsonResult ValidateEnvironment(BaseBackUpdaterRequest request) =>
            Answer(() => { _update.ValidateEnvironment(request.Callback.Endpoint).GetAwaiter().GetResult(); return true; });

        /// <summary>
        /// The service call runs before Answer is entered, so an exception from it is not caught
        /// here. Only the returned message is passed through.
        /// </summary>
        [HttpPost]
        public ContentResult StartUpdateVersion(BackUpdaterUpdateRequest request) =>
            Answer(_update.StartUpdateVersion(request.Version).GetAwaiter().GetResult());

        [HttpPost]
        public ContentResult StartSwitchVersion(BackUpdaterSwitchRequest request) =>
            Answer(_update.StartSwitchVersion(request.Version).GetAwaiter().GetResult());

        [HttpPost]
        public ContentResult DeleteVersion(BackUpdaterDeleteRequest request) =>
            Answer(_update.DeleteVersion(request.Version).GetAwaiter().GetResult());

        /// <summary>
        /// Commit takes ProjectName from the application's metadata, while Rollback takes it from
        /// the request. The end times are local (DateTime.Now), and StartedAt comes from the
        /// request as sent.
        /// </summary>
        [HttpPost]
        public ContentResult CommitChanges(BackUpdaterCommitRequest request) =>
            Answer(_update.CommitChanges(request.Callback, new ActionCompletedMessage() { ProjectName = _appInfo.GetMetadata(MetadataRetrievalScenario.UpdateApplication).ProjectName, Context = UpdaterRequestContext.BACK, Version = request.Version, Action = request.Action, Operation = UpdaterOperation.Commit, CompletedAt = DateTime.Now, StartedAt = request.StartedAt }).GetAwaiter().GetResult());

        /// <summary>
        /// ErrorMessage and InnerException go out empty, so only ErrorCode describes the failure.
        /// </summary>
        [HttpPost]
        public ContentResult RollbackChanges(BackUpdaterRollbackRequest request) =>
            Answer(_update.RollbackChanges(request.Callback, new ActionFailedMessage() { ProjectName = request.ProjectName, Context = UpdaterRequestContext.BACK, FailedAction = request.FailedAction, FailedOperation = request.FailedOperation, ErrorCode = request.ErrorCode, ErrorMessage = string.Empty, InnerException = string.Empty, FailedAt = DateTime.Now, StartedAt = request.StartedAt }).GetAwaiter().GetResult());
    }
}
