using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class PageController : ObriviaController
    {
        /// <summary>
        /// Each model is bound from the JSON body, so a member the client leaves out arrives with
        /// its default value (null for references).
        /// </summary>
        [HttpPost]
        public JsonResult GetPageByName(PageControllerModel.GetPageByName parameters) =>
            Answer(() => Page.GetPageByName(parameters.PageName, parameters.ObjectName, parameters.ObjectWhere));

        [HttpPost]
        public JsonResult GetModuleManagerModules(PageControllerModel.GetModuleManagerModules parameters) =>
            Answer(() => Page.GetModuleManagerModules(parameters.PageName));

        [HttpPost]
        public JsonResult GetHelpById(PageControllerModel.GetHelpById parameters) =>
            Answer(() => Page.GetHelpById(parameters.HelpId, parameters.UserLang));

        [HttpPost]
        public JsonResult GetPageByObject(PageControllerModel.GetPageByObject parameters) =>
            Answer(() => Page.GetPageByObject(parameters.StrType, parameters.ObjectName, parameters.ObjectWhere, parameters.IsClone));

        [HttpPost]
        public JsonResult GetPageObjectDefaults(PageControllerModel.GetPageObjectDefaults parameters) =>
            Answer(() => Page.GetPageObjectDefaults(parameters.StrType, parameters.ObjectName, parameters.ObjectWhere));

        [HttpPost]
        public JsonResult GetPageTabModules(PageControllerModel.GetPageTabModules parameters) =>
            Answer(() => Page.GetPageTabModules(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName));

        [HttpPost]
        public JsonResult SavePageConfig(PageControllerModel.SavePageConfig parameters) =>
            Answer(() => Page.SavePageConfig(parameters.PageName, parameters.LayoutName, parameters.ObjectName, parameters.Modules));

        [HttpPost]
        public JsonResult GetExternalAuth(PageControllerModel.GetExternalAuth parameters) =>
            Answer(() => Page.GetExternalAuth(parameters.AppName));

        /// <summary>
        /// The route keeps the action name IsObserverModule even though it calls
        /// GetSetModuleViewers, so clients must use the action name.
        /// </summary>
        [HttpPost]
        public JsonResult IsObserverModule(PageControllerModel.IsObserverModule parameters) =>
            Answer(() => Page.GetSetModuleViewers(parameters.UserId, parameters.ModuleName, parameters.ObjectName, parameters.ObjectWhere, parameters.RemoveElement));
    }
}
