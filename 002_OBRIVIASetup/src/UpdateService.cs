using OBRIVIA.Models;
using OBRIVIA.Models.Setup;
using OBRIVIA.Utilities.Updater.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;

namespace OBRIVIA.Setup
{
  /// <summary>
  /// The backend's side of an application update. ValidateEnvironment opens it with the endpoint
  /// the external updater reports to; each action then hands the updater (UpdateHelper) a request
  /// for this backend, with its frontend as the companion application, and answers an
  /// UpdaterOperationResult.
  /// </summary>
  public class UpdateService : IUpdateService
  {
    private readonly IApplicationInfoProvider _appInfo;
    private readonly ICurrent _current;
    private readonly IConfiguration _configuration;
    private readonly IMemoryCache _memoryCache;
    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Set only by ValidateEnvironment. StartUpdateVersion, StartSwitchVersion and DeleteVersion
    /// pass this field on, so on this instance they depend on ValidateEnvironment having run first.
    /// Commit and rollback bring their own callback.
    /// </summary>
    private StatusCallback _callback;

    public UpdateService(IApplicationInfoProvider appInfo, ICurrent current, IConfiguration configuration, IMemoryCache memoryCache, IHttpContextAccessor httpContextAccessor)
    {
      _appInfo = appInfo;
      _current = current;
      _configuration = configuration;
      _memoryCache = memoryCache;
      _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// The issues found are posted to the callback as a ValidateEnvironmentResponse.
    /// </summary>
    public async Task ValidateEnvironment(string callbackEndpoint)
    {
      // Every call replaces the callback, with no extra headers.
      _callback = new StatusCallback(callbackEndpoint, new Dictionary<string, string>());

      // All checks run and every issue is reported; an empty list is still posted.
      var issues = new List<string>();
      if (_appInfo.Hosting == HostingEnvironment.Docker)
        issues.Add(UpdaterValidationError.DockerNotSupported.ToString());
      if (_httpContextAccessor.HttpContext is null)
        issues.Add(UpdaterValidationError.HttpContextMissing.ToString());
      // The updater is a Windows program (Obrivia.Updater.exe).
      if (!OperatingSystem.IsWindows())
        issues.Add(UpdaterValidationError.PlatformNotSupported.ToString());

      // Newtonsoft.Json writes it: System.Text.Json cannot describe the ProcessInfo of Locks.
      using (var client = new HttpClient())
      {
        var response = await client.PostAsync(callbackEndpoint, new StringContent(JsonConvert.SerializeObject(new ValidateEnvironmentResponse() { Issues = issues }), Encoding.UTF8, "application/json"));
        // A non-success reply from the callback throws to the caller.
        response.EnsureSuccessStatusCode();
      }
    }

    /// <summary>
    /// The updater that runs the update is first brought to the feed's latest, in this backend
    /// and in its frontend.
    /// </summary>
    public Task<HttpResponseMessage> StartUpdateVersion(string version)
    {
      return Answer(UpdaterOperation.Start, UpdaterErrorCode.UPDATE_FAILED, async () =>
      {
        var metadata = _appInfo.GetMetadata(MetadataRetrievalScenario.UpdateApplication);
        // SelfUpdate must finish before Run; if it throws, nothing is started and the answer
        // carries UPDATE_FAILED.
        await UpdateHelper.SelfUpdate(_appInfo.PhysicalPath, metadata, _current.MapFrontPath("~"));
        // Run reads the metadata again and sets NewVersion on the object it gets back.
        Run(UpdaterAction.UpdateVersion, UpdaterOperation.Start, _callback, DateTime.Now, metadata.ProjectName, version);
      });
    }

    public Task<HttpResponseMessage> CommitChanges(StatusCallback callback, ActionCompletedMessage status)
    {
      return Answer(UpdaterOperation.Commit, UpdaterErrorCode.COMMIT_FAILED, () =>
      {
        // Uses the callback from the updater's message, not the one from ValidateEnvironment.
        Run(status.Action, UpdaterOperation.Commit, callback, status.StartedAt, status.ProjectName, status.Version);
        return Task.CompletedTask;
      });
    }

    public Task<HttpResponseMessage> RollbackChanges(StatusCallback callback, ActionFailedMessage status)
    {
      return Answer(UpdaterOperation.Rollback, UpdaterErrorCode.ROLLBACK_FAILED, () =>
      {
        // A rollback carries no version, only the failed operation and its error code.
        Run(status.FailedAction, UpdaterOperation.Rollback, callback, status.StartedAt, status.ProjectName, string.Empty, status.FailedOperation, status.ErrorCode);
        return Task.CompletedTask;
      });
    }

    public Task<HttpResponseMessage> StartSwitchVersion(string version)
    {
      return Answer(UpdaterOperation.Start, UpdaterErrorCode.SWITCH_FAILED, () =>
      {
        Run(UpdaterAction.SwitchVersion, UpdaterOperation.Start, _callback, DateTime.Now, _appInfo.GetMetadata(MetadataRetrievalScenario.UpdateApplication).ProjectName, version);
        return Task.CompletedTask;
      });
    }

    public Task<HttpResponseMessage> DeleteVersion(string version)
    {
      // A failed delete is reported as UNKNOWN.
      return Answer(UpdaterOperation.Start, UpdaterErrorCode.UNKNOWN, () =>
      {
        Run(UpdaterAction.DeleteVersion, UpdaterOperation.Start, _callback, DateTime.Now, _appInfo.GetMetadata(MetadataRetrievalScenario.UpdateApplication).ProjectName, version);
        return Task.CompletedTask;
      });
    }

    private void Run(UpdaterAction action, UpdaterOperation operation, StatusCallback callback, DateTime startedAt, string projectName, string version, UpdaterOperation failedOperation = UpdaterOperation.None, UpdaterErrorCode errorCode = UpdaterErrorCode.NONE)
    {
      // An action outside these three cases does nothing, and Answer still reports success.
      switch (action)
      {
        case UpdaterAction.UpdateVersion:
          var metadata = _appInfo.GetMetadata(MetadataRetrievalScenario.UpdateApplication);
          metadata.NewVersion = version;
          UpdateHelper.Run(new UpdaterUpdateRequest() { Callback = callback, CallingApp = _appInfo.GetInstanceData(), StartedAt = startedAt, Metadata = metadata, CompanionApp = Frontend() }, operation, _appInfo.PhysicalPath, _memoryCache, failedOperation, errorCode);
          break;
        case UpdaterAction.SwitchVersion:
          UpdateHelper.Run(new UpdaterSwitchRequest() { Callback = callback, CallingApp = _appInfo.GetInstanceData(), StartedAt = startedAt, ProjectName = projectName, CurrentVersion = _appInfo.CurrentProductVersion, Version = version, CompanionApp = Frontend() }, operation, _appInfo.PhysicalPath, _memoryCache, failedOperation, errorCode);
          break;
        case UpdaterAction.DeleteVersion:
          // A delete has no companion application, and failedOperation and errorCode are not
          // passed on.
          UpdateHelper.Run(new UpdaterDeleteRequest() { Callback = callback, CallingApp = _appInfo.GetInstanceData(), StartedAt = startedAt, ProjectName = projectName, Version = version }, operation, _appInfo.PhysicalPath, _memoryCache);
          break;
      }
    }

    /// <summary>
    /// The frontend as the backend knows it: the protocol of its endpoint and the folder it
    /// reports.
    /// </summary>
    private AppInstanceData Frontend()
    {
      return new AppInstanceData()
      {
        Protocol = Uri.TryCreate(_configuration["FrontendEndpoint"], UriKind.Absolute, out Uri endpoint) ? endpoint.Scheme : null,
        PhysicalPath = _current.MapFrontPath("~"),
        Context = UpdaterRequestContext.FRONT
      };
    }

    private static async Task<HttpResponseMessage> Answer(UpdaterOperation operation, UpdaterErrorCode errorCode, Func<Task> action)
    {
      try
      {
        // Awaiting here lets both synchronous and asynchronous failures reach the catch.
        await action();
        return new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(new UpdaterOperationResult() { Success = true, Operation = operation }) };
      }
      catch (Exception e)
      {
        // Only one level of inner exception is added: messages "A" and "B" give "A B".
        var error = e.InnerException is null ? e.Message : e.Message + " " + e.InnerException.Message;
        return new HttpResponseMessage(HttpStatusCode.InternalServerError) { Content = JsonContent.Create(new UpdaterOperationResult() { Success = false, Operation = operation, ErrorCode = errorCode, Error = error }) };
      }
    }
  }
}
