/*
 * Contract for the setup flow: it exposes an InstallViewModel and one async operation per stage,
 * covering endpoints, the project and its admin password, database connection and its
 * confirmation, and mail settings, plus progress tracking. Two operations return an IActionResult,
 * so they produce an MVC response.
 */
using OBRIVIA.Models.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace OBRIVIA.Models.Setup

{
    public interface IInstallService
    {
        InstallViewModel Model { get; }
        /// <summary>
        /// Both parameters default to empty strings, so callers may pass neither.
        /// </summary>
        Task<HttpResponseMessage> InitializeModel(string frontendEndpoint = "", string callerMethod = "");
        Task ConfigureEndpoints(string backendEndpoint, string frontendEndpoint);
        Task ConfigureProject(string projectName, string adminPassword);
        Task ConfigureDatabaseConnection(string server, string username, string password, string datamodel, bool isConfDB, bool createIfNotExists, string installerEndpoint, string confirmEndpoint);
        Task<IActionResult> ConfirmDatabaseConnection(RequestConfigureConnection request);
        Task ConfigureMailSettings(string host, int port, bool ssl, string email, string username, string password);
        /// <summary>
        /// Reports setup progress as an MVC action result.
        /// </summary>
        Task<IActionResult> TrackProgress();
    }
}
