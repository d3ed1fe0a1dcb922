using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class OrgChartController : ObriviaController
    {
        /// <summary>
        /// Reached at api/ui/OrgChart/GetNodes; the model is read from the JSON body.
        /// </summary>
        [HttpPost]
        public JsonResult GetNodes(OrgChartControllerModel.GetNodes parameters) =>
            Answer(() => OrgChart.GetNodes(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName));
    }
}
