using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class FunnelController : ObriviaController
    {
        /// <summary>
        /// Funnel markup for an object. AdditionalWhere is passed beside ObjectWhere, as in Chart.
        /// </summary>
        [HttpPost]
        public JsonResult GetHTML(FunnelControllerModel.GetHTML parameters) =>
            Answer(() => Funnel.GetHTML(parameters.ObjectName, parameters.ObjectWhere, parameters.AdditionalWhere, parameters.ModuleName, parameters.PageName));
    }
}
