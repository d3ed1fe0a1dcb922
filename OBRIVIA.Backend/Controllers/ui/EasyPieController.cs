using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// EasyPie markup for an object chosen by ObjectWhere, within the given module and page.
    /// </summary>
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class EasyPieController : ObriviaController
    {
        [HttpPost]
        public JsonResult GetHTML(EasyPieControllerModel.GetHTML parameters) =>
            Answer(() => EasyPie.GetHTML(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName));
    }
}
