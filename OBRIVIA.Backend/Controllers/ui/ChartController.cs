using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// Chart endpoints. GetHTML passes AdditionalWhere beside ObjectWhere, and GetSettings reads a
    /// chart setting by its name.
    /// </summary>
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class ChartController : ObriviaController
    {
        [HttpPost]
        public JsonResult GetHTML(ChartControllerModel.GetHTML parameters) =>
            Answer(() => Chart.GetHTML(parameters.ObjectName, parameters.ObjectWhere, parameters.AdditionalWhere, parameters.ModuleName, parameters.PageName));

        [HttpPost]
        public JsonResult GetSettings(ChartControllerModel.GetSettings parameters) =>
            Answer(() => Chart.GetSettings(parameters.ChartSettingName));
    }
}
