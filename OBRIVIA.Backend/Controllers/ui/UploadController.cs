using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class UploadController : ObriviaController
    {
        /// <summary>
        /// OBRIVIA.UI.Upload is written out because inside this class Upload names this action.
        /// Base64 spends 4 bytes per 3, so a 30,000,000-byte request body limit allows files of
        /// about 22 MB.
        /// </summary>
        [HttpPost]
        public JsonResult Upload(UploadControllerModel.Upload parameters) =>
            Answer(() => OBRIVIA.UI.Upload.UploadFile(parameters.Base64, parameters.Name, parameters.Path, parameters.Mode, parameters.ObjectName, parameters.PropertyName, parameters.FormValues));

        [HttpPost]
        public JsonResult GetConfig(UploadControllerModel.GetConfig parameters) =>
            Answer(() => OBRIVIA.UI.Upload.GetConfig(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName));
    }
}
