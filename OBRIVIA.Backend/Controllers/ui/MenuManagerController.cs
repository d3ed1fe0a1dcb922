using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// Each action is reached by POST at api/ui/MenuManager/{action}, for example
    /// api/ui/MenuManager/AddNew, and its model parameter is read from the JSON body.
    /// </summary>
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class MenuManagerController : ObriviaController
    {
        [HttpPost]
        public JsonResult GetAppMenus(MenuManagerControllerModel.GetAppMenus parameters) =>
            Answer(() => MenuManager.GetMenus(parameters.AppName));

        [HttpPost]
        public JsonResult AddNew(MenuManagerControllerModel.AddNew parameters) =>
            Answer(() => MenuManager.AddMenu(parameters.AppName));

        [HttpPost]
        public JsonResult DeleteMenu(MenuManagerControllerModel.DeleteMenu parameters) =>
            Answer(() => MenuManager.DeleteMenu(parameters.MenuId));

        [HttpPost]
        public JsonResult RelocateMenu(MenuManagerControllerModel.RelocateMenu parameters) =>
            Answer(() => MenuManager.RelocateMenu(parameters.Id, parameters.Order, parameters.ParentId));
    }
}
