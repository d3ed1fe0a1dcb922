using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Web;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// The navigation tree of the user's active interface (UserNavigateNodes.UserInterface).
    /// </summary>
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class NavigationController : ObriviaController
    {
        /// <summary>
        /// Every action here calls ActiveInterface() on each request and keeps no interface between
        /// calls.
        /// </summary>
        [HttpPost]
        public JsonResult GetMainNodes() =>
            Answer(() => GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().MainNavigationNodes);

        [HttpPost]
        public JsonResult GetNavNodes() =>
            Answer(() => GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().NavigationNodes);

        /// <summary>
        /// The false argument is fixed here; only HideAutoSQLNodes comes from the request.
        /// </summary>
        [HttpPost]
        public JsonResult GetNodesById(NavigationControllerModel.GetNodesById parameters) =>
            Answer(() => GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().GetNodes(parameters.ParentId, GlobalVars.ConfToken.UserSecurity, false, parameters.HideAutoSQLNodes));

        [HttpPost]
        public JsonResult GetAreaNode(NavigationControllerModel.GetAreaNode parameters) =>
            Answer(() => GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().GetAreaNodes(parameters.ParentId));

        [HttpPost]
        public JsonResult DeleteNode(NavigationControllerModel.DeleteNode parameters) =>
            Answer(() => GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().deleteNode(GlobalVars.ConfToken.UserSecurity, parameters.NodeId));

        /// <summary>
        /// An absent Order is passed on as position 0.
        /// </summary>
        [HttpPost]
        public JsonResult RelocateNode(NavigationControllerModel.RelocateNode parameters) =>
            Answer(() => GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().relocateNode(GlobalVars.ConfToken.UserSecurity, parameters.Id, parameters.ParentId, parameters.Order ?? 0));
    }
}
