using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.Entities;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.Entities
{
    [ApiController]
    [Route("api/entities/[controller]/[action]")]
    public class SecurityController : ObriviaController
    {
        /// <summary>
        /// Arguments follow SetSecurity's order, so SecurityKey3 comes last, after SecurityId.
        /// </summary>
        [HttpPost]
        public JsonResult SetSecurity(SecurityControllerModel.SetSecurity parameters) =>
            Answer(() => UI.Security.SetSecurity(parameters.SecurityType, parameters.SecurityKey, parameters.SecurityKey2, parameters.SecurityItem, parameters.SecurityItemValue, parameters.SecurityId, parameters.SecurityKey3));

        /// <summary>
        /// Here SecurityKey3 comes right after SecurityKey2, as GetObjectKey takes it.
        /// </summary>
        [HttpPost]
        public JsonResult getObjectKey(SecurityControllerModel.getObjectKey parameters) =>
            Answer(() => UI.Security.GetObjectKey(parameters.SecurityType, parameters.SecurityKey, parameters.SecurityKey2, parameters.SecurityKey3));
    }
}
