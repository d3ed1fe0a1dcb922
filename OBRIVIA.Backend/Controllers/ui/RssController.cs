using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class RssController : ObriviaController
    {
        /// <summary>
        /// Both actions pass the same four values in the same order, at api/ui/Rss/GetVersionInfo
        /// and api/ui/Rss/GetHTML.
        /// </summary>
        [HttpPost]
        public JsonResult GetVersionInfo(RssControllerModel.GetVersionInfo parameters) =>
            Answer(() => Rss.GetVersionInfo(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName));

        [HttpPost]
        public JsonResult GetHTML(RssControllerModel.GetHTML parameters) =>
            Answer(() => Rss.GetHTML(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName));
    }
}
