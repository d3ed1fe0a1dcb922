using Microsoft.AspNetCore.Mvc;
using norbeDor.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class ImageController : ObriviaController
    {
        /// <summary>
        /// Along with the Base64 content, CurrentValue and FormValues are passed for the property
        /// being saved.
        /// </summary>
        [HttpPost]
        public JsonResult SaveFile(ImageControllerModel.SaveFile parameters) =>
            Answer(() => Image.SaveFile(parameters.Mode, parameters.ObjectName, parameters.PropertyName, parameters.FileName, parameters.Base64, parameters.CurrentValue, parameters.FormValues, parameters.Name));
    }
}
