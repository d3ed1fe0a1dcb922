using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// EasyLine markup for an object chosen by ObjectWhere, within the given module and page.
    /// </summary>
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class EasyLineController : ObriviaController
    {
        [HttpPost]
        public JsonResult GetHTML(EasyLineControllerModel.GetHTML parameters) =>
            Answer(() => EasyLine.GetHTML(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName));
    }
}
