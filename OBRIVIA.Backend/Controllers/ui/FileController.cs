using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class FileController : ObriviaController
    {
        /// <summary>
        /// The type is qualified in full because File alone would bind to ControllerBase.File.
        /// </summary>
        [HttpPost]
        public JsonResult SaveFile(FileControllerModel.SaveFile parameters) =>
            Answer(() => OBRIVIA.UI.File.SaveFile(parameters.Mode, parameters.ObjectName, parameters.PropertyName, parameters.Base64, parameters.Name, parameters.FormValues));
    }
}
