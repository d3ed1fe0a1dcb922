using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.Entities;
using OBRIVIA.UI;
using OBRIVIA.Web;

namespace OBRIVIA.Backend.Controllers.Entities
{
    [ApiController]
    [Route("api/entities/[controller]/[action]")]
    public class StorageController : ObriviaController
    {
        /// <summary>
        /// Save and Load both key the storage by GlobalVars.ConfToken, never by anything the
        /// request sends.
        /// </summary>
        [HttpPost]
        public JsonResult Save(StorageControllerModel.Save parameters) =>
            Answer(() => Storage.Save(parameters.Properties, GlobalVars.ConfToken));

        [HttpPost]
        public JsonResult Load() =>
            Answer(() => Storage.Load(GlobalVars.ConfToken));
    }
}
