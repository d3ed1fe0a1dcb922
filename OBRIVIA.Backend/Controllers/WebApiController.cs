using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Newtonsoft.Json.Linq;
using OBRIVIA.Models;
using OBRIVIA.Objects;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers
{
    /// <summary>
    /// The web API that WA_ApiDefinition describes (server "/webapi"): lists, views and schemas,
    /// object read/insert/update/delete by id or by filter, processes and the user's context. A
    /// filter, when given, is used instead of the id.
    /// </summary>
    [ApiController]
    [Route("webapi")]
    public class WebApiController : ObriviaController
    {
        private EntityObject _log;

        /// <summary>
        /// Each request goes through WA_Entity's internal usage, by the action's name and its
        /// arguments: the black and grey lists, which refuse it or let it run, and the log
        /// (sysWebAPILog), whose status is written when the action has answered.
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            string action = context.ActionDescriptor.RouteValues["action"];
            var refused = Answer(() => { WA_Entity.LogBlackListErrors(action, context.ActionArguments); return null; });
            if (refused.Value is AjaxErrorData)
                context.Result = refused;
            else
                _log = WA_Entity.LogWebApi(context.ActionArguments, action, Request.Method);
        }

        public override void OnActionExecuted(ActionExecutedContext context)
        {
            if (_log == null)
                return;
            _log["StatusCode"] = (context.Result as IStatusCodeActionResult)?.StatusCode ?? Response.StatusCode;
            WA_Entity.UpdateWebApiLog(_log);
        }

        [HttpGet("list/{ObjectName}")]
        public JsonResult GetCollection(string ObjectName, string filter = "", int page = 0, int pagesize = WA_Entity.defaultPagesize, string orderBy = "") =>
            Answer(() => WA_Entity.GetCollection(ObjectName, filter, page, pagesize, orderBy));

        [HttpGet("list/{ObjectName}/{ViewName}")]
        public JsonResult GetView(string ObjectName, string ViewName, string filter = "", int page = 0, int pagesize = WA_Entity.defaultPagesize, string orderBy = "") =>
            Answer(() => WA_Entity.GetView(ObjectName, ViewName, filter, page, pagesize, orderBy));

        [HttpGet("schema/{ObjectName}")]
        public JsonResult GetEntitySchema(string ObjectName) =>
            Answer(() => WA_Entity.GetEntitySchema(ObjectName));

        [HttpGet("schema/{ObjectName}/{ViewName}")]
        public JsonResult GetViewSchema(string ObjectName, string ViewName) =>
            Answer(() => WA_Entity.GetViewSchema(ObjectName, ViewName));

        [HttpGet("object/{ObjectName}/{Id?}")]
        public JsonResult GetEntity(string ObjectName, string Id = "", string filter = "") =>
            Answer(() => WA_Entity.GetEntity(ObjectName, Id, filter));

        /// <summary>
        /// A JSON object inserts one entity; a JSON array inserts each of its objects in one
        /// transaction.
        /// </summary>
        [HttpPost("object/{ObjectName}")]
        public JsonResult InsertEntity(string ObjectName, [FromBody] JToken data = null) =>
            Answer(() => data is JArray array ? WA_Entity.InsertEntityCollection(ObjectName, array) : WA_Entity.InsertEntity(ObjectName, (JObject)data));

        [HttpPut("object/{ObjectName}/{Id?}")]
        public JsonResult UpdateEntity(string ObjectName, [FromBody] JToken data = null, string Id = "", string filter = "") =>
            Answer(() => WA_Entity.UpdateEntity(ObjectName, (JObject)data, Id, filter));

        [HttpDelete("object/{ObjectName}/{Id?}")]
        public JsonResult DeleteEntity(string ObjectName, string Id = "", string filter = "") =>
            Answer(() => WA_Entity.DeleteEntity(ObjectName, Id, filter));

        [HttpPost("exec/{ProcessName}/{ObjectName?}/{Id?}")]
        public JsonResult ExecProcess(string ProcessName, [FromBody] JToken data = null, string ObjectName = "", string Id = "", string filter = "") =>
            Answer(() => WA_Entity.ExecProcess(ProcessName, (JObject)data, ObjectName, Id, filter));

        [HttpGet("context")]
        public JsonResult GetCurrentContext() =>
            Answer(() => WA_Entity.GetCurrentContext());
    }

    /// <summary>
    /// The OpenAPI document of the web API; it is no web API request, so it passes neither the
    /// black list nor the web API's log, and it is served also while the web API is off, and then
    /// says so.
    /// </summary>
    [ApiController]
    public class WebApiDefinitionController : ObriviaController
    {
        [HttpGet("api/WebApiDefinition")]
        public ContentResult GetApiGenericDefinition() =>
            Answer(WA_ApiDefinition.GetApiGenericDefinition());
    }
}
