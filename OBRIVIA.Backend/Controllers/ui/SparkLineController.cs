using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class SparkLineController : ObriviaController
    {
        /// <summary>
        /// Reached at api/ui/SparkLine/GetHTML; the model is read from the JSON body.
        /// </summary>
        [HttpPost]
        public JsonResult GetHTML(SparkLineControllerModel.GetHTML parameters) =>
            Answer(() => SparkLine.GetHTML(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName));
    }
}
