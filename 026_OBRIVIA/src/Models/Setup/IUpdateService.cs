/*
 * Declares asynchronous version-management operations: validating the environment against a
 * callback endpoint, starting an update or switch to a named version, deleting a version, and
 * committing or rolling back with a status callback plus a completion or failure message. Every
 * operation except validation returns the raw HttpResponseMessage, leaving callers to inspect
 * status codes.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace OBRIVIA.Models.Setup
{
    public interface IUpdateService
    {
        Task ValidateEnvironment(string callbackEndpoint);
        Task<HttpResponseMessage> StartUpdateVersion(string version);
        Task<HttpResponseMessage> CommitChanges(StatusCallback callback, ActionCompletedMessage status);
        Task<HttpResponseMessage> RollbackChanges(StatusCallback callback, ActionFailedMessage status);
        Task<HttpResponseMessage> StartSwitchVersion(string version);
        Task<HttpResponseMessage> DeleteVersion(string version);
    }
}
