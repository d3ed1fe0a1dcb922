using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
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
        public JsonResult InsertEntity(string ObjectName, [FromBody] JsonElement? data) =>
            Answer(() => ToJson(data) is JArray array ? WA_Entity.InsertEntityCollection(ObjectName, array) : WA_Entity.InsertEntity(ObjectName, (JObject)ToJson(data)));

        [HttpPut("object/{ObjectName}/{Id?}")]
        public JsonResult UpdateEntity(string ObjectName, [FromBody] JsonElement? data, string Id = "", string filter = "") =>
            Answer(() => WA_Entity.UpdateEntity(ObjectName, (JObject)ToJson(data), Id, filter));

        [HttpDelete("object/{ObjectName}/{Id?}")]
        public JsonResult DeleteEntity(string ObjectName, string Id = "", string filter = "") =>
            Answer(() => WA_Entity.DeleteEntity(ObjectName, Id, filter));

        [HttpPost("exec/{ProcessName}/{ObjectName?}/{Id?}")]
        public JsonResult ExecProcess(string ProcessName, [FromBody] JsonElement? data, string ObjectName = "", string Id = "", string filter = "") =>
            Answer(() => WA_Entity.ExecProcess(ProcessName, (JObject)ToJson(data), ObjectName, Id, filter));

        [HttpGet("context")]
        public JsonResult GetCurrentContext() =>
            Answer(() => WA_Entity.GetCurrentContext());

        /// <summary>
        /// WA_Entity reads the body with Newtonsoft.Json; an absent body is null.
        /// </summary>
        private static JToken ToJson(JsonElement? data) =>
            data.HasValue ? JToken.Parse(data.Value.GetRawText()) : null;
    }
}
