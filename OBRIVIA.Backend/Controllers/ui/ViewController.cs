using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class ViewController : ObriviaController
    {
        /// <summary>
        /// The UI prefix makes View resolve to OBRIVIA.UI's type; six values go on by position.
        /// </summary>
        [HttpPost]
        public JsonResult GetViewTemplate(ViewControllerModel.GetViewTemplate parameters) =>
            Answer(() => UI.View.GetViewTemplate(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName, parameters.TemplateId, parameters.Defaults));
    }
}
