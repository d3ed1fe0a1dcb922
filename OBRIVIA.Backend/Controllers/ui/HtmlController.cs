using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class HtmlController : ObriviaController
    {
        /// <summary>
        /// HTML for an object's page, with Defaults sent along with the object, module and page
        /// names.
        /// </summary>
        [HttpPost]
        public JsonResult GetHTML(HtmlControllerModel.GetHTML parameters) =>
            Answer(() => Html.GetHTML(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName, parameters.Defaults));
    }
}
