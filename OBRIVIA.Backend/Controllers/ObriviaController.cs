using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Exceptions;
using OBRIVIA.Models;

namespace OBRIVIA.Backend.Controllers
{
    /// <summary>
    /// What every controller does with its handler: hands it the request's fields and answers its
    /// result as JSON, or the handler's error as AjaxErrorData.
    /// </summary>
    public abstract class ObriviaController : Controller
    {
        protected JsonResult Answer(Func<object> handler)
        {
            try
            {
                return new JsonResult(handler());
            }
            catch (Exception e)
            {
                var localized = e as LocalizedException;
                return new JsonResult(new AjaxErrorData
                {
                    Title = localized?.Title ?? "Error",
                    Message = e.Message,
                    InnerMessage = e.InnerException?.Message,
                    StackTrace = e.StackTrace,
                    Msgtype = localized?.Severity == LocalizedException.SeverityTypes.Security || localized?.Severity == LocalizedException.SeverityTypes.Unauthorized ? EajaxExceptionType.SecurityMsg
                        : localized?.Severity == LocalizedException.SeverityTypes.Warning ? EajaxExceptionType.WarningMsg
                        : EajaxExceptionType.ErrorMsg
                });
            }
        }

        /// <summary>
        /// A service's HTTP answer, passed on as it came: its status code and its body.
        /// </summary>
        protected static ContentResult Answer(HttpResponseMessage message)
        {
            return new ContentResult
            {
                StatusCode = (int)message.StatusCode,
                ContentType = message.Content.Headers.ContentType?.ToString(),
                Content = message.Content.ReadAsStringAsync().GetAwaiter().GetResult()
            };
        }
    }
}
