using OBRIVIA.Models;
using OBRIVIA.Models.Setup;
using OBRIVIA.Utilities.General;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;

namespace OBRIVIA.Setup
{
  /// <summary>
  /// The install wizard on the backend. InitializeModel checks the configuration files into
  /// Model; each step is then done by the Installer and marked in Model.
  /// </summary>
  public class InstallService : IInstallService
  {
    private readonly IConfiguration _configuration;
    private readonly IApplicationInfoProvider _appInfo;

    public InstallService(IConfiguration configuration, IApplicationInfoProvider appInfo)
    {
      _configuration = configuration;
      _appInfo = appInfo;
    }

    public InstallViewModel Model { get; private set; } = new InstallViewModel();

    /// <summary>
    /// Answers the ResponseAccesibility of the check, or the check's error as an ApiError.
    /// </summary>
    public Task<HttpResponseMessage> InitializeModel(string frontendEndpoint = "", string callerMethod = "")
    {
      try
      {
        var response = Installer.CheckFileConfiguration(frontendEndpoint, _configuration);
        Model = response.Model;
        return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(response) });
      }
      catch (Exception e)
      {
        return Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError) { Content = JsonContent.Create(new ApiError(e.Message)) });
      }
    }

    /// <summary>
    /// The backend is the one answering; only the frontend's endpoint is kept, under the name the
    /// program reads it by.
    /// </summary>
    public Task ConfigureEndpoints(string backendEndpoint, string frontendEndpoint)
    {
      Util.UpdateJson("FrontendEndpoint", frontendEndpoint);
      Model.HasBackendUrl = true;
      return Task.CompletedTask;
    }

    public Task ConfigureProject(string projectName, string adminPassword)
    {
      Installer.ConfigureProject(new RequestConfigureProject() { ProjectName = projectName, AdminPassword = adminPassword }, _configuration);
      Model.ProjectName = projectName;
      Model.HasProjectConfigured = true;
      return Task.CompletedTask;
    }

    /// <summary>
    /// The Installer's answer is kept in Model.AdditionalData: when it asks for a confirmation,
    /// the connection is written only by ConfirmDatabaseConnection.
    /// </summary>
    public async Task ConfigureDatabaseConnection(string server, string username, string password, string datamodel, bool isConfDB, bool createIfNotExists, string installerEndpoint, string confirmEndpoint)
    {
      var request = new RequestConfigureConnection(server, username, password, datamodel, isConfDB, createIfNotExists);
      var response = await Installer.ConfigureDatabaseConnection(request, _appInfo.PhysicalPath, _appInfo.GetMetadata(MetadataRetrievalScenario.InstallDatabase));
      Model.AdditionalData[nameof(ResponseConfigureConnection)] = response;

      if (response.ConfirmationMessage is null)
      {
        if (isConfDB)
          Model.HasConfConnectionString = true;
        else
          Model.HasDataConnectionString = true;
      }
    }

    /// <summary>
    /// A configuration database older than the application (Update) is updated to its version
    /// before the connection is written. Answers the project name.
    /// </summary>
    public async Task<IActionResult> ConfirmDatabaseConnection(RequestConfigureConnection request)
    {
      try
      {
        var projectName = request.Update
          ? await Installer.ConfirmDatabaseConnection(request, _appInfo.PhysicalPath, _appInfo.GetMetadata(MetadataRetrievalScenario.UpdateDatabase))
          : Installer.ConfirmDatabaseConnection(request);
        return new JsonResult(projectName);
      }
      catch (Exception e)
      {
        return new JsonResult(new ApiError(e.Message)) { StatusCode = (int)HttpStatusCode.InternalServerError };
      }
    }

    public Task ConfigureMailSettings(string host, int port, bool ssl, string email, string username, string password)
    {
      Installer.ConfigureMailSettings(new RequestMailSettings() { Host = host, Port = port, Ssl = ssl, From = email, UserName = username, Password = password }, _configuration);
      Model.HasMailSettings = true;
      return Task.CompletedTask;
    }

    public Task<IActionResult> TrackProgress()
    {
      return Task.FromResult<IActionResult>(new JsonResult(Installer.TrackProgress()));
    }
  }
}
