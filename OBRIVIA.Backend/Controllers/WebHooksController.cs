using Microsoft.AspNetCore.Mvc;

namespace OBRIVIA.Backend.Controllers
{
    /// <summary>
    /// Incoming webhooks at {application}/Webhooks/{id}, the addresses the code hands to outside
    /// services (Redsys, the mail and Google token callbacks): WebHooks.ProcessWebHookConfig checks
    /// the webhook and runs its process. These callers are not signed in, so no authorization is
    /// required; a refusal answers with the webhook's status code and text.
    /// </summary>
    [ApiController]
    [Route("Webhooks/{WebHookId}")]
    public class WebHooksController : ObriviaController
    {
        [AcceptVerbs("GET", "POST")]
        public IActionResult Receive(string WebHookId)
        {
            try
            {
                return new JsonResult(WebHooks.ProcessWebHookConfig(WebHookId, false));
            }
            catch (WebHookResponseException e)
            {
                return StatusCode(e.StatusCode, e.Body);
            }
        }
    }
}
