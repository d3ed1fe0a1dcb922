using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class ObjectsRelationsController : ObriviaController
    {
        /// <summary>
        /// Five values go on by position; keep their order in step with ObjectsRelations.GetHTML.
        /// </summary>
        [HttpPost]
        public JsonResult GetHTML(ObjectsRelationsControllerModel.GetHTML parameters) =>
            Answer(() => ObjectsRelations.GetHTML(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName, parameters.Mode));
    }
}
