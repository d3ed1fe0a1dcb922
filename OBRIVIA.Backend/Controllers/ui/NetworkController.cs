using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class NetworkController : ObriviaController
    {
        /// <summary>
        /// Eight values go on by position, so a swap of two values of the same type would still
        /// compile.
        /// </summary>
        [HttpPost]
        public JsonResult GetData(NetworkControllerModel.GetData parameters) =>
            Answer(() => Network.GetData(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.Details, parameters.ParentId, parameters.MaxId, parameters.ParentObjectName, parameters.ParentObjectWhere));
    }
}
